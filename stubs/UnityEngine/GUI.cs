// UnityEngine immediate-mode GUI and TextAnchor: plain stand-in; nothing is drawn and no button is ever pressed.
namespace UnityEngine
{
	public enum TextAnchor { UpperLeft, UpperCenter, MiddleLeft, MiddleCenter, MiddleRight, LowerCenter }

	public static class GUI
	{
		public static void Label(Rect position, string text) { }
		public static bool Button(Rect position, string text) { return false; }
	}
}
