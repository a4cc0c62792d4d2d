/*
 * Shows a single currency reward with a title and an OK button, and reports the OK click to
 * listeners. SetData stores the reward type, currency and amount, picks the currency icon and text
 * colour, and lays the icon and amount side by side. A click then hands those stored values, plus
 * the icon's world position, to OnGetVariousReward subscribers. HideOKButton shrinks the button
 * away and hides the reward panel.
 */
using UnityEngine;
using System;
using DG.Tweening;

public class RewardWindow : UIWindowBase
{
	#region Types
	public enum Types
	{
		FreeInApp,
		ConsumableInApp,
		RouletteCurrencyReward,
		CoinGhostNoAdReward,
		FacebookLoginBonus
	}
	#endregion

	#region Members
	[SerializeField]
	tk2dSprite backgroundSprite;
	[SerializeField]
	tk2dTextMesh messageText;
	[SerializeField]
	tk2dSprite unlockUnderlay;
	[SerializeField]
	tk2dSprite unlockSprite;
	[SerializeField]
	tk2dTextMesh unlockText;
	[SerializeField]
	tk2dSprite currencyUnderlay;
	[SerializeField]
	tk2dSprite currencySprite;
	[SerializeField]
	tk2dTextMesh currencyText;	
	[SerializeField]
	tk2dUIItem okButton;
	[SerializeField]
	tk2dTextMesh okButtonText;	

	/// <summary>
	/// SetData clears the unlockable slot and fills only the currency fields.
	/// </summary>
	Constants.Gameplay.UnlockableTypes? associatedUnlockable;
	Constants.Gameplay.CurrencyTypes? associatedCurrencyType;
	ScottGarland.BigInteger associatedCurrencyAmount;
	Types type;
	#endregion

	#region Events & handlers
	public event Action<Types, Vector3, Constants.Gameplay.CurrencyTypes, ScottGarland.BigInteger> OnGetVariousReward;
	void DispatchOnGetVariousReward()
	{
		if(OnGetVariousReward != null)
		{
			// Reads associatedCurrencyType.Value, so SetData has to run before the first click.
			OnGetVariousReward.Invoke(this.type, this.currencySprite.transform.position, this.associatedCurrencyType.Value, this.associatedCurrencyAmount);
		}
	}
	#endregion

	#region Public methods
	public void Init()
	{
		base.Init(0);

		this.okButton.OnClick += HandleOkButtonOnClick;
	}

	void HandleOkButtonOnClick()
	{
		DispatchOnGetVariousReward();
	}

	public void SetData(Types newType, string title, string okText, Constants.Gameplay.CurrencyTypes currencyType, ScottGarland.BigInteger currencyAmount)
	{
		this.type = newType;

		this.messageText.text = title;

		this.associatedUnlockable = null;
		this.associatedCurrencyType = currencyType;
		this.associatedCurrencyAmount = currencyAmount;

		// Resets the OK button from any shrink started by HideOKButton so it is visible and
		// clickable again.
		this.okButton.transform.DOKill(false);
		this.okButton.enabled = true;
		this.okButton.transform.localScale = new Vector3(1, 1, 1);
		this.okButtonText.text = okText;

		this.currencyUnderlay.gameObject.SetActive(true);

		// Coins get a yellow amount and diamonds and skulls a white one; any other currency keeps
		// the previous icon and colour.
		switch(this.associatedCurrencyType)
		{
			case Constants.Gameplay.CurrencyTypes.Coins:
				this.currencySprite.SetSprite(MainManager.Instance.UIAtlas, "coin");
				this.currencyText.color = new Color(248.0f/255.0f, 226.0f/255.0f, 68.0f/255.0f);
				break;

			case Constants.Gameplay.CurrencyTypes.Diamonds:
				this.currencySprite.SetSprite(MainManager.Instance.UIAtlas, "diamonds");
				this.currencyText.color = new Color(1, 1, 1);
				break;

			case Constants.Gameplay.CurrencyTypes.Skulls:
				this.currencySprite.SetSprite(MainManager.Instance.UIAtlas, "skulls");
				this.currencyText.color = new Color(1, 1, 1);
				break;
		}
		this.currencyUnderlay.transform.localPosition = new Vector3(0, -0.1f, this.currencyUnderlay.transform.localPosition.z);

		this.currencyText.text = MainManager.Instance.WrapBigInteger(currencyAmount);
		// The text starts half the icon's width right of centre, and the icon moves left by half
		// the text's estimated width: with an icon extent of 0.5 and a text extent of 1.2, the
		// text sits at x 0.5 and the icon at x -1.2.
		this.currencyText.transform.localPosition = new Vector3(this.currencySprite.GetBounds().extents.x, -0.05f, 0);
		this.currencySprite.transform.localPosition = new Vector3(-this.currencyText.GetEstimatedMeshBoundsForString(this.currencyText.text).extents.x, this.currencySprite.transform.localPosition.y, this.currencySprite.transform.localPosition.z);

		this.unlockUnderlay.gameObject.SetActive(false);
	}

	public void HideOKButton()
	{
		this.okButton.transform.DOKill(false);
		// Clicks stop at once while the button shrinks over 0.1 s, with time scale ignored.
		this.okButton.enabled = false;
		this.okButton.transform.DOScale(new Vector3(0, 0, 1), 0.1f).SetEase(Ease.InOutQuad).SetUpdate(UpdateType.Normal, true);

		if(this.associatedUnlockable != null)
		{
			this.unlockUnderlay.gameObject.SetActive(false);
		}

		if(this.associatedCurrencyType != null)
		{
			this.currencyUnderlay.gameObject.SetActive(false);
		}
	}

	public override void ShowContainer()
	{
		base.ShowContainer();

		// Pins the container vertically at y 0 after the base class has shown it.
		this._container.localPosition = new Vector3(this._container.localPosition.x, 0, this._container.localPosition.z);
	}
	#endregion
}
