/*
 * Contract for ad setup, rewarded and interstitial display, readiness and showing checks, and
 * state and event notifications.
 */
using System;

public interface IAdsWrapper
{
  event Action<AdsConstants.EStates> OnStateChanged;
  event Action<AdsConstants.EEvents> OnEvent;

  void Init();
  bool RewardedVideoIsReady();
  bool ShowRewardedVideo();
  void ShowInterstitial();

  bool AnyVideoIsShowing();
}
