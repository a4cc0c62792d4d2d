/*
 * Builds a vertically scrolling list of artefacts. Init sizes the panel to the camera rect and
 * creates one ArtefactItem per entry of MainManager's artefact data. The items are stacked
 * downward from below the instruction text and stored by artefact type. The scroll area, top mask
 * and hit collider are then sized to the space between that text and the camera's bottom, and the
 * skulls pad and a scaled underlay are placed. The other public methods adjust the skulls text,
 * scroll position and visible length after Init.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ScottGarland;

public class UIArtefactsSection : MonoBehaviour {

	#region Serialized variables

	[SerializeField]
	private tk2dUIItem closeButton;

	[SerializeField]
	private BoxCollider tapBlocker;

	[SerializeField]
	private tk2dUIScrollableArea artefactsScrollBar;

	[SerializeField]
	private Transform artefactsScrollBarContentContainer;

	[SerializeField]
	private tk2dTiledSprite background;

	[SerializeField]
	private UICurrencyPad skullsPad;

	[SerializeField]
	private ScrollWithText titleScroll;

	[SerializeField]
	private tk2dTextMesh titleAdditionalText;

	[SerializeField]
	private tk2dSprite topButtonsUnderlaySprite;

	#endregion

	#region Private variables

	/// <summary>
	/// The visible length computed in Init, kept so SetBannerHeight always subtracts from the
	/// original. For example, 12 minus a banner of 1.5 gives 10.5, and calling it again with 1.5
	/// still gives 10.5.
	/// </summary>
	private float defaultScrollbarVisibleArea;

	private bool enableBanner;

	#endregion

	#region Public variables

	public tk2dUIItem CloseButton {
		get {
			return closeButton;
		}
	}

	/// <summary>
	/// Filled in Init with the same keys as MainManager.Instance.ArtefactsDataDictionary. It is
	/// null until Init runs.
	/// </summary>
	public Dictionary<Constants.Gameplay.ArtefactTypes, ArtefactItem> ArtefactItemsDictionary { get; private set; }

	#endregion

	#region Events

	public delegate void OnNeedToUpdateCurrencyHandler(Constants.Gameplay.CurrencyTypes type, BigInteger currentCurrencyAmount, DateTime currencyUpdateDate);

	public event OnNeedToUpdateCurrencyHandler OnNeedToUpdateCurrency;

	#endregion

	#region Event dispatchers

	private void DispatchOnNeedToUpdateCurrency(Constants.Gameplay.CurrencyTypes type, BigInteger currentCurrencyAmount, DateTime currenctUpdateDate) {
		if (OnNeedToUpdateCurrency != null) {
			OnNeedToUpdateCurrency.Invoke(type, currentCurrencyAmount, currenctUpdateDate);
		}
	}

	#endregion

	#region Public functions

	public void Init() {
		this.transform.position = new Vector3(0f, 0f, this.transform.position.z);

		this.tapBlocker.size = new Vector3(MainManager.Instance.GlobalCameraRect.size.x, MainManager.Instance.GlobalCameraRect.size.y, this.tapBlocker.size.z);

		this.background.dimensions = new Vector2(
			Mathf.CeilToInt(MainManager.Instance.GlobalCameraRect.size.x * 100f),
			Mathf.CeilToInt(MainManager.Instance.GlobalCameraRect.size.y * 100f)
		);

		// Top-right corner, inset by the collider's half size plus the UI offset.
		this.CloseButton.transform.position = new Vector3(
			MainManager.Instance.GlobalCameraRect.xMax - this.CloseButton.GetComponent<Collider>().bounds.extents.x - Constants.UI.UIScreenOffset,
			MainManager.Instance.GlobalCameraRect.yMax - this.CloseButton.GetComponent<Collider>().bounds.extents.y - Constants.UI.UIScreenOffset,
			this.CloseButton.transform.position.z
		);

		// The ^C prefix is tk2d's inline color code. It applies only when inline styling is
		// enabled on the text mesh.
		titleAdditionalText.text = "^CFFCC00FF " + MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.ArtefactsInstructions);

		if (MainManager.Instance.isIPhoneX) {
			titleScroll.transform.position = new Vector3(0f, MainManager.Instance.GlobalCameraRect.yMax - MainManager.Instance.IPhoneXVerticalOffset - Constants.UI.UIScreenOffset, titleScroll.transform.position.z);
		}
		else {
			titleScroll.transform.position = new Vector3(
				0f,
				this.CloseButton.transform.position.y + titleScroll.GetMainScrollHeight() / 2f,
				titleScroll.transform.position.z
			);
		}

		titleScroll.SetText(MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.Artefacts));

		// Top edge of the list area: the bottom of the instruction text, lowered by the UI offset.
		float yMax = titleAdditionalText.transform.position.y - titleAdditionalText.GetEstimatedMeshBoundsForString(titleAdditionalText.text).size.y - Constants.UI.UIScreenOffset;

		int row = 0;
		ArtefactItemsDictionary = new Dictionary<Constants.Gameplay.ArtefactTypes, ArtefactItem>();

		//create all the artefacts
		foreach (var pair in MainManager.Instance.ArtefactsDataDictionary) {
			ArtefactItem newArtefact = Instantiate(MainManager.Instance.ArtefactItemPrefab).GetComponent<ArtefactItem>();

			//init and setup position
			newArtefact.Init(pair.Value);
			newArtefact.transform.SetParent(artefactsScrollBarContentContainer, false);

			// Each row's top edge sits n item heights below yMax. For example, with item height 2
			// and yMax 5, row 0 is centered at 4 and row 1 at 2.
			newArtefact.transform.localPosition = new Vector3(
				0f,
				yMax - newArtefact.GetBounds().extents.y - (row * newArtefact.GetBounds().size.y),
				newArtefact.transform.localPosition.z
			);

			ArtefactItemsDictionary.Add(pair.Key, newArtefact);

			row++;
		}

		//cut overflow of items
		tk2dUIMask topMask = this.artefactsScrollBar.transform.Find("Masks/TopMask").GetComponent<tk2dUIMask>();
		// The mask runs from the camera's top down to yMax, hiding items that scroll above the
		// list area.
		topMask.transform.localPosition = new Vector3(
			topMask.transform.localPosition.x,
			MainManager.Instance.GlobalCameraRect.yMax,
			topMask.transform.localPosition.z
		);
		topMask.size = new Vector2(
			MainManager.Instance.GlobalCameraRect.size.x,
			Mathf.Abs(topMask.transform.localPosition.y - yMax)
		);
		topMask.Build();

		//setup scroll size
		this.artefactsScrollBar.VisibleAreaLength = Mathf.Abs(yMax - MainManager.Instance.GlobalCameraRect.yMin);
		defaultScrollbarVisibleArea = this.artefactsScrollBar.VisibleAreaLength;
		// Every row is assumed to be as tall as the MirrorHorse item. That key must be present, or
		// the indexer throws.
		this.artefactsScrollBar.ContentLength = ArtefactItemsDictionary.Count * ArtefactItemsDictionary[Constants.Gameplay.ArtefactTypes.MirrorHorse].GetBounds().size.y;

		BoxCollider collider = this.artefactsScrollBar.GetComponent<Collider>() as BoxCollider;
		// The collider covers only the list area from yMin upward, so drags starting above it do
		// not scroll the list.
		collider.size = new Vector3(MainManager.Instance.GlobalCameraRect.size.x, this.artefactsScrollBar.VisibleAreaLength);
		collider.center = new Vector3(0f, MainManager.Instance.GlobalCameraRect.yMin + collider.size.y / 2f, 0f);

		//set skulls and server time
		skullsPad.transform.position = new Vector3(
			MainManager.Instance.GlobalCameraRect.xMin + skullsPad.GetBounds().extents.x + Constants.UI.UIScreenOffset,
			titleScroll.transform.position.y - skullsPad.GetBounds().extents.y,
			skullsPad.transform.position.z
		);

		//underlay position
		float xScale = Mathf.Clamp(MainManager.Instance.GlobalCameraRect.size.x / topButtonsUnderlaySprite.GetBounds().size.x, 1f, 3f);
		// The height to cover is from the camera top to the mask bottom plus 0.3. The x and y
		// ratios are each clamped to 1..3, and the larger is used so both directions are covered.
		float yScale = Mathf.Clamp((Mathf.Abs(MainManager.Instance.GlobalCameraRect.yMax - (topMask.transform.localPosition.y - topMask.size.y)) + 0.3f) / topButtonsUnderlaySprite.GetBounds().size.y, 1f, 3f);
		float finalScale = Mathf.Max(xScale, yScale);

		// The negative y scale flips the underlay vertically. It is then placed so its lower edge
		// sits 0.15 below the mask's bottom.
		this.topButtonsUnderlaySprite.scale = new Vector3(finalScale, -finalScale, 1f);
		this.topButtonsUnderlaySprite.transform.localPosition = new Vector3(
			0f,
			topMask.transform.localPosition.y - topMask.size.y + topButtonsUnderlaySprite.GetBounds().extents.y - 0.15f,
			this.topButtonsUnderlaySprite.transform.localPosition.z
		);
	}

	public void SetSkullsData(BigInteger skulls) {
		// The count is formatted by MainManager.WrapBigInteger before display.
		skullsPad.SetText(MainManager.Instance.WrapBigInteger(skulls));
	}

	public void ResetScrollBarPosition() {
		// A value of 0 returns the list to its start.
		this.artefactsScrollBar.Value = 0f;
	}

	public void SetBannerEnabled(bool isEnabled) {
		this.enableBanner = isEnabled;
	}

	public void SetBannerHeight(float newHeight) {
		// Shrinks the visible area by the banner height, always counted from the default stored in
		// Init.
		this.artefactsScrollBar.VisibleAreaLength = defaultScrollbarVisibleArea - newHeight;
	}

	#endregion
}
