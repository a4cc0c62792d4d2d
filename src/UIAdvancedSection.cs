/*
 * Builds and lays out a settings screen: sound, music and notification toggles, social and rate
 * links, credits with logos, and a hidden panel of cheat buttons. Init places each element from
 * the camera rect, often from the element placed before it, sets localized texts and wires the
 * toggle and link handlers. SetData refreshes the toggle sprites from global settings. Cheats
 * unlock while input mode is armed by a trigger press, through 12 correct touches on the
 * full-screen tap blocker; Update raycasts new touches and HandleTapBlockerTapped counts them
 * down.
 */
using UnityEngine;

public class UIAdvancedSection : MonoBehaviour
{
    /// <summary>
    /// Number of correct taps needed to unlock cheats; _inputCheatTracker counts down from this
    /// value, and any wrong tap resets it here.
    /// </summary>
    private const int CHEAT_INPUT_INITIAL_STEPS = 12;

    #region Serialize fields

    [SerializeField]
    private tk2dUIItem _closeButton;
    [SerializeField]
    private tk2dSprite _closeButtonSprite;

    [SerializeField]
    private tk2dUIItem _soundButton;
    [SerializeField]
    private tk2dSprite _soundButtonGraphic;
    [SerializeField]
    private ScrollWithText _soundButtonScroll;

    [SerializeField]
    private tk2dUIItem _musicButton;
    [SerializeField]
    private tk2dSprite _musicButtonGraphic;
    [SerializeField]
    private ScrollWithText _musicButtonScroll;

    [SerializeField]
    private tk2dUIItem _notificationsButton;
    [SerializeField]
    private tk2dSprite _notificationsButtonGraphic;
    [SerializeField]
    private ScrollWithText _notificationsButtonScroll;

    [SerializeField]
    private tk2dUIItem _likeButton;
    [SerializeField]
    private ScrollWithText _likeButtonScroll;
    [SerializeField]
    private tk2dSprite _likeButtonSprite;
    
    [SerializeField]
    private tk2dUIItem _changeLanguageButton;
    [SerializeField]
    private tk2dSprite _changeLanguageButtonSprite;

    [SerializeField]
    private tk2dUIItem _rateButton;
    [SerializeField]
    private ScrollWithText _rateButtonScroll;

    [SerializeField]
    private Transform _cheatButtonsContainer;
    [SerializeField]
    private tk2dUIItem _resetAllButton;
    [SerializeField]
    private tk2dUIItem _resetAllWithCloudButton;
    [SerializeField]
    private tk2dUIItem _cheatCoinsButton;
    [SerializeField]
    private tk2dUIItem _cheatDiamondsButton;
    [SerializeField]
    private tk2dUIItem _cheatSkullsButton;
    [SerializeField]
    private tk2dUIItem _cheatBeatMonstersButton;
    [SerializeField]
    private tk2dUIItem _cheatBeatBossButton;
    [SerializeField]
    private tk2dUIItem _cheatTreasuresButton;
    [SerializeField]
    private tk2dUIItem _cheatNextWorldButton;
    [SerializeField]
    private tk2dUIItem _cheatGoToGhostButton;
    [SerializeField]
    private tk2dSprite _sharedCheatButtonSprite;

    [SerializeField]
    private BoxCollider _tapBlocker;
    [SerializeField]
    private tk2dTiledSprite _background;
    [SerializeField]
    private ScrollWithText _gameNameScroll;
    [SerializeField]
    private tk2dTextMesh _creditsText;
    [SerializeField]
    private tk2dSprite _poLogo;
    [SerializeField]
    private tk2dSprite _wzLogo;

    #endregion

    /// <summary>
    /// Whether the cheat button container is shown; once true, the trigger handlers and Update stop
    /// tracking taps.
    /// </summary>
    private bool _cheatsEnabled;

