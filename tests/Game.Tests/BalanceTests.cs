using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Boomlagoon.JSON;
using ScottGarland;
using UnityEngine;
using Xunit;
using static Constants.Gameplay;

// The shipped balance and monetization data as MainManager loads them, and the rules of the data classes built from them.
public class BalanceTests
{
	[Fact]
	public void ShippedBalanceBuildsEveryCatalogue()
	{
		MainManager game = Boot.Game(true);
		BalanceData balance = game.DynamicBalanceData;

		Assert.Equal(Constants.Global.BalanceType.BuiltIn, game.BalanceTypeUsed);
		// A cost for every damage level; dragons have one more entry (level 1 is "locked").
		Assert.Equal(601, balance.KnightDamageList.Count);
		Assert.Equal(601, balance.KnightUpgradeCostList.Count);
		Assert.Equal(52, balance.Dragon1DamageMultipliersList.Count);
		Assert.Equal(52, balance.Dragon1UpgradeCostList.Count);
		Assert.Equal(20, balance.DragonHelpersUnlockList.Count);
		Assert.Equal("100", balance.HelpersUnlockMonsters[UpgradeTypes.Dragon2].ToString());
		Assert.Equal(16, balance.StaticAchievementsDataDictionary.Count);
		Assert.Equal(21, game.PotionsDataDictionary.Count);
		Assert.Equal(7 * 7 + 60 + 10, game.EnemyDataDictionary.Count);

		// Health overwrites replace the first computed values only.
		Assert.Equal(new[] { "6", "9", "12" }, balance.MonstersHealthList.Take(3).Select(h => h.ToString()));
		Assert.True(balance.MonstersHealthList[3] > balance.MonstersHealthList[2]);

		// Rings are numbered from 1; a skulls price beats a diamonds price; coins otherwise.
		Assert.Equal(10, game.RingsDataDictionary.Count);
		Assert.Equal(CurrencyTypes.Coins, game.RingsDataDictionary["RN_1"].PriceType);
		Assert.Equal(CurrencyTypes.Diamonds, game.RingsDataDictionary["RN_2"].PriceType);
		Assert.Equal("50", game.RingsDataDictionary["RN_2"].Price.ToString());
		Assert.Equal(CurrencyTypes.Skulls, game.RingsDataDictionary["RN_3"].PriceType);
		Assert.Equal("15", game.RingsDataDictionary["RN_10"].AffectedPropertiesDictionary[EquipmentAffectedPropertyTypes.CriticalChance].ToString());
		Assert.Equal(10, game.ArmorDataList.Count);
		Assert.Equal("AR_IRON", game.ArmorDataList[1].ID);
		Assert.Equal(2, game.ArmorDataList[1].UnlockWorld);
		Assert.Equal(3, game.ArmorDataList[4].RewardMultiplier);

		// Roulette: each reward keeps its wheel position; the multipliers give the maximum and the mean duration.
		Assert.Equal(8, balance.ReturnRouletteRewards.Count);
		Assert.Equal(5, balance.MaxRouletteRewardMultiplier);
		Assert.Equal(30f, balance.AverageReturnRouletteMultiplierDuration);
		var first = (RouletteRewardMultiplierData)balance.ReturnRouletteRewards[0];
		Assert.Equal((0, 2, 30f, "spinWheelMult01"), (first.Index, first.Multiplier, first.Duration, first.SpriteID));
		var diamonds = (RouletteRewardCurrencyData)balance.ReturnRouletteRewards[3];
		Assert.Equal((3, CurrencyTypes.Diamonds, "5"), (diamonds.Index, diamonds.CurrencyType, diamonds.CurrencyAmount.ToString()));
	}

	[Fact]
	public void CostsGrowWithoutStallingOrOverflowing()
	{
		List<BigInteger> costs = Boot.Game(true).DynamicBalanceData.KnightUpgradeCostList;

		Assert.Equal("5", costs[0].ToString());
		for (int i = 1; i < costs.Count; i++)
		{
			Assert.True(costs[i] >= costs[i - 1], "cost " + i + " fell");
		}
		Assert.True(costs[30] > costs[20]);
		// 1.17 a level: 5 * 1.17^600 has 42 digits.
		Assert.InRange(costs[600].ToString().Length, 40, 44);
	}

