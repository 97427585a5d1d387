// Stand-in for EasyTouch's HedgehogTeam.EasyTouch: one gesture as the host raised it.
using UnityEngine;

namespace HedgehogTeam.EasyTouch
{
	public class Gesture
	{
		public int fingerIndex;
		public Vector2 position;
		public GameObject pickedObject;
		public GameObject pickedUIElement;
		public EasyTouch.SwipeDirection swipe;
		public float swipeLength;
		public float deltaPinch;

		public bool IsOverUIElement()
		{
			return pickedUIElement != null;
		}

		// The object whose collider a ray from Camera.main through the gesture's position hits first.
		public GameObject GetCurrentPickedObject(bool _isTwoFinger = false)
		{
			Camera camera = Camera.main;
			RaycastHit hit;
			if (camera == null || !Physics.Raycast(camera.ScreenPointToRay(position), out hit)) { return null; }
			return hit.collider.gameObject;
		}
	}
}