    /// <summary>
    /// Set while the cheat trigger is held; Update reads touches only while this is true and cheats
    /// are off.
    /// </summary>
    private bool _inputCheatMode;
    /// <summary>
    /// Taps still needed, counting down from 12; the current value also selects which screen region
    /// the next tap must land in.
    /// </summary>
    private int _inputCheatTracker;

    /// <summary>
    /// Kept hidden by Init, but it still carries a handler that flips the cheat container on and
    /// off when clicked.
    /// </summary>
    [SerializeField]
    private tk2dUIItem _cheatsTempButton;

    /// <summary>
    /// Buttons are exposed so outside code can attach behaviour; this class wires only sound,
    /// music, notifications, like, rate and the temporary cheat toggle itself.
    /// </summary>
    public tk2dUIItem CloseButton
    {
        get
        {
            return _closeButton;
        }
    }

    public tk2dUIItem ChangeLanguageButton
    {
        get
        {
            return _changeLanguageButton;
        }
    }

    public tk2dUIItem ResetAllButton
    {
        get
        {
            return _resetAllButton;
        }
    }

    public tk2dUIItem ResetAllWithCloudButton
    {
        get
        {
            return _resetAllWithCloudButton;
        }
    }

    public tk2dUIItem CheatCoinsButton
    {
        get
        {
            return _cheatCoinsButton;
        }
    }

    public tk2dUIItem CheatDiamondsButton
    {
        get
        {
            return _cheatDiamondsButton;
        }
    }

    public tk2dUIItem CheatSkullsButton
    {
        get
        {
            return _cheatSkullsButton;
        }
    }

    public tk2dUIItem CheatBeatMonstersButton
    {
        get
        {
            return _cheatBeatMonstersButton;
        }
    }

    public tk2dUIItem CheatBeatBossButton
    {
        get
        {
            return _cheatBeatBossButton;
        }
    }

    public tk2dUIItem CheatTreasuresButton
    {
        get
        {
            return _cheatTreasuresButton;
        }
    }

    public tk2dUIItem CheatNextWorldButton
    {
        get
        {
            return _cheatNextWorldButton;
        }
    }

    public tk2dUIItem CheatGoToGhostButton
    {
        get
        {
            return _cheatGoToGhostButton;
        }
    }

    /// <summary>
    /// Positions must be set in this order, because later elements read positions set earlier, such
    /// as the close button, the music button, the credits text and the logos.
    /// </summary>
    public void Init()
    {
        transform.position = new Vector3(0, 0, transform.position.z);
        // The blocker collider spans the whole camera rect, so any touch on the screen can hit it
        // during the cheat sequence.
        _tapBlocker.size = new Vector3(MainManager.Instance.GlobalCameraRect.size.x, MainManager.Instance.GlobalCameraRect.size.y, _tapBlocker.size.z);
        // The tiled background takes the camera size times 100, rounded up; a width of 5.625
        // becomes 563.
        _background.dimensions = new Vector2(Mathf.CeilToInt(MainManager.Instance.GlobalCameraRect.size.x * 100), Mathf.CeilToInt(MainManager.Instance.GlobalCameraRect.size.y * 100));

        // Top-right corner, inset by half the sprite size plus the screen offset so the whole
        // sprite stays on screen.
        _closeButton.transform.position = new Vector3(MainManager.Instance.GlobalCameraRect.xMax - _closeButtonSprite.GetBounds().extents.x - Constants.UI.UIScreenOffset, MainManager.Instance.GlobalCameraRect.yMax - _closeButtonSprite.GetBounds().extents.y - Constants.UI.UIScreenOffset, _closeButton.transform.position.z);

        // The music button is centered horizontally near the bottom edge, and the sound and
        // notification buttons reuse its height.
        _musicButton.transform.localPosition = new Vector3(0.0f, MainManager.Instance.GlobalCameraRect.yMin + _musicButtonGraphic.GetBounds().extents.y + 0.4f + Constants.UI.UIScreenOffset, _musicButton.transform.localPosition.z);
        _musicButtonScroll.SetText(MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.Music));

