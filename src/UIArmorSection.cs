/*
 * Builds a horizontally scrolling armor picker. Init sizes the panel to the camera rect, clones
 * one character preview per armor into the scroll bar's content container, and wires the scroll
 * bar and buttons. PostInit then limits how far the scroll bar can go and jumps to the first
 * armor. OnArmorSelected and OnArmorBuy send the current scroll index out. SetArmorData,
 * SetEquippedArmorIndex and the exclamation methods take state back in and redraw the button,
 * texts and nearby previews. Init must run before the other public methods, because they index the
 * lists it fills.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using DG.Tweening;

public class UIArmorSection : MonoBehaviour {

    #region Serialized fields
    
	[SerializeField] tk2dUIItem _closeButton = null;
	[SerializeField] tk2dSprite _closeButtonSprite = null;
	[SerializeField] BoxCollider _tapBlocker = null;
	[SerializeField] tk2dTiledSprite _background = null;

	[SerializeField] ScrollWithText _titleScroll = null;
	[SerializeField] tk2dTextMesh _titleAdditionalText = null;

	[SerializeField] Transform _armorContainer = null;

	[SerializeField] tk2dUIItem _nextArmorBtn = null;
	[SerializeField] tk2dSprite _nextArmorBtnSpriteA = null;
	[SerializeField] tk2dSprite _nextArmorBtnSpriteB = null;

	[SerializeField] tk2dUIItem _previousArmorBtn = null;
	[SerializeField] tk2dSprite _previousArmorBtnSpriteA = null;
	[SerializeField] tk2dSprite _previousArmorBtnSpriteB = null;

    [SerializeField] tk2dTextMesh _unlockArmorText = null;
	[SerializeField] tk2dTextMesh _rebornText = null;
    [SerializeField] tk2dUIItem _buyArmorButton = null;
	[SerializeField] tk2dSprite _buyArmorButtonSprite = null;
	[SerializeField] tk2dSprite _buyArmorButtonFlare = null;
    [SerializeField] tk2dTextMesh _buyArmorButtonText = null;

    [SerializeField] UIHorizontalScrollBar _armorScrollBar = null;
    [SerializeField] GameObject _playerAnimatorInstance = null;

	[SerializeField] ScrollWithText _nameScroll = null;
	[SerializeField] ScrollWithText[] _propertiesScrolls = null;

    [SerializeField] tk2dSprite _newArmorSprite = null;

    #endregion

    #region Private fields

    /// <summary>
    /// Copy of MainManager.Instance.ArmorDataList made in Init. Its indices match the three preview
    /// lists below and the scroll bar's index.
    /// </summary>
    private List<ArmorData> _armorList = null;

    /// <summary>
    /// The three lists are filled in the same loop step in Init, so index i in each refers to the
    /// same preview clone.
    /// </summary>
    private List<Transform> _playerElementsContainersList = null;
    private List<tk2dSprite> _playerArmorLockedSpritesList = null;
    private List<Animator> _playerAnimatorsList = null;

    /// <summary>
    /// Number of entries the scroll bar can reach, set in PostInit. It can be smaller than
    /// _armorList.Count, which keeps the later armors out of reach of both the arrows and
    /// scrolling.
    /// </summary>
    private int _armorCount = 0;

    #endregion

    #region Public fields

    public tk2dUIItem CloseButton {
		get {
			return _closeButton;
		}
	}

    #endregion

    #region Events 

    /// <summary>
    /// Raised with the scroll bar's current index after each index change.
    /// </summary>
    public event Action<int> OnArmorSelected;

    #endregion

    #region Event dispatchers

    /// <summary>
    /// The null check lets the dispatch run with no subscribers without throwing.
    /// </summary>
    private void DispatchOnArmorSelected(int index) {
        if (OnArmorSelected != null) {
            OnArmorSelected(index);
        }
    }

    /// <summary>
    /// Raised with the current index when the buy button is clicked. The same button shows Equip or
    /// Go Prestige depending on SetArmorData, so only the index is passed.
    /// </summary>
    public event Action<int> OnArmorBuy;

    private void DispatchOnArmorBuy(int index) {
        if (OnArmorBuy != null) {
            OnArmorBuy(index);
        }
    }

    #endregion

    #region Public functions

    public void Init() {
		// Only x and y are reset; the existing z is kept, so draw order stays as authored.
		transform.position = new Vector3(0f, 0f, transform.position.z);

		// The tap blocker collider spans the whole camera rectangle, so taps on empty areas land
		// on it.
		_tapBlocker.size = new Vector3(MainManager.Instance.GlobalCameraRect.size.x, MainManager.Instance.GlobalCameraRect.size.y, _tapBlocker.size.z);

		// The tiled background's dimensions are given at 100 per world unit. For example, a 10.8
		// by 19.2 camera rect gives 1080 by 1920, and CeilToInt rounds up so no strip is left
		// uncovered.
		_background.dimensions = new Vector2(
			Mathf.CeilToInt(MainManager.Instance.GlobalCameraRect.size.x * 100f),
			Mathf.CeilToInt(MainManager.Instance.GlobalCameraRect.size.y * 100f)
		);

		// Top-right corner, inset by half the sprite size plus the UI offset, so the whole button
		// stays on screen.
		_closeButton.transform.position = new Vector3(
			MainManager.Instance.GlobalCameraRect.xMax - _closeButtonSprite.GetBounds().extents.x - Constants.UI.UIScreenOffset,
			MainManager.Instance.GlobalCameraRect.yMax - _closeButtonSprite.GetBounds().extents.y - Constants.UI.UIScreenOffset,
			_closeButton.transform.position.z
		);

        // A new list is built from the manager's list, so later additions to the source do not
        // change the previews created here.
        _armorList = new List<ArmorData>(MainManager.Instance.ArmorDataList);

        _playerElementsContainersList = new List<Transform>();
        _playerArmorLockedSpritesList = new List<tk2dSprite>();
        _playerAnimatorsList = new List<Animator>();

        //instantiate all the players
        for (int i = 0; i < _armorList.Count; i++) {
            // Each clone is parented without keeping its world position and spaced 4 units apart
            // on x, matching the item size passed to the scroll bar in PostInit. For example,
            // index 3 sits at x 12 inside the content container.
            Transform newPlayer = Instantiate(_playerAnimatorInstance).transform;

            newPlayer.transform.SetParent(_armorScrollBar.ContentContainer, false);
            newPlayer.transform.localPosition = new Vector3(i * 4f, -1.3f, 0f);

            // Part sprites are looked up by the armor's SpriteType plus a suffix, so the atlas
            // needs body, head, left_hand and right_hand entries for every armor.
            newPlayer.transform.Find("body").GetComponent<tk2dSprite>().SetSprite(MainManager.Instance.PlayerBodyAtlas, _armorList[i].SpriteType + "_body");
            newPlayer.transform.Find("body/head/helmet").GetComponent<tk2dSprite>().SetSprite(MainManager.Instance.PlayerBodyAtlas, _armorList[i].SpriteType + "_head");
            newPlayer.transform.Find("body/leftHand").GetComponent<tk2dSprite>().SetSprite(MainManager.Instance.PlayerBodyAtlas, _armorList[i].SpriteType + "_left_hand");
            newPlayer.transform.Find("body/rightHand").GetComponent<tk2dSprite>().SetSprite(MainManager.Instance.PlayerBodyAtlas, _armorList[i].SpriteType + "_right_hand");
            
            _playerElementsContainersList.Add(newPlayer);
            _playerAnimatorsList.Add(newPlayer.transform.Find("body").GetComponent<Animator>());
            // Each clone's body reports finished animations to
            // HandlePlayerAnimatorOnAnimationFinished, which returns it to Idle after NewSword.
            newPlayer.transform.Find("body").GetComponent<AnimatorExtension>().OnAnimationFinished += HandlePlayerAnimatorOnAnimationFinished;
            // SetArmorData shows this lock sprite in place of the animated body while the armor's
            // world is not yet reached.
            _playerArmorLockedSpritesList.Add(newPlayer.transform.Find("LockedArmorSprite").GetComponent<tk2dSprite>());
        }

        //destroy prefab instance
        Destroy(_playerAnimatorInstance.gameObject);

        //set delegates
        _armorScrollBar.OnIndexChanged += HandleArmorScrollBarOnIndexChanged;
        // Scrolling drives the distance-based resizing in HandleArmorScrollBarOnScroll.
        _armorScrollBar.OnScroll += HandleArmorScrollBarOnScroll;

        // The click only reports the index. Whether the button can be pressed is set by
        // SetArmorData, which disables the tk2dUIItem when no action is available.
        _buyArmorButton.OnClick += delegate() {
            DispatchOnArmorBuy(_armorScrollBar.CurrentIndex);
        };

        _nextArmorBtn.OnClick += delegate() {
            // The range is left to the scroll bar's SetIndex. At either end the arrows are only
            // dimmed by HandleArmorScrollBarOnIndexChanged, not disabled.
            _armorScrollBar.SetIndex(_armorScrollBar.CurrentIndex + 1);
            MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.PageTurn);
        };

        _previousArmorBtn.OnClick += delegate() {
            _armorScrollBar.SetIndex(_armorScrollBar.CurrentIndex - 1);
            MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.PageTurn);
        };

        //align elements
        if (MainManager.Instance.isIPhoneX) {
            // On iPhone X the title sits below the top edge by the device offset plus the UI
            // offset. Elsewhere it is placed half a scroll height above the close button's y.
            _titleScroll.transform.position = new Vector3(0f, MainManager.Instance.GlobalCameraRect.yMax - MainManager.Instance.IPhoneXVerticalOffset - Constants.UI.UIScreenOffset, _titleScroll.transform.position.z);
        }
        else {
            _titleScroll.transform.position = new Vector3(
                0f,
                CloseButton.transform.position.y + _titleScroll.GetMainScrollHeight() / 2f,
                _titleScroll.transform.position.z
            );
        }

		_titleScroll.SetText(MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.Armor));

		_titleAdditionalText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.ArmorInstructions);
		// Centers the armor container between the bottom of the instruction text and the camera's
		// yMin. For example, text at y 5 with height 1 and yMin −9.6 gives (4 − 9.6) / 2 = −2.8.
		_armorContainer.transform.position = new Vector3(0f, (_titleAdditionalText.transform.position.y - _titleAdditionalText.GetEstimatedMeshBoundsForString(_titleAdditionalText.text).size.y + MainManager.Instance.GlobalCameraRect.yMin) / 2f, _armorContainer.transform.position.z);
    }

    public void PostInit(int worldLevel, int megabossLevel) {
        // The reachable count is world level plus one, kept between 2 and the list length. For
        // example, with 6 armors, worldLevel 0 gives 2, worldLevel 4 gives 5, and worldLevel 10
        // gives 6.
        _armorCount = Mathf.Clamp(worldLevel + 1, 2, _armorList.Count);

        // The item size of 4 matches the x spacing of the previews created in Init.
        _armorScrollBar.Init(_armorCount, 4f);
        _armorScrollBar.SetIndex(0, true);
    }

    /// <summary>
    /// Finishes the new-armor flare one frame later through the manager, keyed by this component's
    /// hash code. Passing true runs the sequence's OnComplete, which hands the flare sprite back to
    /// the pool. The null check covers the case where MainManager no longer exists.
    /// </summary>
    private void OnDisable() {
        if (MainManager.Instance != null) {
            MainManager.Instance.FrameDelayedCall("armor" + this.GetHashCode().ToString(), delegate () {
                //complete the animation
                DOTween.Complete("armorNewFlare", true);
            });
        }
    }

    #endregion

    #region Private functions

    /// <summary>
    /// Only the alpha changes and the RGB values are kept. An arrow is fully opaque when a step in
    /// its direction exists and 0.33 otherwise. For example, with _armorCount 3 at index 2, next is
    /// dimmed and previous stays bright.
    /// </summary>
    private void HandleArmorScrollBarOnIndexChanged() {
        if (_armorScrollBar.CurrentIndex < _armorCount - 1) {
            _nextArmorBtnSpriteA.color = new Color(_nextArmorBtnSpriteA.color.r, _nextArmorBtnSpriteA.color.g, _nextArmorBtnSpriteA.color.b, 1f);
            _nextArmorBtnSpriteB.color = new Color(_nextArmorBtnSpriteB.color.r, _nextArmorBtnSpriteB.color.g, _nextArmorBtnSpriteB.color.b, 1f);
        }
        else {
            _nextArmorBtnSpriteA.color = new Color(_nextArmorBtnSpriteA.color.r, _nextArmorBtnSpriteA.color.g, _nextArmorBtnSpriteA.color.b, 0.33f);
            _nextArmorBtnSpriteB.color = new Color(_nextArmorBtnSpriteB.color.r, _nextArmorBtnSpriteB.color.g, _nextArmorBtnSpriteB.color.b, 0.33f);
        }

        if (_armorScrollBar.CurrentIndex > 0) {
            _previousArmorBtnSpriteA.color = new Color(_previousArmorBtnSpriteA.color.r, _previousArmorBtnSpriteA.color.g, _previousArmorBtnSpriteA.color.b, 1f);
            _previousArmorBtnSpriteB.color = new Color(_previousArmorBtnSpriteB.color.r, _previousArmorBtnSpriteB.color.g, _previousArmorBtnSpriteB.color.b, 1f);
        }
        else {
            _previousArmorBtnSpriteA.color = new Color(_previousArmorBtnSpriteA.color.r, _previousArmorBtnSpriteA.color.g, _previousArmorBtnSpriteA.color.b, 0.33f);
            _previousArmorBtnSpriteB.color = new Color(_previousArmorBtnSpriteB.color.r, _previousArmorBtnSpriteB.color.g, _previousArmorBtnSpriteB.color.b, 0.33f);
        }

        //complete the animation
        DOTween.Complete("armorNewFlare");

        // Listeners receive the index only after both arrows have been updated.
        DispatchOnArmorSelected(_armorScrollBar.CurrentIndex);
    }
    
    /// <summary>
    /// Uses world x, relying on Init having put the panel at x 0. Previews within 0.5 units of the
    /// center keep full size. Beyond that, size shrinks by 0.125 per unit, clamped to 0..1. For
    /// example, at x 4.5 the scale is 1 − 4 × 0.125 = 0.5, and at 8.5 or farther it is 0.
    /// </summary>
    private void HandleArmorScrollBarOnScroll() {
        foreach (var element in _playerElementsContainersList) {
            //calc
            if (element.transform.position.x >= -0.5f && element.transform.position.x <= 0.5f) {
                element.transform.localScale = new Vector3(1f, 1f, element.transform.localScale.z);
            }
            else {
                float toScale = Mathf.Clamp(1f - (Mathf.Abs(element.transform.position.x) - 0.5f) * 0.125f, 0f, 1f);
                element.transform.localScale = new Vector3(toScale, toScale, element.transform.localScale.z);
            }
        }
    }

    /// <summary>
    /// index must be a valid preview index. On a new purchase the preview gets a flare and restarts
    /// NewSword from its first frame, and the animation-finished handler later returns it to Idle.
    /// </summary>
    public void SetEquippedArmorIndex(int index, bool newPurchase) {
        _armorScrollBar.SetIndex(index, true);

        if (newPurchase) {
            CreateNewArmorFlare(_playerAnimatorsList[index]);
            _playerAnimatorsList[index].Play("NewSword", 0, 0f);
        }
    }

    /// <summary>
    /// Borrows a pooled sprite and attaches it to the body, slightly above and behind on z,
    /// starting fully transparent at 3x scale. The sequence fades it in over 0.6 seconds and out
    /// from 2.4 to 3.0 seconds while rotating it around z. All flares share the id "armorNewFlare",
    /// so one Complete call ends them all.
    /// </summary>
    private void CreateNewArmorFlare(Animator target) {
        tk2dSprite newFlare = MainManager.Instance.Pool.GetNextDynamicSprite();

        newFlare.transform.SetParent(target.transform);
        newFlare.transform.localPosition = new Vector3(0f, 0.75f, 1f);

        newFlare.SetSprite(MainManager.Instance.UIAtlas2, "flareYellow");
        newFlare.scale = new Vector3(3f, 3f, 1f);
        newFlare.color = new Color(1f, 1f, 1f, 0f);

        Sequence seq = DOTween.Sequence();
        seq.SetId("armorNewFlare");

        seq.Insert(0f, newFlare.transform.DOBlendableLocalRotateBy(Vector3.forward * -15f, 3f).SetSpeedBased(true));
        seq.Insert(0f, DOTween.ToAlpha(() => {
            return newFlare.color;
        }, (newColor) => {
            newFlare.color = newColor;
        }, 1f, 0.6f).SetEase(Ease.InOutQuad));

        seq.Insert(2.4f, DOTween.ToAlpha(() => {
            return newFlare.color;
        }, (newColor) => {
            newFlare.color = newColor;
        }, 0f, 0.6f).SetEase(Ease.InOutQuad));

        // Returning the sprite to the pool happens only here, when the sequence completes.
        seq.OnComplete(delegate () {
            //finish using this sprite
            MainManager.Instance.Pool.FinishUsingSprite(newFlare);
        });
    }

    #region Update functions

    /// <summary>
    /// Button states in order: equipped hides the button; bought shows Equip; otherwise it shows Go
    /// Prestige or Locked. The prestige gate passes when megabossLevel is above
    /// ResetAvailableAfterMegabosses, or equal to it with megabossLives at 0 or below. For example,
    /// with a threshold of 3, level 4 passes, level 3 passes only with no lives left, and level 2
    /// never passes.
    /// </summary>
    public void SetArmorData(int index, bool bought, bool equipped, int megabossLevel, int worldLevel, int megabossLives, int armorIndexToUnlock, int armorIndexLastUnlocked) {
        _buyArmorButton.gameObject.SetActive(!equipped);

        if (equipped) {
            _buyArmorButtonText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.Equipped);
            _buyArmorButton.enabled = false;
            _buyArmorButtonSprite.SetSprite("btnUnavailable");

            if (_buyArmorButtonFlare.gameObject.activeSelf) _buyArmorButtonFlare.gameObject.SetActive(false);

            _unlockArmorText.gameObject.SetActive(false);
        }
        else if (bought) {
            _buyArmorButtonText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.Equip);
            _buyArmorButton.enabled = true;
            _buyArmorButtonSprite.SetSprite("btn");

            if (_buyArmorButtonFlare.gameObject.activeSelf) _buyArmorButtonFlare.gameObject.SetActive(false);

            _unlockArmorText.gameObject.SetActive(false);
        }
        else {
            //check if available
            if (megabossLevel > MainManager.Instance.DynamicBalanceData.ResetAvailableAfterMegabosses || (megabossLevel == MainManager.Instance.DynamicBalanceData.ResetAvailableAfterMegabosses && megabossLives <= 0)) {
                //check if this is the reset we need
                if (armorIndexToUnlock != -1 && armorIndexToUnlock == index) {
                    _buyArmorButtonText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.GoPrestige);
                    _buyArmorButton.enabled = true;
                    _buyArmorButtonSprite.SetSprite("btnRed");

                    if (!_buyArmorButtonFlare.gameObject.activeSelf) _buyArmorButtonFlare.gameObject.SetActive(true);

                    _unlockArmorText.gameObject.SetActive(true);
                    _unlockArmorText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.YouAreReadyToReborn);
                }
                else {
                    _buyArmorButtonText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.Locked);
                    _buyArmorButton.enabled = false;
                    _buyArmorButtonSprite.SetSprite("btnUnavailable");

                    if (_buyArmorButtonFlare.gameObject.activeSelf) _buyArmorButtonFlare.gameObject.SetActive(false);

                    _unlockArmorText.gameObject.SetActive(true);
                    _unlockArmorText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.RebornAsNewHero);
                }
            }
            else {
                _buyArmorButtonText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.Locked);
                _buyArmorButton.enabled = false;
                _buyArmorButtonSprite.SetSprite("btnUnavailable");

                if (_buyArmorButtonFlare.gameObject.activeSelf) _buyArmorButtonFlare.gameObject.SetActive(false);

                _unlockArmorText.gameObject.SetActive(true);
                _unlockArmorText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.RebornAsNewHero);
            }
        }

        //set reborn text
        _rebornText.text = MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.PrestigeX, new string[]{ (index).ToString() });

        // Only the scroll bar's current preview and its two neighbours are refreshed, using the
        // scroll index rather than the index argument. For example, at index 0 only 0 and 1 are
        // touched, because −1 is skipped. Previews farther away keep their previous state.
        for (int i = _armorScrollBar.CurrentIndex - 1; i <= _armorScrollBar.CurrentIndex + 1; i++) {
            if (i < 0 || i >= _armorList.Count) continue;

            //check if armor is unlocked
            bool isUnlocked = _armorList[i].UnlockWorld <= worldLevel + 1;

            _playerArmorLockedSpritesList[i].gameObject.SetActive(!isUnlocked);
            _playerAnimatorsList[i].gameObject.SetActive(isUnlocked);
            
            if (isUnlocked) {
                //reset animation state
                _playerAnimatorsList[i].Play("Idle");
                
                // The centered preview animates and its neighbours are frozen on their Idle pose
                // with speed 0.
                if (i == _armorScrollBar.CurrentIndex) {
                    _playerAnimatorsList[i].speed = 1f;
                }
                else {
                    _playerAnimatorsList[i].speed = 0f;
                }
            }
        }

		_nameScroll.SetText(_armorList[index].NameData.GetName());

		ArmorData armorDataToShow = null;

		// For a bought armor the stats come from armorIndexLastUnlocked, while the name above
		// still comes from index.
		if (bought) armorDataToShow = _armorList[armorIndexLastUnlocked];
		else armorDataToShow = _armorList[index];

		// The stats entry must contain the AllDamage key, otherwise the dictionary indexer throws.
		var attackValue = armorDataToShow.AffectedPropertiesDictionary[Constants.Gameplay.EquipmentAffectedPropertyTypes.AllDamage];

		_propertiesScrolls[0].SetText(MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.ArmorDescAllDmgBon, new String[]{ attackValue.ToString() }));
		_propertiesScrolls[1].SetText(MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.ArmorDescGoldMul, new String[]{ armorDataToShow.RewardMultiplier.ToString() }));
		// Needs at least three property scrolls. The skull bonus is SkullsRebornIncrement ×
		// (UnlockWorld − 1). For example, an increment of 5 and UnlockWorld 3 give 10.
		_propertiesScrolls[2].SetText(MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.ArmorDescSkullsMb, new String[] { (MainManager.Instance.DynamicBalanceData.SkullsRebornIncrement * (armorDataToShow.UnlockWorld - 1)).ToString() }));
    }

    /// <summary>
    /// Uses the same prestige gate as SetArmorData. When it passes and an armor is pending, the
    /// marker is reparented under that preview's body at offset (1, −0.5, −2). In every other case
    /// it is hidden.
    /// </summary>
    public void EnableExclamation(int megabossLevel, int megabossLives, int armorIndexToUnlock) {
        //check if available
        if (megabossLevel > MainManager.Instance.DynamicBalanceData.ResetAvailableAfterMegabosses || (megabossLevel == MainManager.Instance.DynamicBalanceData.ResetAvailableAfterMegabosses && megabossLives <= 0)) {
            if (armorIndexToUnlock != -1) {
                _newArmorSprite.gameObject.SetActive(true);
                _newArmorSprite.transform.SetParent(_playerAnimatorsList[armorIndexToUnlock].transform, false);
                _newArmorSprite.transform.localPosition = new Vector3(1f, -0.5f, -2f);
            }
            else {
                _newArmorSprite.gameObject.SetActive(false);
            }
        }
        else {
            _newArmorSprite.gameObject.SetActive(false);
        }
    }
    
    public void DisableExclamation() {
        _newArmorSprite.gameObject.SetActive(false);
    }

    #endregion

    /// <summary>
    /// Only the end of NewSword resets the preview to Idle from frame 0; other animations are left
    /// alone.
    /// </summary>
    private void HandlePlayerAnimatorOnAnimationFinished(Animator target, string animationName) {
        //play idle
        if (animationName == "NewSword") {
            target.Play("Idle", 0, 0f);
        }
    }

    /// <summary>
    /// Spins the button flare at 30 degrees per second clockwise while it is active.
    /// smoothDeltaTime evens out single slow frames.
    /// </summary>
    private void Update() {
        if (_buyArmorButtonFlare.isActiveAndEnabled) {
            _buyArmorButtonFlare.transform.Rotate(Vector3.forward, -30f * Time.smoothDeltaTime);
        }
    }

    #endregion
}
