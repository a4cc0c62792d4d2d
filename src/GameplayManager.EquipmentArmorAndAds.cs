/*
 * Handles player actions on the equipment bar, the armor section, coin ghost contacts and rewarded
 * video ads, all by changing shared GameplayManager state such as currency balances,
 * ownedEquipmentDictionary and equippedEquipmentIDsDictionary, then refreshing the UI. An
 * equipment purchase or equip first writes the equipped ID, then calls SortOwnedEquipment, whose
 * comparator reads that ID to place the equipped sword first before the list of swords is cut to
 * ten. Windows are queued on the top overlay with a callback that fills in their data when the
 * overlay shows them. A rewarded video runs as a coroutine that subscribes to ad events, polls two
 * flags and removes the wait window when the ad ends or fails.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Facebook.Unity;
using ScottGarland;
using DG.Tweening;

public partial class GameplayManager : MonoBehaviour, IGameplayManager
{
	#region Events
	#region Events: Gameplay GUI
	#region Section: Equipment
	#region Equipment Bar
	/// <summary>
	/// Picks one of three paths by checking in order: a sword in a slot above unlockedSwordSlots is
	/// paid for with diamonds to unlock a slot; an owned item is equipped; otherwise the item is
	/// bought with its price currency. Because the slot check comes first, a sword in a locked slot
	/// is never equipped or bought through this handler.
	/// </summary>
	void HandleGUIEquipmentBarShopItemOnMainButtonClicked(EquipmentItem target)
	{
		#region Extend Sword Packs
		if (target.AssociatedItemData.Type == Constants.Gameplay.EquipmentTypes.Swords	&&
			target.SlotNumber > unlockedSwordSlots)
		{
			// The unlock price depends on the clicked slot's number, not on how many slots are
			// already unlocked.
			BigInteger price = MainManager.Instance.DynamicBalanceData.GetEquipmentPackSlotPrice(target.SlotNumber);
			if (price <= diamonds)
			{
				// Unlocks exactly one slot whatever the target slot is, e.g. with 3 unlocked and
				// slot 5 clicked, the count becomes 4 and slot 5 stays above the limit.
				++unlockedSwordSlots;
				diamonds -= price;
				// The "amount" sent is the diamond balance left after the deduction, not the
				// price.
				MainManager.Instance.Leanplum.Track("diamondsSpent", new Dictionary<string, object>
				{
					{"source", "Equipment"},
					{"amount", Utils.ConvertBigIntegerToUlong(diamonds)},
					{"playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero]}
				});
				OnDiamondsChangedUpdateUI(DateTime.Now, null);
				UpdateGUIEquipmentBarCurrentSection(false, false, false);
			}
			else
			{
				// A failed unlock only shows the not-enough popup; no state changes.
				ShowNotEnoughPopup("Equipment", price);
			}
		}
		#endregion
		#region Equip In-Game Equipment
		else if (ownedEquipmentDictionary.ContainsKey(target.AssociatedItemData.ID))
		{
			// This must be set before SortOwnedEquipment, because the comparator reads it to put
			// the equipped sword first.
			equippedEquipmentIDsDictionary[target.AssociatedItemData.Type] = target.AssociatedItemData.ID;
			player.EquipNewItem(target.AssociatedItemData.Type, target.AssociatedItemData);
			// Sorting also drops swords beyond the tenth, but the equipped one always sorts to the
			// front, so it is kept.
			SortOwnedEquipment();
			UpdateGUIEquipmentBarCurrentSection(false, true, false);
			// The upgrades bar is rebuilt only while it is the current gameplay bar.
			if (gui.CurrentGameplayBarType == Constants.UI.GameplayBarTypes.Upgrades)
			{
				UpdateGUIUpgradesBar();
			}
		}
		#endregion
		#region Buy In-Game Equipment
		else
		{
			// Each currency case follows the same order: add to owned, mark equipped, equip on the
			// player, sort, deduct, refresh the balance UI, type-specific tracking, sound, bar
			// refresh and the sword achievement.
			switch(target.AssociatedItemData.PriceType)
			{
				case Constants.Gameplay.CurrencyTypes.Coins:
				{
					BigInteger price = target.AssociatedItemData.Price;
					// When coins are short nothing happens; unlike the diamond case, no popup is
					// shown.
					if (price <= coins)
					{
						// Dictionary.Add throws on a duplicate key; this path is reached only
						// after ContainsKey returned false for this ID.
						ownedEquipmentDictionary.Add(target.AssociatedItemData.ID, new OwnedEquipmentData(DateTime.UtcNow, target.AssociatedItemData));
						equippedEquipmentIDsDictionary[target.AssociatedItemData.Type] = target.AssociatedItemData.ID;
						player.EquipNewItem(target.AssociatedItemData.Type, target.AssociatedItemData);
						// Sorting before the deduction is harmless because the list is ordered
						// only by equip state and owned date, not price.
						SortOwnedEquipment();
						coins -= price;
						MainManager.Instance.Leanplum.Track("coinsSpent", new Dictionary<string, object>
						{
							{"source", "Equipment"},
							{"amount", Utils.ConvertBigIntegerToUlong(coins)},
							{"playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero]}
						});
						OnCoinsChangedUpdateUI(DateTime.Now, null);

						switch(target.AssociatedItemData.Type)
						{
							case Constants.Gameplay.EquipmentTypes.Swords:
							{
								MainManager.Instance.Leanplum.Track("swordPurchased", new Dictionary<string, object>()
								{
									{"swordName", target.AssociatedItemData.NameData.GetName()},
									{"playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero]}
								});
								MainManager.Instance.Adjust.Track("ADJUST_EVENT_TOKEN_BUY_SWORD");


								// The first sword bought starts the equipment generation timer:
								// next date = now (UTC) + EquipmentGenerationInterval minutes.
								// Later purchases leave the date unchanged.
								if (!equipmentFirstSwordBought)
								{
									equipmentFirstSwordBought = true;
									nextEquipmentGenerationDate = DateTime.UtcNow.AddMinutes(MainManager.Instance.DynamicBalanceData.EquipmentGenerationInterval);
								}
							}
							break;

							// Rings get no extra tracking or timer.
							case Constants.Gameplay.EquipmentTypes.Rings:
							{ }
							break;
						}


						MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.SwordsRingsAndArmorBuy);
						// The flag pattern differs per action: (false, true, true) after a
						// purchase, (false, true, false) after equipping and (false, false, false)
						// after a slot unlock.
						UpdateGUIEquipmentBarCurrentSection(false, true, true);
						if (target.AssociatedItemData.Type == Constants.Gameplay.EquipmentTypes.Swords)
						{
							IncrementAchievement(Constants.Gameplay.AchievementTypes.BuyXSwords, 1);
						}
					}
				}
				break;

				case Constants.Gameplay.CurrencyTypes.Diamonds:
				{
					// Same sequence as coins, but an insufficient balance shows the not-enough
					// popup with the price.
					BigInteger price = target.AssociatedItemData.Price;
					if (price <= diamonds)
					{
						ownedEquipmentDictionary.Add(target.AssociatedItemData.ID, new OwnedEquipmentData(DateTime.UtcNow, target.AssociatedItemData));
						equippedEquipmentIDsDictionary[target.AssociatedItemData.Type] = target.AssociatedItemData.ID;
						player.EquipNewItem(target.AssociatedItemData.Type, target.AssociatedItemData);
						SortOwnedEquipment();
						diamonds -= price;
						MainManager.Instance.Leanplum.Track("diamondsSpent", new Dictionary<string, object>
						{
							{"source", "Equipment"},
							{"amount", Utils.ConvertBigIntegerToUlong(diamonds)},
							{"playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero]}
						});
						OnDiamondsChangedUpdateUI(DateTime.Now, null);

						switch(target.AssociatedItemData.Type)
						{
							case Constants.Gameplay.EquipmentTypes.Swords:
							{
								MainManager.Instance.Leanplum.Track("swordPurchased", new Dictionary<string, object>()
								{
									{"swordName", target.AssociatedItemData.NameData.GetName()},
									{"playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero]}
								});
								MainManager.Instance.Adjust.Track("ADJUST_EVENT_TOKEN_BUY_SWORD");


								if (!equipmentFirstSwordBought)
								{
									equipmentFirstSwordBought = true;
									nextEquipmentGenerationDate = DateTime.UtcNow.AddMinutes(MainManager.Instance.DynamicBalanceData.EquipmentGenerationInterval);
								}
							}
							break;

							case Constants.Gameplay.EquipmentTypes.Rings:
							{ }
							break;
						}


						MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.SwordsRingsAndArmorBuy);
						UpdateGUIEquipmentBarCurrentSection(false, true, true);
						if (target.AssociatedItemData.Type == Constants.Gameplay.EquipmentTypes.Swords)
						{
							IncrementAchievement(Constants.Gameplay.AchievementTypes.BuyXSwords, 1);
						}
					}
					else
					{
						ShowNotEnoughPopup("Equipment", price);
					}
				}
				break;

				// Skull purchases send no spend analytics event, and, like coins, do nothing when
				// the balance is short.
				case Constants.Gameplay.CurrencyTypes.Skulls:
				{
					BigInteger price = target.AssociatedItemData.Price;
					if (price <= skulls)
					{
						ownedEquipmentDictionary.Add(target.AssociatedItemData.ID, new OwnedEquipmentData(DateTime.UtcNow, target.AssociatedItemData));
						equippedEquipmentIDsDictionary[target.AssociatedItemData.Type] = target.AssociatedItemData.ID;
						player.EquipNewItem(target.AssociatedItemData.Type, target.AssociatedItemData);
						SortOwnedEquipment();
						skulls -= price;
						OnSkullsChangedUpdateUI(DateTime.Now, null);

						switch(target.AssociatedItemData.Type)
						{
							case Constants.Gameplay.EquipmentTypes.Swords:
							{
								MainManager.Instance.Leanplum.Track("swordPurchased", new Dictionary<string, object>()
								{
									{"swordName", target.AssociatedItemData.NameData.GetName()},
									{"playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero]}
								});
								MainManager.Instance.Adjust.Track("ADJUST_EVENT_TOKEN_BUY_SWORD");

								if (!equipmentFirstSwordBought)
								{
									equipmentFirstSwordBought = true;
									nextEquipmentGenerationDate = DateTime.UtcNow.AddMinutes(MainManager.Instance.DynamicBalanceData.EquipmentGenerationInterval);
								}
							}
							break;

							case Constants.Gameplay.EquipmentTypes.Rings:
							{ }
							break;
						}


						MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.SwordsRingsAndArmorBuy);
						// After skulls drop, artefact availability and the exclamation are
						// recomputed first, and only then is showArtefactsExclamation pushed to
						// the gameplay bar.
						UpdateAtLeastOneArtefactIsAvailable();
						UpdateArtefactsExclamation();
						gui.GameplayBar.SetArtefactsFlareAndExclamation(showArtefactsExclamation);
						UpdateGUIEquipmentBarCurrentSection(false, true, true);
						if (target.AssociatedItemData.Type == Constants.Gameplay.EquipmentTypes.Swords)
						{
							IncrementAchievement(Constants.Gameplay.AchievementTypes.BuyXSwords, 1);
						}
					}
				}
				break;
			}


			// This runs after the currency switch whether or not the purchase succeeded, so
			// clicking the first pool sword hides the buy tutorial even without enough currency.
			if (target == gui.EquipmentSection.SwordItemsPoolList[0])
			{
				HideTutorial(Constants.Gameplay.TutorialGroups.EquipmentSwords, Constants.Gameplay.TutorialTypes.EquipmentSwordBuy);
			}
		}
		#endregion
	}


	/// <summary>
	/// Splits owned items into swords and everything else, sorts only the swords, keeps at most
	/// ten, then rebuilds the dictionary with swords inserted first and the other items after them
	/// in their previous enumeration order.
	/// </summary>
	void SortOwnedEquipment()
	{
		List<OwnedEquipmentData> swordsList = new List<OwnedEquipmentData>();
		List<OwnedEquipmentData> ringsList = new List<OwnedEquipmentData>();
		foreach(KeyValuePair<string, OwnedEquipmentData> tup in ownedEquipmentDictionary)
		{
			switch(tup.Value.Data.Type)
			{
				case Constants.Gameplay.EquipmentTypes.Swords:
				{
					swordsList.Add(tup.Value);
				}
				break;

				default:
				{
					ringsList.Add(tup.Value);
				}
				break;
			}
		}
		swordsList.Sort(SortOwnedEquipmentDictionary);
		// With 13 swords the range starting at index 10 with count 3 is removed, leaving the
		// equipped sword plus the nine most recently owned.
		if (swordsList.Count > 10)
		{
			swordsList.RemoveRange(10, swordsList.Count - 10);
		}
		// Clearing and re-adding is how the sorted order is written back; the rebuilt dictionary
		// holds the same item objects.
		ownedEquipmentDictionary.Clear();
		foreach(OwnedEquipmentData item in swordsList)
		{
			ownedEquipmentDictionary.Add(item.Data.ID, item);
		}
		foreach(OwnedEquipmentData item in ringsList)
		{
			ownedEquipmentDictionary.Add(item.Data.ID, item);
		}
	}
	/// <summary>
	/// Comparison used by List.Sort: the equipped item comes before any unequipped one, and among
	/// unequipped items newer OwnedDate comes first. The lookup throws KeyNotFoundException if
	/// equippedEquipmentIDsDictionary has no entry for an item's type.
	/// </summary>
	int SortOwnedEquipmentDictionary(OwnedEquipmentData itemA, OwnedEquipmentData itemB)
	{
		#region Sort By In-Game	Equipped Data
		bool itemA_is_equipped = equippedEquipmentIDsDictionary[itemA.Data.Type] == itemA.Data.ID;
		bool itemB_is_equipped = equippedEquipmentIDsDictionary[itemB.Data.Type] == itemB.Data.ID;
		if (itemA_is_equipped != itemB_is_equipped)
		{
			if (itemA_is_equipped)
			{
				return -1;
			}
			else
			{
				return 1;
			}
		}
		else if (itemA_is_equipped && itemB_is_equipped)
		{
			// Both equipped means each is the equipped item of its own type, so they are ordered
			// by type.
			return itemA.Data.Type.CompareTo(itemB.Data.Type);
		}
		#endregion

		#region Sort By In-Game Bought Date
		// CompareTo gives a positive value when A is later; negating it puts A first, e.g. A owned
		// 10:00 and B 09:00 gives 1, returned as -1.
		int IsFirstItemNewerThanSecondOne = itemA.OwnedDate.CompareTo(itemB.OwnedDate);
		if (IsFirstItemNewerThanSecondOne != 0)
		{
			return -IsFirstItemNewerThanSecondOne;
		}
		// Equal dates fall back to type order, so ties are still deterministic.
		return itemA.Data.Type.CompareTo(itemB.Data.Type);
		#endregion
	}
	#endregion
	#endregion
	#region Section: Armor
	/// <summary>
	/// Refreshes the armor panel for the chosen index, treating it as unlocked when it is at or
	/// below armorIndexLastUnlocked and as equipped when it matches equippedArmorIndex.
	/// </summary>
	void HandleGUIArmorSectionOnArmorSelected(int index)
	{
		gui.ArmorSection.SetArmorData(index, index <= armorIndexLastUnlocked, index == equippedArmorIndex, megaBossLevel, worldLevel, megaBoss.Lives, armorIndexToUnlock, armorIndexLastUnlocked);
	}


	/// <summary>
	/// Unlocked armor is equipped at once; a locked index triggers the reborn confirmation only
	/// when it is exactly armorIndexToUnlock, and -1 there means no armor can be unlocked, so
	/// nothing happens.
	/// </summary>
	void HandleGUIArmorSectionOnArmorBuy(int index)
	{
		#region Equip Armor
		if (index <= armorIndexLastUnlocked)
		{
			equippedArmorIndex = index;
			player.EquipNewArmor(equippedArmorIndex, armorIndexLastUnlocked);
			// The reward multiplier is recomputed after equipping, since the armor change goes
			// through the player first.
			UpdateTotalRewardMultiplier(true);

			gui.ArmorSection.SetEquippedArmorIndex(equippedArmorIndex, false);

			// The map section is updated only if it is already queued in the GUI.
			if (gui.GetIfSectionIsInQueue(Constants.UI.SectionTypes.Map))
			{
				gui.MapSection.SetPlayerEquipment(player.EquippedArmorData, player.EquippedSwordData);
			}
			if (gui.CurrentGameplayBarType == Constants.UI.GameplayBarTypes.Upgrades)
			{
				UpdateGUIUpgradesBar();
			}
		}
		#endregion
		#region Buy New armor
		else if (armorIndexToUnlock != -1)
		{
			if (armorIndexToUnlock == index)
			{
				// The window's data is filled in by the callback, which runs when the overlay
				// shows the window rather than now.
				gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsWindow(gui.TopGUIOverlay.MiniMessageWindow, () =>
				{
					gui.TopGUIOverlay.MiniMessageWindow.SetData(UIMiniMessageWindow.Types.Reborn, MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.RebornConfirmation), MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.Reborn), MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.PlayOn));
				}));
			}
		}
		#endregion
	}
	#endregion
	#endregion

	#region HANDLERS: Static Objects
	/// <summary>
	/// Each contact draws a new random reward from the current counters and flags, hides the ghost,
	/// then grants or offers that reward by type and hides both golden dragon tutorials.
	/// </summary>
	void HandleCoinGhostOnContacted()
	{
		// Clamping keeps the counter within int range however many contacts occur.
		coinGhostContactsCounter = Mathf.Clamp(coinGhostContactsCounter + 1, 0, 999999999);
		bool areNextRewardsFromGhostVideoAd = MainManager.Instance.DynamicBalanceData.CoinGhostCanOfferVideo(bossesKilledSinceLastReborn);
		// The ref argument lets the reward generator read and update whether the first video offer
		// has been made.
		coinGhost.SetNewRandomReward(miniCoinsReward, powerupManager.GetIfPowerupsCanBeReloadedByCoinGhost(), coinGhostContactsCounter, potionsAreAvailable, potionsUnlocked, activePotionsList, videoAdsAvailable, areNextRewardsFromGhostVideoAd, ref coinGhostFirstVideoAdOffered);

		coinGhost.Hide();
		switch(coinGhost.Reward.Type)
		{
			case Constants.OtherObjects.CoinGhostRewardTypes.Currency:
			{
				CoinGhostRewardCurrency currencyReward = (CoinGhostRewardCurrency)coinGhost.Reward;
				// A video reward grants nothing here; it only queues the offer window and records
				// that a video was offered.
				if (currencyReward.UseVideo)
				{
					coinGhostFirstVideoAdOffered = true;
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsWindow(gui.TopGUIOverlay.MessageWindow, () =>
					{
						gui.TopGUIOverlay.MessageWindow.SetData
						(
							UIMessageWindow.Types.CoinGhostVideoAdReward,
							MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.CoinGhostWatchVideoAndGetMoreCoins, new string[] { "^CFFFFFFFF", "^CF0DB42FF", MainManager.Instance.WrapBigInteger(currencyReward.CurrencyAmount), "^CFFFFFFFF" }),
							MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.WatchShortVideoTitle),
							new List<Container2<tk2dSpriteCollectionData, string>>
							{
								new Container2<tk2dSpriteCollectionData, string>(MainManager.Instance.UIAtlas2, "chestFull")
							},
							MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.YesSure),
							MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.NoThanks),
							null
						);
					}));
				}
				else
				{
					// Non-video currency: coins fly in by parts from the ghost's position,
					// diamonds are shown in a reward window, and any other currency type does
					// nothing.
					switch(currencyReward.CurrencyType)
					{
						case Constants.Gameplay.CurrencyTypes.Coins:
						{
							StartCoroutine(CollectCurrencyByParts(currencyReward.SourcePosition, false, null, currencyReward.CurrencyType, currencyReward.CurrencyAmount, "GoldenDragon"));
						}
						break;

						case Constants.Gameplay.CurrencyTypes.Diamonds:
						{
							gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsWindow(gui.TopGUIOverlay.RewardGetWindow, () =>
							{
								gui.TopGUIOverlay.RewardGetWindow.SetData(RewardWindow.Types.CoinGhostNoAdReward, MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.WatchShortVideoTitle), MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.Accept), currencyReward.CurrencyType, currencyReward.CurrencyAmount);
							}));
						}
						break;
					}
				}
			}
			break;

			// Cooldown refills are always offered through a video window, not granted directly.
			case Constants.OtherObjects.CoinGhostRewardTypes.RefillCooldowns:
			{
				gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsWindow(gui.TopGUIOverlay.MessageWindow, () =>
				{
					gui.TopGUIOverlay.MessageWindow.SetData
					(
						UIMessageWindow.Types.CoinGhostVideoAdReward,
						MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.WatchShortVideoAndRefill),
						MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.WatchShortVideoTitle),
						new List<Container2<tk2dSpriteCollectionData, string>>
						{
							new Container2<tk2dSpriteCollectionData, string>(MainManager.Instance.UIAtlas4, "refreshCooldownsIcon")
						},
						MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.YesSure),
						MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.NoThanks),
						null
					);
				}));
			}
			break;

			case Constants.OtherObjects.CoinGhostRewardTypes.MiniPotion:
			{
				CoinGhostRewardPotion potionReward = (CoinGhostRewardPotion)coinGhost.Reward;
				// The potion reward starts its animation coroutine from the ghost's position and
				// plays the potion sound right away.
				StartCoroutine(CreatePotionAnimationCoroutine(potionReward.PotionType, potionReward.SourcePosition, true));
				MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.PotionUse);
			}
			break;
		}


		// Both tutorials are hidden whatever the reward type was.
		HideTutorial(Constants.Gameplay.TutorialGroups.GoldenDragon, Constants.Gameplay.TutorialTypes.GoldenDragon);
		HideTutorial(Constants.Gameplay.TutorialGroups.GoldenDragon2, Constants.Gameplay.TutorialTypes.GoldenDragon2);
	}
	#endregion

	#region HANDLERS: Ads
	/// <summary>
	/// Queues the wait window and starts the ad coroutine only when the overlay shows it, so the
	/// window is active before ShowRewardedVideo runs.
	/// </summary>
	private void WatchRewardedVideoAd(string source)
	{
		gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsWindow(gui.TopGUIOverlay.WaitWindow, () =>
		{
			StartCoroutine(WatchRewardedVideoAdCouroutine(source));
		}));
	}
	/// <summary>
	/// Records the source, sends analytics, then waits in two phases, for the ad to open and then
	/// to finish, before removing the wait window. No reward is granted in this coroutine.
	/// </summary>
	IEnumerator WatchRewardedVideoAdCouroutine(string source)
	{
		// The zone is stored before the ad is shown, so it is already set when ad events arrive.
		lastVideoAdZone = source;
		MainManager.Instance.Leanplum.Track("watchVideoAd", new Dictionary<string, object>
		{
			{"source", source},
			{"playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero]},
			{"daysLoggedIn", DateTime.UtcNow.Subtract(MainManager.Instance.FirstLaunchDate).TotalDays}
		});
		MainManager.Instance.Adjust.Track("ADJUST_EVENT_TOKEN_WATCHING_AD_VIDEO");
		// Every source gets the general events above; only these listed sources also get a
		// per-source event, and any other string gets none.
		switch(source)
		{
			case "ChestDoubleUp":
			{
				MainManager.Instance.Leanplum.Track("watchVideoAdChestDoubleUp", new Dictionary<string, object>
				{
					{"playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero]},
					{"daysLoggedIn", DateTime.UtcNow.Subtract(MainManager.Instance.FirstLaunchDate).TotalDays}
				});
				MainManager.Instance.Adjust.Track("ADJUST_EVENT_TOKEN_WATCH_AD_CHEST_DOUBLE_UP");
			}
			break;

			case "MultiplierWheel":
			{
				MainManager.Instance.Leanplum.Track("watchVideoAdMultiplierWheel", new Dictionary<string, object>
				{
					{"playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero]},
					{"daysLoggedIn", DateTime.UtcNow.Subtract(MainManager.Instance.FirstLaunchDate).TotalDays}
				});
				MainManager.Instance.Adjust.Track("ADJUST_EVENT_TOKEN_WATCH_AD_MULTIPLIER_WHEEL");
			}
			break;

			case "GoldenDragon":
			{
				MainManager.Instance.Leanplum.Track("watchVideoAdGoldenDragon", new Dictionary<string, object>
				{
					{"playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero]},
					{"daysLoggedIn", DateTime.UtcNow.Subtract(MainManager.Instance.FirstLaunchDate).TotalDays}
				});
				MainManager.Instance.Adjust.Track("ADJUST_EVENT_TOKEN_WATCH_AD_GOLDEN_DRAGON");
			}
			break;

			case "FreeInApp":
			{
				MainManager.Instance.Leanplum.Track("watchVideoAdFreeInApp", new Dictionary<string, object>
				{
					{"playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero]},
					{"daysLoggedIn", DateTime.UtcNow.Subtract(MainManager.Instance.FirstLaunchDate).TotalDays}
				});
				MainManager.Instance.Adjust.Track("ADJUST_EVENT_TOKEN_WATCH_AD_FREE_IN_APP");
			}
			break;

			case "ShortMegaRewardBoost":
			{
				MainManager.Instance.Leanplum.Track("watchVideoAdShortMegaRewardBoost", new Dictionary<string, object>
				{
					{"playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero]},
					{"daysLoggedIn", DateTime.UtcNow.Subtract(MainManager.Instance.FirstLaunchDate).TotalDays}
				});
				MainManager.Instance.Adjust.Track("ADJUST_EVENT_TOKEN_WATCH_AD_SHORT_MEGA_REWARD");

			}
			break;

			case "GhostSwordExtend":
			{
				MainManager.Instance.Leanplum.Track("watchVideoAdGhostSwordExtend", new Dictionary<string, object>
				{
					{"playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero]},
					{"daysLoggedIn", DateTime.UtcNow.Subtract(MainManager.Instance.FirstLaunchDate).TotalDays}
				});
				MainManager.Instance.Adjust.Track("ADJUST_EVENT_TOKEN_WATCH_AD_GHOST_SWORD_EXTEND");
			}
			break;

			case "RageMode":
			{
				MainManager.Instance.Leanplum.Track("watchVideoAdRageMode", new Dictionary<string, object>
				{
					{"playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero]},
					{"daysLoggedIn", DateTime.UtcNow.Subtract(MainManager.Instance.FirstLaunchDate).TotalDays}
				});
				MainManager.Instance.Adjust.Track("ADJUST_EVENT_TOKEN_WATCH_AD_SPAWN_RAGE_MODE");

			}
			break;

			case "HorseSpeedUp":
			{
				MainManager.Instance.Leanplum.Track("watchVideoAdHorseSpeedUp", new Dictionary<string, object>
				{
					{"playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero]},
					{"daysLoggedIn", DateTime.UtcNow.Subtract(MainManager.Instance.FirstLaunchDate).TotalDays}
				});
				MainManager.Instance.Adjust.Track("ADJUST_EVENT_TOKEN_WATCH_AD_HORSE_SPEED_UP");

			}
			break;

			case "GetIngredients":
			{
				MainManager.Instance.Leanplum.Track("watchVideoAdGetIngredients", new Dictionary<string, object>
				{
					{"playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero]},
					{"daysLoggedIn", DateTime.UtcNow.Subtract(MainManager.Instance.FirstLaunchDate).TotalDays}
				});
				MainManager.Instance.Adjust.Track("ADJUST_EVENT_TOKEN_WATCH_AD_GET_INGREDIENTS");
			}
			break;
		}
		gui.TopGUIOverlay.WaitWindow.SetData(MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.PreparingVideo));

		// Both handlers are subscribed before ShowRewardedVideo so that events raised while the ad
		// is being shown are not missed.
		bool waitingForVideoAdToStart = true;
		Action<AdsConstants.EEvents> onVideoAdOpened = (AdsConstants.EEvents newState) =>
		{
			// Closed and Error also end the first wait, so the coroutine does not hang when the ad
			// never reports Opened.
			if (newState == AdsConstants.EEvents.Opened || newState == AdsConstants.EEvents.Closed || newState == AdsConstants.EEvents.Error)
			{
				waitingForVideoAdToStart = false;
			}
		};
		MainManager.Instance.Ads.OnEvent += onVideoAdOpened;

		bool waitingForVideoAdToEnd = true;
		Action<AdsConstants.EEvents> onVideoAdClosed = (AdsConstants.EEvents newState) =>
		{
			if (newState == AdsConstants.EEvents.Closed || newState == AdsConstants.EEvents.Error)
			{
				waitingForVideoAdToEnd = false;
			}
		};
		MainManager.Instance.Ads.OnEvent += onVideoAdClosed;
		// When the ad cannot be shown, both handlers are removed and the wait window is dismissed,
		// leaving no subscriptions behind.
		if (!MainManager.Instance.Ads.ShowRewardedVideo())
		{
			MainManager.Instance.Ads.OnEvent -= onVideoAdOpened;
			MainManager.Instance.Ads.OnEvent -= onVideoAdClosed;
			gui.TopGUIOverlay.RemoveActiveParams();
			yield break;
		}


		while(waitingForVideoAdToStart)
		{
			// Realtime waits keep polling every 0.05 s even when Time.timeScale is 0.
			yield return new WaitForSecondsRealtime(0.05f);
		}
		// Only the open handler is removed here; the close handler must stay subscribed for the
		// second wait.
		MainManager.Instance.Ads.OnEvent -= onVideoAdOpened;
		gui.TopGUIOverlay.WaitWindow.SetData(MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.WaitingForVideoResult));


		while(waitingForVideoAdToEnd)
		{
			yield return new WaitForSecondsRealtime(0.05f);
		}
		MainManager.Instance.Ads.OnEvent -= onVideoAdClosed;


		// Dismisses the wait window after Closed or Error; both outcomes end the coroutine the
		// same way.
		gui.TopGUIOverlay.RemoveActiveParams();
	}
	#endregion
	#endregion
}