        // X is the midpoint between the camera's left edge and minus the sprite half-width; with
        // xMin -3 and extents 0.5 it lands at -1.75.
        _soundButton.transform.localPosition = new Vector3((-_soundButtonGraphic.GetBounds().extents.x + MainManager.Instance.GlobalCameraRect.xMin) / 2.0f, _musicButton.transform.localPosition.y, _soundButton.transform.localPosition.z);
        _soundButtonScroll.SetText(MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.Sounds));

        // Mirrors the sound button across x = 0 so the three toggles sit symmetrically.
        _notificationsButton.transform.localPosition = new Vector3(-_soundButton.transform.localPosition.x, _musicButton.transform.localPosition.y, _notificationsButton.transform.localPosition.z);
        _notificationsButtonScroll.SetText(MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.Notifications));

        _likeButtonScroll.SetText(MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.FacebookPage));

        // The rate text is a template filled with the localized store name as its single
        // parameter.
        _rateButtonScroll.SetText(MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.RateUsOnStore, new string[] { MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.PlayMarket) }));


        // The cheat column starts at the top-left corner, inset the same way as the close button.
        _resetAllButton.transform.localPosition = new Vector3(MainManager.Instance.GlobalCameraRect.xMin + _sharedCheatButtonSprite.GetBounds().extents.x + Constants.UI.UIScreenOffset, MainManager.Instance.GlobalCameraRect.yMax - _sharedCheatButtonSprite.GetBounds().extents.y - Constants.UI.UIScreenOffset, _resetAllButton.transform.localPosition.z);
        // Each following button steps down by the shared sprite's width plus one offset. Coins
        // uses three offsets instead, leaving a larger gap after the two reset buttons.
        _resetAllWithCloudButton.transform.localPosition = new Vector3(_resetAllButton.transform.localPosition.x, _resetAllButton.transform.localPosition.y - _sharedCheatButtonSprite.GetBounds().size.x - Constants.UI.UIScreenOffset, _resetAllWithCloudButton.transform.localPosition.z);
        _cheatCoinsButton.transform.localPosition = new Vector3(_resetAllButton.transform.localPosition.x, _resetAllWithCloudButton.transform.localPosition.y - _sharedCheatButtonSprite.GetBounds().size.x - Constants.UI.UIScreenOffset * 3.0f, _cheatCoinsButton.transform.localPosition.z);
        _cheatDiamondsButton.transform.localPosition = new Vector3(_cheatCoinsButton.transform.localPosition.x, _cheatCoinsButton.transform.localPosition.y - _sharedCheatButtonSprite.GetBounds().size.x - Constants.UI.UIScreenOffset, _cheatDiamondsButton.transform.localPosition.z);
        _cheatSkullsButton.transform.localPosition = new Vector3(_cheatDiamondsButton.transform.localPosition.x, _cheatDiamondsButton.transform.localPosition.y - _sharedCheatButtonSprite.GetBounds().size.x - Constants.UI.UIScreenOffset, _cheatSkullsButton.transform.localPosition.z);
        _cheatBeatMonstersButton.transform.localPosition = new Vector3(_cheatSkullsButton.transform.localPosition.x, _cheatSkullsButton.transform.localPosition.y - _sharedCheatButtonSprite.GetBounds().size.x - Constants.UI.UIScreenOffset, _cheatBeatMonstersButton.transform.localPosition.z);
        _cheatBeatBossButton.transform.localPosition = new Vector3(_cheatBeatMonstersButton.transform.localPosition.x, _cheatBeatMonstersButton.transform.localPosition.y - _sharedCheatButtonSprite.GetBounds().size.x - Constants.UI.UIScreenOffset, _cheatBeatBossButton.transform.localPosition.z);
        _cheatTreasuresButton.transform.localPosition = new Vector3(_cheatBeatBossButton.transform.localPosition.x, _cheatBeatBossButton.transform.localPosition.y - _sharedCheatButtonSprite.GetBounds().size.x - Constants.UI.UIScreenOffset, _cheatTreasuresButton.transform.localPosition.z);

        // A second cheat column on the right starts just below the close button: half the cheat
        // sprite height plus half the close sprite height plus one offset under the close button's
        // center.
        _cheatNextWorldButton.transform.localPosition = new Vector3(MainManager.Instance.GlobalCameraRect.xMax - _sharedCheatButtonSprite.GetBounds().extents.x - Constants.UI.UIScreenOffset, _closeButton.transform.localPosition.y - _sharedCheatButtonSprite.GetBounds().extents.y - _closeButtonSprite.GetBounds().extents.y - Constants.UI.UIScreenOffset, _cheatNextWorldButton.transform.localPosition.z);
        _cheatGoToGhostButton.transform.localPosition = new Vector3(_cheatNextWorldButton.transform.localPosition.x, _cheatNextWorldButton.transform.localPosition.y - _sharedCheatButtonSprite.GetBounds().size.x - Constants.UI.UIScreenOffset, _cheatGoToGhostButton.transform.localPosition.z);

        // On iPhone X the title is pushed below the device's top offset; otherwise it is centred
        // half a scroll height above the close button.
        if (MainManager.Instance.isIPhoneX)
        {
            _gameNameScroll.transform.position = new Vector3(0.0f, MainManager.Instance.GlobalCameraRect.yMax - MainManager.Instance.IPhoneXVerticalOffset - Constants.UI.UIScreenOffset, _gameNameScroll.transform.position.z);
        }
        else
        {
            _gameNameScroll.transform.position = new Vector3(0.0f, _closeButton.transform.position.y + _gameNameScroll.GetMainScrollHeight() * 0.5f, _gameNameScroll.transform.position.z);
        }
        _gameNameScroll.SetText(MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.GameName));

        // Credits sit one offset below the bottom of the game name scroll.
        _creditsText.transform.position = new Vector3(0.0f, _gameNameScroll.transform.position.y - _gameNameScroll.GetTotalHeight() - Constants.UI.UIScreenOffset, _creditsText.transform.position.z);
        // The credits template gets one parameter combining the app version, a fixed number in
        // parentheses and the balance data note in brackets.
        _creditsText.text = MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.Credits, new string[] { Application.version + "(" + 402 + ")[" + MainManager.Instance.DynamicBalanceData.BalanceVersionNote + "]" });

        // Each logo's center is placed below the previous element's bottom edge, with a
        // three-offset gap, using the text's estimated mesh height for the credits.
        _poLogo.transform.position = new Vector3(0.0f, _creditsText.transform.position.y - _creditsText.GetEstimatedMeshBoundsForString(_creditsText.text).size.y - _poLogo.GetBounds().extents.y - Constants.UI.UIScreenOffset * 3.0f, _poLogo.transform.position.z);
        _wzLogo.transform.position = new Vector3(0.0f, _poLogo.transform.position.y - _poLogo.GetBounds().extents.y - _wzLogo.GetBounds().extents.y - Constants.UI.UIScreenOffset * 3.0f, _wzLogo.transform.position.z);

        // Like and rate sit at fixed x of -2.5 and 2.5 below the lower logo; change language is
        // placed halfway between them and the music button.
        _likeButton.transform.position = new Vector3(-2.5f, _wzLogo.transform.position.y - _wzLogo.GetBounds().extents.y - _likeButtonSprite.GetBounds().extents.y - Constants.UI.UIScreenOffset * 3.0f, _likeButton.transform.position.z);
        _changeLanguageButton.transform.position = new Vector3(0.0f, (_likeButton.transform.position.y + _musicButton.transform.position.y) * 0.5f, _changeLanguageButton.transform.position.z);
        _rateButton.transform.position = new Vector3(2.5f, _likeButton.transform.position.y, _rateButton.transform.position.z);

        _soundButton.OnClick += HandleSoundButtonOnClick;
        _musicButton.OnClick += HandleMusicButtonOnClick;
        _notificationsButton.OnClick += HandleNotificationsButtonOnClick;
        _likeButton.OnClick += HandleLikeButtonOnClick;
        _rateButton.OnClick += HandleRateButtonOnClick;

        // Cheats start hidden, and the tap counter is reset so a new sequence starts from the
        // first step.
        _cheatsEnabled = false;
        _cheatButtonsContainer.gameObject.SetActive(_cheatsEnabled);

        _inputCheatMode = false;
        _inputCheatTracker = CHEAT_INPUT_INITIAL_STEPS;

        _cheatsTempButton.gameObject.SetActive(false);
        _cheatsTempButton.OnClick += () => { _cheatsEnabled = !_cheatsEnabled; _cheatButtonsContainer.gameObject.SetActive(_cheatsEnabled); };
    }

    /// <summary>
    /// Init sets no toggle sprites, so this must run to show the current sound, music and
    /// notification states.
    /// </summary>
    public void SetData()
    {
        _soundButtonGraphic.SetSprite(MainManager.Instance.GlobalSound.SoundsEnabled ? "soundOn" : "soundOff");
        _musicButtonGraphic.SetSprite(MainManager.Instance.GlobalSound.MusicEnabled ? "musicOn" : "musicOff");
        _notificationsButtonGraphic.SetSprite(MainManager.Instance.LocalNotificationsEnabled ? "notifOn" : "notifOff");
    }

    #region Event handlers

    /// <summary>
    /// Flips the global sound setting and updates the icon; the toggle click is requested after the
    /// flip, and the extra SoundOn sound plays only when sounds are now enabled.
    /// </summary>
    private void HandleSoundButtonOnClick()
    {
        MainManager.Instance.GlobalSound.SoundsEnabled = !MainManager.Instance.GlobalSound.SoundsEnabled;
        _soundButtonGraphic.SetSprite(MainManager.Instance.GlobalSound.SoundsEnabled ? "soundOn" : "soundOff");

        MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.ToggleClick);

        if (MainManager.Instance.GlobalSound.SoundsEnabled)
		{
            MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.SoundOn);
		}
    }

    /// <summary>
    /// Same toggle pattern as sound, without a confirmation sound.
    /// </summary>
    private void HandleMusicButtonOnClick()
    {
        MainManager.Instance.GlobalSound.MusicEnabled = !MainManager.Instance.GlobalSound.MusicEnabled;
        _musicButtonGraphic.SetSprite(MainManager.Instance.GlobalSound.MusicEnabled ? "musicOn" : "musicOff");

        MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.ToggleClick);
    }

    /// <summary>
    /// Flips the global local-notification flag and swaps the icon to match.
    /// </summary>
    private void HandleNotificationsButtonOnClick()
    {
        MainManager.Instance.LocalNotificationsEnabled = !MainManager.Instance.LocalNotificationsEnabled;
        _notificationsButtonGraphic.SetSprite(MainManager.Instance.LocalNotificationsEnabled ? "notifOn" : "notifOff");

        MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.ToggleClick);
    }

    /// <summary>
    /// Opens a fixed external page in the system handler.
    /// </summary>
    private void HandleLikeButtonOnClick()
    {
        Application.OpenURL("https://www.facebook.com/SamplePage/");
    }

	/// <summary>
	/// Records that the rate offer was accepted before opening the store link.
	/// </summary>
	private void HandleRateButtonOnClick()
	{
        MainManager.Instance.RateOfferAccepted = true;
        MainManager.Instance.OpenStoreLink();
	}

    #endregion

    /// <summary>
    /// Pressing the trigger arms tap tracking and restarts the count; it does nothing once cheats
    /// are on.
    /// </summary>
    private void HandleCheatTriggerOnDown()
    {
        if (!_cheatsEnabled)
        {
            _inputCheatMode = true;
            _inputCheatTracker = CHEAT_INPUT_INITIAL_STEPS;
        }
    }

    /// <summary>
    /// Releasing the trigger disarms tracking and discards progress, so the whole sequence must be
    /// tapped while the trigger is held.
    /// </summary>
    private void HandleCheatTriggerOnUp()
    {
        if (!_cheatsEnabled)
        {
            _inputCheatMode = false;
            _inputCheatTracker = CHEAT_INPUT_INITIAL_STEPS;
        }
    }

    /// <summary>
    /// Checks a tap against the region required for the current step. Counting down from 12, the
    /// order is: top band, then left, right, left, right, left, right, left, right, then top three
    /// times. Assuming a camera rect centred on the origin, left means x at or below half of xMin
    /// within the middle vertical band, right is its mirror, and top means y at or above half of
    /// yMax within the middle horizontal band.
    /// </summary>
    private void HandleTapBlockerTapped(Vector3 position)
    {
        bool validTap = false;

        switch (_inputCheatTracker)
        {
            case 11:
            case 9:
            case 7:
            case 5:
                if (position.x <= MainManager.Instance.GlobalCameraRect.xMin * 0.5f 
                    && position.y <= MainManager.Instance.GlobalCameraRect.yMax * 0.5f 
                    && position.y >= MainManager.Instance.GlobalCameraRect.yMin * 0.5f)
                {
                    validTap = true;
                }
                break;
            case 10:
            case 8:
            case 6:
            case 4:
                if (position.x >= MainManager.Instance.GlobalCameraRect.xMax * 0.5f
                    && position.y <= MainManager.Instance.GlobalCameraRect.yMax * 0.5f
                    && position.y >= MainManager.Instance.GlobalCameraRect.yMin * 0.5f)
                {
                    validTap = true;
                }
                break;
            case 12:
            case 3:
            case 2:
            case 1:
                if (position.x <= MainManager.Instance.GlobalCameraRect.xMax * 0.5f
                    && position.x >= MainManager.Instance.GlobalCameraRect.xMin * 0.5f
                    && position.y >= MainManager.Instance.GlobalCameraRect.yMax * 0.5f)
                {
                    validTap = true;
                }
                break;
        }

        // A correct tap moves one step on, and the twelfth unlocks cheats and resets tracking. A
        // wrong tap sends the count back to 12 but leaves input mode armed.
        if (validTap)
        {
            _inputCheatTracker--;
            if (_inputCheatTracker <= 0)
            {
                _cheatsEnabled = true;
                _cheatButtonsContainer.gameObject.SetActive(_cheatsEnabled);

                _inputCheatMode = false;
                _inputCheatTracker = CHEAT_INPUT_INITIAL_STEPS;
            }
        }
        else
        {
            _inputCheatTracker = CHEAT_INPUT_INITIAL_STEPS;
        }
    }

    /// <summary>
    /// Only touches in their Began phase count, so a held finger counts once; the ray must hit the
    /// tap blocker collider itself, and the world hit point is what gets tested against the
    /// regions.
    /// </summary>
    private void Update()
    {
        if (!_cheatsEnabled && _inputCheatMode)
        {
            for (int touchIterator = 0; touchIterator < Input.touchCount; ++touchIterator)
            {
                RaycastHit hit;
                Touch touch = Input.GetTouch(touchIterator);
                if (touch.phase == TouchPhase.Began && Physics.Raycast(MainManager.Instance.GlobalCameraUnity.ScreenPointToRay(touch.position), out hit) && hit.collider == _tapBlocker)
                {
                    HandleTapBlockerTapped(hit.point);
                }
            }
        }
    }
}
