// Stand-in for Unity's UnityEngine engine: frame time, advanced by Host.Frame.
namespace UnityEngine
{
	public static class Time
	{
		public static float timeScale = 1f;

		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float time { get; private set; }
		public static float unscaledTime { get; private set; }
		public static int frameCount { get; private set; }

		internal static void Advance(float _deltaTime)
		{
			unscaledDeltaTime = _deltaTime;
			// Not capped here; Unity limits deltaTime to Time.maximumDeltaTime.
			deltaTime = _deltaTime * timeScale;
			time += deltaTime;
			unscaledTime += _deltaTime;
			frameCount++;
		}

		internal static void Reset()
		{
			timeScale = 1f;
			deltaTime = unscaledDeltaTime = time = unscaledTime = 0;
			frameCount = 0;
		}
	}
}
