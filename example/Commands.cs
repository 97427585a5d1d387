/*
 * Drives the game from text commands. Run splits a line into words and hands them to helpers that
 * turn each command into simulated input, then advance fixed frames through Host.Frame. Input goes
 * out twice: as UI pointer events, which Send passes up the hierarchy as
 * ExecuteEvents.ExecuteHierarchy does, and as EasyTouch events. Targets come from Find, a slash
 * path of names from the scene roots, or from Point, which takes an "X,Y" pair or a path. Bad
 * arguments throw CommandException, which Run prints and absorbs so the next line still runs.
 * Finished is the shared stop flag: once Quit sets it, Run and Frames do nothing until Reset
 * clears it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using HedgehogTeam.EasyTouch;
using SkywardRay.FileBrowser;
using TMPro;
using TorvaTec.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TorvaTec.Example
{
	// The typed commands, one a line: time runs only in frames of STEP seconds, input arrives as a finger
	// (EasyTouch gestures) on the world and as pointer events on the UI element a PATH names.
	public static class Commands
	{
		/// <summary>
		/// Each simulated frame advances exactly 1/30 s, so "wait 1" runs 30 frames and a long tap
		/// of LONG_TAP_TIME holds the press for 30 frames.
		/// </summary>
		public const float STEP = 1f / 30f;
		/// <summary>
		/// A drag moves in this many equal steps of one frame each, between its press frame and its
		/// release frame.
		/// </summary>
		public const int DRAG_FRAMES = 10;
		public const float LONG_TAP_TIME = 1f;
		public const float SWIPE_LENGTH = 400f;

		// true once the game quit (Application.Quit, `quit`, or the end of input)
		public static bool Finished { get; private set; }

		/// <summary>
		/// Clears only Finished, so commands and frames run again; nothing else is reset here.
		/// </summary>
		public static void Reset()
		{
			Finished = false;
		}

		// runs one command; false once the game has quit
		public static bool Run(string _line)
		{
			// A null separator array splits on any whitespace, and RemoveEmptyEntries drops runs
			// of spaces, so "tap  10   20" gives ["tap","10","20"].
			string[] args = _line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			// Blank lines and lines starting with "#" run nothing.
			if (Finished || args.Length == 0 || args[0].StartsWith("#"))
			{
				return !Finished;
			}
			// The arguments with their inner spacing kept, for set and choose, whose values may
			// hold spaces. For "set UI/Name  Jo Ann", rest is "UI/Name  Jo Ann" and set takes "Jo
			// Ann". It is null when the command has no arguments.
			string rest = args.Length > 1 ? _line.Trim().Substring(args[0].Length).Trim() : null;
			// Pads to three slots so a missing args[1] or args[2] reads as null instead of
			// throwing; the helpers then fail with a message.
			Array.Resize(ref args, Math.Max(args.Length, 3));
			try
			{
				switch (args[0])
				{
					// Seconds are rounded to whole frames: 0.5 / (1/30) gives 15 frames. A
					// negative time runs no frames.
					case "wait": Frames(Mathf.RoundToInt(Number(args[1]) / STEP)); break;
					case "click": Click(Find(args[1])); break;
					case "set": Set(Find(args[1]), rest.Substring(args[1].Length).Trim()); break;
					// "tap 10 20" becomes "10,20", so both "X Y" and "X,Y" work; a single word,
					// such as a path, passes unchanged.
					case "tap": Tap(args[2] != null ? args[1] + "," + args[2] : args[1]); break;
					case "drag": Drag(args[1], args[2]); break;
					case "longtap": LongTap(args[1]); break;
					// Fail never returns; its float type only lets the throw stand inside the
					// conditional expression.
					case "swipe": Swipe(args[1] == "left" ? -1f : args[1] == "right" ? 1f : Fail<float>("swipe left or right")); break;
					case "pinch": EasyTouch.RaisePinch(Center, Number(args[1])); Frames(1); break;
					case "key": Host.PressKey(Key(args[1])); Frames(2); break;
					case "choose": SkywardFileBrowser.Choose(rest); Frames(1); break;
					case "show": Console.Write(Show(args[1])); break;
					case "quit": Quit(); break;
					default: Fail<bool>("unknown command " + args[0]); break;
				}
			}
			catch (CommandException e)
			{
				// Argument errors print one "error:" line and end the command, but any input
				// already sent stays sent.
				Console.WriteLine("error: " + e.Message);
			}
			catch (Exception e)
			{
				// Any other exception is logged and the script goes on.
				Debug.LogException(e);
			}
			return !Finished;
		}

		// Application.Quit as the player leaves: OnApplicationQuit on every behaviour
		public static void Quit()
		{
			// Guarded so Host.Quit runs at most once, even though Program calls Quit again after
			// the input ends.
			if (!Finished)
			{
				Finished = true;
				Host.Quit();
			}
		}

		public static void Frames(int _count)
		{
			// Stops early once finished, so frames left after a quit are skipped.
			for (int i = 0; i < _count && !Finished; i++)
			{
				try
				{
					// An exception in one frame is logged and the next frame still runs.
					Host.Frame(STEP);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
				// Checked after each frame, so a quit requested during that frame ends the loop
				// before the next one.
				if (Host.QuitRequested)
				{
					Quit();
				}
			}
		}

		#region Input

		private static Vector2 Center
		{
			get { return new Vector2(Screen.width * 0.5f, Screen.height * 0.5f); }
		}

		// a tap on an active, interactable Button or Toggle
		private static void Click(GameObject _go)
		{
			// An object with no Selectable gives null, which is neither a Button nor a Toggle, so
			// it fails with a message.
			Selectable control = _go.GetComponent<Selectable>();
			if (!(control is Button || control is Toggle))
			{
				Fail<bool>(_go.name + " is no button or toggle");
			}
			// An inactive or non-interactable control only prints a note and returns, so the
			// script is not stopped.
			if (!control.isActiveAndEnabled || !control.IsInteractable())
			{
				Console.WriteLine("click: " + _go.name + " is not active and interactable");
				return;
			}
			Tap(ScreenPoint(_go), _go);
		}

		// a value typed or slid into a Slider, Toggle or InputField, with their events
		private static void Set(GameObject _go, string _value)
		{
			Selectable control = _go.GetComponent<Selectable>();
			// This check also covers objects that have no Selectable at all.
			if (control == null || !control.isActiveAndEnabled || !control.IsInteractable())
			{
				Console.WriteLine("set: " + _go.name + " is no active and interactable control");
				return;
			}
			if (control is Slider)
			{
				((Slider)control).value = Number(_value);
			}
			else if (control is Toggle)
			{
				// bool.TryParse ignores case, so "True" and "false" both work; other text fails.
				bool on;
				((Toggle)control).isOn = bool.TryParse(_value, out on) ? on : Fail<bool>("no true or false: " + _value);
			}
			else if (control is InputField)
			{
				// The text is set, then onEndEdit is invoked by hand, as if the player had
				// finished typing. Selectable types not listed get no value but still get the
				// frame.
				InputField field = (InputField)control;
				field.text = _value;
				field.onEndEdit.Invoke(field.text);
			}
			Frames(1);
		}

		// a short touch: the pointer press and click of the UI element under it, then EasyTouch's touch
		// and simple tap (which see UI and world alike)
		private static void Tap(Vector2 _position, GameObject _ui)
		{
			// Pointer down and the touch start, one frame, then up, click and touch up, the simple
			// tap, and one more frame. A null _ui (a screen point or a world object) sends no
			// pointer events, only EasyTouch ones.
			Press(_position, _ui);
			Frames(1);
			Release(_position, _ui);
			EasyTouch.RaiseSimpleTap(0, _position, _ui);
			Frames(1);
		}

		private static void Tap(string _at)
		{
			GameObject ui;
			Vector2 position = Point(_at, out ui);
			Tap(position, ui);
		}

		private static void LongTap(string _at)
		{
			GameObject ui;
			Vector2 position = Point(_at, out ui);
			Press(position, ui);
			// Holds the press LONG_TAP_TIME / STEP = 30 frames before the long tap starts.
			Frames(Mathf.RoundToInt(LONG_TAP_TIME / STEP));
			EasyTouch.RaiseLongTapStart(0, position, ui);
			Frames(1);
			Release(position, ui);
			EasyTouch.RaiseLongTapEnd(0, position, ui);
			Frames(1);
		}

		private static void Press(Vector2 _position, GameObject _ui)
		{
			Send<IPointerDownHandler>(_ui, Pointer(_ui, _position), (_h, _d) => _h.OnPointerDown(_d));
			EasyTouch.RaiseTouchStart(0, _position, _ui);
		}

		private static void Release(Vector2 _position, GameObject _ui)
		{
			Send<IPointerUpHandler>(_ui, Pointer(_ui, _position), (_h, _d) => _h.OnPointerUp(_d));
			// The click follows the up at the same point with no movement check, so every tap also
			// clicks.
			Send<IPointerClickHandler>(_ui, Pointer(_ui, _position), (_h, _d) => _h.OnPointerClick(_d));
			EasyTouch.RaiseTouchUp(0, _position, _ui);
		}

		// from a UI element: pointer and drag events to it; else a finger moving over the world
		private static void Drag(string _from, string _to)
		{
			GameObject ui;
			// Only the start point's UI target counts; the object at the end point is ignored.
			Vector2 from = Point(_from, out ui);
			Vector2 to = Point(_to, out _);
			PointerEventData data = Pointer(ui, from);
			Send<IPointerDownHandler>(ui, data, (_h, _d) => _h.OnPointerDown(_d));
			// A UI drag raises no EasyTouch touches, only pointer and drag handlers. A world drag
			// has a null ui, so Send does nothing and only EasyTouch sees it.
			if (ui == null)
			{
				EasyTouch.RaiseTouchStart(0, from);
			}
			Frames(1);
			Send<IBeginDragHandler>(ui, data, (_h, _d) => _h.OnBeginDrag(_d));
			for (int i = 1; i <= DRAG_FRAMES; i++)
			{
				// From (0,0) to (100,0) the steps land at x = 10, 20, … 100. Each delta is 10
				// because data.position starts at from.
				Vector2 position = Vector2.Lerp(from, to, (float)i / DRAG_FRAMES);
				data.delta = position - data.position;
				data.position = position;
				// Keeps Input.mousePosition in step for code that reads it during the drag.
				Input.mousePosition = position;
				Send<IDragHandler>(ui, data, (_h, _d) => _h.OnDrag(_d));
				if (ui == null)
				{
					EasyTouch.RaiseTouchDown(0, position);
				}
				Frames(1);
			}
			Send<IEndDragHandler>(ui, data, (_h, _d) => _h.OnEndDrag(_d));
			// Unlike Release, a drag ends with no pointer click.
			Send<IPointerUpHandler>(ui, data, (_h, _d) => _h.OnPointerUp(_d));
			if (ui == null)
			{
				EasyTouch.RaiseTouchUp(0, to);
			}
			Frames(1);
		}

		private static void Swipe(float _direction)
		{
			// The touch starts at the centre, then up and swipe end come together one frame later,
			// with no moves in between. "right" ends at the centre plus (400, 0).
			EasyTouch.RaiseTouchStart(0, Center);
			Frames(1);
			Vector2 end = Center + new Vector2(_direction * SWIPE_LENGTH, 0f);
			EasyTouch.RaiseTouchUp(0, end);
			EasyTouch.RaiseSwipeEnd(0, Center, end);
			Frames(1);
		}

		private static PointerEventData Pointer(GameObject _go, Vector2 _position)
		{
			// pointerPress and pointerDrag both name the target, so handlers see it as the pressed
			// and dragged object.
			return new PointerEventData { position = _position, pressPosition = _position, pointerPress = _go, pointerDrag = _go };
		}

		// the event goes to the handlers of the nearest object, from _go up, that has any active and enabled (as ExecuteEvents.ExecuteHierarchy)
		private static void Send<T>(GameObject _go, PointerEventData _data, Action<T, PointerEventData> _call) where T : class, IEventSystemHandler
		{
			// Walks from _go up through its parents; a null _go sends nothing.
			for (Transform t = _go == null ? null : _go.transform; t != null; t = t.parent)
			{
				T[] handlers = t.GetComponents<T>();
				if (handlers.Length == 0)
				{
					continue;
				}
				bool handled = false;
				foreach (T handler in handlers)
				{
					Behaviour behaviour = handler as Behaviour;
					// Handlers that are not Behaviours are always called. If every handler on an
					// object is disabled, the walk goes on to the parent.
					if (behaviour == null || behaviour.isActiveAndEnabled)
					{
						_call(handler, _data);
						handled = true;
					}
				}
				// Stops at the first object where a handler ran, so its parents don't receive the
				// event too.
				if (handled)
				{
					return;
				}
			}
		}

		#endregion

		#region Paths and points

		// PATH: the objects' names from a scene root, joined by '/'; NAME[i] is the i-th of the same name
		public static GameObject Find(string _path)
		{
			if (_path == null)
			{
				Fail<bool>("a PATH is missing");
			}
			Transform found = null;
			// Outer slashes are ignored, so "/Canvas/Menu/" finds the same object as
			// "Canvas/Menu".
			foreach (string part in _path.Trim('/').Split('/'))
			{
				string name = part;
				int index = 0;
				int bracket = part.LastIndexOf('[');
				// "Item[2]" gives name "Item" and index 2, the third match. A name that starts
				// with '[' or has no number in brackets is taken as it stands, with index 0.
				if (bracket > 0 && part.EndsWith("]") && int.TryParse(part.Substring(bracket + 1, part.Length - bracket - 2), out index))
				{
					name = part.Substring(0, bracket);
				}
				var candidates = new List<Transform>();
				// The first part is searched among the scene roots; each later part only among the
				// direct children of the previous match.
				if (found == null)
				{
					foreach (GameObject root in Host.SceneRoots())
					{
						candidates.Add(root.transform);
					}
				}
				else
				{
					foreach (Transform child in found)
					{
						candidates.Add(child);
					}
				}
				// An index past the matches, or a negative one, gives null, and the error names
				// the whole path.
				found = candidates.FindAll(_t => _t.name == name).ElementAtOrDefault(index);
				if (found == null)
				{
					Fail<bool>("no object " + _path);
				}
			}
			return found.gameObject;
		}

		// "X,Y" in screen pixels, or a PATH: a UI element (under GameUI; returned in _ui) or a world object
		private static Vector2 Point(string _at, out GameObject _ui)
		{
			_ui = null;
			if (_at == null)
			{
				Fail<bool>("a PATH or X,Y is missing");
			}
			string[] xy = _at.Split(',');
			// Needs exactly one comma and an invariant number before it, as in "10.5,20";
			// "10,5,20" is treated as a path.
			if (xy.Length == 2 && float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x))
			{
				return new Vector2(x, Number(xy[1]));
			}
			GameObject go = Find(_at);
			// Only path targets must be active; a screen point is not checked.
			if (!go.activeInHierarchy)
			{
				Fail<bool>(_at + " is not active");
			}
			// Only objects whose root has GameUI become UI targets; all others are reached through
			// EasyTouch alone.
			if (go.transform.root.GetComponent<GameUI>() != null)
			{
				_ui = go;
			}
			return ScreenPoint(go);
		}

		private static Vector2 ScreenPoint(GameObject _go)
		{
			// For UI, the world point of the rect's centre is used directly as screen pixels;
			// every other object is projected through Camera.main.
			RectTransform rect = _go.transform as RectTransform;
			if (rect != null && _go.transform.root.GetComponent<GameUI>() != null)
			{
				return rect.TransformPoint(rect.rect.center);
			}
			return Camera.main.WorldToScreenPoint(_go.transform.position);
		}

		private static float Number(string _text)
		{
			float number;
			// With the invariant culture, "0.5" parses on any locale and "0,5" fails.
			return float.TryParse(_text, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? number : Fail<float>("no number " + _text);
		}

		private static KeyCode Key(string _name)
		{
			KeyCode key;
			// Ignores case, so "space" gives KeyCode.Space; Enum.TryParse also accepts numeric
			// text.
			return Enum.TryParse(_name, true, out key) ? key : Fail<KeyCode>("no key " + _name);
		}

		private static T Fail<T>(string _message)
		{
			throw new CommandException(_message);
		}

		/// <summary>
		/// Private, so Run's catch can tell command errors apart from the game's own exceptions.
		/// </summary>
		private class CommandException : Exception
		{
			public CommandException(string _message) : base(_message) { }
		}

		#endregion

		#region Show

		// the active objects below _path (all scene roots if none) with their texts and control states
		public static string Show(string _path)
		{
			var text = new StringBuilder();
			// With no path, every scene root is printed; with a path, only that object, and Find
			// throws if it is missing.
			IEnumerable<GameObject> roots = _path == null ? Host.SceneRoots() : new[] { Find(_path) };
			foreach (GameObject root in roots)
			{
				// An inactive root takes one line, and its children are not listed.
				if (!root.activeInHierarchy)
				{
					text.AppendLine(root.name + " (inactive)");
					continue;
				}
				Show(root.transform, 0, text);
			}
			return text.ToString();
		}

		private static void Show(Transform _t, int _depth, StringBuilder _text)
		{
			_text.Append(' ', _depth * 2).Append(_t.name);
			TextMeshProUGUI label = _t.GetComponent<TextMeshProUGUI>();
			if (label != null && label.text.Length > 0)
			{
				// Newlines are escaped so that each object stays on one line.
				_text.Append(" \"").Append(label.text.Replace("\n", "\\n")).Append('"');
			}
			Selectable control = _t.GetComponent<Selectable>();
			if (control is Toggle)
			{
				_text.Append(((Toggle)control).isOn ? " [on]" : " [off]");
			}
			else if (control is Slider)
			{
				_text.Append(" [").Append(((Slider)control).value.ToString(CultureInfo.InvariantCulture)).Append(']');
			}
			else if (control is InputField)
			{
				_text.Append(" [\"").Append(((InputField)control).text).Append("\"]");
			}
			else if (control is Button)
			{
				_text.Append(" [button]");
			}
			if (control != null && (!control.IsInteractable() || !control.enabled))
			{
				_text.Append(" (not interactable)");
			}
			CanvasGroup group = _t.GetComponent<CanvasGroup>();
			// An alpha below 0.01 is flagged as transparent, but the subtree is still printed.
			if (group != null && group.alpha < 0.01f)
			{
				_text.Append(" (transparent)");
			}
			_text.AppendLine();
			foreach (Transform child in _t)
			{
				// Inactive children are left out entirely, while an inactive root still gets its
				// line.
				if (child.gameObject.activeSelf)
				{
					Show(child, _depth + 1, _text);
				}
			}
		}

		#endregion
	}
}