	[Fact]
	public void ArtefactsAreOrderedByPriceWithTheirLevelPrices()
	{
		MainManager game = Boot.Game(true);
		List<ArtefactData> ordered = game.ArtefactsDataDictionary.Values.OrderBy(a => a.OrderID).ToList();

		Assert.Equal(28, ordered.Count);
		Assert.Equal(Enumerable.Range(1, 28), ordered.Select(a => a.OrderID));
		Assert.Equal(ArtefactTypes.AutoAttackHelperMultiplier, ordered[0].Type);
		for (int i = 2; i < ordered.Count; i++)
		{
			Assert.True(ordered[i].UpgradePriceList[0] >= ordered[i - 1].UpgradePriceList[0]);
		}
		ArtefactData arrow = game.ArtefactsDataDictionary[ArtefactTypes.PeriodicArrow];
		Assert.Equal(5, arrow.TotalLevels);
		Assert.Equal(new[] { "35", "70", "140", "280", "560" }, arrow.UpgradePriceList.Select(p => p.ToString()));
		Assert.Equal(1, game.ArtefactsDataDictionary[ArtefactTypes.MirrorHorse].TotalLevels);
	}

	[Fact]
	public void BalanceRulesOverTheShippedData()
	{
		BalanceData balance = Boot.Game(true).DynamicBalanceData;

		// Three free sword slots, two more for sale at 10 and 100.
		Assert.Equal(new[] { "0", "10", "100", "0" }, new[] { 3, 4, 5, 6 }.Select(s => balance.GetEquipmentPackSlotPrice(s).ToString()));
		Assert.False(balance.CoinGhostCanOfferVideo(3));
		Assert.True(balance.CoinGhostCanOfferVideo(4));

		// Unlocks cycle over the four megaboss entries; sections and the horse are not powerups.
		Assert.Equal(PowerupTypes.Spear, balance.GetFirstUnlockablePowerup(1));
		Assert.Equal(PowerupTypes.RapidSlash, balance.GetFirstUnlockablePowerup(3));
		Assert.Equal(PowerupTypes.Spear, balance.GetFirstUnlockablePowerup(5));
		Assert.Equal(8, balance.GetSecondUnlockBossNumber(1));
		Assert.Equal(20, balance.GetSecondUnlockBossNumber(2));

		PowerupTypes? next = null;
		int bosses = 0;
		balance.GetNextPowerupData(1, 1, 3, false, p => false, ref next, ref bosses);
		Assert.Equal((PowerupTypes.Lightning, 5), (next.Value, bosses));
		// Lightning owned: the rest of megaboss 1 (4 lives x 5 bosses - 3) and then boss 5 of the next.
		balance.GetNextPowerupData(1, 1, 3, false, p => p == PowerupTypes.Lightning, ref next, ref bosses);
		Assert.Equal((PowerupTypes.Cannon, 17 + 5), (next.Value, bosses));
	}

	[Fact]
	public void UpgradePredictorPricesTheTargetBuysAgainstTheCoins()
	{
		MainManager game = Boot.Game(true);
		List<BigInteger> costs = game.DynamicBalanceData.KnightUpgradeCostList;
		List<BigInteger> damage = game.DynamicBalanceData.KnightDamageList;
		UpgradePredictor hero = Predictor(costs[0] + costs[1] + 1, 3, 1);

		Assert.Equal(costs[0] + costs[1] + costs[2], hero.GetTargetCost());
		Assert.False(hero.GetIfTargetBuysAreAvailable());
		Assert.Equal(damage[3], hero.GetDamageForTargetLevel());
		hero.SetTargetBuys(2, true);
		Assert.Equal(costs[0] + costs[1], hero.GetTargetCost());
		Assert.True(hero.GetIfTargetBuysAreAvailable());
		hero.SetCoins(costs[0] + costs[1] - 1);
		Assert.False(hero.GetIfTargetBuysAreAvailable());

		// One level short of the top: only that level is priced, and ten buys would pass the top.
		UpgradePredictor top = Predictor(costs[599] * 100, 10, 600);
		Assert.Equal(costs[599], top.GetTargetCost());
		Assert.False(top.GetIfTargetBuysAreAvailable());
		Assert.True(top.GetIfWillReachMaxLevelOnBuy());
		Assert.False(Predictor(0, 1, 600).GetIfWillReachMaxLevelOnBuy());
	}

