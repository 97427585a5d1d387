/*
 * Turns an explosion object on after a delay and off again after a duration, and shakes the camera
 * when one exists. It also fires lightning bolts between two cities through an indexed
 * LightningEffect array.
 */
using DG.Tweening;
using UnityEngine;

namespace TorvaTec
{
	public class ExplosionEffect : MonoBehaviour
	{
		#region ------------ Monobehaviour -------------

		public GameObject Explosion;
		public LightningEffect[] ExplosionLightnings;

		#endregion

		private Tween m_explosionTween;

		public void Init()
		{
			KillTween();
			Explosion.SetActive( false );
		}

		public void Explode( float _duration, float _delay )
		{
			KillTween();

			m_explosionTween = DOVirtual.DelayedCall( _delay, () =>
			{
				Explosion.SetActive( true );
				// The pending tween is replaced by the hide call, so KillTween cancels whichever
				// stage is still waiting.
				m_explosionTween = DOVirtual.DelayedCall( _duration, () => Explosion.SetActive( false ) );
			} );

			if( GameCamera.Instance != null )
				GameCamera.Instance.Shake( _duration, _delay );
		}

		public void ActivateLightning( int _index, City _from, City _to )
		{
			ExplosionLightnings[ _index ].ZapTarget( _from.Container.transform.position, _to.Container.transform.position, _from.Owner.Id, _to.Owner.Id );
		}

		private void KillTween()
		{
			if( m_explosionTween != null )
				m_explosionTween.Kill();

			m_explosionTween = null;
		}
	}
}
