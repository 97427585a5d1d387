/*
 * Places the main camera at a distance behind the world origin along its own view direction, then
 * shifts it by a local offset. Zoom eases that distance toward the CameraDistance target, and
 * Pinch or debug keys change the target. InitCamDistance and SetCurrentCamDistance set the target
 * and the eased value together, so later Zoom calls start without a jump. UpdatePosition instead
 * frames the playfield bounds. Start records the position that ResetCameraPosition restores.
 */
using System;
using DG.Tweening;
using UnityEngine;
using TorvaTec.UI;

namespace TorvaTec
{
    public class GameCamera : MonoBehaviour
    {
        /// <summary>
        /// Bounds for both the target distance in Pinch and the eased distance in Zoom.
        /// </summary>
        private const float CAMERA_DISTANCE_MAX = 120.0f;
        private const float CAMERA_DISTANCE_MIN = 25.0f;
        private const float SCROLL_SPEED = 30.0f;
        /// <summary>
        /// Fixed targets for the debug number keys 1 to 3 in Zoom.
        /// </summary>
        private const float ZOOM_STEP1_DISTANCE = 100f;
        private const float ZOOM_STEP2_DISTANCE = 50f;
        private const float ZOOM_STEP3_DISTANCE = 25f;

        
        /// <summary>
        /// Found once and cached; if no GameCamera is in the scene the lookup gives null and the
        /// search runs again on the next access.
        /// </summary>
        private static GameCamera m_instance;
        public static GameCamera Instance
        {
            get { return m_instance != null ? m_instance : (m_instance = FindObjectOfType<GameCamera>()); }
        }


        /// <summary>
        /// Applied with Translate in the camera's own space, so x and y move the camera along its
        /// local right and up after it is placed on the distance ray.
        /// </summary>
        public Vector3 Offset;

        public float PinchFactor = 0.25f;
        public float CameraDistance;
        public float CameraSmoothDuration = 0.25f;
        
        private Vector3 m_originalCamPosition;
        /// <summary>
        /// Eased distance actually used to place the camera; m_camVelocity is SmoothDamp's velocity
        /// state and must persist between Zoom calls.
        /// </summary>
        private float m_smoothCamDistance;
        private float m_camVelocity;
        /// <summary>
        /// Distance from the last InitCamDistance, restored by the debug Return key.
        /// </summary>
        private float m_levelDistance;


        /// <summary>
        /// Shakes this object's transform using GraphicManager's strength and vibrato, randomness
        /// 90 and no snapping, starting after _delay seconds.
        /// </summary>
        public void Shake(float _duration, float _delay)
        {
            transform.DOShakePosition(_duration, GraphicManager.Instance.ExplosionCameraShakeIntensity, 
					GraphicManager.Instance.ExplosionCameraShakeVibrato, 90.0f, false).SetDelay(_delay);
        }


        public void ResetCameraPosition()
        {
            Camera.main.transform.position = m_originalCamPosition;
        }

        /// <summary>
        /// Sets the target, eased and level distances to one value so Zoom has nothing to ease. For
        /// example, 60 with the camera facing straight down puts it at y = 60 before the offset.
        /// The value is not clamped here.
        /// </summary>
        public void InitCamDistance(float _camDistance)
        {
            CameraDistance = _camDistance;
            m_levelDistance = m_smoothCamDistance = CameraDistance;
            Camera.main.transform.position = -Camera.main.transform.forward * m_smoothCamDistance;
            Camera.main.transform.Translate(Offset);
        }


        /// <summary>
        /// The measured distance includes any offset already applied, so it can differ from the
        /// previous CameraDistance.
        /// </summary>
        public void SetCurrentCamDistance()
        {
            float camDistance = Vector3.Distance(Camera.main.transform.position, Vector3.zero);
            InitCamDistance(camDistance);
        }

