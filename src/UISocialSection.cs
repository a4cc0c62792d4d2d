/*
 * Builds a social screen and fills it with data. Init sizes and places the tap blocker,
 * background, close button, title, diamonds pad, login button with bonus, friends header and a
 * three-column scrollable grid of friend items, all measured from the global camera rect. The data
 * setup methods then set the diamonds text, login state, player avatar and friend list. Friend
 * items move between a pool list and a dictionary keyed by friend id. Init must run before
 * SetFriendsData, because it creates that dictionary. Reward clicks are forwarded through
 * OnTakeFriendReward along with the item's world position.
 */
using DG.Tweening;
using ScottGarland;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UISocialSection : MonoBehaviour
{
    #region Constants

    /// <summary>
    /// Vertical gap between friend rows; added to the item height to get the row pitch used for
    /// layout and content length.
    /// </summary>
    private const float FRIENDS_Y_INTERVAL = 0.5f;

    #endregion Constants

    #region Inspector variables

    [SerializeField] private tk2dUIItem closeButton = null;

    [SerializeField] private BoxCollider tapBlocker = null;

    [SerializeField] private tk2dTiledSprite background = null;

    [SerializeField] private UICurrencyPad diamondsPad = null;

    [SerializeField] private ScrollWithText titleScroll = null;

    [SerializeField] private tk2dSlicedSprite _staticContainer = null;

    [SerializeField] private AvatarHolderItem _playerAvatar = null;

    [SerializeField] private tk2dUIItem _loginButton = null;

    [SerializeField] private tk2dSprite _loginButtonSprite = null;

    [SerializeField] private tk2dTextMesh _loginButtonText = null;

    [SerializeField] private tk2dSprite _loginBonusContainer = null;

    [SerializeField] private tk2dSprite _loginBonusSprite = null;

    [SerializeField] private tk2dTextMesh _loginBonusText = null;

    [SerializeField] private ScrollWithText _friendsScroll = null;

    [SerializeField] private tk2dUIScrollableArea _friendsScrollBar = null;

    [SerializeField] private Transform _friendsScrollBarContentContainer = null;

    /// <summary>
    /// Hidden friend items waiting to be assigned. Index 0 is the template for new instances and
    /// the source of row height, so the list must never be empty.
    /// </summary>
    [SerializeField] private List<MapFriendItem> _friendItemsPool = null;

    #endregion Inspector variables

    #region Private variables

    /// <summary>
    /// Maps a friend id to the item currently showing that friend; SetFriendsData refills it from
    /// the Facebook friends dictionary.
    /// </summary>
    private Dictionary<string, MapFriendItem> _friendItemsDictionary;

    /// <summary>
    /// Set only at the end of Init, so OnDestroy skips cleanup on a section that was never laid
    /// out.
    /// </summary>
    private bool _inited;

    #endregion Private variables

    #region Events

    /// <summary>
    /// Starts with an empty handler, so it can be raised without a null check.
    /// </summary>
    public event Action<string, Vector3> OnTakeFriendReward = (a, b) => { };

    #region Currency

    public delegate void OnNeedToUpdateCurrencyHandler(Constants.Gameplay.CurrencyTypes type, BigInteger currentCurrencyAmount, DateTime currencyUpdateDate);

    public event OnNeedToUpdateCurrencyHandler OnNeedToUpdateCurrency;

    private void DispatchOnNeedToUpdateCurrency(Constants.Gameplay.CurrencyTypes type, BigInteger currentCurrencyAmount, DateTime currencyUpdateDate)
    {
        // Copying to a local first means a handler removed between the check and the call cannot
        // cause a null dereference.
        OnNeedToUpdateCurrencyHandler handler = OnNeedToUpdateCurrency;
        if (handler != null) handler(type, currentCurrencyAmount, currencyUpdateDate);
    }

    #endregion Currency

    #endregion Events

    #region Properties

    public tk2dUIItem CloseButton
    {
        get
        {
            return closeButton;
        }
    }

    public Vector3 DiamondsPadPosition
    {
        get
        {
            return diamondsPad.transform.position;
        }
    }

    public tk2dUIItem LoginButton
    {
        get
        {
            return _loginButton;
        }
    }

    #endregion Properties

    /// <summary>
    /// Order matters: the title is placed from the close button's position, the diamonds pad from
    /// the title, the friends header from the static container, and friend items and masks from the
    /// friends header.
    /// </summary>
    public void Init()
    {
        // Centers the section on the camera origin and keeps its depth.
        transform.position = new Vector3(0f, 0f, transform.position.z);

        tapBlocker.size = new Vector3(MainManager.Instance.GlobalCameraRect.size.x, MainManager.Instance.GlobalCameraRect.size.y, tapBlocker.size.z);
        // Converts the camera size to background dimensions at 100 per world unit, rounded up; a
        // width of 5.625 gives 563.
        background.dimensions = new Vector2(Mathf.CeilToInt(MainManager.Instance.GlobalCameraRect.size.x * 100f), Mathf.CeilToInt(MainManager.Instance.GlobalCameraRect.size.y * 100f));

        Bounds closeButtonBounds = CloseButton.GetComponent<Collider>().bounds;
        // Pins the close button to the top-right corner, inset by half its size plus the screen
        // offset.
        CloseButton.transform.position = new Vector3(MainManager.Instance.GlobalCameraRect.xMax - CloseButton.GetComponent<Collider>().bounds.extents.x - Constants.UI.UIScreenOffset,
                                                        MainManager.Instance.GlobalCameraRect.yMax - CloseButton.GetComponent<Collider>().bounds.extents.y - Constants.UI.UIScreenOffset,
                                                        CloseButton.transform.position.z);
        if (MainManager.Instance.isIPhoneX)
        {
            titleScroll.transform.position = new Vector3(0f, MainManager.Instance.GlobalCameraRect.yMax - MainManager.Instance.IPhoneXVerticalOffset - Constants.UI.UIScreenOffset, titleScroll.transform.position.z);
        }
        else
        {
            titleScroll.transform.position = new Vector3(0f, CloseButton.transform.position.y + titleScroll.GetMainScrollHeight() * 0.5f, titleScroll.transform.position.z);
        }
        titleScroll.SetText(MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.YourAlly));

        //Diamonds
        diamondsPad.transform.position = new Vector3(MainManager.Instance.GlobalCameraRect.xMin + diamondsPad.GetBounds().extents.x + Constants.UI.UIScreenOffset,
                                                                     titleScroll.transform.position.y - diamondsPad.GetBounds().extents.y,
                                                                     diamondsPad.transform.position.z);

        if (MainManager.Instance.isIPhoneX)
        {
            // Places the top edge of the static container UIScreenOffset below the title. Dividing
            // its dimensions by 100 matches the unit scale used for the background.
            _staticContainer.transform.localPosition = new Vector3(0f, titleScroll.transform.localPosition.y - titleScroll.GetTotalHeight() - Constants.UI.UIScreenOffset - _staticContainer.dimensions.y * 0.5f / 100f, _staticContainer.transform.localPosition.z);
        }
        else
        {
            _staticContainer.transform.localPosition = new Vector3(0f, CloseButton.transform.localPosition.y - closeButtonBounds.extents.y - Constants.UI.UIScreenOffset - _staticContainer.dimensions.y * 0.5f / 100f, _staticContainer.transform.localPosition.z);
        }

        // The spaces leave room for the bonus sprite, which is placed right after the plus sign.
        string loginRewardText = "+      " + 25;
        // Puts the bonus container just to the right of the login button, on the same vertical
        // center.
        _loginBonusContainer.transform.position = new Vector3(_loginButton.transform.position.x + _loginButtonSprite.GetBounds().extents.x + _loginBonusContainer.GetBounds().extents.x + Constants.UI.UIScreenOffset,
                                                                     _loginButton.transform.position.y,
                                                                     _loginBonusContainer.transform.position.z);
        // Shifts the text left by half its estimated width, so the string is centered on the
        // container.
        _loginBonusText.transform.localPosition = new Vector3(-_loginBonusText.GetEstimatedMeshBoundsForString(loginRewardText).extents.x, _loginBonusText.transform.localPosition.y, _loginBonusText.transform.localPosition.z);
        _loginBonusText.text = loginRewardText;
        // Places the sprite just past the width of the "+" glyph, inside the gap left by the
        // spaces.
        _loginBonusSprite.transform.localPosition = new Vector3(_loginBonusText.transform.localPosition.x + _loginBonusText.GetEstimatedMeshBoundsForString("+").size.x + _loginBonusSprite.GetBounds().extents.x, 0f, _loginBonusSprite.transform.localPosition.z);

        // Puts the friends header 0.75 units below the bottom of the static container.
        _friendsScroll.transform.localPosition = new Vector3(_staticContainer.transform.localPosition.x,
                                                             _staticContainer.transform.localPosition.y - _staticContainer.dimensions.y * 0.5f / 100f - _friendsScroll.GetMainScrollHeight() * 0.5f - 0.75f,
                                                             _friendsScroll.transform.localPosition.z);
        _friendsScroll.SetText(MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.WhoArePlayingWithYou));

        //Friends
        for (int i = 0; i < _friendItemsPool.Count; i++)
        {
            // Each pooled item is positioned by its pool index and starts hidden.
            InitFriendItem(_friendItemsPool[i], i);
        }

        // Created empty here, so the content length set below is just UIScreenOffset, because
        // ceil(0/3) is 0 rows.
        _friendItemsDictionary = new Dictionary<string, MapFriendItem>();

        //Scroll bar
        tk2dUIMask topMask = _friendsScrollBar.transform.Find("Masks/TopMask").GetComponent<tk2dUIMask>();
        topMask.transform.localPosition = new Vector3(topMask.transform.localPosition.x,
                                                      MainManager.Instance.GlobalCameraRect.yMax,
                                                      topMask.transform.localPosition.z);
        topMask.size = new Vector2(MainManager.Instance.GlobalCameraRect.size.x, Mathf.Abs(topMask.transform.localPosition.y - (_friendsScroll.transform.localPosition.y - _friendsScroll.GetTotalHeight() * 0.5f - Constants.UI.UIScreenOffset)));
        topMask.Build();

        // The visible scroll area runs from just below the friends header to the bottom of the
        // camera.
        _friendsScrollBar.VisibleAreaLength = Mathf.Abs(_friendsScroll.transform.localPosition.y - _friendsScroll.GetTotalHeight() * 0.5f - Constants.UI.UIScreenOffset - MainManager.Instance.GlobalCameraRect.yMin);
        _friendsScrollBar.ContentLength = Mathf.CeilToInt(_friendItemsDictionary.Count / 3f) * (_friendItemsPool[0].GetBounds().size.y + FRIENDS_Y_INTERVAL) + Constants.UI.UIScreenOffset;

        BoxCollider bc = _friendsScrollBar.GetComponent<Collider>() as BoxCollider;
        bc.size = new Vector3(MainManager.Instance.GlobalCameraRect.size.x, _friendsScrollBar.VisibleAreaLength);
        // Anchors the scroll collider to the camera bottom: its center is yMin plus half the
        // visible length.
        bc.center = new Vector3(0f, MainManager.Instance.GlobalCameraRect.yMin + bc.size.y / 2f, 0f);

        _inited = true;
    }

    private void OnDisable()
    {
        if (MainManager.Instance != null)
        {
            // Completes the "fbFrRewFX" tweens one frame later. The key includes this instance's
            // hash, so each instance gets its own delayed call.
            MainManager.Instance.FrameDelayedCall("socia" + GetHashCode().ToString(), ()=> { DOTween.Complete("fbFrRewFX", true); }, MainManager.DelayedCallStopMode.Kill);
        }
    }

    private void OnDestroy()
    {
        if (_inited)
        {
            // Only items in the dictionary (friends currently shown) are cleaned up; items still
            // in the pool are not.
            _playerAvatar.CleanUp();

            foreach (KeyValuePair<string, MapFriendItem> p in _friendItemsDictionary)
            {
                p.Value.CleanUp();
            }
        }
    }

    #region Private functions

    /// <summary>
    /// Sets up an item once: it is hidden and subscribed to reward clicks. Recycled items never
    /// come back here, so the handler is never added twice.
    /// </summary>
    private void InitFriendItem(MapFriendItem item, int index)
    {
        item.Init();

        item.gameObject.SetActive(false);
        item.OnCollectRewardButtonClicked += HandleFriendItemOnCollectRewardButtonClicked;

        // Columns sit at x = -3.5, 0 and 3.5 from index % 3, and rows step down one pitch per
        // index / 3. Index 4, for example, gets x 0 in the second row. The first row starts
        // FRIENDS_Y_INTERVAL below the header.
        item.transform.localPosition = new Vector3(-3.5f + (index % 3) * 3.5f, 
                                                    _friendsScroll.transform.localPosition.y - _friendsScroll.GetTotalHeight() * 0.5f - item.GetBounds().extents.y - FRIENDS_Y_INTERVAL - (item.GetBounds().size.y + FRIENDS_Y_INTERVAL) * (index / 3),
                                                    -2f);
    }

    #endregion Private functions

    #region Events handlers

    private void HandleFriendItemOnCollectRewardButtonClicked(string targetID, MapFriendItem targetItem)
    {
        OnTakeFriendReward(targetID, targetItem.transform.position);
    }
    #endregion Events handlers

    #region Data setup functions

    public void SetDiamondsData(string diamonds)
    {
        diamondsPad.SetText(diamonds);
    }

    public void SetLoginData(bool facebookLoginRewardCollected)
    {
        _loginButtonText.text = MainManager.Instance.Facebook.IsLoggedIn ? MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.FBLogout) : MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.FBLogin);
        // The bonus container shows only when logged out and the login reward has not been
        // collected.
        if (MainManager.Instance.Facebook.IsLoggedIn)
        {
            _loginButtonText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.FBLogout);
            _loginBonusContainer.gameObject.SetActive(false);
        }
        else
        {
            _loginButtonText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.FBLogin);
            _loginBonusContainer.gameObject.SetActive(!facebookLoginRewardCollected);
        }
    }

    public void SetPlayerData()
    {
        _playerAvatar.AssignUser(MainManager.Instance.Facebook.Player);
    }

	/// <summary>
	/// Returns every shown item to the front of the pool, hidden, then takes one item from the
	/// front of the pool for each friend.
	/// </summary>
	public void SetFriendsData(Dictionary<string, FBFriendRewardData> facebookFriendRewardsDictionary)
    {
        foreach (KeyValuePair<string, MapFriendItem> p in _friendItemsDictionary)
        {
            p.Value.gameObject.SetActive(false);
        }

        _friendItemsPool.InsertRange(0, _friendItemsDictionary.Values);

        _friendItemsDictionary.Clear();

        Dictionary<string, FBUser> friends = MainManager.Instance.Facebook.FriendsDictionary;

        //Alloc additional friend items if needed
        if (_friendItemsPool.Count < friends.Count + 1)
        {
            for (int i = _friendItemsPool.Count; i < friends.Count + 1; i++)
            {
                // Clones the template at index 0, puts the clone in the scroll content, and
                // positions it by its new pool index.
                MapFriendItem newFriendItem = Instantiate<MapFriendItem>(_friendItemsPool[0]);
                _friendItemsPool.Add(newFriendItem);
                newFriendItem.transform.SetParent(_friendsScrollBarContentContainer);
                InitFriendItem(newFriendItem, i);

                Debug.LogWarning("CREATE NEW ONE " + i);
            }
        }

        foreach (KeyValuePair<string, FBUser> p in friends)
        {
            MapFriendItem friendItem = _friendItemsPool[0];
            _friendItemsPool.RemoveAt(0);

            friendItem.gameObject.SetActive(true);

            // The rewards dictionary must hold every friend id; a missing key makes the indexer
            // throw KeyNotFoundException.
            friendItem.SetUserAndData(p.Value, facebookFriendRewardsDictionary[p.Key]);
            _friendItemsDictionary.Add(p.Key, friendItem);
        }

        // Content length is rows × (item height + gap) + offset; 7 friends give ceil(7/3) = 3
        // rows.
        _friendsScrollBar.ContentLength = Mathf.CeilToInt(_friendItemsDictionary.Count / 3f) * (_friendItemsPool[0].GetBounds().size.y + FRIENDS_Y_INTERVAL) + Constants.UI.UIScreenOffset;
        // Resets the scroll position to its start after the list is rebuilt.
        _friendsScrollBar.Value = 0f;
    }

    #endregion Data setup functions
}
