/*
 * Draws an immediate-mode GUI dialog in place of a native alert. ShowNativeWindow only stores the
 * request, and OnGUI draws it every GUI pass until a button is clicked. Only one dialog is held at
 * a time.
 */
using System;
using UnityEngine;

public class NativeUIFakeWrapper : MonoBehaviour, INativeUIWrapper
{
    private Vector2 _currentScreenDimensions;
    private Boolean _showWindow;
    private String _title;
    private String _message;
    private String[] _buttons;
    private Action<String> _onClick;

    private void Awake()
    {
        // The screen size is captured once, so later resolution changes do not move the layout.
        _currentScreenDimensions = new Vector2(Screen.width, Screen.height);
    }

    public void ShowNativeWindow(String title, String message, String[] buttons, Action<String> onClick)
    {
        // A new call overwrites any pending dialog, and the earlier callback is dropped without
        // being invoked.
        _showWindow = true;
        _title = title;
        _message = message;
        _buttons = buttons;
        _onClick = onClick;
    }

    private void OnGUI()
    {
        if (_showWindow)
        {
            // The label is placed at a quarter of the screen width and height, half the screen
            // wide and a tenth of it tall.
            GUI.Label(new Rect(new Vector2(_currentScreenDimensions.x * 0.25f, _currentScreenDimensions.y * 0.25f), new Vector2(_currentScreenDimensions.x * 0.5f, _currentScreenDimensions.y * 0.1f)), _title + "\n" + _message);
            for (Int32 i = 0; i < _buttons.Length; ++i)
            {
                // Buttons are stacked from the vertical middle, each a tenth of the screen tall;
                // on a 1000-pixel-high screen, three buttons start at y = 500, 600 and 700.
                if (GUI.Button(new Rect(new Vector2(_currentScreenDimensions.x * 0.25f, _currentScreenDimensions.y * 0.5f + i * _currentScreenDimensions.y * 0.1f), new Vector2(_currentScreenDimensions.x * 0.5f, _currentScreenDimensions.y * 0.1f)), _buttons[i]))
                {
                    // The callback and label are copied and the state is cleared before the
                    // callback runs, so the callback can open a new dialog without having it
                    // wiped. The break is needed because _buttons is now null.
                    var callbackCopy = _onClick;
                    var buttonCopy = _buttons[i];
                    _showWindow = false;
                    _title = null;
                    _message = null;
                    _buttons = null;
                    _onClick = null;
                    callbackCopy(buttonCopy);
                    break;
                }
            }
        }
    }
}