	// Wired as GameplayManager wires it: coins and target buys first, the level last.
	static UpgradePredictor Predictor(BigInteger coins, int buys, int level)
	{
		UpgradePredictor predictor = new UpgradePredictor(UpgradeTypes.Hero);
		predictor.SetCoins(coins, false);
		predictor.SetTargetBuys(buys, false);
		predictor.SetCurrentLevelAndOffset(level, 0, true);
		return predictor;
	}

	[Fact]
	public void DragonPredictorUnlocksUpgradesAndSummons()
	{
		Boot.Game(true);
		DragonUpgradePredictor locked = Dragon(1, 0, 0, 99, DragonHelperStateData.States.Null);
		Assert.True(locked.GetIfNotUnlocked());
		Assert.False(locked.GetIfTargetBuysAreAvailable());
		locked.SetMonstersLeftToUnlock(0);
		Assert.True(locked.GetIfTargetBuysAreAvailable());

		// Level 3 uses the third multiplier (1.0 + 1 x 0.2); three summons make it ready to upgrade.
		DragonUpgradePredictor ready = Dragon(3, 0, 3, 0, DragonHelperStateData.States.Refilling);
		Assert.Equal((2, "120"), (ready.GetVisualLevel(), ready.GetDamageForCurrentLevel().ToString()));
		Assert.True(ready.GetIfTargetBuysAreAvailable());
		Assert.False(Dragon(52, 0, 3, 0, DragonHelperStateData.States.Refilling).GetIfTargetBuysAreAvailable());

		// Otherwise it is summonable when resting with the mana it asks for (10 for the first dragon).
		DragonUpgradePredictor resting = Dragon(2, 0, 0, 9, DragonHelperStateData.States.Null);
		Assert.Equal(10, resting.GetSummonManaCost());
		Assert.False(resting.GetIfTargetBuysAreAvailable());
		resting.SetMana(10);
		Assert.True(resting.GetIfTargetBuysAreAvailable());
		resting.SetLastState(DragonHelperStateData.States.Summoned, true);
		Assert.False(resting.GetIfTargetBuysAreAvailable());
	}

	static DragonUpgradePredictor Dragon(int level, int offset, int summons, int mana, DragonHelperStateData.States state)
	{
		DragonUpgradePredictor predictor = new DragonUpgradePredictor(UpgradeTypes.Dragon1, GetHelperTypeForUpgrade(UpgradeTypes.Dragon1));
		predictor.SetSummons(summons, false);
		predictor.SetCurrentLevelAndOffset(level, offset, false);
		predictor.SetMana(mana, false);
		predictor.SetLastState(state, false);
		predictor.SetBaseDamage(100, true);
		return predictor;
	}

	[Fact]
	public void MissionsFromTheShippedDataCountUpToTheirReward()
	{
		MainManager game = Boot.Game(true);
		JSONArray rewards = game.DynamicBalanceData.MissionJSON.GetArray("rewards");
		JSONArray objectives = game.DynamicBalanceData.MissionJSON.GetArray("objectives");

		// Day 4's reward with the cannon boss objective.
		MissionData mission = new MissionData(rewards[3].Obj, objectives[7].Obj);
		Assert.Equal((MissionData.TargetTypes.Bosses, MissionData.TargetWeaponTypes.Cannon), (mission.TargetType, mission.TargetWeaponType));
		Assert.Equal(("20", "0", true, false), (mission.RewardDiamonds.ToString(), mission.RewardSkulls.ToString(), mission.RewardIngredients, mission.RewardTaken));
		mission.CurrentValue = 2;
		Assert.False(mission.IsCompleted());
		mission.CurrentValue++;
		Assert.True(mission.IsCompleted());

		// Every shipped objective has a weapon its target type accepts, so each has a text with its goal.
		foreach (JSONValue objective in objectives)
		{
			MissionData any = new MissionData(rewards[0].Obj, objective.Obj);
			Assert.True(any.IsValid());
			Assert.Contains(any.TargetValue.ToString(), any.GetTargetString());
		}
		MissionData empty = new MissionData(MissionData.TargetTypes.NoType, 0, 0, 0, 0, 0, false, false);
		Assert.False(empty.IsValid());
		Assert.Equal("", empty.GetTargetString());
	}

