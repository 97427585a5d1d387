// Stand-in for Unity's UnityEngine engine: Debug log to standard output, forwarded to Application.logMessageReceived.
using System;

namespace UnityEngine
{
	public enum LogType
	{
		Error,
		Assert,
		Warning,
		Log,
		Exception
	}

	public static class Debug
	{
		public static bool isDebugBuild { get; set; }

		public static void Log(object _message) { Write(_message, LogType.Log, string.Empty); }
		public static void Log(object _message, Object _context) { Write(_message, LogType.Log, string.Empty); }
		public static void LogWarning(object _message) { Write(_message, LogType.Warning, string.Empty); }
		public static void LogError(object _message) { Write(_message, LogType.Error, string.Empty); }
		public static void LogError(object _message, Object _context) { Write(_message, LogType.Error, string.Empty); }
		public static void LogException(Exception _exception) { Write(_exception.GetType().Name + ": " + _exception.Message, LogType.Exception, _exception.StackTrace); }

		private static void Write(object _message, LogType _type, string _stackTrace)
		{
			string text = _message == null ? "Null" : _message.ToString();
			Console.WriteLine(_type == LogType.Log ? text : _type + ": " + text + (string.IsNullOrEmpty(_stackTrace) ? string.Empty : Environment.NewLine + _stackTrace));
			Application.RaiseLog(text, _stackTrace, _type);
		}
	}
}
