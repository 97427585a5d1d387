// Stand-in for Unity Analytics' UnityEngine.Analytics: custom events are logged and kept for tests to read.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
	public static class Analytics
	{
		// The events sent so far (name, copy of its data), cleared on Host.Reset.
		public static readonly List<KeyValuePair<string, Dictionary<string, object>>> SentEvents = new List<KeyValuePair<string, Dictionary<string, object>>>();

		static Analytics()
		{
			Host.Resetting += OnHostResetting;
		}

		#region public methods
		public static void CustomEvent(string _customEventName, IDictionary<string, object> _eventData)
		{
			Dictionary<string, object> data = _eventData != null ? new Dictionary<string, object>(_eventData) : new Dictionary<string, object>();
			SentEvents.Add(new KeyValuePair<string, Dictionary<string, object>>(_customEventName, data));
			Debug.Log("Analytics: " + _customEventName + " {" + string.Join(", ", data.Select(_pair => _pair.Key + "=" + _pair.Value)) + "}");
		}
		#endregion

		#region private methods
		private static void OnHostResetting()
		{
			SentEvents.Clear();
		}
		#endregion
	}
}
