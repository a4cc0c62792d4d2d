/*
 * Runs a single-slot queue of overlay entries on top of the GUI: entries wait in a list and one at
 * a time becomes active, which shows its window or tutorial or starts a timed screen block, and
 * removing it hides that and promotes the next. After each change UpdateFadeAndTime compares the
 * active entry's fade flag with the current fade state to fade the backdrop sprite in or out and
 * call MainManager's SetTimeState. A reference-counted collider blocks input while any timed block
 * is pending, including the short one around each window show or hide. Init must run before
 * anything is enqueued, since it creates the queue and prepares every window.
 */
using System;
using System.Collections;
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;


public class UITopGUIOverlay : MonoBehaviour
{
    #region Events

    /// <summary>
    /// Raised from the fade button's OnDown, wired in Init, with the touch that hit the backdrop.
    /// </summary>
    public event System.Action<tk2dUITouch> OnFadeTapped;

    private void DispatchOnFadeTapped(tk2dUITouch touch)
    {
        if (OnFadeTapped != null)
        {
            OnFadeTapped(touch);
        }
    }

    #endregion
    
    
    #region Members

    [SerializeField]
    tk2dSlicedSprite fadeSprite;

    [SerializeField]
    BoxCollider fadeCollider;

    [SerializeField]
    tk2dUIItem fadeButton;

    [SerializeField]
    BoxCollider delayedBlocker;

    [SerializeField]
    UIMessageWindow _messageWindow;

    [SerializeField]
    DailyMissionWindow _missionWindow;

    [SerializeField]
    RewardWindow _rewardGetWindow;

    [SerializeField]
    AdvancedRewardWindow _advancedRewardGetWindow;

    [SerializeField]
    BossRewardWindow _bossRewardGetWindow;

    [SerializeField]
    ActivePotionsWindow _activePotionsListWindow;

    [SerializeField]
    UIMiniMessageWindow _miniMessageWindow;

    [SerializeField]
    RouletteWindow _rouletteWindow;

    [SerializeField]
    UIWaitWindow _waitWindow;

    [SerializeField]
    UIBannerWindow _bannerWindow;

    [SerializeField]
    UIRatingWindow _ratingWindow;

    [SerializeField]
    TutorialOverlay _tutorialOverlay;


    /// <summary>
    /// Pending entries, front first; an entry leaves this list when it is promoted to active.
    /// </summary>
    List<TopGuiOverlayQueueParamsBase> _queue;
    TopGuiOverlayQueueParamsBase _activeParams;

    /// <summary>
    /// True while the backdrop is shown or fading in; Init sets it true so its first
    /// UpdateFadeAndTime call takes the hide branch and snaps the backdrop off.
    /// </summary>
    bool _fadeIsActive;

    /// <summary>
    /// Count of running BlockScreenCoroutine calls; the blocker collider is on whenever this is
    /// above zero.
    /// </summary>
    int _delayedBlockerCalls;


    public UIMessageWindow MessageWindow
    {
        get { return _messageWindow; }
    }

    public DailyMissionWindow MissionWindow
    {
        get { return _missionWindow; }
    }

    public RewardWindow RewardGetWindow
    {
        get { return _rewardGetWindow; }
    }

    public AdvancedRewardWindow AdvancedRewardGetWindow
    {
        get { return _advancedRewardGetWindow; }
    }

    public BossRewardWindow BossRewardGetWindow
    {
        get { return _bossRewardGetWindow; }
    }

    public ActivePotionsWindow ActivePotionsListWindow
    {
        get { return _activePotionsListWindow; }
    }

    public UIMiniMessageWindow MiniMessageWindow
    {
        get { return _miniMessageWindow; }
    }

    public RouletteWindow RouletteSpinWindow
    {
        get { return _rouletteWindow; }
    }

    public UIWaitWindow WaitWindow
    {
        get { return _waitWindow; }
    }

    public UIBannerWindow BannerWindow
    {
        get { return _bannerWindow; }
    }

    public UIRatingWindow RatingWindow
    {
        get { return _ratingWindow; }
    }

    public TutorialOverlay Tutorial
    {
        get { return _tutorialOverlay; }
    }
    
    #endregion


    #region Public functions

