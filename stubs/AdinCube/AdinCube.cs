// AdinCube Unity SDK (AdinCube with Interstitial, Rewarded and Banner, and their event managers): plain stand-in; no ad is ever ready, a fetch or an interstitial show reports an error.
using System;
using AdinCubeUnitySDK.Scripts.Interstitial;
using AdinCubeUnitySDK.Scripts.Rewarded;

public static class AdinCube
{
	private const string NO_FILL = "No ad available";

	public static void SetIOSAppKey(string appKey)
	{
	}

	public static void SetAndroidAppKey(string appKey)
	{
	}

	public static class Interstitial
	{
		public static void Init()
		{
		}

		public static void Show()
		{
			AdinCubeInterstitialEventManager.RaiseError(NO_FILL);
		}
	}

	public static class Rewarded
	{
		public static void Fetch()
		{
			AdinCubeRewardedEventManager.RaiseFetchError(NO_FILL);
		}

		public static bool IsReady()
		{
			return false;
		}

		/// <summary>
		/// Does nothing in this stub and raises no event, while the real SDK shows a fetched
		/// rewarded ad and reports it through the rewarded event manager.
		/// </summary>
		public static void Show()
		{
		}
	}

	public static class Banner
	{
		public static int GetHeight()
		{
			return 0;
		}
	}
}

namespace AdinCubeUnitySDK.Scripts.Rewarded
{
	public static class AdinCubeRewardedEventManager
	{
		public static event Action OnAdShown;
		public static event Action OnAdHidden;
		public static event Action OnAdFetched;
		public static event Action<string> OnFetchError;
		public static event Action OnAdCompleted;
		public static event Action<string> OnError;

		internal static void RaiseFetchError(string error)
		{
			OnFetchError?.Invoke(error);
		}
	}
}

namespace AdinCubeUnitySDK.Scripts.Interstitial
{
	public static class AdinCubeInterstitialEventManager
	{
		public static event Action OnAdShown;
		public static event Action OnAdHidden;
		public static event Action<string> OnError;

		internal static void RaiseError(string error)
		{
			OnError?.Invoke(error);
		}
	}
}

namespace AdinCubeUnitySDK.Scripts.Banner
{
	public static class AdinCubeBannerEventManager
	{
		public static event Action OnAdShown;
	}
}
