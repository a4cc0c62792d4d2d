// UnityEngine Screen, Input and Touch: plain stand-in for a fixed 1080x1920 portrait screen with no touches, mouse or keys.
namespace UnityEngine
{
	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	public enum ScreenOrientation { Portrait, AutoRotation }

	public sealed class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class Screen
	{
		/// <summary>
		/// Fixed size here, where Unity reports the real screen or window size in pixels.
		/// </summary>
		public static int width { get { return 1080; } }
		public static int height { get { return 1920; } }
		public static Resolution currentResolution { get { return new Resolution { width = width, height = height }; } }
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
	}

	public enum TouchPhase { Began, Moved, Stationary }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum KeyCode { Escape = 27 }

	public static class Input
	{
		static readonly Touch[] noTouches = new Touch[0];
		/// <summary>
		/// No touch, click or key ever arrives in this stub, unlike Unity, which reports the
		/// device's real input.
		/// </summary>
		public static int touchCount { get { return noTouches.Length; } }
		public static Touch GetTouch(int index) { return noTouches[index]; }
		public static Vector3 mousePosition { get { return Vector3.zero; } }
		public static bool GetMouseButton(int button) { return false; }
		public static bool GetMouseButtonDown(int button) { return false; }
		public static bool GetMouseButtonUp(int button) { return false; }
		public static bool GetKeyDown(KeyCode key) { return false; }
	}
}
