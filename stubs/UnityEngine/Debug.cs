// Stand-in for Unity's UnityEngine engine: Debug log to standard output.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		/// <summary>
		/// Settable here and false until set, while Unity's isDebugBuild is read-only.
		/// </summary>
		public static bool isDebugBuild { get; set; }

		public static void Log(object _message) { Console.WriteLine(Text(_message)); }
		public static void LogWarning(object _message) { Console.WriteLine("Warning: " + Text(_message)); }
		public static void LogError(object _message) { Console.WriteLine("Error: " + Text(_message)); }
		public static void LogException(Exception _exception) { Console.WriteLine("Exception: " + _exception); }

		private static string Text(object _message) { return _message == null ? "Null" : _message.ToString(); }
	}
}
