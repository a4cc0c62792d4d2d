/*
 * Shows one artefact as a list row and raises its buy click as an event carrying the artefact's
 * data. Init binds the data, icon, texts and click hook, and must run before SetData. SetData
 * fills in the level, puts a live figure into the description when a callback is set, and lays out
 * either the skulls price or the max label. The two callbacks are set from outside. If both are
 * set, only the treasures one is used.
 */
using System;
using DG.Tweening;
using ScottGarland;
using UnityEngine;

// One artefact row: icon, name, what it does at its level and the skulls price of the next level.
public class ArtefactItem : MonoBehaviour
{
	[SerializeField] private tk2dSprite backgroundSprite;
	[SerializeField] private tk2dSprite iconSprite;
	[SerializeField] private tk2dTextMesh nameText;
	[SerializeField] private tk2dTextMesh descriptionText;
	[SerializeField] private tk2dTextMesh levelText;
	[SerializeField] private tk2dUIItem buyButton;
	[SerializeField] private tk2dSprite buyButtonSprite;
	[SerializeField] private tk2dSprite priceSprite;
	[SerializeField] private tk2dTextMesh priceText;

	/// <summary>
	/// Set by Init. SetData and the click dispatch both read it, so neither works before Init.
	/// </summary>
	private ArtefactData data;
	private Func<int> getMaxTreasuresCallback;
	private Func<int> getTotalPotionDurationCallback;

	public event Action<ArtefactData> OnBuyButtonClicked;

	private void DispatchOnBuyButtonClicked()
	{
		if (OnBuyButtonClicked != null)
		{
			OnBuyButtonClicked(data);
		}
	}

	public void Init(ArtefactData artefactData)
	{
		data = artefactData;
		iconSprite.SetSprite(MainManager.Instance.TropheysAtlas, data.SpriteID);
		nameText.text = data.NameData.GetName();
		descriptionText.text = data.NameData.GetDescription();
		buyButton.OnClick += DispatchOnBuyButtonClicked;
	}

	// The two artefacts whose text shows a live figure get it from the gameplay side.
	public void SetGetMaxTreasuresCallback(Func<int> callback)
	{
		getMaxTreasuresCallback = callback;
	}

	public void SetGetTotalPotionDurationCallback(Func<int> callback)
	{
		getTotalPotionDurationCallback = callback;
	}

	public void SetData(int level, BigInteger skulls)
	{
		levelText.text = level + "/" + data.TotalLevels;
		if (getMaxTreasuresCallback != null)
		{
			// The description is used as a format string, and the callback's number fills its {0}.
			descriptionText.text = string.Format(data.NameData.GetDescription(), getMaxTreasuresCallback());
		}
		else if (getTotalPotionDurationCallback != null)
		{
			descriptionText.text = string.Format(data.NameData.GetDescription(), getTotalPotionDurationCallback());
		}

		// At the last level the price is replaced by the max label and the button stays off.
		if (level >= data.TotalLevels)
		{
			buyButton.enabled = false;
			buyButtonSprite.SetSprite("btnUnavailable");
			priceSprite.gameObject.SetActive(false);
			priceText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgMAXLVL);
			// The price icon is hidden, so the label moves to x 0, centred where the icon and
			// price used to share the space.
			priceText.transform.localPosition = new Vector3(0f, priceText.transform.localPosition.y, priceText.transform.localPosition.z);
			return;
		}

		BigInteger price = data.UpgradePriceList[level];
		// The button is enabled only when skulls reach the price. An equal amount counts as
		// affordable.
		bool affordable = skulls >= price;
		buyButton.enabled = affordable;
		buyButtonSprite.SetSprite(affordable ? "btnGreen" : "btnUnavailable");
		priceSprite.gameObject.SetActive(true);
		priceText.text = MainManager.Instance.WrapBigInteger(price);
		// The price text is shifted right by half the icon's width, and the icon then sits left of
		// the text by half the text's width plus half its own. With half-widths of 0.2 for the
		// icon and 0.5 for the text, the text goes to 0.2 and the icon to 0.2 − 0.5 − 0.2 = −0.5.
		priceText.transform.localPosition = new Vector3(priceSprite.GetBounds().extents.x, priceText.transform.localPosition.y, priceText.transform.localPosition.z);
		priceSprite.transform.localPosition = new Vector3(priceText.transform.localPosition.x - priceText.GetEstimatedMeshBoundsForString(priceText.text).extents.x - priceSprite.GetBounds().extents.x, priceSprite.transform.localPosition.y, priceSprite.transform.localPosition.z);
	}

	public void PlayBuyFX()
	{
		// Completing a running punch first returns the icon to its end scale, so rapid buys cannot
		// leave it enlarged.
		DOTween.Complete(iconSprite.transform);
		iconSprite.transform.DOPunchScale(Vector3.one * 0.3f, 0.4f);
		MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.UpgradeBuy1);
	}

	public Vector3 GetBuyButtonLocalPosition()
	{
		return buyButton.transform.localPosition;
	}

	public float GetBuyButtonSpriteHeight()
	{
		return buyButtonSprite.GetBounds().size.y;
	}

	public Bounds GetBounds()
	{
		return backgroundSprite.GetBounds();
	}
}
