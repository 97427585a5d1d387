// Stand-in for Unity's UnityEngine engine: Application, Screen, SystemInfo and QualitySettings as host settings.
using System;
using System.IO;

namespace UnityEngine
{
	public enum DeviceType
	{
		Handheld,
		Desktop
	}

	public static class Application
	{
		public static string persistentDataPath { get; set; } = DefaultDataPath();
		public static string bundleIdentifier { get { return "com.lorvivio.torvatec"; } }

		internal static string DefaultDataPath() { return Path.Combine(Path.GetTempPath(), "TorvaTec"); }

		public static void Quit() { Host.QuitRequested = true; }

		/// <summary>
		/// Writes the same fixed image whatever is shown, where Unity captures the rendered frame.
		/// </summary>
		public static void CaptureScreenshot(string _filename)
		{
			File.WriteAllBytes(_filename, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg=="));
		}
	}

	public static class Screen
	{
		public static int width { get; set; } = 1080;
		public static int height { get; set; } = 1920;
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier { get { return "headless-device"; } }
		public static DeviceType deviceType { get { return DeviceType.Handheld; } }
	}

	public static class QualitySettings
	{
		public static int antiAliasing { get; set; }
	}
}
