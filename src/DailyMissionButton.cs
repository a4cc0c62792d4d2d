/*
 * Sets up one daily mission tile: its background, its reward or done display, its clickable state
 * and its day label, all from the values given to SetData. Clicks on the tk2d button are relayed
 * through OnMainButtonClick with the tile itself, so one handler can serve many tiles. While the
 * flare is visible, Update keeps rotating it. SetData can be called again on the same tile,
 * because every branch sets each piece it shows or hides.
 */
using System;
using UnityEngine;
using ScottGarland;
public class DailyMissionButton : MonoBehaviour
{

    #region Events

    /// <summary>
    /// Receives the tile that was clicked. It is a public field rather than an event, so outside
    /// code can also replace or clear it.
    /// </summary>
    public Action<DailyMissionButton> OnMainButtonClick;

    #endregion

    #region Fields

    [SerializeField] private tk2dSprite backgroundSprite;

    [SerializeField] private tk2dUIItem mainButton;

    [SerializeField] private tk2dSprite flareSprite;

    [SerializeField] private tk2dSprite doneSprite;

    [SerializeField] private tk2dTextMesh diamondsText;

    [SerializeField] private tk2dSprite diamondsSprite;

    [SerializeField] private GameObject ingredientsContainer;

    [SerializeField] private tk2dTextMesh skullText;

    [SerializeField] private tk2dSprite skullSprite;

    [SerializeField] private ScrollWithText descriptionScroll;

    #endregion

    #region UnityMethods

    void Start()
    {
        // Subscribed once here, while SetData and ActivateButton only toggle the button's enabled
        // flag, so repeated data updates never stack handlers.
        mainButton.OnClick += DispatchOnMainButtonClick;
    }

    #endregion

    #region Methods

    /// <summary>
    /// The sign of currentMissionDayCompareResult picks the state. Below zero shows the alternate
    /// background and the done mark with no rewards. Zero makes the tile clickable with the flare.
    /// Above zero shows the rewards but leaves the tile inert.
    /// </summary>
    public void SetData(int missionDay, int currentMissionDayCompareResult, BigInteger rewardDiamonds, bool rewardIngredients, BigInteger rewardSkulls)
    {
        if (currentMissionDayCompareResult < 0)
        {
            backgroundSprite.SetSprite("missionBgr2");
        }
        else
        {
            backgroundSprite.SetSprite("missionBgr");
        }

        mainButton.enabled = (currentMissionDayCompareResult == 0);
        flareSprite.gameObject.SetActive(currentMissionDayCompareResult == 0);

        if (currentMissionDayCompareResult < 0)
        {
            doneSprite.gameObject.SetActive(true);
            diamondsText.gameObject.SetActive(false);
            diamondsSprite.gameObject.SetActive(false);
            ingredientsContainer.gameObject.SetActive(false);
            skullText.gameObject.SetActive(false);
            skullSprite.gameObject.SetActive(false);
        }
        else
        {
            doneSprite.gameObject.SetActive(false);
            diamondsText.gameObject.SetActive(true);
            diamondsSprite.gameObject.SetActive(true);
            ingredientsContainer.gameObject.SetActive(rewardIngredients);
            skullText.gameObject.SetActive(rewardSkulls > 0);
            skullSprite.gameObject.SetActive(rewardSkulls > 0);
            diamondsText.text = MainManager.Instance.WrapBigInteger(rewardDiamonds);
            // With a second reward line (ingredients or skulls) the diamond line moves up to 0.25
            // and skulls sit at -0.35. Otherwise diamonds centre at -0.05.
            diamondsText.transform.localPosition = new Vector3(diamondsSprite.GetBounds().extents.x, (rewardIngredients || rewardSkulls > 0) ? 0.25f : -0.05f, diamondsText.transform.localPosition.z);
            // The icon goes left of the text. For example, icon half-width 0.2 puts the text at x
            // 0.2, and a text half-width 0.5 then puts the icon at 0.2-0.5-0.2 = -0.5, 0.05 above
            // the text line.
            diamondsSprite.transform.localPosition = new Vector3(diamondsText.transform.localPosition.x - diamondsText.GetEstimatedMeshBoundsForString(diamondsText.text).extents.x - diamondsSprite.GetBounds().extents.x, diamondsText.transform.localPosition.y + 0.05f, diamondsSprite.transform.localPosition.z);
            skullText.text = MainManager.Instance.WrapBigInteger(rewardSkulls);
            // Skull text is laid out even when hidden, using the same text-then-icon placement as
            // the diamonds.
            skullText.transform.localPosition = new Vector3(skullSprite.GetBounds().extents.x, (rewardIngredients || rewardSkulls > 0) ? -0.35f : -0.05f, skullText.transform.localPosition.z);
            skullSprite.transform.localPosition = new Vector3(skullText.transform.localPosition.x - skullText.GetEstimatedMeshBoundsForString(skullText.text).extents.x - skullSprite.GetBounds().extents.x, skullText.transform.localPosition.y + 0.05f, skullSprite.transform.localPosition.z);

        }

        // Day 7 and later use the "X plus" entry, days 1 to 6 use the plain day entry, and zero or
        // negative days hide the label.
        if (missionDay >= 7)
        {
            descriptionScroll.gameObject.SetActive(true);
            descriptionScroll.SetText(MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.DayXPlus, new string[] { missionDay.ToString() }));
        }
        else if (missionDay > 0)
        {
            descriptionScroll.gameObject.SetActive(true);
            descriptionScroll.SetText(MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.DayX, new string[] { missionDay.ToString() }));
        }
        else
        {
            descriptionScroll.gameObject.SetActive(false);
        }
    }

    private void DispatchOnMainButtonClick()
    {
        // No subscriber means the click is simply dropped.
        if (OnMainButtonClick != null)
        {
            OnMainButtonClick(this);
        }
    }

    private void Update()
    {
        if (flareSprite.isActiveAndEnabled)
        {
            // Unscaled time keeps the flare turning at 30 degrees per second clockwise even when
            // the game's time scale is zero.
            flareSprite.transform.Rotate(Vector3.forward, -30f * Time.unscaledDeltaTime);
        }
    }

    /// <summary>
    /// Overrides the enabled state chosen by SetData until SetData is called again.
    /// </summary>
    public void ActivateButton(bool activate)
    {
        mainButton.enabled = activate;
    }

    #endregion
}
