/*
 * Handles purchases from the upgrades and dragons bars, and builds and shows the sword shop of the
 * equipment section. A dragon-bar buy either goes to the shared upgrade purchase, or summons or
 * refills a helper dragon, paying in mana or diamonds. The upgrade purchase raises a level by the
 * predictor's target buys, updates predictors and GUI, then deducts the cost that was read before
 * the levels changed. GenerateNewSwordPacks fills swordsPackInStockDictionary, and
 * UpdateGUIEquipmentBarCurrentSection renders it. The equipment button regenerates that stock once
 * the timer has run out, or on first use while equipmentAlreadyGenerated is still false.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

using Boomlagoon.JSON;
using DG.Tweening;
using ScottGarland;
using Object = System.Object;

public partial class GameplayManager : MonoBehaviour, IGameplayManager {
	/// <summary>
	/// Routes a dragon-bar click: a locked dragon, or one ready to level, is bought as an upgrade.
	/// Otherwise the click acts on the helper's state: Null summons it for mana and Refilling pays
	/// diamonds to skip the refill. Any other state does nothing, but still counts toward the tap
	/// achievement.
	/// </summary>
	private void HandleGUIDragonsBarOnBuyButtonClicked(Constants.Gameplay.UpgradeTypes upgradeType, Constants.Gameplay.DragonHelperTypes helperType) {
		DragonUpgradePredictor upgradePredictor = this.dragonUpgradePredictorsDictionary[upgradeType];
		DragonHelperStateData helperStateData = this.dragonHelperStatesDictionary[helperType];

		// When either check holds, the upgrade path does all the work and the tap achievement is
		// counted there, so it is not counted twice.
		if (upgradePredictor.GetIfNotUnlocked() || upgradePredictor.GetIfReadyToUpgrade()) {
			HandleGUIUpgradesBarOnUpgradeButtonClicked(upgradeType);
		} else {
			switch (helperStateData.State) {
				case DragonHelperStateData.States.Null:
					// The summon cost is looked up by the predictor's HelperType, not by the
					// helperType argument.
					Int32 helperManaRequired = MainManager.Instance.DynamicBalanceData.DragonHelpersDictionary[upgradePredictor.HelperType].ManaForSummon;

					// If mana is short nothing happens: no popup is shown and no mana is spent.
					if (helperManaRequired <= this.mana) {
						helperStateData.Summon(true);
						// The second argument tells the predictor whether this summon was free.
						upgradePredictor.SetSummons(helperStateData.Summons, helperManaRequired == 0);

						// A free summon skips the mana deduction, the restore timer and the mana
						// UI update.
						if (helperManaRequired != 0) {
							this.mana -= helperManaRequired;
							
							// The restore clock starts only when no restore is running, so
							// spending during a restore keeps the original start time.
							if (!this.manaIsRestoringNow) {
								this.lastManaIncomeDate = DateTime.UtcNow;
								this.manaIsRestoringNow = true;
							}

							OnManaChanged(DateTime.Now, Int32.MinValue);
						}

						this.gui.DragonsBar.DragonItemsDictionary[upgradeType].UpgradeSummons(helperStateData.Summons);
						this.gui.DragonsBar.DragonItemsDictionary[upgradeType].PlayBuyFX();
						MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.UpgradeBuy1);
						MainManager.Instance.Leanplum.Track("dragonSummoned", new Dictionary<String, Object>() { { "type", helperType }, { "playerLevel", this.upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });
					}
					break;
				case DragonHelperStateData.States.Refilling:
					// A zero skip price makes the refill free: no diamonds are deducted, no spend
					// is tracked and the diamond UI is not refreshed.
					BigInteger helperRefillSkipPrice = helperStateData.CalculateRefillSkipPrice();

					if (helperRefillSkipPrice <= this.diamonds) {
						helperStateData.RefillAndSummon();

						if (!helperRefillSkipPrice.IsZero) {
							this.diamonds -= helperRefillSkipPrice;
							// The "amount" field reports the diamonds left after the deduction,
							// not the price paid.
							MainManager.Instance.Leanplum.Track("diamondsSpent", new Dictionary<String, Object>() { { "source", "Summon" + helperType }, { "amount", Utils.ConvertBigIntegerToUlong(this.diamonds) }, { "playerLevel", this.upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });
							MainManager.Instance.Gow.Consume("diamonds", Utils.ConvertBigIntegerToLong(helperRefillSkipPrice), "refreshDragonStamina", 1, "nodata");

							OnDiamondsChangedUpdateUI(DateTime.Now, null);
						}

						this.gui.DragonsBar.DragonItemsDictionary[upgradeType].PlayBuyFX();
						MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.UpgradeBuy1);
						MainManager.Instance.Leanplum.Track("dragonRefreshed", new Dictionary<String, Object>() { { "type", helperType }, { "playerLevel", this.upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });
						// A refill also summons, so both a refresh event and a summon event are
						// tracked.
						MainManager.Instance.Leanplum.Track("dragonSummoned", new Dictionary<String, Object>() { { "type", helperType }, { "playerLevel", this.upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });
					} else {
						ShowNotEnoughPopup("Summon" + helperType, helperRefillSkipPrice);
					}
					break;
			}

			// Counts every non-upgrade tap, whether or not a summon or refill actually happened.
			IncrementAchievement(Constants.Gameplay.AchievementTypes.TapXTimes, 1);
		}
	}

	/// <summary>
	/// Buys the predictor's target number of levels for any upgrade type. Hero, dragon and other
	/// upgrades each update their own predictor and side effects. The coin cost is deducted
	/// afterwards.
	/// </summary>
	private void HandleGUIUpgradesBarOnUpgradeButtonClicked(Constants.Gameplay.UpgradeTypes upgradeType) {
		IUpgradePredictor upgradePredictor = null;
		if (Constants.Gameplay.GetIfUpgradeIsHelperDragon(upgradeType)) {
			upgradePredictor = this.dragonUpgradePredictorsDictionary[upgradeType];

		} else {
			upgradePredictor = this.upgradePredictorsDictionary[upgradeType];
		}

		// Target buys and cost are captured before SetCurrentLevelAndOffset updates the predictor,
		// and this captured cost is the one deducted at the end.
		Int32 targetBuys = upgradePredictor.GetTargetBuys();
		BigInteger targetCost = upgradePredictor.GetTargetCost();

		this.upgradeLevelsDictionary[upgradeType] += targetBuys;
		// Stays 0 in this method, so the first-purchase branch below sets the dragon level to
		// exactly 2.
		Int32 nextDragonHealerToOpenLevel = 0;
		Boolean anyDragonUnlocked = false;

		// The monster level is clamped into the list's index range. With 100 entries and
		// monstersLevel 150, index 99 is used.
		BigInteger currentMonsterHealth = MainManager.Instance.DynamicBalanceData.MonstersHealthList[Mathf.Clamp(this.monstersLevel, 0, MainManager.Instance.DynamicBalanceData.MonstersHealthList.Count - 1)] * MainManager.Instance.DynamicBalanceData.BossHealthMultiplier;

		switch (upgradeType) {
			case Constants.Gameplay.UpgradeTypes.Hero:
				this.player.SyncLevel(this.upgradeLevelsDictionary[upgradeType]);
				IncrementAchievement(Constants.Gameplay.AchievementTypes.UpgradePlayerLevelXTimes, 1);

				this.miniPool.CreatePlayerUpgradeLevelEffect(new Vector3(this.player.GetCollisionBounds().center.x, this.player.GetCollisionBounds().center.y, -7f));

				// Buying a hero level fires the aura only once its countdown has run out, and then
				// restarts the countdown.
				if (this.auraExplosionInterval <= 0) {
					this.auraExplosionInterval = MainManager.Instance.DynamicBalanceData.AuraExplosionInterval;
					// Right after the reset the ratio is 1, so the cooldown display is set to 0.
					this.gui.UpgradesBar.SetAuraCooldownValue(1 - this.auraExplosionInterval / MainManager.Instance.DynamicBalanceData.AuraExplosionInterval); 
					BurstPlayerAura();
				}

				// Keeps the highest hero level ever reached, and the ring unlock below is tested
				// against this value.
				if (this.maxHeroLevelInAllKingdoms < this.upgradeLevelsDictionary[upgradeType]) {
					this.maxHeroLevelInAllKingdoms = this.upgradeLevelsDictionary[upgradeType];
				}

				// The flag check makes the ring unlock, its GUI changes and its tutorial happen
				// once.
				if (this.maxHeroLevelInAllKingdoms >= MainManager.Instance.DynamicBalanceData.EquipmentRingsLevelToOpen && !this.equipmentRingsAvailable) {
					this.equipmentRingsAvailable = true;
					this.newEquipmentArrivedAndUnchecked = true;
					this.gui.GameplayBar.SetEquipmentEnabled(this.equipmentIsAvailable, this.newEquipmentArrivedAndUnchecked, !this.openedEquipmentSectionAfterUnlock);
					this.gui.EquipmentSection.SetCurrentSection(this.gui.EquipmentSection.CurrentEquipmentSection, this.equipmentRingsAvailable);

					ShowTutorialGroup(Constants.Gameplay.TutorialGroups.EquipmentRings);
				}

				// Dragon damage is based on the player's damage, so every dragon predictor is
				// refreshed after the hero levels up.
				foreach (KeyValuePair<Constants.Gameplay.UpgradeTypes, DragonUpgradePredictor> kvp in this.dragonUpgradePredictorsDictionary) {
					kvp.Value.SetBaseDamage(this.player.GetActualDamage(1, false), false);
				}

				upgradePredictor.SetCurrentLevelAndOffset(this.upgradeLevelsDictionary[upgradePredictor.Type], this.upgradeOffsetsDictionary[upgradePredictor.Type]);
				break;
			case Constants.Gameplay.UpgradeTypes.Dragon1:
			case Constants.Gameplay.UpgradeTypes.Dragon2:
			case Constants.Gameplay.UpgradeTypes.Dragon3:
			case Constants.Gameplay.UpgradeTypes.Dragon4:
			case Constants.Gameplay.UpgradeTypes.Dragon5:
			case Constants.Gameplay.UpgradeTypes.Dragon6:
			case Constants.Gameplay.UpgradeTypes.Dragon7:
			case Constants.Gameplay.UpgradeTypes.Dragon8:
			case Constants.Gameplay.UpgradeTypes.Dragon9:
			case Constants.Gameplay.UpgradeTypes.Dragon10:
			case Constants.Gameplay.UpgradeTypes.Dragon11:
			case Constants.Gameplay.UpgradeTypes.Dragon12:
			case Constants.Gameplay.UpgradeTypes.Dragon13:
			case Constants.Gameplay.UpgradeTypes.Dragon14:
			case Constants.Gameplay.UpgradeTypes.Dragon15:
			case Constants.Gameplay.UpgradeTypes.Dragon16:
			case Constants.Gameplay.UpgradeTypes.Dragon17:
			case Constants.Gameplay.UpgradeTypes.Dragon18:
			case Constants.Gameplay.UpgradeTypes.Dragon19:
			case Constants.Gameplay.UpgradeTypes.Dragon20:
				Constants.Gameplay.DragonHelperTypes helperType = Constants.Gameplay.GetHelperTypeForUpgrade(upgradeType);

				// A level of exactly 2 after adding the buys marks the first purchase, for example
				// level 1 plus one buy.
				Boolean firstTimeDragonBought = this.upgradeLevelsDictionary[upgradeType] == 2;

				if (firstTimeDragonBought) {
					anyDragonUnlocked = true;

					// On first purchase the helper gets an initial summon, and its level and
					// offset are forced to 2 and 0. Later purchases reset its summons instead.
					this.dragonHelperStatesDictionary[helperType].Summon(false);
					this.upgradeLevelsDictionary[upgradeType] = 2 + nextDragonHealerToOpenLevel;
					this.upgradeOffsetsDictionary[upgradeType] = 0;

					// Clearing the pending unlock target before the progress bar update shows that
					// no dragon is waiting to be unlocked.
					this.nextDragonUpgradeTypeToUnlock = null;
					this.gui.GameplayBar.SetDragonsUnlockProgress(this.monstersLeftForNextDragonUnlock, this.nextDragonUpgradeTypeToUnlock);

					MainManager.Instance.Leanplum.Track("dragonUnlocked", new Dictionary<String, Object>() { { "type", helperType }, { "playerLevel", this.upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });
					MainManager.Instance.Adjust.Track("e6woko");
				} else {
					this.dragonHelperStatesDictionary[helperType].ResetSummons();
				}
				
				TryToUnlockNextDragonHelper();

				// Summons are synced to the predictor before its level is set, so the level update
				// sees the new summon count.
				this.dragonUpgradePredictorsDictionary[upgradePredictor.Type].SetSummons(this.dragonHelperStatesDictionary[helperType].Summons);
				upgradePredictor.SetCurrentLevelAndOffset(this.upgradeLevelsDictionary[upgradePredictor.Type], this.upgradeOffsetsDictionary[upgradePredictor.Type], true);

				this.gui.DragonsBar.DragonItemsDictionary[upgradeType].ResetSummons(this.dragonHelperStatesDictionary[helperType].Summons);
				break;
			default:
				upgradePredictor.SetCurrentLevelAndOffset(this.upgradeLevelsDictionary[upgradePredictor.Type], this.upgradeOffsetsDictionary[upgradePredictor.Type]);
				break;
		}

		// Free purchases skip the deduction, the spend tracking and the coin UI refresh. The
		// tracked "amount" is the balance left after paying.
		if (!targetCost.IsZero) {
			this.coins -= targetCost;
			MainManager.Instance.Leanplum.Track("coinsSpent", new Dictionary<String, Object>() { { "source", "Upgrades" }, { "amount", Utils.ConvertBigIntegerToUlong(this.coins) }, { "playerLevel", this.upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });

			OnCoinsChangedUpdateUI(DateTime.Now, null);
		}

		// The dragons bar is only re-laid out when a dragon was unlocked, since that changes which
		// items are enabled.
		if (anyDragonUnlocked) {
			this.gui.DragonsBar.SetUpgradeItemsEnabledAndReposition(this.upgradeLevelsDictionary);
		}

		if (Constants.Gameplay.GetIfUpgradeIsHelperDragon(upgradeType)) {
			this.gui.DragonsBar.DragonItemsDictionary[upgradeType].PlayBuyFX();

			HideTutorial(Constants.Gameplay.TutorialGroups.DragonHelperBuy, Constants.Gameplay.TutorialTypes.DragonHelperBuy);
		} else {
			this.gui.UpgradesBar.UpgradeItemsDictionary[upgradeType].PlayBuyFX();

			// Hero tutorials close only once no further target buys are available for the hero.
			if (upgradePredictor.Type == Constants.Gameplay.UpgradeTypes.Hero && !this.upgradePredictorsDictionary[upgradePredictor.Type].GetIfTargetBuysAreAvailable()) {
				HideTutorial(Constants.Gameplay.TutorialGroups.BossGone, Constants.Gameplay.TutorialTypes.TapDamageUpgrade);
				HideTutorial(Constants.Gameplay.TutorialGroups.BossDead, Constants.Gameplay.TutorialTypes.TapDamageUpgrade);
				HideTutorial(Constants.Gameplay.TutorialGroups.UpgradesReminder, Constants.Gameplay.TutorialTypes.TapDamageUpgrade);
			}
		}

		MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.UpgradeBuy1);
		IncrementAchievement(Constants.Gameplay.AchievementTypes.TapXTimes, 1);
	}

	/// <summary>
	/// Refreshes the roulette reward multiplier on the upgrades bar, but only while that bar is the
	/// one being shown.
	/// </summary>
	private void UpgradeRouletteButtonInUpgradesAndDragons() {
		if (this.gui.CurrentGameplayBarType == Constants.UI.GameplayBarTypes.Upgrades) {
			this.gui.UpgradesBar.SetRouletteRewardMultiplier(this.timeRouletteUnlocked, this.timeRouletteRewardType, this.timeRouletteEnemyRewardMultiplierExpireDate);
		}
	}

	/// <summary>
	/// Pushes predictor and helper state into every dragon item. The repositionDragons one-shot
	/// flag is cleared before the re-layout runs.
	/// </summary>
	private void UpdateGUIDragonsBar() {
		foreach (KeyValuePair<Constants.Gameplay.UpgradeTypes, DragonUpgradePredictor> kvp in this.dragonUpgradePredictorsDictionary) {
			this.gui.DragonsBar.DragonItemsDictionary[kvp.Key].SetData(kvp.Value, this.dragonHelperStatesDictionary[kvp.Value.HelperType], this.player.Damage10XPotionApplied);
		}

		if (repositionDragons) {
			repositionDragons = false;
			this.gui.DragonsBar.SetUpgradeItemsEnabledAndReposition(this.upgradeLevelsDictionary);
		}
	}

	/// <summary>
	/// Item data, mana and restore state are set before the bar type changes, so the dragons bar
	/// opens already up to date.
	/// </summary>
	private void HandleGUIGameplayBarDragonsButtonOnClick() {
		UpdateGUIDragonsBar();

		this.gui.DragonsBar.SetMana(this.mana);
		this.gui.DragonsBar.SetManaRestoring(this.manaIsRestoringNow, this.lastManaIncomeDate);

		this.gui.ChangeGameplayBarType(Constants.UI.GameplayBarTypes.Dragons);
		HideTutorial(Constants.Gameplay.TutorialGroups.DragonHelperBuy, Constants.Gameplay.TutorialTypes.DragonsButton);
	}

	/// <summary>
	/// Replaces the sword stock with one randomly perked sword per free or purchasable slot. Perk
	/// values scale with the current damage of their source, and price follows how high each value
	/// rolled. Cannon, snowball and lightning perks are left out on the first generation, or when
	/// their upgrade level is absent.
	/// </summary>
	public void GenerateNewSwordPacks() {
		this.swordsPackInStockDictionary.Clear();

		JSONArray perkDataArray = new JSONArray(MainManager.Instance.DynamicBalanceData.EquipmentGenerationDataObject.SwordsJSON.GetArray("perks"));
		List<String> perkBlackList = new List<String>();

		// Levels are 1-based, so hero level 1 reads entry 0 of the damage list.
		BigInteger tapDamage = MainManager.Instance.DynamicBalanceData.KnightDamageList[this.upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] - 1];

		BigInteger cannonDamage = new BigInteger(0);
		// Until the first generation has run, these sources contribute no damage and their perk
		// type is blacklisted.
		if (equipmentAlreadyGenerated && this.upgradeLevelsDictionary.ContainsKey(Constants.Gameplay.UpgradeTypes.Cannon)) {
			cannonDamage = MainManager.Instance.DynamicBalanceData.CannonDamageList[this.upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Cannon] - 1];
		} else {
			perkBlackList.Add("perkCannonDmg");
		}

		BigInteger snowballDamage = new BigInteger(0);
		if (equipmentAlreadyGenerated && this.upgradeLevelsDictionary.ContainsKey(Constants.Gameplay.UpgradeTypes.Snowball)) {
			snowballDamage = MainManager.Instance.DynamicBalanceData.SnowballDamageList[this.upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Snowball] - 1];
		} else {
			perkBlackList.Add("perkSnowDmg");
		}

		BigInteger lightningDamage = new BigInteger(0);
		if (equipmentAlreadyGenerated && this.upgradeLevelsDictionary.ContainsKey(Constants.Gameplay.UpgradeTypes.Lightning)) {
			lightningDamage = MainManager.Instance.DynamicBalanceData.LightningDamageList[this.upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Lightning] - 1];
		} else {
			perkBlackList.Add("perkLightningDmg");
		}


		// The index only advances when nothing is removed. Remove shifts later perks down, so the
		// new occupant of index i must be checked next.
		for (Int32 i = 0; i < perkDataArray.Length;) {
			if (perkBlackList.Contains(perkDataArray[i].Obj.GetString("type"))) {
				perkDataArray.Remove(i);
			} else {
				++i;
			}
		}


		// Unity's integer Random.Range excludes its maximum, so the +1 makes it inclusive: min 2
		// and max 4 yield 2, 3 or 4.
		Int32 onePerkedItems = UnityEngine.Random.Range (MainManager.Instance.DynamicBalanceData.EquipmentGenerationDataObject.OnePerkedItemsMin, MainManager.Instance.DynamicBalanceData.EquipmentGenerationDataObject.OnePerkedItemsMax + 1);
		Int32 twoPerkedItems = UnityEngine.Random.Range (MainManager.Instance.DynamicBalanceData.EquipmentGenerationDataObject.TwoPerkedItemsMin, MainManager.Instance.DynamicBalanceData.EquipmentGenerationDataObject.TwoPerkedItemsMax + 1);
		Int32 threePerkedItems = UnityEngine.Random.Range (MainManager.Instance.DynamicBalanceData.EquipmentGenerationDataObject.ThreePerkedItemsMin, MainManager.Instance.DynamicBalanceData.EquipmentGenerationDataObject.ThreePerkedItemsMax + 1);

		// Slots are numbered from 1, and j feeds both the equipment ID and the picture number.
		for (Int32 j = 1; j <= MainManager.Instance.DynamicBalanceData.EquipmentGenerationDataObject.MaxFreeSlots + MainManager.Instance.DynamicBalanceData.EquipmentGenerationDataObject.MaxAdditionalSlotsToBuy; ++j) {
			List<JSONObject> perkList = new List<JSONObject>();

			Int32 perkCount = 0;

			// One-perk quotas are used first, then two-perk and three-perk quotas; once all three
			// are used up, the remaining slots get four perks.
			if (onePerkedItems > 0) {
				perkCount = 1;
			} else if (twoPerkedItems > 0) {
				perkCount = 2;
			} else if (threePerkedItems > 0) {
				perkCount = 3;
			} else {
				perkCount = 4;
			}

			// With an empty perk list, perkCount becomes 0 and the selection loop is skipped. The
			// item gets no perks, and its zero price is later raised to 1.
			if (perkCount > perkDataArray.Length) {
				perkCount = perkDataArray.Length;
			}

			// The walk starts at a random perk and wraps around the list. Each visit accepts a
			// perk not yet taken if a roll of 1 to 10 is at most its weight. Weight 10 always
			// passes, weight 3 passes 30% of the time and weight 0 never passes.
			Int32 perkIndex = UnityEngine.Random.Range(0, perkDataArray.Length);

			while (perkList.Count < perkCount) {
				if (!perkList.Contains(perkDataArray[perkIndex].Obj) && UnityEngine.Random.Range (1, 11) <= perkDataArray[perkIndex].Obj.GetNumber("weight")) {
					perkList.Add(perkDataArray[perkIndex].Obj);
				}

				++perkIndex;
				if (perkIndex >= perkDataArray.Length) {
					perkIndex = 0;
				}
			}

			// Only the quota matching the count actually picked is reduced. Four-perk items reduce
			// no quota.
			if (perkList.Count == 3) {
				threePerkedItems--;
			} else if (perkList.Count == 2) {
				twoPerkedItems--;
			} else if (perkList.Count == 1) {
				onePerkedItems--;
			}

			BigInteger equipmentPrice = 0;
			// The currency is fixed to Diamonds here, so only the diamond branches below run.
			Constants.Gameplay.CurrencyTypes equipmentCurrency = Constants.Gameplay.CurrencyTypes.Diamonds;
			Dictionary<Constants.Gameplay.EquipmentAffectedPropertyTypes, BigInteger> affectedValuesDictionary = new Dictionary<Constants.Gameplay.EquipmentAffectedPropertyTypes, BigInteger>();
			for (Int32 k = 0; k < perkList.Count; ++k) {

				BigInteger multi = 0;
				// JSON numbers are doubles, and formatting with "0" rounds them to an integer
				// string that BigInteger can parse: 2.6 becomes "3".
				BigInteger minMulti = new BigInteger(perkList[k].GetNumber("minVar").ToString("0"));
				BigInteger maxMulti = new BigInteger(perkList[k].GetNumber("maxVar").ToString("0"));
				BigInteger minCost = 0;
				BigInteger maxCost = 0;

				switch (equipmentCurrency) {
					case Constants.Gameplay.CurrencyTypes.Coins:
						minCost = new BigInteger(perkList[k].GetNumber("coinMin").ToString("0"));
						maxCost = new BigInteger(perkList[k].GetNumber("coinMax").ToString("0"));
						break;
					case Constants.Gameplay.CurrencyTypes.Diamonds:
						minCost = new BigInteger(perkList[k].GetNumber("diamondsMin").ToString("0"));
						maxCost = new BigInteger(perkList[k].GetNumber("diamondsMax").ToString("0"));
						break;
				}

				// The multiplier range is scaled by the current damage of the perk's source. With
				// minVar 2, maxVar 5 and tap damage 100, the value is drawn between 200 and 500.
				switch (perkList[k].GetString("type")) {
					case "perkTapDmg":
						minMulti *= tapDamage;
						maxMulti *= tapDamage;
						multi = Utils.GetRandom(minMulti, maxMulti);
						affectedValuesDictionary.Add(Constants.Gameplay.EquipmentAffectedPropertyTypes.HeroDamage, multi);
						break;
					case "perkSnowDmg":
						minMulti *= snowballDamage;
						maxMulti *= snowballDamage;
						multi = Utils.GetRandom(minMulti, maxMulti);
						affectedValuesDictionary.Add(Constants.Gameplay.EquipmentAffectedPropertyTypes.SnowDamage, multi);
						break;
					case "perkLightningDmg":
						minMulti *= lightningDamage;
						maxMulti *= lightningDamage;
						multi = Utils.GetRandom(minMulti, maxMulti);
						affectedValuesDictionary.Add(Constants.Gameplay.EquipmentAffectedPropertyTypes.LightningDamage, multi);
						break;
					case "perkCannonDmg":
						minMulti *= cannonDamage;
						maxMulti *= cannonDamage;
						multi = Utils.GetRandom(minMulti, maxMulti);
						affectedValuesDictionary.Add(Constants.Gameplay.EquipmentAffectedPropertyTypes.CannonDamage, multi);
						break;

					default:
						throw new Exception(perkList[k].GetString("type") + " WAS NOT PROCESSED!");
				}

				// The relative position of the rolled value within its range scales the cost span
				// above minCost. A roll at the minimum costs exactly minCost.
				float multPercentage = Utils.GetBigIntegerPercentage(maxMulti - minMulti, multi - minMulti);
				switch (equipmentCurrency) {
					case Constants.Gameplay.CurrencyTypes.Coins:
						BigInteger currentCost = Utils.MultiplyBigIntegerByFloat((maxCost - minCost) * MainManager.Instance.DynamicBalanceData.CurrencyList[monstersLevel - 1], multPercentage) + minCost * MainManager.Instance.DynamicBalanceData.CurrencyList[monstersLevel - 1];
						equipmentPrice += currentCost;
						break;
					case Constants.Gameplay.CurrencyTypes.Diamonds:
						equipmentPrice += Utils.MultiplyBigIntegerByFloat(maxCost - minCost, multPercentage) + minCost;
						break;
				}
			}

			// A price of 1 is the floor, so every generated item costs at least 1.
			if (equipmentPrice.IsZero) {
				equipmentPrice = 1;
			}

			// The file time plus the slot index keeps IDs distinct within one generation, since
			// all slots share nearly the same timestamp.
			String equipmentID = "SW_" + DateTime.UtcNow.ToFileTimeUtc() + "_" + j;

			// Gives a picture from 1 to 20 that rotates with slot, minute and hour. For slot 3 at
			// 05:10, (3+10+5-1)%20+1 = 18, shown as "18".
			Int32 picNumber = (j + DateTime.UtcNow.Minute + DateTime.UtcNow.Hour - 1) % 20 + 1;

			// Rebuilds the effect dictionary so its entries are inserted in ascending enum order,
			// regardless of the order the perks were rolled in.
			List<Constants.Gameplay.EquipmentAffectedPropertyTypes> effectKeys = new List<Constants.Gameplay.EquipmentAffectedPropertyTypes>(affectedValuesDictionary.Keys);

			effectKeys.Sort(delegate(Constants.Gameplay.EquipmentAffectedPropertyTypes a, Constants.Gameplay.EquipmentAffectedPropertyTypes b) {
				return a.CompareTo(b);
			});

			Dictionary<Constants.Gameplay.EquipmentAffectedPropertyTypes, BigInteger> e = new Dictionary<Constants.Gameplay.EquipmentAffectedPropertyTypes, BigInteger>();
			foreach (Constants.Gameplay.EquipmentAffectedPropertyTypes key in effectKeys) {
				e.Add(key, affectedValuesDictionary[key]);
			}

			affectedValuesDictionary = e;

			this.swordsPackInStockDictionary.Add(equipmentID, new EquipmentData(equipmentID, picNumber.ToString("00"), Constants.Gameplay.EquipmentTypes.Swords, new SwordsComplexNameData(false), equipmentCurrency, equipmentPrice, affectedValuesDictionary));
		}

		// The next regeneration becomes due the configured number of minutes from now.
		nextEquipmentGenerationDate = DateTime.UtcNow.AddMinutes(MainManager.Instance.DynamicBalanceData.EquipmentGenerationInterval);

		if (!equipmentAlreadyGenerated) {
			equipmentAlreadyGenerated = true;
		}
	}

	/// <summary>
	/// Refreshes the timer, critical stats and balances, then the items of the active tab. Swords
	/// come from the generated stock and rings from the global ring data. Static info is rewritten
	/// only when forced or after a purchase, and any other tab throws.
	/// </summary>
	private void UpdateGUIEquipmentBarCurrentSection(Boolean preActivateCall = false, Boolean forceSetEquipment = false, Boolean newPurchase = false) {
		this.gui.EquipmentSection.SetShopUpdateTimerText(EquipmentGenerationTimeLeft);
		this.gui.EquipmentSection.SetCriticalDamageText(this.player.GetCriticalHitMultiplier(), this.player.GetCriticalHitChance());
		this.gui.EquipmentSection.InfoPanels.SetCoinsDiamondsSkulls(MainManager.Instance.WrapBigInteger(this.coins), MainManager.Instance.WrapBigInteger(this.diamonds), MainManager.Instance.WrapBigInteger(this.skulls));

		// PreActivate runs only on calls that opt in with preActivateCall.
		if (preActivateCall) {
			this.gui.EquipmentSection.InfoPanels.PreActivate(this.player.EquippedSwordData, this.player.EquippedRingData, this.player.EquippedArmorData);
		}

		switch (this.gui.EquipmentSection.CurrentEquipmentSection) {
			case Constants.Gameplay.EquipmentTypes.Swords:
				this.gui.EquipmentSection.PostInitSwordItems(this.unlockedSwordSlots, this.swordsPackInStockDictionary);

				foreach (KeyValuePair<String, EquipmentData> kvp in this.swordsPackInStockDictionary) {
					this.gui.EquipmentSection.SwordItemsDictionary[kvp.Key].SetData(kvp.Value, this.player.EquippedSwordData, this.ownedEquipmentDictionary.ContainsKey(kvp.Key), this.coins, this.diamonds, this.skulls, this.unlockedSwordSlots, this.upgradeLevelsDictionary);
				}

				if (forceSetEquipment || newPurchase) {
					this.gui.EquipmentSection.InfoPanels.SetStaticData(this.player.EquippedSwordData, newPurchase, this.upgradeLevelsDictionary);
				}
				break;
			case Constants.Gameplay.EquipmentTypes.Rings:
				this.gui.EquipmentSection.PostInitRingItems();

				foreach (KeyValuePair<String, EquipmentData> kvp in MainManager.Instance.RingsDataDictionary) {
					this.gui.EquipmentSection.RingItemsDictionary[kvp.Key].SetData(kvp.Value, this.player.EquippedRingData, this.ownedEquipmentDictionary.ContainsKey(kvp.Key), this.coins, this.diamonds, this.skulls, this.unlockedSwordSlots, this.upgradeLevelsDictionary);
				}

				if (forceSetEquipment || newPurchase) {
					this.gui.EquipmentSection.InfoPanels.SetStaticData(this.player.EquippedRingData, newPurchase, this.upgradeLevelsDictionary);
				}
				break;
			default:
				throw new Exception("Armor is not here anymore");
		}
	}

	/// <summary>
	/// Having 20 diamonds only opens a confirmation window: nothing is deducted here. With fewer,
	/// the shortfall popup is shown for the same 20.
	/// </summary>
	private void HandleGUIEquipmentSectionOnInstantRefreshButtonClick() {
		if (diamonds >= 20) {
			this.gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsWindow(this.gui.TopGUIOverlay.MiniMessageWindow, () => {
				this.gui.TopGUIOverlay.MiniMessageWindow.SetData(UIMiniMessageWindow.Types.EquipmentRefresh, 
				                                                 MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpdateSwordsNowConfirm), 
				                                                 MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.NewSwordsNow), 
				                                                 MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.Wait));
			}, null, true));
		} else {
			this.ShowNotEnoughPopup("SwordsUpdate", 20);
		}
	}

	private void HandleGUIGameplayBarEquipmentButtonOnClick() {
		// Stock is regenerated when the timer has run out or nothing has been generated yet;
		// otherwise the existing stock is shown.
		if (this.EquipmentGenerationTimeLeft.TotalSeconds <= 0 || !this.equipmentAlreadyGenerated) {
			GenerateNewSwordPacks();
			this.gui.GameplayBar.SetNewEquipmentProgress(this.EquipmentGenerationTimeLeft);

			// While below MaxFreeSlots, every EquipmentGenerationsToAddFreeSlot generations add
			// one free slot. With a threshold of 3, the third generation adds a slot and resets
			// the counter.
			if (this.unlockedSwordSlots < MainManager.Instance.DynamicBalanceData.EquipmentGenerationDataObject.MaxFreeSlots) {
				this.swordGenerationsInARow++;

				if (this.swordGenerationsInARow >= MainManager.Instance.DynamicBalanceData.EquipmentGenerationDataObject.EquipmentGenerationsToAddFreeSlot) {
					this.swordGenerationsInARow = 0;
					this.unlockedSwordSlots++;
				}
			}

			// After a regeneration the section is forced back to the swords tab.
			this.gui.EquipmentSection.SetCurrentSection(Constants.Gameplay.EquipmentTypes.Swords, this.equipmentRingsAvailable);
		}

		// Opening the section clears the new-equipment marker before the button state is
		// refreshed.
		this.newEquipmentArrivedAndUnchecked = false;
		openedEquipmentSectionAfterUnlock = true;

		this.gui.GameplayBar.SetEquipmentEnabled(this.equipmentIsAvailable, this.newEquipmentArrivedAndUnchecked, !this.openedEquipmentSectionAfterUnlock);
		ChangeGUISection(Constants.UI.SectionTypes.Equipment);
		// The section is switched first, then refreshed with pre-activation and forced static
		// data.
		UpdateGUIEquipmentBarCurrentSection(true, true, false);

		MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.EnterRoom);
		HideTutorial(Constants.Gameplay.TutorialGroups.EquipmentSwords, Constants.Gameplay.TutorialTypes.EquipmentSection);
		HideTutorial(Constants.Gameplay.TutorialGroups.EquipmentRings, Constants.Gameplay.TutorialTypes.EquipmentSection2);
	}

	/// <summary>
	/// Switches the equipment tab to the clicked toggle and redraws it with forced static data. The
	/// rings tutorial is hidden when the rings tab is chosen.
	/// </summary>
	private void HandleGUIEquipmentBarSectionToggleButtonOnMainButtonClicked(ToggleButton target) {
		Constants.Gameplay.EquipmentTypes associatedSectionType = target.AssociatedData;

		// The chosen toggle sits at z -22 and every other toggle at -21, so it keeps its own
		// depth, one unit apart from the rest.
		foreach (KeyValuePair<Constants.Gameplay.EquipmentTypes, ToggleButton> kvp in this.gui.EquipmentSection.SectionToggleButtonsDictionary) {
			if (kvp.Value != target) {
				kvp.Value.transform.localPosition = new Vector3(kvp.Value.transform.localPosition.x, kvp.Value.transform.localPosition.y, -21f);
			} else {
				kvp.Value.transform.localPosition = new Vector3(kvp.Value.transform.localPosition.x, kvp.Value.transform.localPosition.y, -22f);
			}
		}

		this.gui.EquipmentSection.SetCurrentSection(associatedSectionType, this.equipmentRingsAvailable);
		UpdateGUIEquipmentBarCurrentSection(false, true, false);

		if (associatedSectionType == Constants.Gameplay.EquipmentTypes.Rings) {
			HideTutorial(Constants.Gameplay.TutorialGroups.EquipmentRings, Constants.Gameplay.TutorialTypes.EquipmentSectionRings);
		}
	}
}
