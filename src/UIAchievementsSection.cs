/*
 * Lays out a full-screen achievements panel sized to the global camera rect. It places the close
 * button, title, diamonds pad, an optional daily mission row and a scrollable column of
 * achievement rows built from the static achievements data, plus a mask and an underlay behind the
 * top buttons. Init must run first: it fills AchievementItemsDictionary and records the visible
 * scroll length that SetBannerHeight later subtracts from. Every row is positioned from
 * missionItem's local y, so the mission item is the anchor for the whole list.
 * SetMissionItemEnabled should precede SortAchievementItems, because sorting is what shifts rows
 * down to make room for the mission row.
 */
using System;
using System.Collections.Generic;
using Constants;
using UnityEngine;

public class UIAchievementsSection : MonoBehaviour
{
    #region SERIALIZABLE VARIABLES
    [SerializeField]
    private tk2dUIItem closeButton = null;
    [SerializeField]
    private BoxCollider tapBlocker = null;
    [SerializeField]
    private tk2dUIScrollableArea achievementsScrollBar = null;
    [SerializeField]
    private Transform achievementsScrollBarContentContainer = null;
    [SerializeField]
    private tk2dTiledSprite background = null;
    [SerializeField]
    private UICurrencyPad diamondsPad = null;
    [SerializeField]
    private DailyMissionAchievementItem missionItem = null;
    [SerializeField]
    private ScrollWithText titleScroll = null;
    [SerializeField]
    private tk2dSprite topButtonsUnderlaySprite = null;
    #endregion

    #region PUBLIC VARIABLES
    public tk2dUIItem CloseButton
    {
        get { return closeButton; }
    }
    /// <summary>
    /// Keyed by achievement type and filled only in Init, so it is null before Init runs;
    /// SaveXFairies never gets a key.
    /// </summary>
    public Dictionary<Constants.Gameplay.AchievementTypes, AchievementItem> AchievementItemsDictionary { get; private set; }
    public UICurrencyPad DiamondsPad
    {
        get { return diamondsPad; }
    }
    public DailyMissionAchievementItem MissionItem
    {
        get { return missionItem; }
    }
    #endregion

    #region PRIVATE VARIABLES  
    /// <summary>
    /// Decides whether sorted rows start one slot lower and whether the content length counts an
    /// extra row for the mission item.
    /// </summary>
    private bool missionItemIsEnabled = false;
    /// <summary>
    /// Baseline captured at the end of Init's layout; SetBannerHeight always subtracts from this
    /// value rather than from the current length, so repeated calls do not accumulate.
    /// </summary>
    private float defaultScrollbarVisibleArea = 0.0f;
    private bool enableBanner = false;
    #endregion

    #region PUBLIC METHODS
    public void Init()
    {
        transform.position = new Vector3(0, 0, transform.position.z);

        tapBlocker.size = new Vector3(MainManager.Instance.GlobalCameraRect.size.x, MainManager.Instance.GlobalCameraRect.size.y, tapBlocker.size.z);
        // Scales the camera rect by 100 and rounds up for the tiled sprite; for example, a width
        // of 10.245 units gives 1025.
        background.dimensions = new Vector2(Mathf.CeilToInt(MainManager.Instance.GlobalCameraRect.size.x * 100), Mathf.CeilToInt(MainManager.Instance.GlobalCameraRect.size.y * 100));

        var closeColliderBounds = CloseButton.GetComponent<Collider>().bounds;
        // Puts the button's center half its collider size plus UIScreenOffset inside the top-right
        // corner, so the collider's edges sit exactly UIScreenOffset from the screen edges.
        CloseButton.transform.position = new Vector3(MainManager.Instance.GlobalCameraRect.xMax - closeColliderBounds.extents.x - Constants.UI.UIScreenOffset,
            MainManager.Instance.GlobalCameraRect.yMax - closeColliderBounds.extents.y - Constants.UI.UIScreenOffset,
            CloseButton.transform.position.z);

        // On iPhone X the title is anchored below the top edge by IPhoneXVerticalOffset; otherwise
        // its center sits half its main scroll height above the close button's y.
        if (MainManager.Instance.isIPhoneX)
        {
            titleScroll.transform.position = new Vector3(0, MainManager.Instance.GlobalCameraRect.yMax - MainManager.Instance.IPhoneXVerticalOffset - Constants.UI.UIScreenOffset, titleScroll.transform.position.z);
        }
        else
        {
            titleScroll.transform.position = new Vector3(0,
        CloseButton.transform.position.y + titleScroll.GetMainScrollHeight() * 0.5f,
        titleScroll.transform.position.z);
        }


        titleScroll.SetText(MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.Achievements));

        // Runs before any GetBounds call on the mission item, since its bounds feed every position
        // below.
        missionItem.Init();


