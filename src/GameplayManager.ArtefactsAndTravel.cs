/*
 * Handles artefact purchases and their immediate gameplay effects, a few GUI section callbacks,
 * the move to the next kingdom by reborn or by travel, and the spider helper's spike run. A
 * purchase raises the level in artefactLevelsDictionary, applies the effect for that type, takes
 * the skulls, and then refreshes the availability and exclamation flags that
 * UpdateAtLeastOneArtefactIsAvailable and UpdateArtefactsExclamation derive from the shared skulls
 * and levels. TravelToNextKingdom first lets RebornPreparation or TravelPreparation change the
 * progress fields, then rebuilds the mega boss and boss from them, saves, and resets the game.
 * SpiderSpikesCoroutine runs a forward leg that starts its own return leg, and it keeps the
 * running handle in spiderSpikesCoroutine until the return leg ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using Facebook.Unity;
using ScottGarland;

public partial class GameplayManager : MonoBehaviour, IGameplayManager
{
	/// <summary>
	/// For optimization purposes.
	/// </summary>
	/// <param name="selectedIndex">Selected index.</param>
	private void HandeGUIMegabossSectionOnEnemySelected(int selectedIndex)
	{
		// Only the selected boss entry and its immediate neighbours are refreshed. The neighbours
		// are set first and the selected entry last. For example, with selectedIndex 0 and five
		// bosses, only index 1 and then index 0 are set. Out-of-range neighbours are skipped, but
		// selectedIndex itself is not checked, so an invalid index throws at the final SetData.
		List<string> enemiesGroup = MainManager.Instance.DynamicBalanceData.EnemyGroups["Bosses"];
		for (int i = selectedIndex - 1; i <= selectedIndex + 1; i++)
		{
			if (i >= 0 && i < enemiesGroup.Count && i != selectedIndex)
			{
				gui.MegaBossSection.SetData(enemiesGroup[i], enemiesEncounteredDictionary, i);
			}
		}
		gui.MegaBossSection.SetData(enemiesGroup[selectedIndex], enemiesEncounteredDictionary, selectedIndex);
	}

	/// <summary>
	/// For optimization purposes.
	/// </summary>
	private void HandleGUIMapSectionOnDisable()
	{
		// DOTween.Kill by id returns how many tweens it killed. The tutorial group is therefore
		// touched only when a close-map tutorial tween was still running.
		if (DOTween.Kill("closeMapTutor") > 0)
		{
			if (!GetIfTutorialGroupIsComplete(Constants.Gameplay.TutorialGroups.CloseMap))
			{
				// Setting the group's index to the number of tutorials in that group marks the
				// CloseMap group as finished.
				tutorialIndexesDictionary[Constants.Gameplay.TutorialGroups.CloseMap] = Constants.Gameplay.TUTORIALS_BY_GROUP[Constants.Gameplay.TutorialGroups.CloseMap].Count;
			}
		}
	}

	/// <summary>
	/// For optimization purposes.
	/// </summary>
	private void HandleGUIMapSectionArtefactsButtonOnClick()
	{
		// The skulls value is pushed into the artefacts section before the section is shown, so
		// item affordability matches the current balance.
		gui.ArtefactsSection.SetSkullsData(skulls);
		gui.ArtefactsSection.ResetScrollBarPosition();
		// Opening this section counts as having rechecked the artefacts. Once this flag is true,
		// UpdateArtefactsExclamation always yields false.
		if (!recheckedArtefactsAfterSkullsChanged)
		{
			recheckedArtefactsAfterSkullsChanged = true;
		}
		UpdateArtefactsExclamation();
		gui.GameplayBar.SetArtefactsFlareAndExclamation(showArtefactsExclamation);
		// Each item receives its level from artefactLevelsDictionary, so that dictionary needs a
		// key for every item type in the section.
		foreach (KeyValuePair<Constants.Gameplay.ArtefactTypes, ArtefactItem> entry in gui.ArtefactsSection.ArtefactItemsDictionary)
		{
			entry.Value.SetData(artefactLevelsDictionary[entry.Key], skulls);
		}
		ChangeGUISection(Constants.UI.SectionTypes.Artefacts);
		//Tutorial
		HideTutorial(Constants.Gameplay.TutorialGroups.FirstArtefactBuy, Constants.Gameplay.TutorialTypes.ArtefactButton);
		ShowTutorialGroup(Constants.Gameplay.TutorialGroups.Megaboss);
	}

	/// <summary>
	/// For optimization purposes.
	/// </summary>
	/// <param name="artefactData">Artefact data.</param>
	private void HandleGUIArtefactsSectionOnBuyArtefact(ArtefactData artefactData)
	{
		// This is the level before the purchase. It selects the price index and later decides
		// between the unlocked and upgraded events.
		int artefactLevel = artefactLevelsDictionary[artefactData.Type];
		// A purchase happens only below TotalLevels and only if the player can afford it;
		// otherwise nothing changes. Going from level n to n+1 costs UpgradePriceList[n], so a
		// first purchase costs element 0.
		if (artefactLevel < artefactData.TotalLevels)
		{
			BigInteger artefactLevelPrice = artefactData.UpgradePriceList[artefactLevel];
			if (skulls >= artefactLevelPrice)
			{
				artefactLevelsDictionary[artefactData.Type]++;
				// Reaching level 1 means the artefact has just become active, which raises the
				// active artefact count once per artefact.
				if (artefactLevelsDictionary[artefactData.Type] == 1)
				{
					activeArtefacts++;
					SetStatAndUpdateUI(Constants.Gameplay.StatTypes.ActiveArtefacts);
				}
				// Every case below reads the already incremented level from the dictionary.
				switch (artefactData.Type)
				{
				case Constants.Gameplay.ArtefactTypes.MirrorHorse:
					treasureHorse.SetMirrorMode(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.MirrorHorse] > 0);
					treasureHorse.Reset();
					OnTreasuresChangedUpdateUI(DateTime.Now, int.MinValue);
					break;
				case Constants.Gameplay.ArtefactTypes.CannonMultiShot:
					//do nothing
					break;
				case Constants.Gameplay.ArtefactTypes.FreezeDealsDamage:
					//do nothing
					break;
				case Constants.Gameplay.ArtefactTypes.CannonSplash:
					//do nothing
					break;
				case Constants.Gameplay.ArtefactTypes.PeriodicArrow:
					// Resets the periodic arrow counter and sets its interval to 3 seconds.
					periodicArrowsToShoot = 0;
					periodicArrowsInterval = 3f;
					break;
				case Constants.Gameplay.ArtefactTypes.DoubleRapidSlash:
					// Multiplier is 1 plus the level bonus; a bonus of 0.5 gives 1.5.
					powerupManager.SetPowerupUseTimeMultiplier(Constants.Gameplay.PowerupTypes.RapidSlash, 1f + Constants.Gameplay.GetRapidSlashBonusMultiplier(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.DoubleRapidSlash]));
					break;
				case Constants.Gameplay.ArtefactTypes.DoubleCannonCooldown:
					// Same 1 plus bonus shape, but passed as a divisor of the cannon cooldown
					// time.
					powerupManager.SetPowerupCooldownTimeTypeDivisor(Constants.Gameplay.PowerupTypes.Cannon, 1f + Constants.Gameplay.GetCannonCooldownBonusMultiplier(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.DoubleCannonCooldown]));
					break;
				case Constants.Gameplay.ArtefactTypes.PoisonSlowsDownBosses:
					boss.SetPoisonSlowDownPercantage(Constants.Gameplay.GetPoisonSlowDownChance(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.PoisonSlowsDownBosses]));
					megaBoss.SetPoisonSlowDownPercantage(Constants.Gameplay.GetPoisonSlowDownChance(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.PoisonSlowsDownBosses]));
					break;
				case Constants.Gameplay.ArtefactTypes.IncreaseMaxTreasures:
					// The (int) cast applies to the clamped day count before the multiplication.
					// For example, 10.7 days since first launch becomes 10, and with a daily
					// increment of 2 that gives 20 extra treasures, added to the default maximum
					// and the artefact bonus.
					int additionalTreasures = (int)Utils.Clamp((DateTime.UtcNow - MainManager.Instance.FirstLaunchDate).TotalDays, 0.0, 365.0) * MainManager.Instance.DynamicBalanceData.MaxChestsDailyIncrement;
					maxTreasures = MainManager.Instance.DynamicBalanceData.TreasuresDefaultMax + additionalTreasures + Constants.Gameplay.GetMaxTreasuresBonus(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.IncreaseMaxTreasures]);
					OnTreasuresChangedUpdateUI(DateTime.Now, int.MinValue);
					break;
				case Constants.Gameplay.ArtefactTypes.GoldenDragonFrequency:
					// A candidate appearance time is a random interval between the min and max,
					// shortened by the frequency percentage. For example, 100 seconds with 0.2
					// gives 80 seconds from now.
					DateTime lastAppearTime = DateTime.UtcNow.AddSeconds(UnityEngine.Random.Range(MainManager.Instance.DynamicBalanceData.CoinGhostMinAppearInterval, MainManager.Instance.DynamicBalanceData.CoinGhostMaxAppearInterval) * (1f - Constants.Gameplay.GetGoldenDragonBonusFrequencyPercentage(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.GoldenDragonFrequency])));
					// The next appearance is only ever brought forward, never pushed later.
					if (lastAppearTime < coinGhostNextAppearanceDate)
					{
						coinGhostNextAppearanceDate = lastAppearTime;
					}
					break;
				case Constants.Gameplay.ArtefactTypes.Alchemy:
					ShowTutorialGroup(Constants.Gameplay.TutorialGroups.Alchemy);
					break;
				case Constants.Gameplay.ArtefactTypes.PoisonSupport:
					// The tap counter restarts at the value for the new level.
					poisonSupportTapCounter = Constants.Gameplay.GetPoisonSupportTaps(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.PoisonSupport]);
					break;
				case Constants.Gameplay.ArtefactTypes.DiamondHorse:
					treasureHorse.SetDiamondMode(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.DiamondHorse]);
					treasureHorse.Reset();
					break;
				case Constants.Gameplay.ArtefactTypes.DoubleFreeze:
					powerupManager.SetPowerupUseTimeMultiplier(Constants.Gameplay.PowerupTypes.Freeze, 1f + Constants.Gameplay.GetFreezeBonusMultiplier(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.DoubleFreeze]));
					break;
				case Constants.Gameplay.ArtefactTypes.DoubleRatingFromStars:
					//do nothing
					break;
				case Constants.Gameplay.ArtefactTypes.CannonDealsMoreDamageToBoss:
					gui.GameplayBar.SetCannonToBossDamageMultiplier(1f + Constants.Gameplay.GetCannonBossDamageBonusMultiplier(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.CannonDealsMoreDamageToBoss]));
					break;
				case Constants.Gameplay.ArtefactTypes.ExtendedPotionTime:
					//do nothing
					break;
				case Constants.Gameplay.ArtefactTypes.BossBounceBackFromHit:
					// The level minus 1 indexes the minimum interval list, so the list needs one
					// entry per level. A random 0 to range amount, rounded, is then added.
					bounceBackHitCounterFromArtefact = MainManager.Instance.DynamicBalanceData.BossBounceBackFromHitArtefactMinIntervals[artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.BossBounceBackFromHit] - 1] + Mathf.RoundToInt(MainManager.Instance.DynamicBalanceData.BossBounceBackFromHitArtefactRange * UnityEngine.Random.Range(0f, 1f));
					break;
				case Constants.Gameplay.ArtefactTypes.AutoAttackHelperMultiplier:
					// Each purchase grants sixty minutes from now and replaces any earlier expiry
					// date.
					autoTapHelperExpireDate = DateTime.UtcNow.AddMinutes(60d);
					autoAttackHelperAttackInterval = Constants.Gameplay.GetGhostSwordAttackInterval(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.AutoAttackHelperMultiplier]);
					gui.GameplayBar.SetAutoTapButtonData(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.AutoAttackHelperMultiplier], autoTapHelperExpireDate, videoAdsAvailable);
					// Right after the expiry is set this condition is true whenever the level is
					// above zero. The helper then targets the player's current nearest monster.
					player.AutoAttackHelper.SetActive(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.AutoAttackHelperMultiplier] > 0 && DateTime.UtcNow < autoTapHelperExpireDate);
					player.AutoAttackHelper.NearestMonster = player.NearestMonster;
					MainManager.Instance.Leanplum.Track("ghostSwordActivated", new Dictionary<string, object>() { { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });
					//Tutorial
					HideTutorial(Constants.Gameplay.TutorialGroups.FirstArtefactBuy, Constants.Gameplay.TutorialTypes.ArtefactBuy);
					break;
				case Constants.Gameplay.ArtefactTypes.SecondDragonReverseSpikes:
					//do nothing
					break;
				case Constants.Gameplay.ArtefactTypes.FirstDragonCriticalFireball:
					// The counter is about 100 divided by the chance, jittered by up to one and
					// rounded. For example, a chance of 20 gives 5 plus a value in -1..1, so 4 to
					// 6.
					dragonCriticalFireballCounter = Mathf.RoundToInt(100f / MainManager.Instance.DynamicBalanceData.DragonCriticalChances[artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.FirstDragonCriticalFireball] - 1] + UnityEngine.Random.Range(-1f, 1f));
					break;
				case Constants.Gameplay.ArtefactTypes.StunBoss:
					// Same derivation as the fireball counter, using the stun chance for the new
					// level.
					bossStunCounter = Mathf.RoundToInt(100f / MainManager.Instance.DynamicBalanceData.BossStunChances[artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.StunBoss] - 1] + UnityEngine.Random.Range(-1f, 1f));
					break;
				case Constants.Gameplay.ArtefactTypes.HorseBounce:
					treasureHorse.SetBounceMode(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.HorseBounce]);
					treasureHorse.Reset();
					break;
				case Constants.Gameplay.ArtefactTypes.RageModeAdrenaline:
					// RapidSlash is blocked while the endless attack potion is active, or while
					// rage mode is active with this artefact owned.
					powerupManager.SetPowerupBlocked(Constants.Gameplay.PowerupTypes.RapidSlash, endlessAttackFromPotionIsActive || (rageModeIsActive && artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.RageModeAdrenaline] > 0));
					break;
				case Constants.Gameplay.ArtefactTypes.RageModeDurationBonus:
					// Only a running rage mode is affected. Its time is reset to 60 plus the bonus
					// rather than added to what is left.
					if (rageModeIsActive)
					{
						rageModeTimeLeft = 60 + Constants.Gameplay.GetRageModeDurationBonus(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.RageModeDurationBonus]);
						gui.TopBar.SetRageMode(rageModeTreasuresAlreadyExchanged, videoAdsAvailable, rageModeIsActive, rageModeTimeLeft);
					}
					break;
				case Constants.Gameplay.ArtefactTypes.MoreSkullsForMegabosses:
					// The map is refreshed only when its section is queued in the GUI, so it shows
					// the new megaboss skulls bonus.
					if (gui.GetIfSectionIsInQueue(Constants.UI.SectionTypes.Map))
					{
						gui.MapSection.SetPlayerProgress(bossLevel, megaBossLevel, Constants.Gameplay.GetInitialMegaBossLives(megaBossLevel), megaBoss.Lives, kingdomLandsCleared, false, worldLevel, Constants.Gameplay.GetMegabossSkullsBonus(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.MoreSkullsForMegabosses]));
					}
					break;
				case Constants.Gameplay.ArtefactTypes.SpiderHelper:
					// The spider is activated only if it is not already active, and it takes a
					// reserved position from the dragon positioner.
					if (!dragonHelpersDictionary[Constants.Gameplay.DragonHelperTypes.SpiderInitial].IsActive)
					{
						if (artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.SpiderHelper] > 0)
						{
							dragonHelpersDictionary[Constants.Gameplay.DragonHelperTypes.SpiderInitial].Activate(dragonPositioner.ReservePosition(Constants.Gameplay.DragonHelperTypes.SpiderInitial));
						}
					}
					break;
				case Constants.Gameplay.ArtefactTypes.ControlledSkeletonHeads:
					// Skeleton bomb projectiles that already exist become tappable through their
					// linked invisible buttons.
					foreach (ProjectileController projectile in allProjectilesList)
					{
						if (projectile.Type == Constants.OtherObjects.ProjectileTypes.SkeletonBomb)
						{
							projectile.LinkedInvisibleButton.SetEnabled(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.ControlledSkeletonHeads] > 0);
						}
					}
					break;
				default:
					break;
				}
				// Skulls are taken only after the effect is applied, and the cumulative spent
				// total feeds the tracking call below.
				skulls -= artefactLevelPrice;
				OnSkullsChangedUpdateUI(DateTime.Now);
				skullsSpentOnArtifact += artefactLevelPrice;
				// Availability must be recomputed from the reduced skulls before the exclamation
				// flag is derived from it and shown on the bar.
				UpdateAtLeastOneArtefactIsAvailable();
				UpdateArtefactsExclamation();
				gui.GameplayBar.SetArtefactsFlareAndExclamation(showArtefactsExclamation);
				gui.ArtefactsSection.ArtefactItemsDictionary[artefactData.Type].PlayBuyFX();
				MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.NewPotion);
				//Leanplum
				MainManager.Instance.Leanplum.Track("skullsSpentOnArtifact", new Dictionary<string, object>() { { "amount", Utils.ConvertBigIntegerToUlong(skullsSpentOnArtifact) }, { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });
				// A pre-purchase level of 0 means this purchase unlocked the artefact; any other
				// level is an upgrade.
				if (artefactLevel == 0)
				{
					MainManager.Instance.Leanplum.Track("artifactUnlocked", new Dictionary<string, object>() { { "artifactName", artefactData.Type.ToString() }, { "artifactLevel", artefactLevelsDictionary[artefactData.Type] }, { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });
					MainManager.Instance.Adjust.Track("d2xqyb");
				}
				else
				{
					MainManager.Instance.Leanplum.Track("artifactUpgraded", new Dictionary<string, object>() { { "artifactName", artefactData.Type.ToString() }, { "artifactLevel", artefactLevelsDictionary[artefactData.Type] }, { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });
					MainManager.Instance.Adjust.Track("lyuzda");
				}

				// The price is converted to long for this consume report.
				MainManager.Instance.Gow.Consume("skulls", Utils.ConvertBigIntegerToLong(artefactLevelPrice), "artifact", 1L, "nodata");
			}
		}
	}
	
	private void UpdateArtefactsExclamation()
	{
		// The exclamation shows only while some artefact is affordable and the section has not
		// been opened since the recheck flag was cleared.
		showArtefactsExclamation = !recheckedArtefactsAfterSkullsChanged && atLeastOneArtefactIsAvailable;
	}

	private void UpdateAtLeastOneArtefactIsAvailable()
	{
		// The search stops at the first artefact that is below its TotalLevels and affordable with
		// the current skulls. Every key in artefactLevelsDictionary must exist in
		// ArtefactsDataDictionary.
		atLeastOneArtefactIsAvailable = false;
		foreach (KeyValuePair<Constants.Gameplay.ArtefactTypes, int> entry in artefactLevelsDictionary)
		{
			if (entry.Value < MainManager.Instance.ArtefactsDataDictionary[entry.Key].TotalLevels && skulls >= MainManager.Instance.ArtefactsDataDictionary[entry.Key].UpgradePriceList[entry.Value])
			{
				atLeastOneArtefactIsAvailable = true;
				break;
			}
		}
	}

	private int GetMaxTreasures()
	{
		return maxTreasures;
	}

	private int GetTotalPotionDuration()
	{
		// The base duration of this potion plus the bonus for the ExtendedPotionTime level.
		return MainManager.Instance.PotionsDataDictionary[Constants.Gameplay.PotionTypes.AllDamage10XFor1Minute].Duration + Constants.Gameplay.GetPotionTimeBonus(Constants.Gameplay.PotionTypes.AllDamage10XFor1Minute, artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.ExtendedPotionTime]);
	}

	/// <summary>
	/// For optimization purposes.
	/// </summary>
	private void RebornPreparation()
	{
		//Armor
		if (armorIndexToUnlock != -1)
		{
			// A pending armor index other than -1 is equipped, and its buy date is set to now.
			equippedArmorIndex = armorIndexToUnlock;
			lastArmorBoughtDate = DateTime.UtcNow;

			//Leanplum
			MainManager.Instance.Leanplum.Track("armorUnlocked", new Dictionary<string, object>() { { "armorName", MainManager.Instance.ArmorDataList[armorIndexToUnlock].NameData.GetName() }, { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });
			MainManager.Instance.Adjust.Track("c9g84s");
		}
		//Upgrades and dragons
		List<Constants.Gameplay.UpgradeTypes> listOfUpgradesToReset = new List<Constants.Gameplay.UpgradeTypes>(upgradeLevelsDictionary.Keys);
		for (int i = 0; i < listOfUpgradesToReset.Count; i++)
		{
			if (listOfUpgradesToReset[i] != Constants.Gameplay.UpgradeTypes.Hero && !Constants.Gameplay.GetIfUpgradeIsHelperDragon(listOfUpgradesToReset[i]))
			{
				listOfUpgradesToReset.RemoveAt(i);
				i--;
			}
		}
		// Hero restarts at level 1 with offset 0, and helper dragons keep their level and offset.
		// Every other upgrade type is left out of the new dictionaries entirely.
		Dictionary<Constants.Gameplay.UpgradeTypes, int> tmpUpgradeLevelsDictionary = new Dictionary<Constants.Gameplay.UpgradeTypes, int>();
		Dictionary<Constants.Gameplay.UpgradeTypes, int> tmpUpgradeOffsetsDictionary = new Dictionary<Constants.Gameplay.UpgradeTypes, int>();
		foreach (Constants.Gameplay.UpgradeTypes upgradeType in listOfUpgradesToReset)
		{
			if (upgradeType == Constants.Gameplay.UpgradeTypes.Hero)
			{
				tmpUpgradeLevelsDictionary.Add(upgradeType, 1);
				tmpUpgradeOffsetsDictionary.Add(upgradeType, 0);
			}
			else
			{
				tmpUpgradeLevelsDictionary.Add(upgradeType, upgradeLevelsDictionary[upgradeType]);
				tmpUpgradeOffsetsDictionary.Add(upgradeType, upgradeOffsetsDictionary[upgradeType]);
			}
		}
		// The old dictionaries are replaced by the rebuilt ones rather than edited in place.
		upgradeLevelsDictionary = tmpUpgradeLevelsDictionary;
		upgradeOffsetsDictionary = tmpUpgradeOffsetsDictionary;
		//Powerups
		powerupManager.PreparePowerupsForNextKingdom();
		//Daily gift
		nextEquipmentGenerationDate = DateTime.UtcNow;
		//Equipment
		List<string> ownI1EquipmentIDsList = new List<string>();
		// Sword IDs are collected first and removed afterwards, because removing from a Dictionary
		// while enumerating it throws InvalidOperationException.
		foreach (KeyValuePair<string, OwnedEquipmentData> entry in ownedEquipmentDictionary)
		{
			if (entry.Value.Data.Type == Constants.Gameplay.EquipmentTypes.Swords)
			{
				ownI1EquipmentIDsList.Add(entry.Key);
			}
		}
		foreach (string id in ownI1EquipmentIDsList)
		{
			ownedEquipmentDictionary.Remove(id);
		}
		// After the swords are removed, a default SW_1 sword with zero price and no affected
		// properties is added and then equipped.
		ownedEquipmentDictionary.Add("SW_1", new OwnedEquipmentData(DateTime.Today, new EquipmentData("SW_1", "01", Constants.Gameplay.EquipmentTypes.Swords, new SwordsComplexNameData(true), Constants.Gameplay.CurrencyTypes.Coins, new BigInteger(0), new Dictionary<Constants.Gameplay.EquipmentAffectedPropertyTypes, BigInteger>())));
		equippedEquipmentIDsDictionary[Constants.Gameplay.EquipmentTypes.Swords] = "SW_1";
		//Potion timeouts
		potionTimeoutsDictionary.Clear();
		//Dragon helpers
		foreach (KeyValuePair<Constants.Gameplay.DragonHelperTypes, DragonHelperStateData> entry in dragonHelperStatesDictionary)
		{
			// Each dragon helper state is reset in place.
			entry.Value.Reset();
		}
		//Other variables
		environmentLevel = 1;
		// Chapter level always advances by one, capped at 999999999.
		chapterLevel = Mathf.Clamp(chapterLevel + 1, 1, 999999999);
		bossLevel = 1;
		hardenOverTimeBossCounter = 0;
		monstersLevel = 1;
		strongMonstersSpawnIntervalIndex = 0;
		// The strong monster spawn counters restart from the first entries of their balance lists.
		monstersLeftToSpawnBeforeStrongMonsterSpawn = MainManager.Instance.DynamicBalanceData.StrongMonstersSpawnIntervalsList[strongMonstersSpawnIntervalIndex];
		strongMonstersSpawnCountIndex = 0;
		strongMonstersLeftToSpawnDuringCurrentInterval = MainManager.Instance.DynamicBalanceData.StrongMonstersSpawnCountList[strongMonstersSpawnCountIndex];
		bossIngredientGiveIndex = 0;
		coins = 0;
		miniCoins = 0;
		firstStrongMonstersSpawned = 0;
		bossesKilledInCurrentEnvironment = 0;
		// The reward uses worldLevel before it is incremented below. For example, a base of 10, an
		// increment of 2, world 3 and no bonus give 10 + 4 = 14.
		newKingdomSkullsReward = MainManager.Instance.DynamicBalanceData.SkullsForReborn + ((worldLevel - 1) * MainManager.Instance.DynamicBalanceData.SkullsRebornIncrement) + Constants.Gameplay.GetMegabossSkullsBonus(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.MoreSkullsForMegabosses]);
		newKingdomIngredientReward = Constants.Gameplay.GetRandomIngredientFromGroup(Constants.Gameplay.IngredientGroups.Black);
		kingdomLandsCleared = false;
		currentChapterName = new ChapterComplexNameData();
		bossesKilledSinceLastReborn = 0;
		// World level stops advancing at 999.
		if (worldLevel < 999)
		{
			worldLevel++;
		}
		megaBossLevel = 1;
		// Computed from the new world level with the megaboss back at 1.
		actualMegabossLevel = Constants.Gameplay.GetActualMegabossLevel(worldLevel, megaBossLevel);
		rageModeTimeLeft = 0;
		rageModeIsActive = false;
		rageModeTreasuresAlreadyExchanged = false;
		shortMegaRewardBoostExpireDate = DateTime.UtcNow;
		shortMegaRewardBoostEnemyRewardMultiplier = 1;
		// Demo mode 2 makes the intro show again after a reborn.
		if (MainManager.Instance.DynamicBalanceData.DemoMode == 2)
		{
			introShown = false;
		}
		shortMegaRewardBoostState = 0;
	}

	private void TravelPreparation()
	{
		// Unlike a reborn, travel keeps upgrades, equipment, coins and monsters level, and resets
		// only environment and boss progress.
		environmentLevel = 1;
		chapterLevel = Mathf.Clamp(chapterLevel + 1, 1, 999999999);
		bossLevel = 1;
		bossesKilledInCurrentEnvironment = 0;
		// Same shape as the reborn reward but based on SkullsForMegaboss, again using worldLevel
		// before any increment.
		newKingdomSkullsReward = MainManager.Instance.DynamicBalanceData.SkullsForMegaboss + ((worldLevel - 1) * MainManager.Instance.DynamicBalanceData.SkullsRebornIncrement) + Constants.Gameplay.GetMegabossSkullsBonus(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.MoreSkullsForMegabosses]);
		newKingdomIngredientReward = Constants.Gameplay.GetRandomIngredientFromGroup(Constants.Gameplay.IngredientGroups.Black);
		kingdomLandsCleared = false;
		currentChapterName = new ChapterComplexNameData();
		// Megaboss level cycles 1 to 10. Past 10 the world advances, capped at 999, and the
		// megaboss returns to 1. For example, world 2 megaboss 10 becomes world 3 megaboss 1.
		megaBossLevel++;
		if (megaBossLevel > 10)
		{
			if (worldLevel < 999)
			{
				worldLevel++;
			}
			megaBossLevel = 1;
		}
		actualMegabossLevel = Constants.Gameplay.GetActualMegabossLevel(worldLevel, megaBossLevel);
	}

	/// <summary>
	/// Moves the player to next kingdom.
	/// </summary>
	/// <param name="forceReborn">If set to <c>true</c>, the player is reborn: upgrades, equipment and kingdom progress are reset.</param>
	private void TravelToNextKingdom(bool forceReborn)
	{
		if (forceReborn)
		{
			RebornPreparation();
		}
		else
		{
			TravelPreparation();
		}
		// The preparation must run first, because everything below reads the levels it just set.
		RandomizeBossTypesOrderList();
		megaBoss.InitMegaBoss(megaBossLevel, Constants.Gameplay.GetInitialMegaBossLives(megaBossLevel), 0, false);
		// Max HP is the health of monstersLevel-1 times BossHealthMultiplier, scaled by the
		// kingdom multiplier, by 1 plus ((bossLevel-1) mod the rush interval) times the increment,
		// and by the harden-over-time factor. Both preparations set bossLevel to 1, so the middle
		// factor is 1; after a reborn the harden counter is 0, so the last factor is 1 too.
		BigInteger maxHP = Utils.MultiplyBigIntegerByFloat(MainManager.Instance.DynamicBalanceData.MonstersHealthList[monstersLevel - 1] * (BigInteger)MainManager.Instance.DynamicBalanceData.BossHealthMultiplier, bossesHealthKingdomMultiplier * (1f + (((bossLevel - 1) % MainManager.Instance.DynamicBalanceData.MegaBossRushInterval) * MainManager.Instance.DynamicBalanceData.BossHealthIncrementMultiplier)) * (1f + (hardenOverTimeBossCounter * MainManager.Instance.DynamicBalanceData.MonstersHealthIncrementMultiplierOverTime)));
		boss.InitBoss(GetBossTypeByLevel(bossLevel), maxHP, false);
		// The kill target index is clamped to the list, so a large bossesKilledSinceLastReborn
		// uses the last entry. After a reborn that count is 0, which selects the first entry.
		activeObjective = new ObjectiveData(ObjectiveData.Types.KillMonstersToMakeBossAppear, 0, MainManager.Instance.DynamicBalanceData.MonstersToKillToMakeBossAppearList[Mathf.Clamp(bossesKilledSinceLastReborn, 0, MainManager.Instance.DynamicBalanceData.MonstersToKillToMakeBossAppearList.Count - 1)], 0);
		IncrementAchievement(Constants.Gameplay.AchievementTypes.CompleteXKingdoms, 1);
		// The prepared state is saved before ResetGame is called.
		MainManager.Instance.Save(true);
		MainManager.Instance.ResetGame(true);
	}

	/// <summary>
	/// Moves the spider helper across the screen, tossing spikes behind it.
	/// </summary>
	/// <param name="forwardThrust">If set to <c>true</c>, the spider moves forward; otherwise it returns to the player.</param>
	private IEnumerator SpiderSpikesCoroutine(bool forwardThrust)
	{
		// Spikes are placed just in front of existing projectiles. Each new spike gets a further
		// 0.0001 offset so overlapping spikes have distinct depths.
		DragonHelperController spider = dragonHelpersDictionary[Constants.Gameplay.DragonHelperTypes.SpiderInitial];
		int spikesSpawned = 0;
		float spikesZ = -6f - 0.0001f * allProjectilesList.Count;
		spider.Sprite.FlipX = !forwardThrust;
		// The forward leg ends just past the right camera edge, by half the spider's width. The
		// first spike point lies 3.75 units beyond the player's collision bounds.
		float targetX = MainManager.Instance.GlobalCameraRect.xMax + spider.GetBounds().extents.x;
		Vector2 currentColliderPosition = new Vector2(playerDefaultX + player.GetCollisionBounds().extents.x + 3.75f, transform.position.y + -3.56f);
		float acceleration = 5f;
		// The return leg heads back to playerDefaultX, drops spikes from the right camera edge
		// inward, and starts with a faster speed.
		if (!forwardThrust)
		{
			targetX = playerDefaultX;
			currentColliderPosition = new Vector2(MainManager.Instance.GlobalCameraRect.xMax, transform.position.y + -3.56f);
			acceleration = 10f;
		}
		bool spawnSpikes = true;
		// The loop runs until the spider reaches targetX within a 0.001 tolerance in the direction
		// of travel.
		while ((forwardThrust && Utils.CompareFloatApprox(spider.transform.position.x, targetX, 0.001f) < 0) || (!forwardThrust && Utils.CompareFloatApprox(spider.transform.position.x, targetX, 0.001f) > 0))
		{
			// The position is clamped between playerDefaultX and the forward target, so neither
			// leg can overshoot and the loop always ends. The speed then grows by 15 per second,
			// up to 15.
			spider.transform.position = new Vector3(Mathf.Clamp(spider.transform.position.x + (acceleration * Time.smoothDeltaTime * (forwardThrust ? 1 : -1)), playerDefaultX, MainManager.Instance.GlobalCameraRect.xMax + spider.GetBounds().extents.x), spider.transform.position.y, spider.transform.position.z);
			acceleration = Mathf.Clamp(acceleration + (15f * Time.smoothDeltaTime), 0f, 15f);


			if (spawnSpikes)
			{
				// The forward leg drops a spike each time the spider passes the next point. The
				// return leg drops spikes only when SecondDragonReverseSpikes is owned.
				if ((forwardThrust && spider.transform.position.x >= currentColliderPosition.x) || (!forwardThrust && artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.SecondDragonReverseSpikes] > 0 && spider.transform.position.x <= currentColliderPosition.x))
				{
					StartCoroutine(CreateDragonSpikesCoroutine(new Vector3(currentColliderPosition.x, transform.position.y + -3.56f - 0.2f, spikesZ - 0.0001f * spikesSpawned)));
					spikesSpawned++;
					if (forwardThrust)
					{
						// Spike points are spaced 0.75 units apart in the direction of travel.
						currentColliderPosition.x += 0.75f;
					}
					else
					{
						currentColliderPosition.x -= 0.75f;
					}
					// Spawning stops once the next point is past the right camera edge or behind
					// the first forward spike point.
					if (Utils.CompareFloatApprox(currentColliderPosition.x, MainManager.Instance.GlobalCameraRect.xMax, 0.001f) > 0 || Utils.CompareFloatApprox(currentColliderPosition.x, playerDefaultX + player.GetCollisionBounds().extents.x + 3.75f, 0.001f) < 0)
					{
						spawnSpikes = false;
					}
				}
			}
			// One movement step happens per frame.
			yield return null;
		}
		// The forward leg starts the return leg and replaces the stored handle. The return leg
		// unflips the sprite and clears the handle.
		if (forwardThrust)
		{
			spiderSpikesCoroutine = (StartCoroutine(SpiderSpikesCoroutine(false)));
		}
		else
		{
			spider.Sprite.FlipX = false;
			spiderSpikesCoroutine = null;
		}
	}

	private void ChangeGUISection(Constants.UI.SectionTypes? section, bool clearStackForNullSection = false, Constants.UI.GameplayBarTypes? gameplayBarType = null)
	{
		// Hero level and the localized megaboss name for the current megaBossLevel are passed
		// along with the section change.
		gui.ChangeSection(section, clearStackForNullSection, upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero], MainManager.Instance.GlobalLocalization.GetIndexedEntry(LocalizationManager.IndexedEntries.MegaBossXXXname, megaBossLevel));
		//Gameplay bar type
		if (gameplayBarType.HasValue && gui.CurrentGameplayBarType != gameplayBarType.Value)
		{
			gui.ChangeGameplayBarType(gameplayBarType.Value);
		}
	}
}