    public void Init()
    {
        _queue = new List<TopGuiOverlayQueueParamsBase>();
        _activeParams = null;

        _fadeIsActive = true;

        _delayedBlockerCalls = 0;

        fadeSprite.transform.position = new Vector3(0.0f, 0.0f, fadeSprite.transform.position.z);
        // Sprite dimensions are the camera rect scaled by 100 and rounded up, e.g. 10.24 by 7.68
        // units gives 1024 by 768, while the colliders take the rect in units; all are centred at
        // x and y 0, keeping their z.
        fadeSprite.dimensions = new Vector2(Mathf.CeilToInt(MainManager.Instance.GlobalCameraRect.size.x * 100.0f), Mathf.CeilToInt(MainManager.Instance.GlobalCameraRect.size.y * 100.0f));
        
        fadeCollider.size = new Vector3(MainManager.Instance.GlobalCameraRect.size.x, MainManager.Instance.GlobalCameraRect.size.y, fadeCollider.size.z);
        fadeButton.OnDown += () => {
            DispatchOnFadeTapped(fadeButton.Touch);
        };

        delayedBlocker.transform.position = new Vector3(0.0f, 0.0f, delayedBlocker.transform.position.z);
        delayedBlocker.size = new Vector3(MainManager.Instance.GlobalCameraRect.size.x, MainManager.Instance.GlobalCameraRect.size.y, delayedBlocker.size.z);

        // Each window is initialised, which scales its container to zero, then deactivated until
        // an entry shows it.
        _messageWindow.Init();
        _messageWindow.gameObject.SetActive(false);

        _missionWindow.Init();
        _missionWindow.gameObject.SetActive(false);

        _rewardGetWindow.Init();
        _rewardGetWindow.gameObject.SetActive(false);

        _advancedRewardGetWindow.Init();
        _advancedRewardGetWindow.gameObject.SetActive(false);

        _bossRewardGetWindow.Init();
        _bossRewardGetWindow.gameObject.SetActive(false);

        _activePotionsListWindow.Init();
        _activePotionsListWindow.gameObject.SetActive(false);

        _miniMessageWindow.Init();
        _miniMessageWindow.gameObject.SetActive(false);

        _bannerWindow.Init();
        _bannerWindow.gameObject.SetActive(false);

        _ratingWindow.Init();
        _ratingWindow.gameObject.SetActive(false);

        _rouletteWindow.Init();
        _rouletteWindow.gameObject.SetActive(false);

        _waitWindow.Init();
        _waitWindow.gameObject.SetActive(false);

        _tutorialOverlay.Init();
        _tutorialOverlay.Hide();
        _tutorialOverlay.HideSkip();

        // With no active entry this clears the backdrop at once, without a tween or a time-state
        // call; the blocker starts off with its counter at zero.
        UpdateFadeAndTime(true);
        delayedBlocker.gameObject.SetActive(false);
	}

    public void EnqueueParamsNormal(TopGuiOverlayQueueParamsBase parameters)
    {
        _queue.Add(parameters);
        UpdateQueue();
    }

    /// <summary>
    /// Goes to the front but does not interrupt the active entry; it is promoted as soon as the
    /// current one is removed.
    /// </summary>
    public void EnqueueParamsCritical(TopGuiOverlayQueueParamsBase parameters)
    {
        _queue.Insert(0, parameters);
        UpdateQueue();
    }

    /// <summary>
    /// Expects an active entry. Undoes what UpdateQueue did for its kind, then promotes the next
    /// entry before the fade is reconciled, so two fading windows in a row keep the backdrop and
    /// time state unchanged.
    /// </summary>
    public void RemoveActiveParams()
    {
        switch (_activeParams.Type)
        {
            case TopGuiOverlayQueueParamsBase.Types.BlockScreen:
                {
                    var bsParams = (TopGuiOverlayQueueParamsBlockScreen)_activeParams;
                    // Transforms get their saved z back before the deactivate callback runs.
                    bsParams.ResetAvailableTransforms();
                    if (bsParams.OnDeactivateCallback != null)
                    {
                        bsParams.OnDeactivateCallback();
                    }
                }
                break;

            case TopGuiOverlayQueueParamsBase.Types.Tutorial:
                _tutorialOverlay.Hide();
                _tutorialOverlay.ResetData();
                break;

            case TopGuiOverlayQueueParamsBase.Types.Window:
                // Input is blocked for 0.175 s of real time, outlasting the 0.125 s hide tween;
                // the window object is disabled only when that tween completes.
                BlockScreen(0.175f, null, true);
                var activeWindow = ((TopGuiOverlayQueueParamsWindow)_activeParams).Window;
                activeWindow.HideContainer(() => {
                    activeWindow.gameObject.SetActive(false);
                });
                break;
        }

        // Must be cleared before UpdateQueue, which promotes only into an empty slot.
        _activeParams = null;

        UpdateQueue();
    }

    /// <summary>
    /// Drops only the leading run of matching entries from the front of the queue. A matching entry
    /// behind a non-matching one stays queued, and the active entry is removed only if its tag matches.
    /// </summary>
    public void RemoveParamsByTag(string tag)
    {
        while (_queue.Count > 0)
        {
            // A null tag never matches and stops the loop; CompareTo compares by the current
            // culture.
            if ((_queue[0].Tag == null) || (_queue[0].Tag.CompareTo(tag) != 0))
            {
                break;
            }

            _queue.RemoveAt(0);
        }
        
        if ((_activeParams != null) && (_activeParams.Tag != null) && (_activeParams.Tag.CompareTo(tag) == 0))
        {
            RemoveActiveParams();
        }
    }
    
    #endregion


    #region Private functions

