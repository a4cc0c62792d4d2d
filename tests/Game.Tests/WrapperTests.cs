using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VoxelBusters.NativePlugins;
using Xunit;
using Entries = LocalizationManager.Entries;

// The service wrappers as MainManager creates them, over the stand-ins: nothing is paid, no ad is
// ready, nobody is signed in.
public class WrapperTests
{
	const string Diamonds01 = "com.branelio.tapknight.diamonds01";
	const string Permanent = "com.branelio.tapknight.3xpermanent";
	const string RemoveAds = "com.branelio.tapknight.removeads";

	// Boots with the store offering these products (the store settings are global, so they are put back).
	static MainManager BootWithStore(params BillingProduct[] products)
	{
		BillingProduct[] shipped = NPSettings.Billing.Products;
		NPSettings.Billing.Products = products;
		try
		{
			return Boot.Game(true);
		}
		finally
		{
			NPSettings.Billing.Products = shipped;
		}
	}

	[Fact]
	public void UnpaidPurchaseEndsInAnErrorAndStorePricesAreShown()
	{
		MainManager game = BootWithStore(new BillingProduct { ProductIdentifier = Diamonds01, Price = 2.29f, CurrencyCode = "EUR", LocalizedPrice = "2,29 EUR" });

		// The store's own price replaces the built-in one.
		Assert.True(game.Billing.InAppsFetched);
		Assert.Equal("2,29 EUR", game.InAppsDictionary[Diamonds01].PriceString);
		Assert.Equal("EUR", game.InAppsDictionary[Diamonds01].Currency);

		// Every buy ends with one result, which the shop's wait window waits for.
		List<Tuple<string, string>> results = new List<Tuple<string, string>>();
		game.Billing.OnProductBuyCompleted += (id, error) => results.Add(Tuple.Create(id, error));
		game.Billing.BuyProduct(Diamonds01);
		game.Billing.BuyProduct(Permanent);
		Boot.Step(0.05f, 5);

		Assert.Equal(2, results.Count);
		Assert.Equal(Diamonds01, results[0].Item1);
		Assert.False(string.IsNullOrEmpty(results[0].Item2));
		// A product the store does not offer fails at once.
		Assert.Equal(Tuple.Create<string, string>(null, BillingConstants.ERROR_GENERAL), results[1]);
		Assert.Empty(FrameLoop.Errors);
	}

	[Fact]
	public void RestoreStartedByThePlayerIsReportedAsManual()
	{
		MainManager game = BootWithStore(new BillingProduct { ProductIdentifier = RemoveAds, Price = 0.99f, CurrencyCode = "USD", LocalizedPrice = "$0.99" });
		VoxelBusters.NativePlugins.Billing.MarkPurchased(RemoveAds);
		List<Tuple<string, string>> buys = new List<Tuple<string, string>>();
		List<Tuple<List<string>, string, bool>> restores = new List<Tuple<List<string>, string, bool>>();
		game.Billing.OnProductBuyCompleted += (id, error) => buys.Add(Tuple.Create(id, error));
		game.Billing.OnProductsRestoreCompleted += (ids, error, manual) => restores.Add(Tuple.Create(ids, error, manual));

		// A product bought before is not sold again: the player is offered a restore.
		game.Billing.BuyProduct(RemoveAds);
		Assert.Equal(Tuple.Create<string, string>(null, BillingConstants.ERROR_RESTORE_OFFER), buys.Single());

		// The restore button, then the store restoring on its own: only the first is manual.
		game.Billing.RestorePurchases();
		NPBinding.Billing.RestorePurchases();
		Assert.Equal(2, restores.Count);
		Assert.Contains(RemoveAds, restores[0].Item1);
		Assert.Null(restores[0].Item2);
		Assert.True(restores[0].Item3);
		Assert.False(restores[1].Item3);
		Assert.Empty(FrameLoop.Errors);
	}

