/*
 * Overlay for one map node: a pie chart of each player's share, a pulsing selection ring, a fading
 * info label, a barrier countdown bar and a card showing the node's booster, debuff or upgrade
 * with a draining cooldown fill. Awake sizes the pie slot mapping, Init resets every element for
 * its node, and Update advances the barrier bar and card fill each frame. Visibility changes run
 * as DOTween fades whose completion callbacks deactivate the objects, so a pending fade-out is
 * killed before showing again. Destroy cancels the delayed show and hide tweens.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using LORVIVIOLib;
using LORVIVIOLib.utility;
using LORVIVIOLib.UI.ProgressBar;
using TMPro;
using System.Collections.Generic;
using TorvaTec.UI;

namespace TorvaTec
{
	public class NodeUI : MonoBehaviour
	{
		/// <summary>
		/// Seconds the city label stays visible during a flicker; the same 0.1 is also the fill
		/// ratio below which UpdateCityInfoLabel flickers.
		/// </summary>
		private const float FLICKERTIME_ON = 0.1f;
		private const float FLICKERTIME_OFF = 0.2f;
		/// <summary>
		/// Length, in local units, of the longer side of the card frame and fill images.
		/// </summary>
		private const float SIZE_FACTOR = 1.75f;

		public TextMeshProUGUI Label;

		public GameObject PieChartObject;

		public bool DisplayLabels = false;
		public bool RotatePortions = true;
		public Image[] Portions;
		public bool FillGap;
		public float LabelPlacementRadius;
		public GameObject SelectionPick;
		public GameObject SelectionConnect;
		public Transform InfoLabel;

        [Space]
        public CanvasGroup Card;
        public Image CardIcon;
        public Image CardFrame;
        public Image CardFill;
        public Vector3 LabelPunchScale = new Vector3(1.5f, 1.5f, 1.5f);

        [Space]
        public ProgressBarBehaviour BarrierProgress;
        public Image BarrierProgressImage;

		#region Private Member

		private CanvasGroup m_pieChartCanvasGroup;
		private Tweener m_fadeInTweener;
		private Tweener m_fadeOutTweener;
		private Tweener m_fadePieTweener;
		private Tweener m_selectionTweener;
		private Tweener m_cardFadeOut;

		private Node m_node;
		/// <summary>
		/// Maps player Id - 1 to the index of the portion image that player uses; -1 means no slot
		/// yet.
		/// </summary>
		private int[] m_pieChartMapping;
		private int m_pieChartCounter;
		private CardData m_currentCard;
		private Tween m_delayedTween;
		private Tween m_delayedHide;
		private float m_changeFlickerTime;
        #endregion

        #region Methods

        public void Init(Node _node)
        {
            Label.text = string.Empty;
            m_pieChartCanvasGroup = PieChartObject.GetComponent<CanvasGroup>();
            m_pieChartCanvasGroup.alpha = 0;
            ResetPieChart();
            PieChartObject.SetActive(false);
            SelectionConnect.SetActive(false);
            SelectionPick.SetActive(false);
            Card.gameObject.SetActive(false);
            m_node = _node;

            // Starts a fade-out that deactivates the info label when done.
            SetInfoLabelVisibility(false);

			// Exact type match: only Barrier nodes, not subclasses, get the barrier bar, and only
			// when the barrier is dynamic; it starts full at ChangeTime.
			if (_node.GetType() == typeof(Barrier))
			{
				var barrier = (Barrier)_node;
				BarrierProgress.gameObject.SetActive(barrier.Data.DynamicBarrier);
				BarrierProgress.MaxValue = barrier.Data.ChangeTime;
				BarrierProgress.Value = barrier.Data.ChangeTime;
			}
			else
			{
				BarrierProgress.gameObject.SetActive(false);
			}
		}

		public void Destroy()
		{
			// Cancels a pending delayed card show and auto-hide so their callbacks do not run for
			// a destroyed node.
			m_delayedTween.Kill();
			m_delayedTween = null;
			m_delayedHide.Kill();
		}

		public void FadePieChart(bool _fadeIn)
		{
			if (_fadeIn)
			{
				PieChartObject.SetActive(true);
			}

			// Killing the running fade stops a pending fade-out completion from hiding the chart
			// after a fade-in started.
			if (m_fadePieTweener != null)
			{
				m_fadePieTweener.Kill();
			}

			m_fadePieTweener = (_fadeIn) ?
				m_pieChartCanvasGroup.DOFade(1.0f, 0.25f) :
				m_pieChartCanvasGroup.DOFade(0, 0.25f).OnComplete(OnFadeOutPieChartComplete);
		}

		private void OnFadeOutPieChartComplete()
		{
			PieChartObject.SetActive(false);
		}

		public void ResetPieChart()
		{
			foreach (var portion in Portions)
			{
				portion.fillAmount = 0;
				portion.gameObject.SetActive(false);
			}

			m_pieChartCounter = 0;
			// Slots are handed out again from zero after this.
			for (var i = 0; i < m_pieChartMapping.Length; i++)
			{
				m_pieChartMapping[i] = -1;
			}
		}

		public void SetPieChart(List<NodeContainer.PlayerInfo> _playerData, float _capacity)
		{
			var accounted = 0.0f;
			// Slots are assigned in order of first appearance and kept until ResetPieChart, so a
			// player keeps its slot as others join or leave; Ids 3 then 1 give mapping[2] = 0 and
			// mapping[0] = 1. Ids must run from 1 to Portions.Length.
			for (int i = 0; i < _playerData.Count; i++)
			{
				if (m_pieChartMapping[_playerData[i].Id - 1] == -1)
				{
					m_pieChartMapping[_playerData[i].Id - 1] = m_pieChartCounter;
					++m_pieChartCounter;
				}
			}

			for (int i = 0; i < Portions.Length; i++)
			{
				Portions[i].gameObject.SetActive(false);
			}

			for (int i = 0; i < _playerData.Count; i++)
			{
				NodeContainer.PlayerInfo info = _playerData[i];

				Image portion = Portions[m_pieChartMapping[info.Id - 1]];
				portion.gameObject.SetActive(true);
				portion.color = GraphicManager.Instance.PlayerColors[info.Id];
				// Negative points count as a zero share; 30 points of capacity 100 give 0.3.
				float want = Mathf.Max(0f, info.Points / _capacity);
				accounted += want;

				if (RotatePortions)
				{
					// Each slice is rotated by the running total of shares including its own, so
					// with shares 0.3 and 0.2 the second slice gets a z rotation of -0.5 × 360 =
					// -180 degrees.
					portion.rectTransform.localRotation = Quaternion.Euler(-Vector3.forward * 360 * accounted);
				}

				// Skips the tween when the fill already matches the target within Math.TOLERANCE.
				if (System.Math.Abs(portion.fillAmount - want) < Math.TOLERANCE)
				{
					continue;
				}

				DOTween.To(
					() => { return portion.fillAmount; },
					x => { portion.fillAmount = x; },
					want,
					GameUI.Instance.TakeOverWidgetSmoothTime);
			}
		}

		public bool IsSelected()
		{
			return SelectionConnect.activeSelf;
		}

		public void Select(bool _select, Color _color)
		{
			var connectImage = SelectionConnect.GetComponent<Image>();

			// Re-selecting with the same colour while the pulse runs is a no-op, and so is
			// deselecting when no pulse is running.
			if (_select && connectImage.color == _color)
			{
				if (m_selectionTweener != null)
				{
					if (m_selectionTweener.IsPlaying())
					{
						return;
					}
				}
			}

			if (!_select)
			{
				if (m_selectionTweener == null)
				{
					return;
				}

				if (!m_selectionTweener.IsPlaying())
				{
					return;
				}
			}

			if (_select)
			{
				if (m_fadeOutTweener != null)
				{
					m_fadeOutTweener.Kill();
				}

				SelectionConnect.SetActive(true);
				connectImage.color = _color;
				m_fadeInTweener.Kill();
				m_fadeInTweener = connectImage.DOFade(1.0f, 0.25f);
				if (m_selectionTweener == null)
				{
					// Created once as an endless yoyo between normal and 1.25× scale, then only
					// paused and resumed.
					m_selectionTweener = SelectionConnect.transform.DOScale(Vector3.one * 1.25f, 0.5f).SetLoops(-1, LoopType.Yoyo).SetRecyclable(true);
				}
				else if (!m_selectionTweener.IsPlaying())
				{
					m_selectionTweener.Play();
				}
			}
			else
			{
				if (m_fadeInTweener != null)
				{
					m_fadeInTweener.Kill();
				}

				if (m_selectionTweener != null)
				{
					m_selectionTweener.Pause();
				}

				// The ring and the pick marker are hidden only when this fade finishes.
				m_fadeOutTweener = connectImage.DOFade(0, 0.25f).OnComplete(OnDeactivateSelection);
			}
		}

		public void SetInfoLabelVisibility(bool _visible)
		{
			if (_visible)
			{
				InfoLabel.gameObject.SetActive(true);
				InfoLabel.GetComponentInChildren<CanvasGroup>().DOFade(1.0f, 0.25f);
			}
			else
			{
				InfoLabel.GetComponentInChildren<CanvasGroup>().DOFade(0, 0.25f).OnComplete(OnFadeOutInfoLabel);
			}
		}

		public void SetBarrierProgressVisibility(bool _visible)
		{
			if (_visible)
			{
				BarrierProgress.gameObject.SetActive(true);
				BarrierProgress.GetComponentInChildren<CanvasGroup>().DOFade(1.0f, 0.25f);
			}
			else
			{
				BarrierProgress.GetComponentInChildren<CanvasGroup>().DOFade(0, 0.25f).OnComplete(OnFadeOutBarrierProgress);
			}
		}

		public void UpdateCityInfoLabel()
		{
			// Only valid for City nodes.
			var city = (City)m_node;
			var currentVirus = (int)city.Container.VirusCount;
			Label.text =  currentVirus + "/" + city.Data.Space;
			// Flicker applies while the city is under attack and holds under 10 % of its space,
			// e.g. 4/50 = 0.08, and only for a human owner; in every other case the label is
			// forced visible.
			if (currentVirus / (float)city.Data.Space < FLICKERTIME_ON && city.UnderAttack)
			{
				if (city.Owner.IsHuman())
				{
					UpdateFlickerTime();
				}
				else
				{
					Label.gameObject.SetActive(true);
				}
			}
			else
			{
				Label.gameObject.SetActive(true);
			}
		}

        /// <summary>
        /// Shares m_delayedTween with the debuff and upgrade variants, so a new call cancels a card
        /// still waiting to show. A duration of 0 keeps the card until its fill runs out or
        /// HideCard is called.
        /// </summary>
        public void ShowCurrentBooster(float _delay = 0, float _duration = 0)
        {
            if (m_node == null)
            {
                return;
            }

            if (m_node.Data.CardBooster == null)
            {
                return;
            }

            m_delayedTween.Kill();
            m_delayedTween = DOVirtual.DelayedCall(_delay, () => {
                ShowCard(m_node.Data.CardBooster, _duration);
            });
        }

        public void ShowCurrentDebuff(float _delay = 0, float _duration = 0)
        {
            if (m_node == null)
            {
                return;
            }

            if (m_node.Data.CardDebuff == null)
            {
                return;
            }

            m_delayedTween.Kill();
            m_delayedTween = DOVirtual.DelayedCall(_delay, () => {
                ShowCard(m_node.Data.CardDebuff, _duration);
            });
        }

        public void ShowCurrentUpgrade(float _delay = 0, float _duration = 0)
        {
            if (m_node == null)
            {
                return;
            }

            if (m_node.Data.CardUpgrade == null)
            {
                return;
            }

            m_delayedTween.Kill();
            m_delayedTween = DOVirtual.DelayedCall(_delay, () =>
            {
                ShowCard(m_node.Data.CardUpgrade, _duration);
            });
        }

        public void HideCard()
        {
            if (!Card.gameObject.activeSelf)
            {
                return;
            }

            // A fade-out already in progress is left to finish.
            if (m_cardFadeOut != null)
            {
                return;
            }

			m_cardFadeOut = Card.DOFade(0, 0.25f).OnComplete(OnCompleteCardFadeOut);
        }
		

		public void SwitchBarrierProgressColors()
		{
			// Only valid for Barrier nodes: closed shows black, open shows white, both at 75 %
			// opacity.
			var barrier = (Barrier)m_node;

			if (barrier.Closed)
			{
				var switchColor = Color.black;
				switchColor.a = 0.75f;
				BarrierProgressImage.color = switchColor;
			}
			else
			{
				var switchColor = Color.white;
				switchColor.a = 0.75f;
				BarrierProgressImage.color = switchColor;
			}
		}

		private void UpdateFlickerTime()
		{
			// Toggles at most once per call after the deadline passes, giving 0.1 s on and 0.2 s
			// off, so it must be called repeatedly, such as every frame, to flicker.
			if (Time.time > m_changeFlickerTime)
			{
				Label.gameObject.SetActive(!Label.gameObject.activeSelf);
				if (Label.gameObject.activeSelf)
				{
					m_changeFlickerTime = Time.time + FLICKERTIME_ON;
				}
				else
				{
					m_changeFlickerTime = Time.time + FLICKERTIME_OFF;
				}
			}
		}

        private void OnCompleteCardFadeOut()
        {
            Card.gameObject.SetActive(false);

            if (m_cardFadeOut != null)
            {
                m_cardFadeOut.Kill();
                m_cardFadeOut = null;
            }
        }

		private void ShowCard(CardData _data, float _duration)
		{
			if (_data == null)
			{
				HideCard();
				return;
			}

			// Stops a running fade-out so its completion does not deactivate the card just shown.
			if (m_cardFadeOut != null)
			{
				m_cardFadeOut.Kill();
				m_cardFadeOut = null;
			}

			Card.gameObject.SetActive(true);
			Card.DOFade(1.0f, 0.25f);

			CardIcon.sprite = SpriteManager.Instance.GetSprite(_data.IconName + "_icon");
			CardFrame.sprite = _data.GetCardFrame("cardBG");
			CardFrame.material = _data.GetCardMaterial();
			CardFill.sprite = _data.GetCardFrame("cooldownOverlays");
			CardFill.fillAmount = 1.0f;

			m_currentCard = _data;
			SetImageSize(CardFrame, SIZE_FACTOR);
			SetImageSize(CardFill, SIZE_FACTOR);
			SetImageSize(CardIcon, 1.0f);

			// Any earlier auto-hide is cancelled; a new one is scheduled only for a positive
			// duration.
			m_delayedHide.Kill();
			if (_duration > 0.0f)
			{
				m_delayedHide = DOVirtual.DelayedCall(_duration, HideCard);
			}
		}

		/// <summary>
		/// Scales the sprite so its longer side equals the factor while keeping the aspect ratio; a
		/// 200×100 sprite with 1.75 gets 1.75 × 0.875.
		/// </summary>
		private void SetImageSize(Image _image, float _sizeFactor)
		{
			float width = _image.sprite.rect.width;
			float height = _image.sprite.rect.height;
			float maxSize = Mathf.Max(width, height);

			width = width / maxSize * _sizeFactor;
			height = height / maxSize * _sizeFactor;

			_image.rectTransform.sizeDelta = new Vector2(width, height);
		}

		private void OnFadeOutInfoLabel()
		{
			InfoLabel.gameObject.SetActive(false);
		}

		private void OnFadeOutBarrierProgress()
		{
			BarrierProgress.gameObject.SetActive(false);
		}

		private void Awake()
		{
			// Entries stay 0 until ResetPieChart, called from Init, sets them to -1.
			m_pieChartMapping = new int[Portions.Length];
			m_pieChartCounter = 0;
		}

		private void Update()
		{
			if (m_node == null)
			{
				return;
			}

			if (BarrierProgress.gameObject.activeSelf)
			{
				var barrier = (Barrier)m_node;
				// Shows the time left until the barrier switches, counting down from ChangeTime.
				BarrierProgress.Value = barrier.Data.ChangeTime - barrier.ChangeTimer;
			}

			if (Card.gameObject.activeSelf)
			{
				if (CardFill.fillAmount <= 0)
				{
					// Starts the fade-out but still updates the fill this frame.
					HideCard();
				}

				if (m_currentCard.Type == CardData.TypeEnum.NONE)
				{
					return;
				}

				// Fill is remaining duration over card duration, e.g. 2.5 of 5 seconds gives 0.5;
				// player-node cards use the booster duration and enemy-node cards the debuff
				// duration.
				if (m_currentCard.Target == CardData.TargetEnum.PLAYER_NODE)
				{
					CardFill.fillAmount = m_node.Data.BoosterDuration / m_currentCard.Duration;
				}
				else if (m_currentCard.Target == CardData.TargetEnum.ENEMY_NODE)
				{
					CardFill.fillAmount = m_node.Data.DebuffDuration / m_currentCard.Duration;
				}
			}
		}

        private void OnDeactivateCard()
        {
            Card.gameObject.SetActive(false);
        }

        private void OnDeactivateSelection()
		{
			SelectionConnect.SetActive(false);
			SelectionPick.SetActive(false);
		}

		#endregion
	}
}