	[Fact]
	public void AchievementsStepThroughTheirGoals()
	{
		MainManager game = Boot.Game(true);
		// A new player's achievement, as the save makes it.
		DynamicAchievementData taps = game.SaveFile.achievementsDictionary[AchievementTypes.TapXTimes];
		Assert.Equal(("100", "5", false), (taps.TargetValue.ToString(), taps.TargetReward.ToString(), taps.LevelCompleted));
		Assert.Contains("100", taps.GetTargetString());
		taps.IncrementValue(99);
		Assert.False(taps.LevelCompleted);
		taps.IncrementValue(1);
		Assert.True(taps.LevelCompleted);
		Assert.False(taps.RewardTaken);

		taps.TakeRewardAndGoToNextLevel();
		Assert.Equal((0, "1000", "10", false), (taps.CurrentLevel, taps.TargetValue.ToString(), taps.TargetReward.ToString(), taps.LevelCompleted));
		// A value already past the next goal completes it at once.
		taps.SetValue(6000);
		taps.TakeRewardAndGoToNextLevel();
		Assert.Equal((1, "5000", true), (taps.CurrentLevel, taps.TargetValue.ToString(), taps.LevelCompleted));

		// The last level stays completed and taken: its reward can't be claimed twice.
		StaticAchievementData definition = game.DynamicBalanceData.StaticAchievementsDataDictionary[AchievementTypes.TapXTimes];
		DynamicAchievementData last = new DynamicAchievementData(definition, 500000, 4, false, DateTime.UtcNow);
		last.TakeRewardAndGoToNextLevel();
		Assert.Equal((5, true, true, true), (last.CurrentLevel, last.AllLevelsCompleted, last.LevelCompleted, last.RewardTaken));

		foreach (DynamicAchievementData each in game.SaveFile.achievementsDictionary.Values.Where(a => a.Type != AchievementTypes.SaveXFairies))
		{
			Assert.Contains(game.WrapBigInteger(each.TargetValue), each.GetTargetString());
		}
	}

