/*
 * Handles what happens when each overlay window closes and creates the short-lived combat visuals.
 * The close handlers switch on the window type and then act on the gameplay state: they start
 * rewarded video ads, queue wait screens for purchases, close tutorial steps, charge diamonds or
 * reset the game. They also report offers and cancellations to analytics. Most handlers call
 * gui.TopGUIOverlay.RemoveActiveParams to dismiss the current overlay entry, and some queue the
 * next one with EnqueueParamsNormal or EnqueueParamsCritical. The effect methods take pooled
 * sprites or instantiated particle prefabs and animate them with DOTween or coroutines. Each
 * sprite goes back to the pool, or each object is destroyed, once its animation finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using ScottGarland;
using UnityEngine;
using Constants;
using com.adjust.sdk;

//main gameplay MonoBehaviour
public partial class GameplayManager : MonoBehaviour, IGameplayManager
{
	//gui
	private void HandleTheTopGUIOverlayMessageWindowOnClose(UIMessageWindow.Types type, bool accepted)
	{
		//hide the window after every action
		switch (type)
		{
			// A plain warning needs nothing beyond dismissing the active overlay entry.
			case UIMessageWindow.Types.VariousWarnings:
				gui.TopGUIOverlay.RemoveActiveParams();
				break;

			// For the coin ghost window, the reward's Type picks the branch. Currency and
			// RefillCooldowns start the same "GoldenDragon" ad when accepted, MiniPotion does
			// nothing, and in every branch the window is removed afterwards.
			case UIMessageWindow.Types.CoinGhostVideoAdReward:
				switch (coinGhost.Reward.Type)
				{
					case Constants.OtherObjects.CoinGhostRewardTypes.Currency:
						// The cast holds because Type is Currency here; the reward is used only to
						// append its currency type to the analytics source name.
						CoinGhostRewardCurrency reward = (CoinGhostRewardCurrency)coinGhost.Reward;
						if (accepted)
						{
							WatchRewardedVideoAd("GoldenDragon");
						}
						// The offer is tracked whether it was accepted or declined. playerLevel
						// reads the Hero entry of upgradeLevelsDictionary, so that key must exist
						// or the indexer throws KeyNotFoundException.
						MainManager.Instance.Leanplum.Track("videoAdOffered", new Dictionary<string, object> { { "source", "GoldenDragon" + reward.CurrencyType }, { "acceptedVideoAd", accepted }, { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });
						break;

					case Constants.OtherObjects.CoinGhostRewardTypes.MiniPotion:
						break;

					case Constants.OtherObjects.CoinGhostRewardTypes.RefillCooldowns:
						if (accepted)
						{
							WatchRewardedVideoAd("GoldenDragon");
						}
						MainManager.Instance.Leanplum.Track("videoAdOffered", new Dictionary<string, object> { { "source", "GoldenDragonRefreshAbilities" }, { "acceptedVideoAd", accepted }, { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });
						break;
				}

				gui.TopGUIOverlay.RemoveActiveParams();
				break;

			case UIMessageWindow.Types.RefillCooldownsTutor:
				HideTutorial(Gameplay.TutorialGroups.ResetCooldowns, Gameplay.TutorialTypes.ResetCooldownsIntro);
				break;

			// Closing the daily roulette reward recomputes the total reward multiplier and
			// refreshes the roulette button before the section is told which reward is active.
			case UIMessageWindow.Types.RouletteRewardDaily:
				gui.TopGUIOverlay.RemoveActiveParams();

				UpdateTotalRewardMultiplier(true);
				UpgradeRouletteButtonInUpgradesAndDragons(); //this is first, since the AttackSpeed modifies the speed

				// Passes the stored reward type and the expiry date of its enemy reward
				// multiplier, so the section shows the reward that is active now, then clears its
				// post-video state.
				gui.RouletteSection.SetCurrentReward(timeRouletteRewardType, timeRouletteEnemyRewardMultiplierExpireDate);
				gui.RouletteSection.ResetAfterVideo();
				break;

			// The window is removed first, so the in-app flow opened on "yes" can show its own
			// overlay entry.
			case UIMessageWindow.Types.NotEnoughDiamondsRedirect:
				gui.TopGUIOverlay.RemoveActiveParams();
				
				if (accepted == true)
				HandleGUIGameplayBarInAppsButtonOnClick();
				break;
				
			case UIMessageWindow.Types.NotEnoughDiamonds:
			case UIMessageWindow.Types.InAppPurchased:
				gui.TopGUIOverlay.RemoveActiveParams();
				break;

			// Accepting keeps the boost state and starts the ad. Declining sets
			// shortMegaRewardBoostState to 0, hides the boosters container and tracks the
			// cancellation.
			case UIMessageWindow.Types.ShortMegaRewardBoost:
				if (accepted == true)
				{
					WatchRewardedVideoAd("ShortMegaRewardBoost");
				}
				else
				{
					shortMegaRewardBoostState = 0;
					gui.TopBar.HideBoostersContainer();
					MainManager.Instance.Leanplum.Track("80xCancelled", new Dictionary<string, object> { { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });
				}
				MainManager.Instance.Leanplum.Track("videoAdOffered", new Dictionary<string, object> { { "source", "ShortMegaRewardBoost" }, { "acceptedVideoAd", accepted }, { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });

				gui.TopGUIOverlay.RemoveActiveParams();
				break;

			case UIMessageWindow.Types.RageMode:
				if (accepted == true)
				{
					WatchRewardedVideoAd("RageMode");
				}
				else
				{
					// Declining rage mode clears the treasure-exchange flag and hides the boosters
					// container, so the offer state goes back to the start.
					rageModeTreasuresAlreadyExchanged = false;
					gui.TopBar.HideBoostersContainer();
					MainManager.Instance.Leanplum.Track("rageModeCancelled", new Dictionary<string, object> { { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });
				}
				MainManager.Instance.Leanplum.Track("videoAdOffered", new Dictionary<string, object> { { "source", "RageMode" }, { "acceptedVideoAd", accepted }, { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });

				gui.TopGUIOverlay.RemoveActiveParams();
				break;

			case UIMessageWindow.Types.AutoTapWatchVideo:
				if (accepted == true)
				{
					WatchRewardedVideoAd("GhostSwordExtend");
				}
				MainManager.Instance.Leanplum.Track("videoAdOffered", new Dictionary<string, object> { { "source", "GhostSwordExtend" }, { "acceptedVideoAd", accepted }, { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });

				gui.TopGUIOverlay.RemoveActiveParams();
				break;

			case UIMessageWindow.Types.IngredientsWatchVideo:
				if (accepted == true)
				{
					// Only a decline is tracked as a cancellation; the offer itself is tracked on
					// both paths.
					WatchRewardedVideoAd("GetIngredients");
				}
				else
				{
					MainManager.Instance.Leanplum.Track("getIngredientsCancelled", new Dictionary<string, object> { { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });
				}
				MainManager.Instance.Leanplum.Track("videoAdOffered", new Dictionary<string, object> { { "source", "GetIngredients" }, { "acceptedVideoAd", accepted }, { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });

				gui.TopGUIOverlay.RemoveActiveParams();
				break;
		}
	}

	/// <summary>
	/// The rating window removes itself first. Any acceptance marks the rate offer as accepted, but
	/// the store link opens only for a rating of 2 or more, so a rating of 1 records acceptance
	/// without opening it.
	/// </summary>
	private void HandleTheTopGUIOverlayRatingWindowOnClose(bool accepted, int rating)
	{
		gui.TopGUIOverlay.RemoveActiveParams();

		if (accepted == true)
		{
			MainManager.Instance.RateOfferAccepted = true;
			
			if (rating >= 2)
			{
				MainManager.Instance.OpenStoreLink();
			}
		}
	}

	//mini window
	private void HandleTheTopGUIOverlayMiniMessageWindowOnClose(UIMiniMessageWindow.Types type, bool accepted)
	{
		switch (type)
		{
			// Equipment tutorial windows close through HideTutorial with their own step instead of
			// removing the overlay entry here.
			case UIMiniMessageWindow.Types.EquipmentTutorA:
				HideTutorial(Gameplay.TutorialGroups.EquipmentSwords, Gameplay.TutorialTypes.EquipmentWelcome);
				break;

			case UIMiniMessageWindow.Types.EquipmentTutorB:
				HideTutorial(Gameplay.TutorialGroups.EquipmentSwords, Gameplay.TutorialTypes.EquipmentSummary);
				break;

			// Accepting a refresh makes new equipment due now and subtracts 20 diamonds at once.
			// No balance check is made in this handler.
			case UIMiniMessageWindow.Types.EquipmentRefresh:
				gui.TopGUIOverlay.RemoveActiveParams();

				if (accepted == true)
				{
					nextEquipmentGenerationDate = DateTime.UtcNow; //this line is needed only in debug mode; when checking the date difference
					diamonds -= 20;

					MainManager.Instance.Leanplum.Track("diamondsSpent", new Dictionary<string, object> { { "source", "SwordsUpdate" }, { "amount", diamonds.ConvertBigIntegerToUlong() }, { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });

					// Refreshes every diamond display after the subtraction.
					OnDiamondsChangedUpdateUI(DateTime.Now);

					// Closes the equipment section only when it is open and no swords or rings
					// equipment tutorial is running, so a tutorial in progress keeps its section.
					if (gui.GetIfSectionIsShownNow(Constants.UI.SectionTypes.Equipment) == true && (activeTutorial == null || (activeTutorial.ObjectA != Gameplay.TutorialGroups.EquipmentSwords && activeTutorial.ObjectA != Gameplay.TutorialGroups.EquipmentRings)))	//do not close the section if still tutorialling!
					{
						ChangeGUISection(null, false, null);
					}
					
					//tell that current equipment is still unchecked for animation
					newEquipmentArrivedAndUnchecked = true;
					// The flag is set before this call so the gameplay bar button shows the
					// unchecked-new-equipment state. The last argument is the inverse of
					// openedEquipmentSectionAfterUnlock.
					gui.GameplayBar.SetEquipmentEnabled(equipmentIsAvailable, newEquipmentArrivedAndUnchecked, !openedEquipmentSectionAfterUnlock);

					gui.EquipmentSection.ResetScrollbarValues();
					
					gui.ShowNotification(MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.NewStuffHaveArrived));

					// A zero span resets the bar's progress toward the next equipment.
					gui.GameplayBar.SetNewEquipmentProgress(TimeSpan.Zero);
				}
				break;

				// Accepting rebirth queues a block screen of 4.05 seconds. Its callback equips and
				// displays the unlocked armor, plays the buy sound and starts a white flash.
				// TravelToNextKingdom runs only when the flash reaches full opacity, after a 2
				// second delay plus a 1 second fade, which is 3 seconds into the block.
				case UIMiniMessageWindow.Types.Reborn:
						gui.TopGUIOverlay.RemoveActiveParams();
						
						if (accepted == true)
						{
								TopGuiOverlayQueueParamsBlockScreen newBlockScreen = new TopGuiOverlayQueueParamsBlockScreen(4.05f, null, () => {
										gui.ArmorSection.SetEquippedArmorIndex(armorIndexToUnlock, true);
										MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.SwordsRingsAndArmorBuy);
										gui.ArmorSection.SetArmorData(armorIndexToUnlock, true, true, megaBossLevel, worldLevel, megaBoss.Lives, armorIndexToUnlock, armorIndexToUnlock);
										gui.ArmorSection.DisableExclamation();
						
										tk2dSprite fullScreenFlashSprite = MainManager.Instance.Pool.GetNextDynamicSprite();
										fullScreenFlashSprite.gameObject.SetActive(true);
										fullScreenFlashSprite.transform.parent = gui.ArmorSection.transform;
										fullScreenFlashSprite.transform.localPosition = new Vector3(0f, 0f, -20f);
										fullScreenFlashSprite.SetSprite(MainManager.Instance.UIAtlas, "whiteSquare");
										// Scaling each axis by camera size over sprite size makes
										// the square fill the camera rectangle. For example, a 10
										// by 16 camera and a 1 by 1 sprite give a scale of 10 by
										// 16.
										fullScreenFlashSprite.scale = new Vector2(MainManager.Instance.GlobalCameraRect.size.x / fullScreenFlashSprite.GetBounds().size.x, MainManager.Instance.GlobalCameraRect.size.y / fullScreenFlashSprite.GetBounds().size.y);
										// White starts at alpha 0 so the tween can fade the flash
										// in to alpha 1.
										fullScreenFlashSprite.color = new Color(1f, 1f, 1f, 0f);
										DOTween.ToAlpha(() => fullScreenFlashSprite.color, newColor => fullScreenFlashSprite.color = newColor, 1f, 1f).SetDelay(2f).SetEase(Ease.InQuad).OnComplete(() => {
												TravelToNextKingdom(true);
										});
								});
								gui.TopGUIOverlay.EnqueueParamsNormal(newBlockScreen);
						}
						break;

			// Accepting queues a critical wait window whose show callback starts the restore
			// coroutine. The mini window is removed on either answer.
			case UIMiniMessageWindow.Types.RestorePurchases:
				if (accepted == true)
				{
					TopGuiOverlayQueueParamsWindow newBuyInAppWindowSwitch = new TopGuiOverlayQueueParamsWindow(gui.TopGUIOverlay.WaitWindow, () =>
					{
						StartCoroutine(RestoreInAppsCoroutine());
					}, null, true);
					gui.TopGUIOverlay.EnqueueParamsCritical(newBuyInAppWindowSwitch);
				}
				gui.TopGUIOverlay.RemoveActiveParams();
				break;

			// quitConfirmIsShown is cleared so the confirmation can appear again. The application
			// quits only when accepted is false.
			case UIMiniMessageWindow.Types.Quit:
				gui.TopGUIOverlay.RemoveActiveParams();
				quitConfirmIsShown = false;
				
				if (accepted == false)
				{
					Application.Quit();
				}
				break;

			// Whatever the answer, this resets the game with a callback that wipes the saves.
			case UIMiniMessageWindow.Types.Genuine:
				gui.TopGUIOverlay.RemoveActiveParams();
				genuineWarningIsShown = false;
				
				MainManager.Instance.ResetGame(true, false, () => { MainManager.Instance.SpecialCallbackNukeSaves(true); });
				break;

			case UIMiniMessageWindow.Types.ChangeLanguage:
				gui.TopGUIOverlay.RemoveActiveParams();
				if (accepted == true)
				{
					// Saving before the reset keeps progress across the reload that applies the
					// new language.
					MainManager.Instance.Save(true);
					MainManager.Instance.ResetGame(false, true, null);
				}
				break;

			case UIMiniMessageWindow.Types.VariousWarnings:
				gui.TopGUIOverlay.RemoveActiveParams();
				break;
		}
	}

	//banner window
	private void HandleTheTopGUIOverlayBannerWindowOnClose(bool accepted)
	{
		// Accepting queues a critical wait window whose show callback starts the in-app purchase
		// coroutine for the starter pack product. The banner is removed afterwards on either
		// answer.
		if (accepted == true)
		{
			TopGuiOverlayQueueParamsWindow newBuyInAppWindowSwitch = new TopGuiOverlayQueueParamsWindow(gui.TopGUIOverlay.WaitWindow, () =>
			{
				StartCoroutine(BuyInAppCoroutine("com.branelio.tapknight.starterpack"));
			}, null, true);
			gui.TopGUIOverlay.EnqueueParamsCritical(newBuyInAppWindowSwitch);
		}

		gui.TopGUIOverlay.RemoveActiveParams();
	}

	//method
	private void ShowNotEnoughPopup(string source, BigInteger price)
	{
		// The window's data and error sound are set in the callback, which runs when the queued
		// window is shown. Its type, NotEnoughDiamondsRedirect, sends the close through the branch
		// that opens the in-app shop on "yes".
		TopGuiOverlayQueueParamsWindow newWindow = new TopGuiOverlayQueueParamsWindow(gui.TopGUIOverlay.MessageWindow, () =>
		{
			MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.Error);
			gui.TopGUIOverlay.MessageWindow.SetData(UIMessageWindow.Types.NotEnoughDiamondsRedirect, MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.NotEnoughDiamondsWndMessageA), MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.NotEnoughDiamondsWndTitle), new List<Container2<tk2dSpriteCollectionData, string>> { new Container2<tk2dSpriteCollectionData, string>(MainManager.Instance.UIAtlas2, "iap_06") }, MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.YesSure), MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.NoThanks));
		});
		gui.TopGUIOverlay.EnqueueParamsNormal(newWindow);

		// daysLoggedIn is the fractional number of days since first launch, and price is sent as a
		// ulong conversion of the BigInteger.
		MainManager.Instance.Leanplum.Track("showNotEnoughPopup", new Dictionary<string, object> { { "source", source }, { "currencyType", Gameplay.CurrencyTypes.Diamonds.ToString() }, { "price", price.ConvertBigIntegerToUlong() }, { "daysLoggedIn", DateTime.UtcNow.Subtract(MainManager.Instance.FirstLaunchDate).TotalDays }, { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });

		MainManager.Instance.Adjust.Track("hwwezv");
	}


	//method
	private void BurstPlayerAura()
	{
		// The explosion is centred on the player's collision bounds at z -7, in front of the
		// gameplay layer.
		miniPool.CreatePlayerAuraExplosion(new Vector3(player.GetCollisionBounds().center.x, player.GetCollisionBounds().center.y, -7f));
		
		MainManager.Instance.ShakeCamera(0.4f, 1f);
		
		// Walks the chain of active monsters from the one nearest the player rightwards through
		// ActiveMonsterToTheRight. Each monster takes half of its own current health, so the burst
		// weakens enemies but does not kill them outright.
		MonsterController monster = activeMonsterNearestToPlayer;
		while (monster != null)
		{
			HitEnemy(monster.gameObject, monster.Health / 2, Constants.Gameplay.DamageTypes.OtherDamage);
			monster = monster.ActiveMonsterToTheRight;
		}
	}
	
	//method
	private IEnumerator CreateDragonSpikesCoroutine(Vector3 position)
	{
		// The spike comes from the pool and plays its animation before the damage check runs.
		AnimatorWrapper spikes = miniPool.GetSkullSpikesFromPool();
		spikes.transform.parent = transform;
		spikes.transform.position = position;
		spikes.PlayAnimation("pick1Anim");



		// After 0.03 seconds, a rectangle 0.4 wide and 1.2 tall above the spike position is
		// tested. For a spike at (5, 0), that is the rectangle from (4.8, 1.2) to (5.2, 0).
		yield return new WaitForSeconds(0.03f);
		miscRaycaster.UpdateWithRectangle(new Vector2(position.x - 0.2f, position.y + 1.2f), new Vector2(position.x + 0.2f, position.y));
		if (miscRaycaster.NumContactedColliders > 0)
		{
			// The damage is computed once: player damage times the SpiderHelper artefact
			// multiplier, then every damage multiplier. Each contacted collider receives that same
			// amount.
			BigInteger actualDamageForMonsters = player.GetActualDamage(0) * Gameplay.GetSpiderHelperDamageMultiplier(artefactLevelsDictionary[Gameplay.ArtefactTypes.SpiderHelper]);
			actualDamageForMonsters = player.MultiplyDamageByAllDamageMultipliers(actualDamageForMonsters);
			for (int i = 0; i < miscRaycaster.NumContactedColliders; i++)
			{
				Collider2D col = miscRaycaster.ContactingCollidersArray[i];
				HitEnemy(col.gameObject, actualDamageForMonsters, Constants.Gameplay.DamageTypes.OtherDamage);
			}
		}
		
		// Holds the spike a further 0.47 seconds, about 0.5 seconds in total, before it returns to
		// the pool.
		yield return new WaitForSeconds(47 / 100f);
		
		miniPool.ReturnSkullSpikesToPool(spikes);
	}

	//method
	private void CreateCannonBallExplosion(Vector3 position, bool splashIsActive)
	{
		// Each explosion gets a random rotation from 0 to 359 degrees so repeated hits do not look
		// identical.
		tk2dSprite newExplosionSprite = MainManager.Instance.Pool.GetNextDynamicSprite();

		newExplosionSprite.transform.parent = transform;
		newExplosionSprite.transform.position = position;
		newExplosionSprite.transform.rotation = Quaternion.AngleAxis(UnityEngine.Random.Range(0, 360), Vector3.forward);
		
		newExplosionSprite.SetSprite(MainManager.Instance.GameplayAtlas, "sp_04_c");
		
		// A splash doubles the sprite size on both axes.
		newExplosionSprite.scale = new Vector3(splashIsActive ? 2 : 1, splashIsActive ? 2 : 1, 1f);
		
		// Fades the sprite to alpha 0 over 0.75 seconds and returns it to the pool only when the
		// fade completes.
		DOTween.ToAlpha(() => newExplosionSprite.color, newColor => newExplosionSprite.color = newColor, 0f, 0.75f).SetEase(Ease.OutSine).OnComplete(() => {
			MainManager.Instance.Pool.FinishUsingSprite(newExplosionSprite);
		});
	}

	//method
	private IEnumerator CreateSnowballExplosionCoroutine(Vector3 position, bool launch)
	{
		//create new texture explosion sprite
		GameObject newSnowParticlesGameObject = (GameObject)Instantiate(launch ? MainManager.Instance.SnowEffectPrefab : MainManager.Instance.SnowParticlesPrefab);
		// The prefab depends on launch. The object is instantiated rather than pooled and
		// destroyed once it has no particles left.
		newSnowParticlesGameObject.transform.parent = transform;
		newSnowParticlesGameObject.transform.position = position;
		EllipsoidParticleEmitter newSnowParticlesEmitter = newSnowParticlesGameObject.GetComponent<EllipsoidParticleEmitter>();

		// The do-while yields one frame before the first check, so an emitter that has not emitted
		// yet is not destroyed at once.
		do
		{
			yield return null;
		} while (newSnowParticlesEmitter.particleCount > 0);

		Destroy(newSnowParticlesGameObject);
	} //end CreateSnowballExplosionCoroutine
	
	//method
	public IEnumerator CreateFireParticlesCoroutine(bool fromPowerUp)
	{
		//create new texture explosion sprite
		GameObject newFireParticlesGameObject = (GameObject)Instantiate(MainManager.Instance.FireParticlesPrefab);
		newFireParticlesGameObject.transform.parent = transform;
		// Places the fire at the player's default x plus half the camera width, at y -3.56 and z
		// -7.
		newFireParticlesGameObject.transform.localPosition = new Vector3(playerDefaultX + MainManager.Instance.GlobalCameraRect.size.x / 2f, -3.56f, -7f);
		EllipsoidParticleEmitter newFireParticlesEmitter = newFireParticlesGameObject.GetComponent<EllipsoidParticleEmitter>();

		// Keeps burning while the fire power-up is in use or, when fromPowerUp is false, while the
		// fire potion is active.
		do
		{
			yield return null;
		} while (fromPowerUp ? powerupManager.GetIfPowerupIsInUse(Gameplay.PowerupTypes.Fire) : firePotionIsActive);
		
		// Stopping emission and waiting 2 seconds lets the particles already in the air finish
		// before the object is destroyed.
		newFireParticlesEmitter.emit = false;
		yield return new WaitForSeconds(2f);
		
		Destroy(newFireParticlesGameObject);
	} //end CreateFireParticlesCoroutine

	//effects

	//method - playerAura, fireball, onKill, spawnEnemyOnClick
	private void CreateCircleFX(Color color, float baseRadius, Vector3 position)
	{
		tk2dSprite auraExplosion = MainManager.Instance.Pool.GetNextDynamicSprite();
		
		auraExplosion.SetSprite(MainManager.Instance.UIAtlas, "auraBW");
		auraExplosion.color = color;
		// The sprite scale is baseRadius / (extents.x - 0.1) + 0.25. With extents.x of 1.1 and
		// baseRadius of 2, that gives 2.25.
		auraExplosion.scale = new Vector3(baseRadius / (auraExplosion.GetBounds().extents.x - 0.1f) + 0.25f, baseRadius / (auraExplosion.GetBounds().extents.x - 0.1f) + 0.25f, auraExplosion.scale.z);

		
		Renderer auraExplosionRenderer = auraExplosion.GetComponent<Renderer>();
		// A pooled sprite may come back with another material. The additive atlas material is
		// assigned only when the material names differ.
		if (((UnityEngine.Material)auraExplosionRenderer.sharedMaterial).name != ((UnityEngine.Material)MainManager.Instance.UIAdditiveAtlasMaterial).name)
		{
			auraExplosionRenderer.sharedMaterial = MainManager.Instance.UIAdditiveAtlasMaterial;
		}


		auraExplosion.transform.parent = transform;
		auraExplosion.transform.position = position;
		// The transform grows from 0.1 to 1 over 0.3 seconds on top of the sprite scale, while the
		// alpha fades out from 0.1 to 0.35 seconds. The sprite returns to the pool at that point.
		auraExplosion.transform.localScale = new Vector3(0.1f, 0.1f, 1f);
		auraExplosion.transform.DOScale(new Vector3(1f, 1f, auraExplosion.transform.localScale.z), 0.3f).SetEase(Ease.OutCubic);
		DOTween.ToAlpha(() => auraExplosion.color, newColor => auraExplosion.color = newColor, 0f, 0.25f).SetDelay(0.1f).SetEase(Ease.OutSine).OnComplete(() => {
			MainManager.Instance.Pool.FinishUsingSprite(auraExplosion);
		});
	}

	//method
	private void CreateDragonFireballExplosion(Constants.Gameplay.DragonHelperTypes casterType, Vector3 position)
	{
		// Types without a mapping use their own particles. GreyMecha12 borrows PurpleInitial1's,
		// and GreySpike6 and WhitePony14 become Null, so they create no particles.
		Constants.Gameplay.DragonHelperTypes typeToUse = casterType;
		
		switch (casterType)
		{
			case Constants.Gameplay.DragonHelperTypes.GreyMecha12:
				typeToUse = Constants.Gameplay.DragonHelperTypes.PurpleInitial1;
				break;
			case Constants.Gameplay.DragonHelperTypes.GreySpike6:
			case Constants.Gameplay.DragonHelperTypes.WhitePony14:
				typeToUse = Constants.Gameplay.DragonHelperTypes.Null;
				break;
		}

		if (typeToUse != Constants.Gameplay.DragonHelperTypes.Null)
		{
			miniPool.CreateDragonFireballParticles(typeToUse, position);
		}
	}
	
	//method - called from start damage monster - actually, here we will filter it and call the particle controllers
	private void CreateFastTapHitEffectCoroutine(Vector3 position)
	{
		// Moves the earliest creation time of the next tap-speed effect to 0.1 seconds from now.
		nextTapsPerSecondEffectsMinimumDateToCreate = DateTime.UtcNow.AddSeconds(0.1f);
		
		tk2dSprite auraExplosion = MainManager.Instance.Pool.GetNextDynamicSprite();
		auraExplosion.SetSprite(MainManager.Instance.UIAtlas, "auraBW");
		// A multiplier of 2 gives yellow and 3 gives red. Any other value, including 1, gives
		// blue.
		switch (tapsPerSecondDamageMultiplier)
		{
			case 2:
				auraExplosion.color = new Color(0.99f, 0.9f, 0.32f);
				break;
			case 3:
				auraExplosion.color = new Color(0.99f, 0f, 0f);
				break;
			default:
				auraExplosion.color = new Color(0f, 0.69f, 1f);
				break;
		}
		// A fixed sprite scale of 4, with the transform tweened up to 2, makes this ring larger
		// than CreateCircleFX's when baseRadius is small.
		auraExplosion.scale = new Vector3(4f, 4f, auraExplosion.scale.z);
		
		Renderer auraExplosionRenderer = auraExplosion.GetComponent<Renderer>();
		if (((UnityEngine.Material)auraExplosionRenderer.sharedMaterial).name != ((UnityEngine.Material)MainManager.Instance.UIAdditiveAtlasMaterial).name)
		{
			auraExplosionRenderer.sharedMaterial = MainManager.Instance.UIAdditiveAtlasMaterial;
		}

		auraExplosion.transform.parent = transform;
		auraExplosion.transform.position = position;
		auraExplosion.transform.localScale = new Vector3(0.1f, 0.1f, 1f);
		auraExplosion.transform.DOScale(new Vector3(2f, 2f, auraExplosion.transform.localScale.z), 0.3f).SetEase(Ease.OutCubic);
		DOTween.ToAlpha(() => auraExplosion.color, newColor => auraExplosion.color = newColor, 0f, 0.25f).SetDelay(0.1f).SetEase(Ease.OutSine).OnComplete(() => {
			MainManager.Instance.Pool.FinishUsingSprite(auraExplosion);
		});
	}
	
	//method
	private void CreateCriticalFlare(Vector3 position)
	{
		// Wraps the coroutine so callers can create a flare with a plain method call.
		StartCoroutine(CreateCriticalFlareCoroutine(position));
	} //end CreateCriticalFlare

	//effects
	private IEnumerator CreateCriticalFlareCoroutine(Vector3 position)
	{
		tk2dSprite newExplosionSprite = MainManager.Instance.Pool.GetNextDynamicSprite();
		newExplosionSprite.transform.parent = transform;
		newExplosionSprite.transform.position = position;
		newExplosionSprite.transform.rotation = Quaternion.AngleAxis(UnityEngine.Random.Range(0, 360), Vector3.forward);
		
		newExplosionSprite.SetSprite(MainManager.Instance.UIAtlas, "crit");
		

		// Shrinks the flare from its current scale to zero over 0.5 seconds, keeping z. The yield
		// waits for the tween to finish before the sprite goes back to the pool.
		yield return newExplosionSprite.transform.DOScale(new Vector3(0f, 0f, newExplosionSprite.transform.localScale.z), 0.5f).WaitForCompletion();
		
		MainManager.Instance.Pool.FinishUsingSprite(newExplosionSprite);
	}
}
