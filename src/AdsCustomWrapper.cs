/*
 * Wraps the AdinCube SDK's rewarded, interstitial and banner ads behind IAdsWrapper, running
 * rewarded video through a small state machine. Init resets the fields, subscribes handlers to the
 * SDK event managers, initialises interstitials and enters Caching. Entering Caching starts a
 * coroutine that fetches and then polls for up to about two minutes. Rewarded callbacks move the
 * state from fetched to Ready, from shown to Showing, and from hidden or error back to Caching.
 * While an ad is on screen, MainManager's time state and audio are switched, and they are switched
 * back when it closes.
 */
using System.Collections;
using AdinCubeUnitySDK.Scripts.Banner;
using AdinCubeUnitySDK.Scripts.Interstitial;
using AdinCubeUnitySDK.Scripts.Rewarded;
using UnityEngine;
using EEvents = AdsConstants.EEvents;
using EStates = AdsConstants.EStates;

public class AdsCustomWrapper : MonoBehaviour, IAdsWrapper
{
    #region Fields

    /// <summary>
    /// Rewarded-video state. Apart from the reset in Init, it changes only through QueueState, so
    /// listeners hear each change once.
    /// </summary>
    private EStates _state;

    private bool _bannerIsVisible;

    /// <summary>
    /// Set when an interstitial is requested and cleared by its close or error callback. It blocks
    /// a second Show and counts toward AnyVideoIsShowing.
    /// </summary>
    private bool _interstitialIsShown;

    #endregion

    #region Properties

    public event System.Action<EStates> OnStateChanged = a => { };

    public event System.Action<EEvents> OnEvent = a => { };

    public event System.Action<float> OnBannerHeightChanged = a => { };

    #endregion

    #region SdkMethods

    public void Init()
    {
        // Resetting to Null makes the QueueState(Caching) below a real change, so the fetch
        // coroutine starts even on a repeated Init.
        _state = EStates.Null;
        _bannerIsVisible = false;
        _interstitialIsShown = false;

        AdinCubeRewardedEventManager.OnAdShown += AdShown;
        AdinCubeRewardedEventManager.OnAdHidden += AdHidden;
        AdinCubeRewardedEventManager.OnAdFetched += AdFetched;
        AdinCubeRewardedEventManager.OnFetchError += AdFetchError;
        AdinCubeRewardedEventManager.OnAdCompleted += AdCompleted;
        AdinCubeRewardedEventManager.OnError += AdError;

        AdinCubeInterstitialEventManager.OnAdShown += InterstitialAdOpened;
        AdinCubeInterstitialEventManager.OnAdHidden += InterstitialAdClosed;
        AdinCubeInterstitialEventManager.OnError += InterstitialAdError;

        AdinCubeBannerEventManager.OnAdShown += BannerShown;

        AdinCube.SetIOSAppKey("YOUR_IOS_APP_KEY");
        AdinCube.SetAndroidAppKey("YOUR_ANDROID_APP_KEY");

        AdinCube.Interstitial.Init();

        QueueState(EStates.Caching);
    }

    private void QueueState(EStates newState)
    {
        // A request for the current state does nothing: no event is raised and no coroutine is
        // started.
        if(newState != _state)
        {
            _state = newState;
            
            if(OnStateChanged != null)
            {
                OnStateChanged(_state);
            }
            
            switch(_state)
            {
                case EStates.Null:
                    break;
                // Entering Caching starts a fetch cycle; a fetch error while Caching restarts it.
                case EStates.Caching:
                    StartCoroutine(CacheCoroutine());
                    break;
                case EStates.Ready:
                    break;
                case EStates.Showing:
                    break;
            }
        }
    }

    private void AdShown()
    {
        // The true calls here are undone by the matching false calls in AdHidden.
        MainManager.Instance.SetTimeState(true);
        MainManager.Instance.GlobalSound.MuteAllAudio(true);
        
        if(OnEvent != null)
        {
            OnEvent(EEvents.Opened);
        }

        QueueState(EStates.Showing);
    }

    private void AdHidden()
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        Screen.orientation = ScreenOrientation.AutoRotation;

