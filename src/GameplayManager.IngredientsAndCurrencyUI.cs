/*
 * Handles the potion section's ingredient, research and roulette interactions, and keeps the
 * currency displays in step with the gameplay state. Button handlers change shared fields such as
 * ingredientAmountsDictionary, diamonds, potionsUnlocked and the research timer. They then push
 * the new values to the pot, the ingredient buttons, the research item and the gameplay bar. Each
 * On...Changed method takes an update date and drops any call dated earlier than the last one it
 * applied, so an amount delivered late by an animation cannot overwrite a newer one. The
 * treasure-horse handlers feed treasures and diamonds into that same path, and
 * UpdateTotalRewardMultiplier multiplies several sources into one reward factor.
 */
using UnityEngine;
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using Facebook.Unity;
using static Constants.Gameplay;
using Facebook.Unity;
using ScottGarland;

public partial class GameplayManager : MonoBehaviour, IGameplayManager
{
	/// <summary>
	/// Tries to put the tapped ingredient into the pot. It does nothing at all when the pot is
	/// already full. isSelected tells whether the tap came from a recipe the player has selected,
	/// which decides whether that selection survives the tap.
	/// </summary>
	void HandleGUIPotionSectionIngredientButtonOnMainButtonClicked(IngredientTypes type, tk2dSprite ingredientIcon, bool isSelected)
	{
		bool containsIngredient = ingredientAmountsDictionary.ContainsKey(type);
		bool ingredientIsAlreadyInPot = gui.PotionSection.GetIngredientIsAlreadyInPot(type);

		if (!gui.PotionSection.PotIsFull())
		{
			// An ingredient can be added only if it has an entry, is not already in the pot and
			// has a positive count. Any other case falls through to the warning and reset branch
			// below.
			if (containsIngredient && !ingredientIsAlreadyInPot && ingredientAmountsDictionary[type] > 0)
			{
				gui.PotionSection.AddIngredient(type, ingredientIcon, activeTutorial, gui.TopGUIOverlay.transform.position.z);

				if (!isSelected)
					gui.PotionSection.ResetRecipeSelection();

				// After adding, recompute whether the pot now matches a potion the player has
				// unlocked, and whether reset is possible. The last argument is true only once the
				// Alchemy artefact has at least one level.
				gui.PotionSection.SetCreateAvailable(gui.PotionSection.GetIngredientGroupMatchingType(), gui.PotionSection.GetPotionBlueprintMatchingType(potionsUnlocked), false, (artefactLevelsDictionary[ArtefactTypes.Alchemy] > 0));
				gui.PotionSection.SetResetAvailable(!gui.PotionSection.PotIsEmpty(), false);

				// Refreshes every ingredient button and not just the tapped one, because a full
				// pot disables all of them.
				foreach (KeyValuePair<IngredientTypes, IngredientButton> ingredientButtonPair in gui.PotionSection.IngredientButtonsDictionary)
				{
					bool buttonContainsIngredient = ingredientAmountsDictionary.ContainsKey(ingredientButtonPair.Key);
					bool ingredientButtonIsAlreadyInPot = gui.PotionSection.GetIngredientIsAlreadyInPot(ingredientButtonPair.Key);

					if (buttonContainsIngredient)
						ingredientButtonPair.Value.SetData(!gui.PotionSection.PotIsFull() && !ingredientButtonIsAlreadyInPot, ingredientAmountsDictionary[ingredientButtonPair.Key] - (ingredientButtonIsAlreadyInPot ? 1 : 0));
					else
						ingredientButtonPair.Value.SetData(false, 0);
				}

				// The first potion's three needed ingredients map in order to the three
				// potion-tutorial steps. Adding one of them closes its step.
				if (type == MainManager.Instance.PotionsDataList[0].NeededIngredientsList[0])
				{
					HideTutorial(TutorialGroups.Potions, TutorialTypes.PotionIngredient1);
				}
				else if (type == MainManager.Instance.PotionsDataList[0].NeededIngredientsList[1])
				{
					HideTutorial(TutorialGroups.Potions, TutorialTypes.PotionIngredient2);
				}
				else if (type == MainManager.Instance.PotionsDataList[0].NeededIngredientsList[2])
				{
					HideTutorial(TutorialGroups.Potions, TutorialTypes.PotionIngredient3);
				}

				// Grass, Frog and Caterpillar close the matching alchemy-tutorial steps, whatever
				// potion is being built.
				if (type == IngredientTypes.Grass)
				{
					HideTutorial(TutorialGroups.Alchemy, TutorialTypes.AlchemyIngredient1);
				}
				else if (type == IngredientTypes.Frog)
				{
					HideTutorial(TutorialGroups.Alchemy, TutorialTypes.AlchemyIngredient2);
				}
				else if (type == IngredientTypes.Caterpillar)
				{
					HideTutorial(TutorialGroups.Alchemy, TutorialTypes.AlchemyIngredient3);
				}
			}
			else
			{
				// Reached when the ingredient is missing, has a count of zero or is already in the
				// pot. The missing-ingredient warning appears only for a tap from the selected
				// recipe, or when no recipe is selected at all.
				if (isSelected || !gui.PotionSection.GetIfAnyPotionIsSelected())
				{
					if (!containsIngredient || ingredientAmountsDictionary[type] <= 0)
					{
						gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsWindow(gui.TopGUIOverlay.MiniMessageWindow, () =>
						{
							gui.TopGUIOverlay.MiniMessageWindow.SetData(UIMiniMessageWindow.Types.VariousWarnings, MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.IngredientMissing), MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.OK));
						}));
						// Returning here keeps the current recipe selection so the player can see
						// what is missing. Every other failed tap clears the selection below.
						return;
					}
				}
				gui.PotionSection.ResetRecipeSelection();
			}
		}
	}

	/// <summary>
	/// Opens the potion section with an empty pot and freshly computed button, research and
	/// currency data. It is ignored while potionSectionIsBusy is set.
	/// </summary>
	void HandleGUIGameplayBarPotionButtonOnClick()
	{
		if (potionSectionIsBusy)
			return;


		// Opening the section counts as seeing any newly unlocked potions, which clears the
		// gameplay-bar highlight set further down.
		newPotionsArrivedAndUnchecked = false;
		openedPotionSectionAfterUnlock = true;

		gui.PotionSection.ResetRecipe(true);
		gui.PotionSection.ResetRecipeSelection();

		gui.PotionSection.SetCreateAvailable(gui.PotionSection.GetIngredientGroupMatchingType(), gui.PotionSection.GetPotionBlueprintMatchingType(potionsUnlocked), true, (artefactLevelsDictionary[ArtefactTypes.Alchemy] > 0));
		gui.PotionSection.SetResetAvailable(!gui.PotionSection.PotIsEmpty(), true);

		foreach (KeyValuePair<IngredientTypes, IngredientButton> ingredientButtonPair in gui.PotionSection.IngredientButtonsDictionary)
		{
			bool buttonContainsIngredient = ingredientAmountsDictionary.ContainsKey(ingredientButtonPair.Key);
			bool ingredientButtonIsAlreadyInPot = gui.PotionSection.GetIngredientIsAlreadyInPot(ingredientButtonPair.Key);

			if (buttonContainsIngredient)
				ingredientButtonPair.Value.SetData(!gui.PotionSection.PotIsFull() && !ingredientButtonIsAlreadyInPot, ingredientAmountsDictionary[ingredientButtonPair.Key] - (ingredientButtonIsAlreadyInPot ? 1 : 0));
			else
				ingredientButtonPair.Value.SetData(false, 0);
		}

		gui.PotionSection.SetUnlockedPotions(potionsUnlocked);
		gui.PotionSection.SetDiamondData(MainManager.Instance.WrapBigInteger(diamonds));
		gui.PotionSection.SetUsedPotions(usedPotionsList);

		// A completion date in the past gives a negative time left, which
		// GetPotionResearchSkipPrice clamps up to its minimum.
		TimeSpan researchTimeLeft = potionResearchCompleteDate.Subtract(DateTime.UtcNow);
		BigInteger skipPrice = GetPotionResearchSkipPrice(researchTimeLeft);
		gui.PotionSection.ResearchItem.SetData(potionsResearchAvailableCounter, potionResearchStarted, researchTimeLeft, skipPrice, potionsUnlocked);

		// The second argument lights the bar button when a new research is ready or new potions
		// have not yet been looked at.
		gui.GameplayBar.SetPotionsEnabled(potionsAreAvailable, GetIfNewPotionIsReadyForResearch() || newPotionsArrivedAndUnchecked, !openedPotionSectionAfterUnlock);

		ChangeGUISection(Constants.UI.SectionTypes.Potions);
		MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.EnterRoom);

		gui.PotionSection.SetRouletteEnabled(enablePotionsRoulette, true);
		HideTutorial(TutorialGroups.Potions, TutorialTypes.PotionSection);
		HideTutorial(TutorialGroups.PotionsRoulette, TutorialTypes.PotionSection2);
	}

	/// <summary>
	/// The first press starts a research timer. A press while research runs tries to finish it at
	/// once for diamonds.
	/// </summary>
	void HandlePotionSectionResearchButtonOnClick()
	{
		if (!potionResearchStarted)
		{
			potionResearchStarted = true;
			// The research length depends on how many potions have been unlocked beyond the
			// starting count. The first three researches each have their own interval, and every
			// later one uses PotionResearchInterval.
			if (potionsUnlocked == MainManager.Instance.DynamicBalanceData.StartPotionsUnlocked)
			{
				potionResearchCompleteDate = DateTime.UtcNow.AddMinutes(MainManager.Instance.DynamicBalanceData.FirstPotionResearchInterval);
			}
			else if (potionsUnlocked == MainManager.Instance.DynamicBalanceData.StartPotionsUnlocked + 1)
			{
				potionResearchCompleteDate = DateTime.UtcNow.AddMinutes(MainManager.Instance.DynamicBalanceData.SecondPotionResearchInterval);
			}
			else if (potionsUnlocked == MainManager.Instance.DynamicBalanceData.StartPotionsUnlocked + 2)
			{
				potionResearchCompleteDate = DateTime.UtcNow.AddMinutes(MainManager.Instance.DynamicBalanceData.ThirdPotionResearchInterval);
			}
			else
			{
				potionResearchCompleteDate = DateTime.UtcNow.AddMinutes(MainManager.Instance.DynamicBalanceData.PotionResearchInterval);
			}

			TimeSpan researchTimeLeft = potionResearchCompleteDate.Subtract(DateTime.UtcNow);
			BigInteger skipPrice = GetPotionResearchSkipPrice(researchTimeLeft);

			gui.GameplayBar.SetPotionsEnabled(potionsAreAvailable, GetIfNewPotionIsReadyForResearch() || newPotionsArrivedAndUnchecked, !openedPotionSectionAfterUnlock);
			gui.GameplayBar.SetPotionsResearchProgress(potionResearchStarted, potionResearchCompleteDate, potionsUnlocked);
			gui.PotionSection.ResearchItem.SetData(potionsResearchAvailableCounter, potionResearchStarted, researchTimeLeft, skipPrice, potionsUnlocked);

			MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.UpgradeBuy1);
		}
		else
		{
			TimeSpan researchTimeLeft = potionResearchCompleteDate.Subtract(DateTime.UtcNow);
			BigInteger skipPrice = GetPotionResearchSkipPrice(researchTimeLeft);

			// The skip is paid only if the balance covers the full price. Otherwise the not-enough
			// popup is shown and nothing changes.
			if (skipPrice <= diamonds)
			{
				diamonds -= skipPrice;
				MainManager.Instance.Leanplum.Track("diamondsSpent", new Dictionary<string, object> { { "source", "PotionResearchSkip" }, { "amount", Utils.ConvertBigIntegerToUlong(diamonds) }, { "playerLevel", upgradeLevelsDictionary[UpgradeTypes.Hero] } });
				// DateTime.Now is used as the update date so this change wins over any older
				// delayed update of the diamond display.
				OnDiamondsChangedUpdateUI(DateTime.Now);

				potionsUnlocked++;

				potionResearchStarted = false;
				// The kill count needed before the next research grows linearly with potions
				// unlocked past the start. For example, with First 10, Next 5 and Start 1, having
				// 3 unlocked gives 10 + 5 × 2 = 20.
				potionsResearchAvailableCounter = (MainManager.Instance.DynamicBalanceData.FirstPotionResearchAvailableAfterMonstersKill + (MainManager.Instance.DynamicBalanceData.NextPotionResearchAvailableIntervalAfterMonstersKill * (potionsUnlocked - MainManager.Instance.DynamicBalanceData.StartPotionsUnlocked)));
				// Setting the completion date to now leaves no time remaining for the bar's
				// progress display.
				potionResearchCompleteDate = DateTime.UtcNow;

				// Only for the first potion unlocked past the start: each ingredient it needs is
				// topped up to at least 1 so it can be brewed at once. Every such ingredient must
				// already have a key in the dictionary, or the indexer throws.
				if (potionsUnlocked == MainManager.Instance.DynamicBalanceData.StartPotionsUnlocked + 1)
				{
					List<IngredientTypes> ingredientsList = MainManager.Instance.PotionsDataList[potionsUnlocked - 1].NeededIngredientsList;
					foreach (IngredientTypes ingredient in ingredientsList)
					{
						if (ingredientAmountsDictionary[ingredient] <= 0) {
							ingredientAmountsDictionary[ingredient] = 1;
						}
					}

					// The ingredient buttons are refreshed only if the potion section is in the
					// GUI queue.
					if (gui.GetIfSectionIsInQueue(Constants.UI.SectionTypes.Potions))
					{
						gui.PotionSection.DispatchOnNeedToUpdateIngredientButtons();
					}
				}
				// The roulette is switched on the first time a newly unlocked potion needs an
				// ingredient from the Black group. After that it stays on, and this check is
				// skipped.
				if (!enablePotionsRoulette)
				{
					// potionsUnlocked has already been incremented, so index potionsUnlocked - 1
					// is the potion that was just unlocked.
					List<IngredientTypes> ingredientsList = MainManager.Instance.PotionsDataList[potionsUnlocked - 1].NeededIngredientsList;
					foreach (IngredientTypes ingredient in ingredientsList)
					{
						IngredientGroups group = Constants.Gameplay.GetGroupForIngredient(ingredient);
						if (group == IngredientGroups.Black)
						{
							enablePotionsRoulette = true;
							ShowTutorialGroup(TutorialGroups.PotionsRoulette);
							break;
						}
					}
					if (gui.GetIfSectionIsInQueue(Constants.UI.SectionTypes.Potions))
					{
						gui.PotionSection.SetRouletteEnabled(enablePotionsRoulette, false);
					}
				}

				gui.GameplayBar.SetPotionsEnabled(potionsAreAvailable, GetIfNewPotionIsReadyForResearch() || newPotionsArrivedAndUnchecked, !openedPotionSectionAfterUnlock);
				gui.GameplayBar.SetPotionsResearchProgress(potionResearchStarted, potionResearchCompleteDate, potionsUnlocked);
				gui.PotionSection.SetUnlockedPotions(potionsUnlocked);
				// Research is finished, so the item gets zero time left and a price of zero.
				gui.PotionSection.ResearchItem.SetData(potionsResearchAvailableCounter, potionResearchStarted, new TimeSpan(), 0, potionsUnlocked);

				// Runs the same handler as the pot's reset button after the unlock.
				HandleGUIPotionSectionResetButtonOnClick();
				MainManager.Instance.Leanplum.Track("potionResearchSkipped", new Dictionary<string, object> { { "potionName", MainManager.Instance.PotionsDataList[potionsUnlocked - 1].NameData.GetName() }, { "diamondsSpent", Utils.ConvertBigIntegerToUlong(skipPrice) }, { "playerLevel", upgradeLevelsDictionary[UpgradeTypes.Hero] } });
				MainManager.Instance.Adjust.Track("arjbsr");
			}
			else
			{
				ShowNotEnoughPopup("PotionResearchSkip", skipPrice);
			}
		}
	}

	/// <summary>
	/// Only checks the balance before the wheel spins. The price is taken in
	/// HandlePotionSectionSpinWindowOnSpinFinished once the spin lands.
	/// </summary>
	void HandlePotionSectionSpinWindowOnSpinStarted()
	{
		if (diamonds >= MainManager.Instance.DynamicBalanceData.IngredientSpinPrice)
		{
			// The spin is given the ingredient GetMostRareIngredientFromGroup returns for the
			// Black group as its target.
			IngredientTypes mostRareIngredientFromGroup = GetMostRareIngredientFromGroup(IngredientGroups.Black);
			gui.TopGUIOverlay.RouletteSpinWindow.Spin(mostRareIngredientFromGroup);
		}
		else
		{
			// Closes the spin window before showing the popup so the two windows do not stack.
			gui.TopGUIOverlay.RemoveActiveParams();
			ShowNotEnoughPopup("IngredientRoulette", MainManager.Instance.DynamicBalanceData.IngredientSpinPrice);
		}
	}

	/// <summary>
	/// Completes a paid spin: grants one of the landed ingredient, charges the spin price and sends
	/// a new ingredient to the inventory.
	/// </summary>
	void HandlePotionSectionSpinWindowOnSpinFinished(IngredientTypes targetType, tk2dSprite targetSprite)
	{
		gui.TopGUIOverlay.RemoveActiveParams();

		// The landed type must already be a key in ingredientAmountsDictionary, because ++ on a
		// missing key throws.
		ingredientAmountsDictionary[targetType]++;

		//Achievements
		IncrementAchievement(AchievementTypes.CollectXIngredients, 1);

		// The balance is not checked again here. It relies on the check done when the spin
		// started.
		diamonds -= MainManager.Instance.DynamicBalanceData.IngredientSpinPrice;
		MainManager.Instance.Leanplum.Track("diamondsSpent", new Dictionary<string, object> { { "source", "IngredientRoulette" }, { "amount", Utils.ConvertBigIntegerToUlong(diamonds) }, { "playerLevel", upgradeLevelsDictionary[UpgradeTypes.Hero] } });
		OnDiamondsChangedUpdateUI(DateTime.Now);
		gui.PotionSection.CreateNewIngredientAndSendItToInventory(targetType, true);

		MainManager.Instance.Leanplum.Track("ingredientPurchased", new Dictionary<string, object> { { "ingredientName", targetType }, { "ingredientColor", Constants.Gameplay.GetGroupForIngredient(targetType).ToString() }, { "playerLevel", upgradeLevelsDictionary[UpgradeTypes.Hero] } });
		MainManager.Instance.Adjust.Track("loytmr");
		MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.SwordsRingsAndArmorBuy);
	}

	void HandlePotionSectionOnRecipeSelectionChanged()
	{
		// Selecting the first recipe in the list closes the potion-select tutorial step.
		if (gui.PotionSection.GetPotionItemByIndex(0).IsSelected)
		{
			HideTutorial(TutorialGroups.Potions, TutorialTypes.PotionSelect);
		}
	}

	void HandleGUIActivePotionsButtonOnClick()
	{
		gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsWindow(gui.TopGUIOverlay.ActivePotionsListWindow, () =>
		{
			gui.TopGUIOverlay.ActivePotionsListWindow.SetData(potionTimeoutsDictionary, activePotionsList);
		}));
	}

	/// <summary>
	/// The skip price scales with the fraction of a standard research interval still left, and is
	/// clamped between 20 and the full price. For example, a full price of 100, an interval of 60
	/// and 30 minutes left gives 50, while 0 or negative time left gives 20.
	/// </summary>
	BigInteger GetPotionResearchSkipPrice(TimeSpan researchTimeLeft)
	{
		return Utils.Clamp(Utils.MultiplyBigIntegerByFloat(MainManager.Instance.DynamicBalanceData.PotionResearchSkipPrice, (float)(researchTimeLeft.TotalMinutes / MainManager.Instance.DynamicBalanceData.PotionResearchInterval)), 20, MainManager.Instance.DynamicBalanceData.PotionResearchSkipPrice);
	}

	/// <summary>
	/// The amount is a reference-type BigInteger, so null means "use the current coins field". A
	/// caller can pass a different amount, for example a partly counted value during an animation.
	/// </summary>
	void OnCoinsChangedUpdateUI(DateTime updateDate, BigInteger amount = null)
	{
		// A call with an equal date is still applied. Only a strictly older date is dropped.
		if (updateDate >= coinsGUIUpdateDate)
			coinsGUIUpdateDate = updateDate;
		else
			return;
		
		if (amount == null)
			amount = coins;
		
		string currentCoinsString = MainManager.Instance.WrapBigInteger(amount);
		gui.TopBar.SetCoinsData(currentCoinsString);

		// Each section is updated only while it is in the GUI queue, and sections not in the queue
		// keep their old values.
		if (gui.GetIfSectionIsInQueue(Constants.UI.SectionTypes.InAppPurchases))
			gui.InAppPurchasesSection.SetCoinsData(currentCoinsString);

		if (gui.GetIfSectionIsInQueue(Constants.UI.SectionTypes.Chest))
			gui.ChestSection.SetCoinsData(currentCoinsString);

		if (gui.GetIfSectionIsInQueue(Constants.UI.SectionTypes.Roulette))
			gui.RouletteSection.SetCoinsData(currentCoinsString);
		
		if (gui.GetIfSectionIsInQueue(Constants.UI.SectionTypes.Equipment))
			UpdateGUIEquipmentBarCurrentSection();
		
		// Every upgrade predictor gets the displayed amount, so affordability hints match what the
		// top bar shows.
		foreach (KeyValuePair<UpgradeTypes, UpgradePredictor> predictor in upgradePredictorsDictionary)
			predictor.Value.SetCoins(amount);
	}

	/// <summary>
	/// Works like OnCoinsChangedUpdateUI with its own date guard, so coin and diamond updates never
	/// block each other.
	/// </summary>
	void OnDiamondsChangedUpdateUI(DateTime updateDate, BigInteger amount = null)
	{
		if (updateDate >= diamondsGUIUpdateDate)
			diamondsGUIUpdateDate = updateDate;
		else
			return;
		
		if (amount == null)
			amount = diamonds;
		
		string currentDiamondsString = MainManager.Instance.WrapBigInteger(amount);
		gui.TopBar.SetDiamondData(currentDiamondsString);

		if (gui.GetIfSectionIsInQueue(Constants.UI.SectionTypes.InAppPurchases))
			gui.InAppPurchasesSection.SetDiamondData(currentDiamondsString);

		if (gui.GetIfSectionIsInQueue(Constants.UI.SectionTypes.Achievements))
			gui.AchievementsSection.SetDiamondData(currentDiamondsString);

		if (gui.GetIfSectionIsInQueue(Constants.UI.SectionTypes.Equipment))
			UpdateGUIEquipmentBarCurrentSection();
		
		if (gui.GetIfSectionIsInQueue(Constants.UI.SectionTypes.Potions))
			gui.PotionSection.SetDiamondData(currentDiamondsString);

		// The rating section receives the raw BigInteger, while the other sections get the
		// formatted string.
		if (gui.GetIfSectionIsInQueue(Constants.UI.SectionTypes.Rating))
			gui.RatingSection.SetDiamondsData(amount);
		
		if (gui.GetIfSectionIsInQueue(Constants.UI.SectionTypes.Roulette))
			gui.RouletteSection.SetDiamondsData(currentDiamondsString);

		if (gui.GetIfSectionIsInQueue(Constants.UI.SectionTypes.Social))
			gui.SocialSection.SetDiamondsData(currentDiamondsString);
	}

	/// <summary>
	/// Skulls have no top-bar display. Only the equipment bar and the artefacts section, when
	/// queued, are refreshed.
	/// </summary>
	void OnSkullsChangedUpdateUI(DateTime updateDate, BigInteger amount = null)
	{
		if (updateDate >= skullsGUIUpdateDate)
			skullsGUIUpdateDate = updateDate;
		else
			return;

		if (amount == null)
			amount = skulls;
		
		if (gui.GetIfSectionIsInQueue(Constants.UI.SectionTypes.Equipment))
			UpdateGUIEquipmentBarCurrentSection();
		
		if (gui.GetIfSectionIsInQueue(Constants.UI.SectionTypes.Artefacts))
		{
			gui.ArtefactsSection.SetSkullsData(amount);
			// Each artefact item is given its current level and the skull amount.
			foreach (KeyValuePair<ArtefactTypes, ArtefactItem> artefactItem in gui.ArtefactsSection.ArtefactItemsDictionary)
				artefactItem.Value.SetData(artefactLevelsDictionary[artefactItem.Key], amount);
		}
	}

	/// <summary>
	/// The mega pack and the starter pack share one bought count, so both entries get
	/// megaStarterPackBoughtTimes. Both keys must exist in InAppsDictionary, or the lookup throws.
	/// </summary>
	void OnMegaStarterPackBoughtChanged()
	{
		InAppPackPurchaseData megaPack = (InAppPackPurchaseData)MainManager.Instance.InAppsDictionary["com.branelio.tapknight.megapack"];
		megaPack.SetTimesBought(megaStarterPackBoughtTimes);
		InAppPackPurchaseData starterPack = (InAppPackPurchaseData)MainManager.Instance.InAppsDictionary["com.branelio.tapknight.starterpack"];
		starterPack.SetTimesBought(megaStarterPackBoughtTimes);
	}

	/// <summary>
	/// Pushes the current miniCoinsReward into the same two pack entries.
	/// </summary>
	void MiniCoinsRewardChanged()
	{
		InAppPackPurchaseData megaPack = (InAppPackPurchaseData)MainManager.Instance.InAppsDictionary["com.branelio.tapknight.megapack"];
		megaPack.SetMiniCoinsReward(miniCoinsReward);
		InAppPackPurchaseData starterPack = (InAppPackPurchaseData)MainManager.Instance.InAppsDictionary["com.branelio.tapknight.starterpack"];
		starterPack.SetMiniCoinsReward(miniCoinsReward);
	}

	/// <summary>
	/// int.MinValue marks "no amount given" and is replaced by the current mana field before the
	/// date check.
	/// </summary>
	void OnManaChanged(DateTime updateDate, int amount = int.MinValue)
	{
		if (amount == int.MinValue)
			amount = mana;
		
		if (updateDate >= manaGUIUpdateDate)
			manaGUIUpdateDate = updateDate;
		else
			return;
		
		foreach (KeyValuePair<UpgradeTypes, DragonUpgradePredictor> predictor in dragonUpgradePredictorsDictionary)
			predictor.Value.SetMana(amount);

		// The dragons bar is updated only while it is the active gameplay bar. The predictors
		// above are always updated.
		if (gui.CurrentGameplayBarType == Constants.UI.GameplayBarTypes.Dragons)
		{
			gui.DragonsBar.SetMana(amount);
			gui.DragonsBar.SetManaRestoring(manaIsRestoringNow, lastManaIncomeDate);
		}
	}

	/// <summary>
	/// The same date guard applies, and int.MinValue means the current treasures field.
	/// </summary>
	void OnTreasuresChangedUpdateUI(DateTime updateDate, int amount = int.MinValue)
	{
		if (updateDate >= treasuresGUIUpdateDate)
			treasuresGUIUpdateDate = updateDate;
		else
			return;
		
		if (amount == int.MinValue)
			amount = treasures;
		
		gui.TopBar.SetTreasuresData(amount.ToString(), chestExchangeAlreadyMade, GetMinimumTreasuresToConvert());
		// The mode flags compare the treasures field, not the passed amount, against maxTreasures
		// and the conversion minimum.
		gui.TopBar.SetTreasuresMode(horseUnlocked, (treasures >= maxTreasures), (treasures >= GetMinimumTreasuresToConvert()));
		if (gui.GetIfSectionIsInQueue(Constants.UI.SectionTypes.Chest))
		{
			// The chest is treated as being in tutorial while its tutorial group is the active one
			// or has not been completed.
			bool tutorialIsActive = ((activeTutorial != null && activeTutorial.ObjectA == TutorialGroups.TreasureChest) || !GetIfTutorialGroupIsComplete(TutorialGroups.TreasureChest));
			gui.ChestSection.SetDataWithEffects(treasures, maxTreasures, CalculateTreasureExchangeReward(), GetMinimumTreasuresToConvert(), tutorialIsActive, chestsDoubleState);
			gui.ChestSection.SetSpeedUpData(horseSpeedUpIsActive, horseSpeedUpExpireDate, horseSpeedUpIndex, treasures, maxTreasures);
		}
	}

	/// <summary>
	/// Routes a delayed currency update to the matching display method. Types other than coins,
	/// diamonds and skulls are ignored.
	/// </summary>
	void HandleOnNeedToUpdateCurrency(CurrencyTypes type, BigInteger currentCurrencyAmount, DateTime currencyUpdateDate)
	{
		switch (type)
		{
			case CurrencyTypes.Coins:
				OnCoinsChangedUpdateUI(currencyUpdateDate, currentCurrencyAmount);
				break;
			case CurrencyTypes.Diamonds:
				OnDiamondsChangedUpdateUI(currencyUpdateDate, currentCurrencyAmount);
				break;
			case CurrencyTypes.Skulls:
				OnSkullsChangedUpdateUI(currencyUpdateDate, currentCurrencyAmount);
				break;
		}
	}

	void HandleGUITopBarOnNeedToUpdateTreasures(DateTime treasuresUpdateDate, int currentTreasuresAmount)
	{
		OnTreasuresChangedUpdateUI(treasuresUpdateDate, currentTreasuresAmount);
	}

	/// <summary>
	/// Taps are ignored until the horse is unlocked. Only the first tap of a turn plays the run
	/// sounds and counts toward the horse-tap achievement.
	/// </summary>
	void HandleGUITreasureHorseOnTapHandler(bool firstTapPerTurn)
	{
		if (horseUnlocked)
		{
			if (firstTapPerTurn)
			{
				MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.Whip);
				MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.HorseRun);
			}
			else
			{
				MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.NormalHit);
			}

			if (firstTapPerTurn)
			{
				IncrementAchievement(AchievementTypes.TapHorseXTimes, 1);
			}

			IncrementAchievement(AchievementTypes.TapXTimes, 1);

			HideTutorial(TutorialGroups.TreasureHorseUnlock, TutorialTypes.TreasureHorseUnlockTap);
		}
	}

	/// <summary>
	/// Gives one treasure straight away, then updates the display only when the flying treasure
	/// reaches the top bar.
	/// </summary>
	void HandleGUITreasureHorseOnHorseArrived(bool isLoadedWithDiamond)
	{
		if (horseUnlocked)
		{
			ShowTutorialGroup(TutorialGroups.TreasureHorseHighlight);

			treasures++;

			MainManager.Instance.Leanplum.Track("chestEarn", new Dictionary<string, object> { { "source", "Horse" }, { "amount", treasures }, { "playerLevel", upgradeLevelsDictionary[UpgradeTypes.Hero] } });

			lastTreasureIncomeDate = DateTime.UtcNow;
			// The date is taken on arrival, not when the flight ends. If a newer treasure update
			// runs during the flight, this delayed one is dropped by the date guard.
			DateTime treasureUpdateDate = DateTime.Now;
			// The treasure flies from the left screen edge at the horse's height, through a point
			// at the treasure icon's x and the coin icon's y, to the treasure icon. Both target
			// points are pulled 5 units toward the camera.
			PerformThrowTreasureFlight(new Vector3(MainManager.Instance.GlobalCameraRect.xMin + treasureHorse.GetBounds().extents.x * 0.5f, treasureHorse.transform.position.y, treasureHorse.transform.position.z), new Vector3(gui.TopBar.TreasuresSprite.transform.position.x, gui.TopBar.CoinsSprite.transform.position.y, gui.TopBar.TreasuresSprite.transform.position.z) - Vector3.forward * 5f, gui.TopBar.TreasuresSprite.transform.position - Vector3.forward * 5f, true, () =>
			{
				OnTreasuresChangedUpdateUI(treasureUpdateDate, treasures);
				// Existing tweens are killed first so repeated arrivals do not stack scale
				// animations.
				gui.TopBar.TreasuresSprite.transform.DOKill();
				// Pulses the icon to 1.25× and back once. SetUpdate(…, true) runs the tween
				// independently of Time.timeScale.
				gui.TopBar.TreasuresSprite.transform.DOScale(new Vector3(1.25f, 1.25f, gui.TopBar.TreasuresSprite.transform.localScale.z), 0.1f).SetLoops(2, LoopType.Yoyo).SetUpdate(UpdateType.Normal, true);
				HideTutorial(TutorialGroups.TreasureHorseHighlight, TutorialTypes.TreasureHorseHighlight);
			});
			IncrementAchievement(AchievementTypes.CollectXTreasures, 1);

			ShowTutorialGroup(TutorialGroups.TreasureChest);

			if (isLoadedWithDiamond)
			{
				// The number of diamonds flown from the horse equals the DiamondHorse artefact
				// level.
				StartCoroutine(CollectCurrencyByParts(new Vector3(MainManager.Instance.GlobalCameraRect.xMin + treasureHorse.GetBounds().extents.x * 0.5f, treasureHorse.transform.position.y, treasureHorse.transform.position.z), false, null, CurrencyTypes.Diamonds, artefactLevelsDictionary[ArtefactTypes.DiamondHorse], "Horse", null, null, 1, 0.05f, null, null, null, null, true, null, true));
			}
		}
	}

	/// <summary>
	/// The reward multiplier is the product of the potion, permanent purchase, short boost and
	/// armor multipliers, times any active roulette multiplier. For example, 2 × 1.5 × 1 × 1 = 3,
	/// and an active ×2 roulette reward makes it 6.
	/// </summary>
	void UpdateTotalRewardMultiplier(bool updateGUI)
	{
		totalRewardMultiplier = potionEnemyRewardMultiplier * permanentInAppRewardMultiplier * shortMegaRewardBoostEnemyRewardMultiplier * player.EquippedArmorData.RewardMultiplier;
		RouletteRewardMultiplierData activeMultiplierReward = GetActiveRouletteMultiplierReward();
		if (activeMultiplierReward != null)
		{
			totalRewardMultiplier *= activeMultiplierReward.Multiplier;
		}
		// The top-bar label is redrawn only when requested, so callers can update the value
		// without touching the GUI.
		if (updateGUI)
		{
			gui.TopBar.SetMiniCoinsRewardData(MainManager.Instance.WrapBigInteger(miniCoinsReward), totalRewardMultiplier);
		}
	}
}
