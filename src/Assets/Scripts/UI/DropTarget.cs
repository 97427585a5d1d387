/*
 * Drop receiver that answers OnDroppedTrigger by sending the dropped card's DragHandler back to
 * its starting position.
 */
using UnityEngine;

namespace TorvaTec.UI
{
    public class DropTarget : MonoBehaviour
    {
        public void OnDroppedTrigger(GameObject _gameObject)
        {
            _gameObject.GetComponent<DragHandler>().ResetPosition();
        }
    }
}
