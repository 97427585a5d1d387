/*
 * Tilts a UI root toward the mouse while the game is playing: the cursor position becomes a pitch
 * and yaw offset from the rotation captured in Start, and each frame the root eases toward that
 * target in local or world space.
 */
using UnityEngine;

namespace TorvaTec.UI
{
    public class TiltUI : MonoBehaviour
    {
        public float Amplitude = 10.0f;
        public float Smoothing = 1.0f;
        public bool RotateInWorldSpace;

        public RectTransform UIRoot;

        private Quaternion m_initialRotation;
        private Vector2 m_centerOffset;
        private Quaternion m_targetRotation;

        private void Start()
        {
            m_initialRotation = RotateInWorldSpace ? UIRoot.rotation : UIRoot.localRotation;
        }

        private void Update()
        {
            if ( !Game.Instance.IsPlaying() )
            {
                return;
            }

            UpdateTilt();
        }

        private void UpdateTilt()
        {
            m_centerOffset.x = Input.mousePosition.x / Screen.width;
            m_centerOffset.y = Input.mousePosition.y / Screen.height;
            // Maps each axis from 0..1 to -1..1, so the screen center gives no tilt and the right
            // edge gives x = 1, which is a yaw of -Amplitude.
            m_centerOffset = ( m_centerOffset - Vector2.one * 0.5f ) * 2.0f;

            m_targetRotation = m_initialRotation * Quaternion.Euler( m_centerOffset.y * Amplitude, -m_centerOffset.x * Amplitude, 0.0f );

            Quaternion rotation = Quaternion.Lerp( RotateInWorldSpace ? UIRoot.rotation : UIRoot.localRotation, m_targetRotation, Smoothing * Time.deltaTime );

            if ( RotateInWorldSpace )
            {
                UIRoot.rotation = rotation;
            }
            else
            {
                UIRoot.localRotation = rotation;
            }
        }
    }
}
