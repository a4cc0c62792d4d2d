// VoxelBusters.NativePlugins native UI alert dialogs: plain stand-in; a dialog is answered at once with the first button the caller offered.
using System;

namespace VoxelBusters.NativePlugins
{
	public class UI
	{
		public void ShowAlertDialogWithSingleButton(string title, string message, string button, Action<string> onCompletion)
		{
			onCompletion(button);
		}

		public void ShowAlertDialogWithMultipleButtons(string title, string message, string[] buttons, Action<string> onCompletion)
		{
			onCompletion(buttons[0]);
		}
	}
}