        // Places the mission item so its top edge sits UIScreenOffset below the title (iPhone X)
        // or below the close button's collider.
        if (MainManager.Instance.isIPhoneX)
        {
            missionItem.transform.localPosition = new Vector3(0,
            titleScroll.transform.localPosition.y - titleScroll.GetTotalHeight() - Constants.UI.UIScreenOffset - missionItem.GetBounds().extents.y,
            missionItem.transform.localPosition.z);
        }
        else
        {
            missionItem.transform.localPosition = new Vector3(0,
            CloseButton.transform.localPosition.y - closeColliderBounds.extents.y - Constants.UI.UIScreenOffset - missionItem.GetBounds().extents.y,
            missionItem.transform.localPosition.z);
        }

        // Starts hidden; SetMissionItemEnabled is the only shown way to reveal it.
        missionItem.gameObject.SetActive(false);

        // The row index starts at 0, so the first row takes the mission item's own y while the
        // mission item is hidden.
        int achievementItemCounter = 0;
        AchievementItemsDictionary = new Dictionary<Gameplay.AchievementTypes, AchievementItem>();
        foreach (var item in MainManager.Instance.DynamicBalanceData.StaticAchievementsDataDictionary)
        {
            if (item.Key == Gameplay.AchievementTypes.SaveXFairies)
            {
                continue;
            }

            var currentInstance = GameObject.Instantiate(MainManager.Instance.AchievementItemPrefab);
            var currentAchievementItem = currentInstance.GetComponent<AchievementItem>();
            currentAchievementItem.Init(item.Key);

            // With worldPositionStays false the row keeps its local values, so the position set
            // next is relative to the content container.
            currentAchievementItem.transform.SetParent(achievementsScrollBarContentContainer, false);
            // Rows stack downward one row height apart; with a row height of 1.5, the third row
            // (counter 2) sits 3 units below the mission item's y.
            currentAchievementItem.transform.localPosition = new Vector3(0,
             missionItem.transform.localPosition.y - achievementItemCounter * currentAchievementItem.GetBounds().size.y,
             currentAchievementItem.transform.localPosition.z);

            AchievementItemsDictionary.Add(item.Key, currentAchievementItem);

            achievementItemCounter++;
        }

        var topMask = achievementsScrollBar.transform.Find("Masks/TopMask").GetComponent<tk2dUIMask>();
        // The top mask starts at the top of the screen and reaches down to the line just under the
        // title or close button, covering rows that scroll above that line.
        topMask.transform.localPosition = new Vector3(topMask.transform.localPosition.x, MainManager.Instance.GlobalCameraRect.yMax, topMask.transform.localPosition.z);

        if (MainManager.Instance.isIPhoneX)
        {
            topMask.size = new Vector2(MainManager.Instance.GlobalCameraRect.size.x, Mathf.Abs(topMask.transform.localPosition.y
            - (titleScroll.transform.localPosition.y - titleScroll.GetTotalHeight() - Constants.UI.UIScreenOffset)));
        }
        else
        {
            topMask.size = new Vector2(MainManager.Instance.GlobalCameraRect.size.x, Mathf.Abs(topMask.transform.localPosition.y
            - (CloseButton.transform.localPosition.y - closeColliderBounds.extents.y - Constants.UI.UIScreenOffset)));
        }

        topMask.Build();

        // The visible scroll length runs from that same line down to the bottom of the camera
        // rect.
        if (MainManager.Instance.isIPhoneX)
        {
            achievementsScrollBar.VisibleAreaLength = Mathf.Abs(titleScroll.transform.localPosition.y
            - titleScroll.GetTotalHeight() - Constants.UI.UIScreenOffset - MainManager.Instance.GlobalCameraRect.yMin);
        }
        else
        {
            achievementsScrollBar.VisibleAreaLength = Mathf.Abs(CloseButton.transform.localPosition.y
            - closeColliderBounds.extents.y - Constants.UI.UIScreenOffset - MainManager.Instance.GlobalCameraRect.yMin);
        }

        defaultScrollbarVisibleArea = achievementsScrollBar.VisibleAreaLength;

        // Uses the mission item's height as the height of every row; the mission row itself is not
        // counted here because it is hidden.
        achievementsScrollBar.ContentLength = AchievementItemsDictionary.Count * missionItem.GetBounds().size.y;
        var scrollColiderSize = achievementsScrollBar.GetComponent<Collider>() as BoxCollider;
        scrollColiderSize.size = new Vector3(MainManager.Instance.GlobalCameraRect.size.x, achievementsScrollBar.VisibleAreaLength);
        // Centering the collider half its height above yMin puts its bottom edge on the screen
        // bottom, so it covers exactly the visible scroll area.
        scrollColiderSize.center = new Vector3(0, MainManager.Instance.GlobalCameraRect.yMin + scrollColiderSize.size.y / 2, 0);

