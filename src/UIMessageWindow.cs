/*
 * Shows a modal dialog with a title, a message, an optional row of icons, an optional icon caption
 * and one or two buttons, and reports the button pressed through OnClose along with the dialog
 * type. Init wires the button handlers once. SetData then fills the window and works out the
 * vertical layout each time it is shown. HideYesAndNoButtons shrinks the buttons away, and the
 * next SetData restores them. The type and noButtonEnabled fields link these calls: SetData writes
 * them, and the click handlers and HideYesAndNoButtons read them later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;

public class UIMessageWindow : UIWindowBase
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
	private tk2dSprite noButtonSprite;
	[SerializeField]
	private tk2dTextMesh messageText;
	[SerializeField]
	private tk2dTextMesh titleText;
	[SerializeField]
	private tk2dSprite[] iconSpritesPool;
	[SerializeField]
	private tk2dTextMesh iconText;

	/// <summary>
	/// Read by the click handlers when a click happens, so OnClose reports the type from the latest
	/// SetData.
	/// </summary>
	private Types type;
	/// <summary>
	/// Set by SetData, so HideYesAndNoButtons animates the no button only when it is visible.
	/// </summary>
	private bool noButtonEnabled;

	public float IconVerticalOffset { get; private set; }

	public enum Types
	{
		CoinGhostVideoAdReward,
		RefillCooldownsTutor,
		RouletteRewardDaily,
		NotEnoughDiamondsRedirect,
		NotEnoughDiamonds,
		ShortMegaRewardBoost,
		InAppPurchased,
		RageMode,
		AutoTapWatchVideo,
		VariousWarnings,
		IngredientsWatchVideo,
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

		// Each call adds another pair of handlers.
		yesButton.OnClick += () => 
		{
			DispatchOnClose(type, true);
		};
		noButton.OnClick += () => 
		{
			DispatchOnClose(type, false);
		};
	}

	public void SetData(Types newType, string messageString, string titleString, List<Container2<tk2dSpriteCollectionData, string>> sprites, string yesString, string noString = null, TextData iconTextData = null)
	{
		type = newType;
		titleText.text = titleString;
		messageText.text = messageString;
		yesText.text = yesString;

		// With no sprites, this fixed height is still reserved in the layout. With sprites, it
		// becomes the height of the tallest shown icon.
		var iconsHeight = (sprites == null) ? 1.92f : 0f;
		// sprites.Count must not exceed iconSpritesPool.Length, because the positioning loop below
		// indexes the pool by sprite index. Unused pool slots are hidden.
		for(var a=0; a<iconSpritesPool.Length; a++)
		{
			if(sprites != null && a < sprites.Count)
			{
				iconSpritesPool[a].gameObject.SetActive(true);
				iconSpritesPool[a].SetSprite(sprites[a].ObjectA, sprites[a].ObjectB);

				if(iconsHeight < iconSpritesPool[a].GetBounds().size.y)
				{
					iconsHeight = iconSpritesPool[a].GetBounds().size.y;
				}
			}
			else
			{
				iconSpritesPool[a].gameObject.SetActive(false);
			}
		}

		// Stops any shrink tween left by HideYesAndNoButtons before scale and input are restored,
		// so a running tween cannot undo the reset.
		yesButton.transform.DOKill();
		yesButton.enabled = true;
		yesButton.transform.localScale = new Vector3(1f, 1f, 1f);
		noButton.transform.DOKill();
		noButton.enabled = true;
		noButton.transform.localScale = new Vector3(1f, 1f, 1f);
		if(noString != null)
		{
			noButtonEnabled = true;
			// With two buttons, yes moves right to x 1.75. A lone yes button is centred at x 0.
			yesButton.transform.localPosition = new Vector3(1.75f, yesButton.transform.localPosition.y, yesButton.transform.localPosition.z);
			noButton.gameObject.SetActive(true);
			noText.text = noString;
        }
        else
        {
			noButtonEnabled = false;
            yesButton.transform.localPosition = new Vector3(0f, yesButton.transform.localPosition.y, yesButton.transform.localPosition.z);
            noButton.gameObject.SetActive(false);
        }

		var titleOffsetY = titleText.transform.localPosition.y;
		var titleHeight = titleText.GetEstimatedMeshBoundsForString(titleText.text).size.y;

		var noButtonOffsetY = noButton.transform.localPosition.y;
		var noButtonExtentsY = noButtonSprite.GetBounds().extents.y;

		// Space left between the title's bottom and the no button's top edge once icons and
		// message are counted. The no button's position is used even when it is hidden. Example:
		// title y 4, height 1, no button y -3, extents 0.5, icons 2, message 1 gives 4-1+3-0.5-2-1
		// = 2.5.
		var freeHeight = titleOffsetY - titleHeight - noButtonOffsetY - noButtonExtentsY - iconsHeight - messageText.GetEstimatedMeshBoundsForString(messageText.text).size.y;

		// Puts the icon row's centre a third of freeHeight below the title. Continuing the
		// example: 4-1-2.5/3-2/2 ≈ 1.17.
		IconVerticalOffset = titleOffsetY - titleHeight - freeHeight / 3f - iconsHeight / 2f;

		if(sprites != null)
		{
			for(var a=0; a<sprites.Count; a++)
			{
				// Centres the icons on x 0 at a spacing of 3.5. For three sprites, x is -3.5, 0
				// and 3.5.
				iconSpritesPool[a].transform.localPosition = new Vector3((-((float)sprites.Count - 1f) / 2f + a) * 3.5f, IconVerticalOffset, -1f);
			}
		}

		if(iconTextData != null)
		{
			iconText.gameObject.SetActive(true);
			iconText.text = iconTextData.Text;
			iconText.color = iconTextData.Color;
			// The caption's position comes from the data, not from the layout above.
			iconText.transform.localPosition = iconTextData.Position;
        }
        else
        {
			iconText.gameObject.SetActive(false);
		}

		// Sets the message at the icons' bottom edge less another third of freeHeight and 0.05. In
		// the example, 1.17-1-0.83-0.05 ≈ -0.71.
		messageText.transform.localPosition = new Vector3(0f, IconVerticalOffset - iconsHeight / 2f - freeHeight / 3f - 0.05f,  messageText.transform.localPosition.z);
	}

	public Transform GetContainer()
	{
		return _container;
	}

	public void HideYesAndNoButtons()
	{
		yesButton.transform.DOKill();
		yesButton.enabled = false;
		// The second SetUpdate argument makes the 0.1 s shrink ignore Time.timeScale, so it still
		// runs while the game is paused.
		yesButton.transform.DOScale(new Vector3(0f, 0f, 1f), 0.1f).SetEase(Ease.InOutQuad).SetUpdate(UpdateType.Normal, true);

		if(noButtonEnabled)
		{
			noButton.transform.DOKill();
			noButton.enabled = false;
			noButton.transform.DOScale(new Vector3(0f, 0f, 1f), 0.1f).SetEase(Ease.InOutQuad).SetUpdate(UpdateType.Normal, true);
		}
	}
}