	[Fact]
	public void CoinGhostRewardFollowsTheScheduleAndItsConditions()
	{
		MainManager game = Boot.Game(true);
		CoinGhostController ghost = new GameObject("CoinGhost").AddComponent<CoinGhostController>();
		typeof(CoinGhostController).GetField("coinGhostTransform", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(ghost, ghost.transform);
		BigInteger mini = 7;
		var active = new List<PotionTypes> { game.PotionsDataList[0].Type };
		bool offered = true;

		// Schedule "c", "d", "c", "p", "r", "c" by contact number, wrapping after six.
		CoinGhostRewardCurrency coins = Currency(ghost, 7, ref offered, true, true);
		Assert.Equal((CurrencyTypes.Coins, false), (coins.CurrencyType, coins.UseVideo));
		Assert.InRange(long.Parse(coins.CurrencyAmount.ToString()), 10 * 7, 30 * 7);
		CoinGhostRewardCurrency gems = Currency(ghost, 2, ref offered, true, true);
		Assert.Equal(CurrencyTypes.Diamonds, gems.CurrencyType);
		Assert.InRange(long.Parse(gems.CurrencyAmount.ToString()), 1, 3);

		ghost.SetNewRandomReward(mini, true, 4, true, 3, active, true, true, ref offered);
		CoinGhostRewardPotion potion = Assert.IsType<CoinGhostRewardPotion>(ghost.Reward);
		Assert.Contains(potion.PotionType, game.PotionsDataList.Take(3).Skip(1).Select(p => p.Type));
		// With only the bounce-back potion left inactive, the potion turn pays coins.
		int bounceBack = game.PotionsDataList.FindIndex(p => p.Type == PotionTypes.BounceBackBossFor1Minute);
		ghost.SetNewRandomReward(mini, true, 4, true, bounceBack + 1, game.PotionsDataList.Take(bounceBack).Select(p => p.Type).ToList(), true, true, ref offered);
		Assert.Equal(CurrencyTypes.Coins, Assert.IsType<CoinGhostRewardCurrency>(ghost.Reward).CurrencyType);
		ghost.SetNewRandomReward(mini, true, 5, true, 3, active, true, true, ref offered);
		Assert.Equal(Constants.OtherObjects.CoinGhostRewardTypes.RefillCooldowns, ghost.Reward.Type);
		// Without video ads the refill falls back to coins.
		Assert.Equal(CurrencyTypes.Coins, Currency(ghost, 5, ref offered, true, false).CurrencyType);

		// The first time a video can be offered it replaces the scheduled reward, once.
		offered = false;
		CoinGhostRewardCurrency video = Currency(ghost, 2, ref offered, true, true);
		Assert.True(offered);
		Assert.True(video.UseVideo);
		Assert.InRange(long.Parse(video.CurrencyAmount.ToString()), 10 * 7 * 3, 30 * 7 * 3);
		Assert.Equal(CurrencyTypes.Diamonds, Currency(ghost, 2, ref offered, true, true).CurrencyType);
	}

	static CoinGhostRewardCurrency Currency(CoinGhostController ghost, int contact, ref bool offered, bool canOfferVideo, bool videoAds)
	{
		ghost.SetNewRandomReward(7, true, contact, false, 0, new List<PotionTypes>(), videoAds, canOfferVideo, ref offered);
		return Assert.IsType<CoinGhostRewardCurrency>(ghost.Reward);
	}

	[Fact]
	public void MonetizationDataSetsThePurchasesAndStaysNotGenuine()
	{
		MainManager game = Boot.Game(true);
		MonetizationData data = game.Leanplum.MonetizationData;
		Assert.False(data.Grisha);
		Assert.Equal(6, data.InAppProfitsList.Count);
		Assert.Equal(12, game.InAppsDictionary.Count);
		Assert.Equal("100", ((InAppDiamondsPurchaseData)game.InAppsDictionary["com.branelio.tapknight.diamonds01"]).Diamonds.ToString());
		var week = (InAppDamageMultiplierPurchaseData)game.InAppsDictionary["com.branelio.tapknight.25x1w"];
		Assert.Equal((25, TimeSpan.FromDays(7)), (week.Multiplier, week.Duration));

		// Pack skulls grow by megaboss level and purchases: 50 + 2 x 10 + 2 x 5; an offer scales the amounts.
		var starter = (InAppPackPurchaseData)game.InAppsDictionary["com.branelio.tapknight.starterpack"];
		starter.SetActualMegaBossLevel(3);
		starter.SetTimesBought(2);
		Assert.Equal(("500", "80"), (starter.Diamonds.ToString(), starter.Skulls.ToString()));
		starter.SetSpecialOffer(new IAPSpecialOffer("o", "com.branelio.tapknight.starterpack", 2f, 1f, DateTime.UtcNow, "", true, null));
		Assert.Equal(("1000", "160", "80"), (starter.Diamonds.ToString(), starter.Skulls.ToString(), starter.SkullsWithoutOffer.ToString()));

		// The genuine flag needs the app version at or above "mav"; an update replaces the values.
		string json = Resources.Load<TextAsset>("Data/monetization").text;
		float version = float.Parse(Application.version, CultureInfo.InvariantCulture);
		Assert.True(Monetization(json.Replace("\"99.0\"", "\"" + Application.version + "\"")).Grisha);
		MonetizationData newer = Monetization(json.Replace("\"99.0\"", "\"" + (version + 0.01f).ToString(CultureInfo.InvariantCulture) + "\""));
		Assert.False(newer.Grisha);
		CryptoHelper.PackEncryptedData(json.Replace("\"100\"", "\"999\""), "YOUR_MONETIZATION_KEY", out string changed, out string sha);
		newer.UpdateData(changed, sha);
		Assert.Equal("999", newer.InAppProfitsList[0].ToString());
	}

	static MonetizationData Monetization(string json)
	{
		CryptoHelper.PackEncryptedData(json, "YOUR_MONETIZATION_KEY", out string data, out string sha);
		return new MonetizationData(data, sha);
	}
}