    /// <summary>
    /// Promotes the front entry only when nothing is active but always reconciles the fade, so a
    /// call with an entry already active just refreshes fade and time state.
    /// </summary>
    void UpdateQueue()
    {
        if ((_queue.Count > 0) && (_activeParams == null))
        {
            _activeParams = _queue[0];
            _queue.RemoveAt(0);

            switch (_activeParams.Type)
            {
                case TopGuiOverlayQueueParamsBase.Types.BlockScreen:
                    {
                        var bsParams = (TopGuiOverlayQueueParamsBlockScreen)_activeParams;
                        // Listed transforms move to the blocker's z minus 1 before the blocker
                        // turns on, and the entry removes itself through RemoveActiveParams when
                        // the delay ends in scaled time, e.g. a 1.5 s delay takes 3 s of real time
                        // at time scale 0.5.
                        bsParams.SetupAvailableTransforms(delayedBlocker.transform.position.z);
                        if (bsParams.OnActivateCallback != null)
                        {
                            bsParams.OnActivateCallback();
                        }
                        BlockScreen(bsParams.BlockScreenDelay, RemoveActiveParams, false);
                    }
                    break;

                case TopGuiOverlayQueueParamsBase.Types.Tutorial:
                    if (_activeParams.OnActivateCallback != null)
                    {
                        // The callback runs before Show.
                        _activeParams.OnActivateCallback();    
                    }
			        _tutorialOverlay.Show();
                    break;

                case TopGuiOverlayQueueParamsBase.Types.Window:
                    // The object is enabled before the scale-up tween so the container visibly
                    // grows from zero; the blocker covers the 0.125 s tween with 0.175 s of real
                    // time.
                    BlockScreen(0.175f, null, true);
                    var wParams = (TopGuiOverlayQueueParamsWindow)_activeParams;
                    wParams.Window.gameObject.SetActive(true);
                    wParams.Window.ShowContainer();
                    if (wParams.OnActivateCallback != null)
                    {
                        wParams.OnActivateCallback();
                    }
                    MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.New);
                    break;
            }
        }

        UpdateFadeAndTime(false);
    }

    void BlockScreen(float delay, Action onComplete, bool useUnscaledTime)
    {
        StartCoroutine(BlockScreenCoroutine(delay, onComplete, useUnscaledTime));
    }

    IEnumerator BlockScreenCoroutine(float delay, Action onComplete, bool useUnscaledTime)
    {
        // The first of overlapping calls turns the blocker on and the last to finish turns it off,
        // e.g. a 0.175 s window block at 0 s and a 1 s block at 0.1 s keep it on until 1.1 s.
        _delayedBlockerCalls++;

        if (_delayedBlockerCalls == 1)
        {
            delayedBlocker.gameObject.SetActive(true);
        }

        if (useUnscaledTime)
        {
            yield return new WaitForSecondsRealtime(delay);
        }
        else
        {
            yield return new WaitForSeconds(delay);
        }

        _delayedBlockerCalls--;

        if (_delayedBlockerCalls == 0)
        {
            delayedBlocker.gameObject.SetActive(false);
        }

        // onComplete runs after the counter drops, so an onComplete that starts another block
        // turns the blocker back on.
        if (onComplete != null)
        {
            onComplete();   
        }
    }

    void UpdateFadeAndTime(bool initCall)
    {
        // Fades in only when the backdrop is off and the active entry asks for it; fades out only
        // when it is on and there is no entry or one without the flag. When the need has not
        // changed, nothing happens.
        if ((_fadeIsActive == false) && (_activeParams != null) && (_activeParams.UseFadeAndStopTime))
        {
            // Killing by this object's id stops a running fade-out so its OnComplete cannot
            // disable the sprite during the fade-in; SetUpdate(true) runs the tween regardless of
            // Time.timeScale.
            DOTween.Kill(GetHashCode());
            if (initCall == false)
            {
                fadeSprite.gameObject.SetActive(true);
                MainManager.Instance.SetTimeState(true);
                DOTween.ToAlpha(() => fadeSprite.color, newColor => fadeSprite.color = newColor, 0.75f, UIWindowBase.WINDOW_SHOW_TIME).SetId(GetHashCode()).SetUpdate(true);
            }
            else
            {
                fadeSprite.gameObject.SetActive(true);
                fadeSprite.color = new Color(fadeSprite.color.r, fadeSprite.color.g, fadeSprite.color.b, 0.75f);
            }
            _fadeIsActive = true;    
        }
        else if (_fadeIsActive)
        {
            if ((_activeParams == null) || (_activeParams.UseFadeAndStopTime == false))
            {
                DOTween.Kill(GetHashCode());
                if (initCall == false)
                {
                    MainManager.Instance.SetTimeState(false);
                    // The sprite is disabled only after alpha reaches 0 over WINDOW_SHOW_TIME.
                    DOTween.ToAlpha(() => fadeSprite.color, newColor => fadeSprite.color = newColor, 0.0f, UIWindowBase.WINDOW_SHOW_TIME).SetId(GetHashCode()).SetUpdate(true).OnComplete(() => {
                        fadeSprite.gameObject.SetActive(false);
                    });
                }
                else
                {
                    fadeSprite.color = new Color(fadeSprite.color.r, fadeSprite.color.g, fadeSprite.color.b, 0.0f);
                    fadeSprite.gameObject.SetActive(false);
                }
                _fadeIsActive = false;
            }
        }
    }

    #endregion
}
