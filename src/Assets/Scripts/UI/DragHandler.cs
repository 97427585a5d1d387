/*
 * Lets a UI card be dragged with the pointer and dropped onto a physics collider, then sends it
 * back to its start unless the drop is accepted. Awake records the start position and rotation.
 * The drag callbacks pulse the frame, follow the pointer, and on release ask the object under the
 * pointer to handle the card through SendMessageUpwards. The return paths, ResetPosition and the
 * end of Appear's slide, finish in ResetDragHandler, which stops the drag tweens and makes the
 * card draggable again. Dragging is ignored while Dragable is false or the cooldown overlay is
 * showing.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using DG.Tweening;
using LORVIVIOLib;
using UnityEngine.EventSystems;

namespace TorvaTec.UI
{
    public class DragHandler : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public bool Dragable { get; set; }
        /// <summary>
        /// A drop receiver can set this during the synchronous OnDroppedTrigger call to keep the
        /// card from being sent back; ResetDragHandler clears it.
        /// </summary>
        public bool MessageDelivered { get; set; }

        private const float ROTATION_DURATION = 0.5f;
        private readonly Vector3 m_endRotation = new Vector3(0, 0, 0);
        /// <summary>
        /// Where Appear places the card before it slides home, mirrored for left-handed players.
        /// </summary>
        private readonly Vector3 m_cardPositionOffsetLeftHanded = new Vector3(500, 0, -750);
        private readonly Vector3 m_cardPositionOffsetRightHanded = new Vector3(-500, 0, -750);

        private Vector3 m_startPosition;
        private Vector3 m_startRotation;
        private Transform m_frame;
        private Camera m_camera;
        private GameObject m_overlay;

        public void Awake()
        {
            Dragable = true;
            m_camera = GameUI.Instance.UICamera;
            m_startRotation = transform.localEulerAngles;
            m_startPosition = transform.localPosition;
            // The frame is looked up under either of two child paths; with neither, the frame
            // effects are skipped.
            m_frame = (transform.FindChild("Frame")) ?? (transform.FindChild("RarityFrame/Frame"));
            var overlay = GetComponentInChildren<CoolDownOverlay>(true);
            
            if (overlay)
            {
                m_overlay = overlay.gameObject;
            }
        }

        public void OnBeginDrag(PointerEventData _eventData)
        {
            if (!Dragable || m_overlay && m_overlay.activeSelf)
            {
                return;
            }

            if (m_frame != null)
            {
                // Pulses endlessly between scales 1 and 1.25 until ResetDragHandler kills the
                // frame's tweens.
                m_frame.DOScale(new Vector3(1.25f, 1.25f, 1.25f), ROTATION_DURATION).SetLoops(-1, LoopType.Yoyo).SetId("scaleFrame");
            }

            if (Game.Instance.IsPlaying())
            {
                // Tagged with this component as id so ResetDragHandler can stop it with
                // DOTween.Kill(this).
                transform.DORotate(m_endRotation, ROTATION_DURATION, RotateMode.LocalAxisAdd).SetId(this);
            }
        }

        public void OnDrag(PointerEventData _eventData)
        {
            if (!Dragable || (m_overlay && m_overlay.activeSelf))
            {
                return;
            }

            var worldPoint = m_camera.ScreenToWorldPoint3D(_eventData.position);
            worldPoint.z = m_startPosition.z;
            // Pushes the point further along the line from the camera by GameUI's DragOffset.
            worldPoint += (worldPoint - m_camera.transform.position).normalized * GameUI.Instance.DragOffset;
            transform.position = worldPoint;
        } 
        
        public void OnEndDrag(PointerEventData _eventData)
        {
            if (!Dragable || (m_overlay && m_overlay.activeSelf))
            {
                return;
            }

            var ray = Camera.main.ScreenPointToRay(Input.mousePosition);

            RaycastHit hitInfo;
            if (Physics.Raycast(ray, out hitInfo))
            {
                // SendMessageUpwards finishes before the next line runs, so any change a receiver
                // makes to MessageDelivered is already visible there.
                hitInfo.transform.gameObject.SendMessageUpwards("OnDroppedTrigger", gameObject, SendMessageOptions.DontRequireReceiver);

                if (!MessageDelivered)
                {
                    ResetPosition();
                }
            }
            else
            {
                ResetPosition();
            }
        }

        public void ResetPosition(bool _animate = true)
        {
            if (_animate)
            {
                // The animated return takes 0.25 s and only then restores rotation, frame and drag
                // state.
                transform.DOLocalMove(m_startPosition, 0.25f).SetEase(Ease.OutCubic).OnComplete(ResetDragHandler);
            }
            else
            {
                transform.localPosition = m_startPosition;
                ResetDragHandler();
            }
        }

        public void PlayUseAnimation(System.Action _callback)
        {
            MasterAudio.PlaySoundAndForget("booster_apply");
            var canvasGroup = GetComponent<CanvasGroup>();
            var transform = GetComponent<Transform>();

            Sequence mySequence = DOTween.Sequence();
            // The card scales down from 1.5 and drops from 10 units higher to where it is; the
            // callback belongs to the whole sequence, which lasts as long as its one-second fade.
            mySequence.Append(transform.transform.DOScale(1.50f, 0.25f).From().SetEase(Ease.OutCubic)).Insert(0, transform.transform.DOMoveY(transform.transform.position.y + 10f, 0.45f).From().SetEase(Ease.InOutCubic)).OnComplete(() => { _callback(); });
            mySequence.Insert(0f, canvasGroup.DOFade(0.25f, 1));
        }

        public void Appear(int _index = 0)
        {
            ResetDragHandler();

            if (Game.Instance.Player.PersistentData.LeftHanded)
            {
                transform.localPosition = m_startPosition + m_cardPositionOffsetLeftHanded;
            }
            else
            {
                transform.localPosition = m_startPosition + m_cardPositionOffsetRightHanded;
            }

            var canvasGroup = GetComponent<CanvasGroup>();
            canvasGroup.alpha = 0;
            // Cards are staggered by index: for _index 2 the fade begins at 1.5 s and the slide at
            // 1.75 s, ending at 2.25 s.
            canvasGroup.DOFade(1, 0.25f).SetDelay(0.75f * _index);
            MasterAudio.PlaySoundAndForget("ui_booster_appear", 1, null, 0.75f * _index);

            // Set after ResetDragHandler so the card cannot be dragged until the slide's
            // OnComplete resets it again.
            Dragable = false;

            transform.DOLocalMove(m_startPosition, 0.5f).SetDelay(0.75f * _index + 0.25f).SetEase(Ease.OutBounce, 0.2f).OnComplete(ResetDragHandler);
        }

        private void OnEnable()
        {
            Dragable = true;
        }

        private void ResetDragHandler()
        {
            DOTween.Kill(this, false);
            if (m_frame != null)
            {
                m_frame.DOKill();
                m_frame.localScale = new Vector3(1, 1, 1);
            }
            transform.localEulerAngles = m_startRotation;
            MessageDelivered = false;
            Dragable = true;
        }
    }
}
