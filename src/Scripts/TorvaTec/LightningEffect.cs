/*
 * Draws a single lightning bolt. ZapTarget stretches the bolt mesh from start to end, colours it
 * with the start player's colour and hides it after Duration seconds.
 */
using DG.Tweening;
using UnityEngine;

namespace TorvaTec
{
	public class LightningEffect : MonoBehaviour
	{
		#region ------------ Monobehaviour -------------

		public MeshRenderer Bolt;
		public float Duration = 0.25f;

		#endregion

		private Tween m_hideTween;

		public void ZapTarget( Vector3 _start, Vector3 _end, int _startColorId, int _endColorId )
		{
			Transform bolt = Bolt.transform;
			bolt.position = _start;
			bolt.LookAt( _end );
			// Stretched along its forward axis by the distance, so a 4-unit gap gives a z scale of
			// 4.
			bolt.localScale = new Vector3( 1f, 1f, Vector3.Distance( _start, _end ) );

			Bolt.material.color = GraphicManager.Instance.PlayerColors[ _startColorId ];
			Bolt.gameObject.SetActive( true );

			if( m_hideTween != null )
				m_hideTween.Kill();

			m_hideTween = DOVirtual.DelayedCall( Duration, Hide );
		}

		private void Hide()
		{
			m_hideTween = null;
			Bolt.gameObject.SetActive( false );
		}

		private void Awake()
		{
			Bolt.gameObject.SetActive( false );
		}
	}
}
