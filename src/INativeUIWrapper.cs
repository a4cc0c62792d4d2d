/*
 * Contract for showing a native dialog whose onClick callback receives a button string.
 */
using System;

public interface INativeUIWrapper
{
	void ShowNativeWindow (string title, string message, string[] buttons, Action<string> onClick);
}
