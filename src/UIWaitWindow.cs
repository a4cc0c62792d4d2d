/*
 * Shows a waiting message by passing its text to a scrolling text component.
 */
using UnityEngine;

public class UIWaitWindow : UIWindowBase
{
	[SerializeField]
	private ScrollWithText messageScroll;

	public void Init()
	{
		base.Init();
	}

	public void SetData(string messageString)
	{
		messageScroll.SetText(messageString);
	}
}