        // The pad's left edge sits UIScreenOffset inside the left border, and its top edge is
        // level with the title's y.
        diamondsPad.transform.position = new Vector3(MainManager.Instance.GlobalCameraRect.xMin + diamondsPad.GetBounds().extents.x + Constants.UI.UIScreenOffset, titleScroll.transform.position.y - diamondsPad.GetBounds().extents.y,
            diamondsPad.transform.position.z);


        // Width factor needed for the underlay to span the screen, kept between 1 and 3.
        var underlayScaleX = Mathf.Clamp(
            MainManager.Instance.GlobalCameraRect.size.x / this.topButtonsUnderlaySprite.GetBounds().size.x,
    1f, 3f);

        // Height factor covering the span from the screen top to the mask's bottom plus 0.3; with
        // yMax 5, a mask height of 2 and a sprite height of 1, this gives 2.3.
        var underlayScaleY = Mathf.Clamp(
            (Mathf.Abs(MainManager.Instance.GlobalCameraRect.yMax - (topMask.transform.localPosition.y - topMask.size.y)) + 0.3f) / this.topButtonsUnderlaySprite.GetBounds().size.y,
    1f, 3f);

        // The larger factor is applied uniformly so the underlay covers both spans, and the
        // negative y scale flips it vertically.
        var scale = Mathf.Max(underlayScaleX, underlayScaleY);
        this.topButtonsUnderlaySprite.scale = new Vector3(scale, -1 * scale, 1);
        // Centers the underlay half its height above the mask's bottom, then lowers it by 0.15, so
        // its lower edge hangs 0.15 below the mask.
        this.topButtonsUnderlaySprite.transform.localPosition = new Vector3(0, topMask.transform.localPosition.y - topMask.size.y + this.topButtonsUnderlaySprite.GetBounds().extents.y - 0.15f, topButtonsUnderlaySprite.transform.localPosition.z);
    }

    public void SetDiamondData(string diamondsString)
    {
        diamondsPad.SetText(diamondsString);
    }

    /// <summary>
    /// Sort the achievements by their last updated date, newest first. On equal dates, sort by their AssociatedType (this can be translated by their order)
    /// </summary>
    public void SortAchievementItems(Dictionary<Gameplay.AchievementTypes, DynamicAchievementData> achievementsDictionary)
    {
        // Sorting works on a copy of the values, so the dictionary itself is unchanged; the
        // lookups below assume every row type has an entry in achievementsDictionary.
        var sortedAchievements = new List<AchievementItem>(AchievementItemsDictionary.Values);

        sortedAchievements.Sort((first, second) =>
        {
            // The date comparison is negated so newer dates come first, and equal dates fall back
            // to the enum order of the types.
            var result = achievementsDictionary[first.AssociatedType].LastUpdatedDate.CompareTo(achievementsDictionary[second.AssociatedType].LastUpdatedDate);
            result = -result;
            if (result == 0)
            {
                result = first.AssociatedType.CompareTo(second.AssociatedType);
            }

            return result;
        });

        // When the mission row is shown it keeps slot 0, and the sorted achievements start one row
        // lower.
        var achievementSortedIndex = (missionItemIsEnabled) ? 1 : 0;
        foreach (var item in sortedAchievements)
        {
            item.transform.localPosition = new Vector3(0,
             missionItem.transform.localPosition.y - achievementSortedIndex * item.GetBounds().size.y,
             item.transform.localPosition.z);

            achievementSortedIndex++;
        }

        // Counts the mission row in the content length when it is visible, for example 10 rows
        // plus the mission item at height 1.5 gives 16.5.
        achievementsScrollBar.ContentLength = (AchievementItemsDictionary.Count + ((missionItemIsEnabled) ? 1 : 0)) * missionItem.GetBounds().size.y;
    }

    public void ResetAchievementsScrollBarPosition()
    {
        achievementsScrollBar.Value = 0;
    }

    public void SetMissionItemEnabled(bool isEnabled)
    {
        missionItemIsEnabled = isEnabled;
        // Row positions do not change here; they move only on the next SortAchievementItems call.
        missionItem.gameObject.SetActive(missionItemIsEnabled);
    }

    public void SetBannerEnabled(bool isEnabled)
    {
        enableBanner = isEnabled;
    }

    public void SetBannerHeight(float newHeight)
    {
        // For example, a baseline of 8 and a banner height of 1.5 leave a visible length of 6.5.
        achievementsScrollBar.VisibleAreaLength = defaultScrollbarVisibleArea - newHeight;
    }
    #endregion
}
