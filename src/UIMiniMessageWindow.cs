/*
 * Shows a compact dialog with a message and a yes button, plus a no button when SetData gets a no
 * label. OnClose reports which button was pressed and the dialog type stored by the latest
 * SetData. Init must run first to attach the click handlers.
 */
using System;
using UnityEngine;
using DG.Tweening;

public class UIMiniMessageWindow : UIWindowBase
{
	[SerializeField]
	private tk2dUIItem yesButton;
	[SerializeField]
	private tk2dTextMesh yesText;
	[SerializeField]
	private tk2dUIItem noButton;
	[SerializeField]
	private tk2dTextMesh noText;
	[SerializeField]
	private tk2dTextMesh messageText;

	private Types type;
	private bool noButtonEnabled;

	public enum Types
	{
		EquipmentTutorA,
		EquipmentTutorB,
		EquipmentRefresh,
		Quit,
		Genuine,
		VariousWarnings,
		Reborn,
		RestorePurchases,
		ChangeLanguage,
	}

	public event Action<Types, bool> OnClose;
	private void DispatchOnClose(Types type, bool accepted)
	{
		if(OnClose != null)
			OnClose(type, accepted);
	}

	public void Init()
	{
		base.Init();

		// The handlers read the type field when clicked, so a later SetData changes what they
		// report.
		yesButton.OnClick += () => 
		{
			DispatchOnClose(type, true);
		};
		noButton.OnClick += () => 
		{
			DispatchOnClose(type, false);
		};
	}

	public void SetData(Types newType, string messageString, string yesString, string noString = null)
	{
		type = newType;
		messageText.text = messageString;
		yesText.text = yesString;

		// A null noString hides the no button and centres yes at x 0. Otherwise yes moves to x
		// 1.75 beside it.
		if(noString != null)
		{
            yesButton.transform.localPosition = new Vector3(1.75f, yesButton.transform.localPosition.y, yesButton.transform.localPosition.z);
            noButton.gameObject.SetActive(true);
			noText.text = noString;
        }
        else
        {
            yesButton.transform.localPosition = new Vector3(0f, yesButton.transform.localPosition.y, yesButton.transform.localPosition.z);
            noButton.gameObject.SetActive(false);
        }
	}
}
