/*
 * Shows a native alert through the NativePlugins UI binding and passes the pressed button's text
 * to the caller's callback.
 */
using System;
using UnityEngine;
using VoxelBusters.NativePlugins;

public class NativeUICustomWrapper : MonoBehaviour, INativeUIWrapper
{
    public void ShowNativeWindow(string title, string message, string[] buttons, Action<string> onClick)
    {
        // With two or more buttons the multi-button dialog is used; otherwise only buttons[0] is
        // passed, so an empty array throws here.
        if (buttons.Length > 1)
            NPBinding.UI.ShowAlertDialogWithMultipleButtons(title, message, buttons, choice => onClick(choice));
        else
            NPBinding.UI.ShowAlertDialogWithSingleButton(title, message, buttons[0], choice => onClick(choice));
    }
}
