// UnityEngine.Time: plain stand-in; FrameLoop.Step advances it (scaled by timeScale, deltaTime capped at maximumDeltaTime).
namespace UnityEngine
{
	public class Time
	{
		internal static float levelLoadTime;

		public static float timeScale { get; set; } = 1f;
		public static float maximumDeltaTime { get; set; } = 1f / 3f;
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		/// <summary>
		/// Not smoothed, unlike Unity's.
		/// </summary>
		public static float smoothDeltaTime { get { return deltaTime; } }
		public static float unscaledTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		/// <summary>
		/// Fixed per frame, unlike Unity's live clock.
		/// </summary>
		public static float realtimeSinceStartup { get { return unscaledTime; } }
		public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }
		public static int frameCount { get; internal set; }
	}
}