        MainManager.Instance.SetTimeState(false);
        MainManager.Instance.GlobalSound.MuteAllAudio(false);

        if(OnEvent != null)
        {
            OnEvent(EEvents.Closed);
        }

        QueueState(EStates.Caching);
    }
    
    private void AdFetched()
    {
        QueueState(EStates.Ready);
    }

    private void AdFetchError(string error)
    {
        // QueueState would ignore an unchanged Caching state, so the cycle is restarted by hand.
        // StopAllCoroutines stops every coroutine on this behaviour, not just the fetch.
        if(_state == EStates.Caching)
        {
            StopAllCoroutines();
            StartCoroutine(CacheCoroutine());
        }
        else
        {
            QueueState(EStates.Caching);
        }
    }

    private void AdCompleted()
    {
        if(OnEvent != null)
        {
            OnEvent(EEvents.Reward);
        }
    }

    private void AdError(string error)
    {
        if(OnEvent != null)
        {
            OnEvent(EEvents.Error);
        }

        QueueState(EStates.Caching);
    }

    #endregion

    #region IEnumerators

    private IEnumerator CacheCoroutine()
    {
        // Both places that start this coroutine have already set Caching, so this call changes
        // nothing and cannot start a second coroutine.
        QueueState(EStates.Caching);

        yield return new WaitForSecondsRealtime(1);

        AdinCube.Rewarded.Fetch();

        // The loop polls once per real-time second, unaffected by Time.timeScale. That gives 120
        // polls, roughly two minutes, after the fetch.
        int timeout = 120;

        while(_state == EStates.Caching && timeout > 0)
        {
            yield return new WaitForSecondsRealtime(1);
            timeout--;
        }

        // Zero means all 120 polls ran, so the fetch is handled like a failed one and retried.
        if(timeout <= 0)
        {
            AdFetchError("timeout");
        }
    }

    #endregion

    #region Methods

    public bool RewardedVideoIsReady()
    {
        // The wrapper's own state and the SDK's readiness must both agree.
        return _state == EStates.Ready && AdinCube.Rewarded.IsReady();
    }

    public bool ShowRewardedVideo()
    {
        if(RewardedVideoIsReady())
        {
            AdinCube.Rewarded.Show();
            return true;
        }
        else
        {
            // A refused show reports Error to listeners and drops back to Caching for a new fetch.
            AdError(null);
            return false;
        }
    }

    public void UpdateOnAppUnpause()
    {
        // After a resume, any state other than Ready or Showing forces a fresh fetch cycle through
        // AdFetchError.
        if(_state != EStates.Ready && _state != EStates.Showing)
        {
            AdFetchError("force cache after suspend");
        }
    }

    public bool AnyVideoIsShowing()
    {
        return _state == EStates.Showing || _interstitialIsShown;
    }

    #endregion

    #region InterstitialMethods

    private void InterstitialAdOpened()
    {
        MainManager.Instance.SetTimeState(true);
        MainManager.Instance.GlobalSound.MuteAllAudio(true);
    }

    private void InterstitialAdClosed()
    {
        _interstitialIsShown = false;

        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        Screen.orientation = ScreenOrientation.AutoRotation;

        MainManager.Instance.SetTimeState(false);
        MainManager.Instance.GlobalSound.MuteAllAudio(false);
    }

    private void InterstitialAdError(string errorCode)
    {
        _interstitialIsShown = false;
    }

    #endregion

    #region BannerMethods

    private void BannerShown()
    {
        // The SDK height is scaled and divided by 100; for example, a height of 100 with a scale
        // of 1.5 gives 1.5. The field initialiser's empty handler keeps this call valid with no
        // subscribers.
        OnBannerHeightChanged(AdinCube.Banner.GetHeight() * MainManager.Instance.CameraResolutionScale / 100f);
    }

    public void ShowInterstitial()
    {
        if(!_interstitialIsShown)
        {
            // The flag is set before Show, so calls made while the interstitial is up are ignored
            // until a close or error callback clears it.
            _interstitialIsShown = true;
            AdinCube.Interstitial.Show();
        }
    }

    public void ShowBanner()
    {

    }

    public void HideBanner()
    {

    }

    #endregion
}
