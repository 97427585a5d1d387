/*
 * Animates a barrier's wall. Setting BarrierAnimationState tweens the wall's scale to 1 when
 * active or to 0 otherwise, over SwitchDuration. InitAnimations cancels any running tween, snaps
 * the wall to full size and shows the temporal marker only for TEMPORAL barriers.
 */
using DG.Tweening;
using UnityEngine;

namespace TorvaTec
{
	public class BarrierAnimationController : MonoBehaviour
	{
		#region ------------ Monobehaviour -------------

		public GameObject Wall;
		public GameObject TemporalMarker;
		public float SwitchDuration = 0.5f;

		#endregion

		private BarrierAnimationState m_state;
		private Tween m_switchTween;

		public BarrierType BarrierType { get; set; }

		public BarrierAnimationState BarrierAnimationState
		{
			get
			{
				return m_state;
			}
			set
			{
				m_state = value;
				KillTween();
				m_switchTween = Wall.transform.DOScale( value == BarrierAnimationState.ACTIVE ? 1f : 0f, SwitchDuration );
			}
		}

		public void InitAnimations()
		{
			KillTween();
			TemporalMarker.SetActive( BarrierType == BarrierType.TEMPORAL );
			Wall.transform.localScale = Vector3.one;
			m_state = BarrierAnimationState.ACTIVE;
		}

		private void KillTween()
		{
			if( m_switchTween != null )
				m_switchTween.Kill();

			m_switchTween = null;
		}
	}
}
