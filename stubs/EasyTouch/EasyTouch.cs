// Stand-in for EasyTouch's HedgehogTeam.EasyTouch: static gesture events; the host raises the gestures.
using System.Collections.Generic;
using UnityEngine;

namespace HedgehogTeam.EasyTouch
{
	public class EasyTouch
	{
		/// <summary>
		/// The real enum also has UpLeft, UpRight, DownLeft, DownRight and Other; RaiseSwipeEnd
		/// files a diagonal swipe under its larger axis, and a tie goes horizontal.
		/// </summary>
		public enum SwipeDirection
		{
			None,
			Left,
			Right,
			Up,
			Down
		}

		public delegate void GestureHandler(Gesture _gesture);

		public static event GestureHandler On_TouchStart;
		public static event GestureHandler On_TouchDown;
		public static event GestureHandler On_TouchUp;
		/// <summary>
		/// Nothing here raises On_Cancel, so its handlers never run; the real event fires when a
		/// touch is cancelled.
		/// </summary>
		public static event GestureHandler On_Cancel;
		public static event GestureHandler On_SimpleTap;
		public static event GestureHandler On_LongTapStart;
		public static event GestureHandler On_LongTapEnd;
		public static event GestureHandler On_SwipeEnd;
		public static event GestureHandler On_Pinch;

		// The fingers touching now (between RaiseTouchStart and RaiseTouchUp), by index.
		private static readonly Dictionary<int, Gesture> s_fingers = new Dictionary<int, Gesture>();

		static EasyTouch()
		{
			Host.Resetting += Reset;
		}

		#region Queries

		public static bool IsFingerOverUIElement(int _fingerIndex)
		{
			Gesture finger;
			return s_fingers.TryGetValue(_fingerIndex, out finger) && finger.IsOverUIElement();
		}

		public static GameObject GetCurrentPickedObject(int _fingerIndex)
		{
			Gesture finger;
			return s_fingers.TryGetValue(_fingerIndex, out finger) ? finger.GetCurrentPickedObject() : null;
		}

		#endregion

		#region Host: raising gestures

		// _position: screen pixels; _uiElement: the UI element under the finger (null: none). Each finger
		// gesture also moves Input.mousePosition there, as a mouse driving the finger does.
		public static void RaiseTouchStart(int _fingerIndex, Vector2 _position, GameObject _uiElement = null)
		{
			Touch(On_TouchStart, _fingerIndex, _position, _uiElement);
		}

		/// <summary>
		/// Fires once per call; the real On_TouchDown fires every frame while the finger stays
		/// down.
		/// </summary>
		public static void RaiseTouchDown(int _fingerIndex, Vector2 _position, GameObject _uiElement = null)
		{
			Touch(On_TouchDown, _fingerIndex, _position, _uiElement);
		}

		public static void RaiseTouchUp(int _fingerIndex, Vector2 _position, GameObject _uiElement = null)
		{
			Touch(On_TouchUp, _fingerIndex, _position, _uiElement);
			s_fingers.Remove(_fingerIndex);
		}

		public static void RaiseSimpleTap(int _fingerIndex, Vector2 _position, GameObject _uiElement = null)
		{
			Raise(On_SimpleTap, Make(_fingerIndex, _position, _uiElement));
		}

		public static void RaiseLongTapStart(int _fingerIndex, Vector2 _position, GameObject _uiElement = null)
		{
			Raise(On_LongTapStart, Make(_fingerIndex, _position, _uiElement));
		}

		public static void RaiseLongTapEnd(int _fingerIndex, Vector2 _position, GameObject _uiElement = null)
		{
			Raise(On_LongTapEnd, Make(_fingerIndex, _position, _uiElement));
		}

		// A swipe from _start to _end: direction by the larger of the horizontal and vertical moves.
		public static void RaiseSwipeEnd(int _fingerIndex, Vector2 _start, Vector2 _end, GameObject _uiElement = null)
		{
			Gesture gesture = Make(_fingerIndex, _end, _uiElement);
			Vector2 delta = _end - _start;
			gesture.swipeLength = delta.magnitude;
			if (gesture.swipeLength <= 0) { gesture.swipe = SwipeDirection.None; }
			else if (Mathf.Abs(delta.x) >= Mathf.Abs(delta.y)) { gesture.swipe = delta.x > 0 ? SwipeDirection.Right : SwipeDirection.Left; }
			else { gesture.swipe = delta.y > 0 ? SwipeDirection.Up : SwipeDirection.Down; }
			Raise(On_SwipeEnd, gesture);
		}

		// _deltaPinch: change of the two fingers' distance in pixels (positive: apart).
		public static void RaisePinch(Vector2 _position, float _deltaPinch)
		{
			Gesture gesture = Make(0, _position, null);
			gesture.deltaPinch = _deltaPinch;
			Raise(On_Pinch, gesture);
		}

		#endregion

		// The finger's gesture, kept while it touches.
		private static void Touch(GestureHandler _handlers, int _fingerIndex, Vector2 _position, GameObject _uiElement)
		{
			Gesture gesture = Make(_fingerIndex, _position, _uiElement);
			s_fingers[_fingerIndex] = gesture;
			Raise(_handlers, gesture);
		}

		private static Gesture Make(int _fingerIndex, Vector2 _position, GameObject _uiElement)
		{
			Input.mousePosition = _position;
			Gesture gesture = new Gesture { fingerIndex = _fingerIndex, position = _position, pickedUIElement = _uiElement };
			gesture.pickedObject = gesture.GetCurrentPickedObject();
			return gesture;
		}

		private static void Raise(GestureHandler _handlers, Gesture _gesture)
		{
			if (_handlers != null) { _handlers(_gesture); }
		}

		private static void Reset()
		{
			On_TouchStart = null;
			On_TouchDown = null;
			On_TouchUp = null;
			On_Cancel = null;
			On_SimpleTap = null;
			On_LongTapStart = null;
			On_LongTapEnd = null;
			On_SwipeEnd = null;
			On_Pinch = null;
			s_fingers.Clear();
		}
	}
}
