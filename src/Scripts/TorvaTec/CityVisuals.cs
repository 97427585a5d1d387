/*
 * Shows a city's states by switching effect objects on and off, scaling the neutral fill, and
 * tinting materials. Init sets the starting look: every effect off and the fill at full scale. It
 * needs all of the object fields assigned.
 */
using DG.Tweening;
using UnityEngine;

namespace TorvaTec
{
	public class CityVisuals : MonoBehaviour
	{
		#region ------------ Monobehaviour -------------

		public GameObject NeutralStateObject;
		public MeshRenderer NeutralFill;
		public GameObject IncomingEffect;
		public MeshRenderer ShieldEffect;
		public MeshRenderer UpgradeEffect;
		public GameObject BuffEffect;
		public GameObject DebuffEffect;
		public float OneTimeEffectDuration = 1f;

		#endregion

		public void Init()
		{
			ToggleIncomingEffect( false );
			ToggleShieldEffect( false );
			ToggleUpgradeEffect( false );
			BuffEffect.SetActive( false );
			DebuffEffect.SetActive( false );
			SetNeutralFill( 1f, null );
		}

		public void ToggleNeutralStateVisuals( bool _visible )
		{
			NeutralStateObject.SetActive( _visible );
		}

		public void SetNeutralFill( float _fill, Color? _color )
		{
			// Scales the fill evenly, so 0.5 halves it in every axis. A null colour keeps the
			// current one.
			NeutralFill.transform.localScale = Vector3.one * _fill;

			if( _color.HasValue )
				NeutralFill.material.color = _color.Value;
		}

		public void ToggleIncomingEffect( bool _active )
		{
			IncomingEffect.SetActive( _active );
		}

		public void ToggleShieldEffect( bool _active )
		{
			ShieldEffect.gameObject.SetActive( _active );
		}

		public void SetShieldEffectColor( Color _color )
		{
			ShieldEffect.material.color = _color;
		}

		public void ToggleUpgradeEffect( bool _active )
		{
			UpgradeEffect.gameObject.SetActive( _active );
		}

		public void SetUpgradeEffectColor( Color _color )
		{
			UpgradeEffect.material.color = _color;
		}

		public void OneTimeBuffEffect()
		{
			ShowOnce( BuffEffect );
		}

		public void OneTimeDebuffEffect()
		{
			ShowOnce( DebuffEffect );
		}

		private void ShowOnce( GameObject _effect )
		{
			// Kills any hide still pending for this effect first, so a repeat call stays visible
			// for a full OneTimeEffectDuration instead of being hidden by the earlier timer.
			DOTween.Kill( _effect );
			_effect.SetActive( true );
			// The effect object is the tween's id, and that id is what lets the Kill above find
			// it.
			DOVirtual.DelayedCall( OneTimeEffectDuration, () => _effect.SetActive( false ) ).SetId( _effect );
		}
	}
}