        /// <summary>
        /// The camera is rewritten only while the eased distance still differs from the target by
        /// more than the tolerance, or when the offset changed, so a settled camera is left where
        /// it is.
        /// </summary>
        public void Zoom()
        {
            Vector3 newOffset = Offset;

			// In debug builds, arrows nudge the offset by 0.1 per call while held, and Return
			// clears the offset and restores the level distance.
			if (Debug.isDebugBuild)
			{
				if (Input.GetKeyUp(KeyCode.Keypad1) || Input.GetKeyUp(KeyCode.Alpha1))
				{
					CameraDistance = ZOOM_STEP1_DISTANCE;
				}
				
				if (Input.GetKeyUp(KeyCode.Keypad2) || Input.GetKeyUp(KeyCode.Alpha2))
				{
					CameraDistance = ZOOM_STEP2_DISTANCE;
				}
				
				if (Input.GetKeyUp(KeyCode.Keypad3) || Input.GetKeyUp(KeyCode.Alpha3))
				{
					CameraDistance = ZOOM_STEP3_DISTANCE;
				}
				
				if (Input.GetKeyUp(KeyCode.Return))
				{
					newOffset.Set(0.0f, 0.0f, 0.0f);
					CameraDistance = m_levelDistance;
				}
				
				if (Input.GetKey(KeyCode.LeftArrow))
				{
					newOffset.x -= 0.1f;
				}
				
				if (Input.GetKey(KeyCode.RightArrow))
				{
					newOffset.x += 0.1f;
				}
				
				if (Input.GetKey(KeyCode.UpArrow))
				{
					newOffset.y += 0.1f;
				}
				
				if (Input.GetKey(KeyCode.DownArrow))
				{
					newOffset.y -= 0.1f;
				}

				if (Input.GetKeyUp(KeyCode.Tab))
				{
					// Passes whether the current panel is visible (alpha above zero).
					GameUI.Instance.HideUI(GameUI.Instance.CurrentPanel.alpha > 0.0f);
				}
			}
					
			// use smooth damp to get more satisfying transitions
			m_smoothCamDistance = Mathf.SmoothDamp(m_smoothCamDistance, CameraDistance, ref m_camVelocity, CameraSmoothDuration);
			
			// limit to min and max values
			m_smoothCamDistance = Mathf.Clamp(m_smoothCamDistance, CAMERA_DISTANCE_MIN, CAMERA_DISTANCE_MAX);

			if ((System.Math.Abs(CameraDistance - m_smoothCamDistance) > LORVIVIOLib.utility.Math.TOLERANCE) || (newOffset != Offset))
			{
				Camera.main.transform.position = -Camera.main.transform.forward * m_smoothCamDistance;
                Offset = newOffset;
				Camera.main.transform.Translate(Offset);
			}
        }

        /// <summary>
        /// A positive delta zooms in. For example, delta 40 times 0.25 moves the target 10 units
        /// closer, clamped to 25 to 120.
        /// </summary>
        public void Pinch(float _deltaPinch)
        {
            CameraDistance -= _deltaPinch * PinchFactor;
            CameraDistance = Mathf.Clamp(CameraDistance, CAMERA_DISTANCE_MIN, CAMERA_DISTANCE_MAX);
        }


        /// <summary>
        /// Backs the camera off from the bounds centre so the larger horizontal extent spans the
        /// vertical field of view. For example, size 60 and fov 60° give 30 / tan 30° ≈ 52. Offset
        /// and the distance fields are not used or changed.
        /// </summary>
        public void UpdatePosition()
        {
            Bounds bounds = Game.Instance.Playfield.BoundingBox;

            float size = System.Math.Max(bounds.extents.x * 2.0f, bounds.extents.z * 2.0f);
            float distance = size * 0.5f / Mathf.Tan(Camera.main.fieldOfView * 0.5f * Mathf.Deg2Rad);
            Camera.main.transform.position = bounds.center - Camera.main.transform.forward * distance;
        }

        

        private void Update()
        {
			if (!Debug.isDebugBuild) { return; }
        }
        
        private void Start()
        {
            m_originalCamPosition = Camera.main.transform.position;
        }
    }

}
