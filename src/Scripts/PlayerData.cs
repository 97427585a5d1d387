/*
 * Holds one player's state: a type derived from its id, a city count and killed flag kept by the
 * playfield, a display color and name, and a card cooldown. UseCard starts a 10 second cooldown,
 * and Update counts it down only while the game is playing.
 */
using UnityEngine;

using System;

namespace TorvaTec {
public class PlayerData : MonoBehaviour {
	public enum TypeEnum {
		NEUTRAL,
		HUMAN,
		AI
	}

	public const float CARD_COOLDOWN_TIME		= 10f;
	public const int NEUTRAL_PLAYER_ID			= 0;
	public const int HUMAN_PLAYER_ID			= 1;

	public Int32 Id { get; private set; }
	public TypeEnum Type { get; private set; }
	public bool IsHuman() { return Type == TypeEnum.HUMAN; }
	public bool IsNeutral() { return Type == TypeEnum.NEUTRAL; }
	public bool IsAi() { return Type == TypeEnum.AI; }
	public Int32 NumCities { get; set; }
	public bool Killed { get; set; }
	public float CardCoolDownTimer { get; private set; }
	public Color Color;
	public string Name;

	public bool IsAllowedToUseCard() {
		return (CardCoolDownTimer <= 0f);
	}

	public void UseCard() {
		CardCoolDownTimer = CARD_COOLDOWN_TIME;
	}

	public void ResetCoolDown() {
		CardCoolDownTimer = 0f;
	}

	/// <summary>
	/// The id alone decides the type: 0 is neutral, 1 is human, and any other value, for example 3,
	/// is AI.
	/// </summary>
	public void SetId(int _id) {
		Id = _id;
		switch (Id) {
			case NEUTRAL_PLAYER_ID:
				Type = TypeEnum.NEUTRAL;
				break;

			case HUMAN_PLAYER_ID:
				Type = TypeEnum.HUMAN;
				break;

			default:
				Type = TypeEnum.AI;
				break;
		}
	}

	private void Update() {
		if (!Game.Instance.IsPlaying()) {
			return;
		}
		// The timer can end slightly below zero; IsAllowedToUseCard accepts any value at or below
		// zero.
		if (CardCoolDownTimer > 0f) {
			CardCoolDownTimer -= Time.deltaTime;
		}
	}
}
}