	[Fact]
	public void RewardedVideoNotReadyReportsAnErrorAndAFailedInterstitialLeavesNoneShowing()
	{
		MainManager game = Boot.Game(true);
		Boot.Step(0.5f, 6);
		List<AdsConstants.EEvents> events = new List<AdsConstants.EEvents>();
		game.Ads.OnEvent += events.Add;

		Assert.False(game.Ads.ShowRewardedVideo());
		Assert.Equal(new[] { AdsConstants.EEvents.Error }, events);

		// A failed interstitial leaves nothing showing (cloud conflicts wait for that).
		game.Ads.ShowInterstitial();
		Assert.False(game.Ads.AnyVideoIsShowing());

		// A fetch error while caching starts the next fetch a second later, so caching goes on.
		int fetchErrors = 0;
		Action<string> count = error => fetchErrors++;
		AdinCubeUnitySDK.Scripts.Rewarded.AdinCubeRewardedEventManager.OnFetchError += count;
		Boot.Step(0.5f, 8);
		AdinCubeUnitySDK.Scripts.Rewarded.AdinCubeRewardedEventManager.OnFetchError -= count;
		Assert.InRange(fetchErrors, 2, 4);
		Assert.Empty(FrameLoop.Errors);
	}

	[Fact]
	public void ReminderNotificationsAreScheduledOnPauseAndClearedOnResume()
	{
		MainManager game = Boot.Game(true);
		NotificationService service = NPBinding.NotificationService;
		service.CancelAllLocalNotification();
		LocalizationManager texts = game.GlobalLocalization;
		// Mana full in a minute: the reminder is made last but fires first.
		game.SaveFile.showDragons = true;
		game.SaveFile.mana = 0;
		game.SaveFile.lastManaIncomeDate = DateTime.UtcNow.AddSeconds(60 - game.DynamicBalanceData.MaxMana * game.DynamicBalanceData.ManaIncomeInterval);

		FrameLoop.SendApplicationPause(true);
		List<CrossPlatformNotification> scheduled = service.ScheduledLocalNotifications.ToList();
		foreach (Entries entry in new[] { Entries.TutorialNotCompletedLocalNotification, Entries.AwayFor3DaysLocalNotification, Entries.AwayFor7DaysLocalNotification, Entries.AwayFor14DaysLocalNotification })
		{
			Assert.Contains(scheduled, n => n.AlertBody == texts.GetEntry(entry));
		}
		// In firing order, the badge counting them.
		Assert.Equal(texts.GetEntry(Entries.ManaReadyLocalNotification), scheduled[0].AlertBody);
		for (int i = 0; i < scheduled.Count; i++)
		{
			Assert.Equal(i + 1, scheduled[i].iOSProperties.BadgeCount);
			Assert.Equal(i + 1, scheduled[i].AndroidProperties.BadgeCount);
			Assert.True(i == 0 || scheduled[i - 1].FireDate <= scheduled[i].FireDate);
		}

		FrameLoop.SendApplicationPause(false);
		Assert.Empty(service.ScheduledLocalNotifications);

		// Switched off by the player: a pause schedules nothing.
		game.LocalNotificationsEnabled = false;
		FrameLoop.SendApplicationPause(true);
		Assert.Empty(service.ScheduledLocalNotifications);
		FrameLoop.SendApplicationPause(false);
		Assert.Empty(FrameLoop.Errors);
	}

	static IEnumerator Then(Coroutine inner, Action done)
	{
		yield return inner;
		done();
	}

	[Fact]
	public void FailedFacebookLoginEndsWithTheDefaultPlayerAndShareReportsFailure()
	{
		MainManager game = Boot.Game(true);
		IFBWrapper facebook = game.Facebook;

		// The login button waits for this coroutine, so it must end.
		bool done = false;
		game.StartCoroutine(Then(game.StartCoroutine(facebook.FullLoginCoroutine()), () => done = true));
		for (int frame = 0; !done; frame++)
		{
			Assert.True(frame < 100, "the login did not end");
			Boot.Step(0.05f);
		}
		Assert.Equal(string.Empty, facebook.Player.ID);
		Assert.Equal("Bot", facebook.FriendsDictionary.Values.Single().FirstName);

		List<bool> shares = new List<bool>();
		facebook.Share(shares.Add, 1000);
		Assert.Equal(new[] { false }, shares);
		Assert.Empty(FrameLoop.Errors);
	}
}
