/*
 * Drives a set of selectable slots, each with a button, lock overlay, marker and icon held in
 * parallel arrays indexed by slot. Button presses arrive as the slot number in text. They mark
 * unlocked slots and pass the index and lock position to ButtonCallback. Locks are removed with a
 * shake followed by a fade.
 */
using DarkTonic.MasterAudio;
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace TorvaTec.UI
{
    public class GalaxySelectionItem : MonoBehaviour
    {
        public Button[] Buttons;
        public GameObject[] Lock;
        public GameObject[] Marker;
        public Image[] Icon;

        public Action<int,Vector3> ButtonCallback { get; set; }

        public int Id { get; set; }

        public void ActivateLock(int _index, bool _activate)
        {
            Lock[_index].SetActive(_activate);
        }

        /// <summary>
        /// Returns false without animating when the lock is already hidden, so callers can tell
        /// whether an unlock animation starts after _delay.
        /// </summary>
        public bool AnimateUnlocking(int _index, float _delay)
        {
            if (!Lock[_index].activeSelf)
            {
                return false;
            }

            Lock[_index].transform.DOShakePosition(1, 10, 25, 90, false).SetDelay(_delay).OnComplete(() =>
            {
                FadeOutLock(_index);
            });

            return true;
        }

        private void FadeOutLock(int _index)
        {
            MasterAudio.PlaySoundAndForget("planet_unlock");

            // Alpha is restored to 1 after hiding so the lock is opaque if it is activated again.
            Lock[_index].GetComponent<CanvasGroup>().DOFade(0f, 0.5f).OnComplete(() =>
            {
                Lock[_index].SetActive(false);
                Lock[_index].GetComponent<CanvasGroup>().alpha = 1;
            });
        }

        public void ActivateMarker(int _index, bool _activate)
        {
            // Clearing every marker first leaves at most one shown.
            DeactivateAllMarkers();
            Marker[_index].SetActive(_activate);
        }

        public void DeactivateAllMarkers()
        {
            foreach (var marker in Marker)
            {
                marker.SetActive(false);
            }
        }

        public void EnableButtons()
        {
            foreach(var button in Buttons)
            {
                button.enabled = true;
            }
        }

        public void DisableButtons()
        {
            foreach (var button in Buttons)
            {
                button.enabled = false;
            }
        }

        public void OnButtonPressed(string _buttonName)
        {
            // The argument must be the slot index as text, such as "3", and int.Parse throws on
            // anything else. Locked slots get no marker but still reach the callback.
            var id = int.Parse(_buttonName);

            if (!Lock[id].activeSelf)
            {
                ActivateMarker(id, true);
            }

            if (ButtonCallback != null)
            {
                ButtonCallback(id, Lock[id].transform.position);
            }
        }
    }
}
