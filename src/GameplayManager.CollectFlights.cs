/*
 * Animates collected rewards flying from the world or a panel to their UI counters, pulling
 * particle emitters, sprites and text meshes from a shared pool and handing each back when its
 * flight ends. Currency collection changes the balance up front, then splits the sum into several
 * pooled flights whose completion callbacks push interim totals to the UI, and a final call pushes
 * the real balance. Ingredient, treasure and generic flights move one pooled object along an arc
 * or throw path supplied by the pool. The ingredient chest and mana potion coroutines first
 * complete any earlier run's tweens by ID, then grant the reward and stagger small flights toward
 * their buttons.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG;
using DG.Tweening;
using ScottGarland;

public partial class GameplayManager : MonoBehaviour, IGameplayManager
{
	#region CURRENCY
	/// <summary>
	/// Coroutine in which the balance is changed and the analytics event is sent at once, before
	/// any delay; the flights only animate the counter. currencyAmount is the displayed running
	/// total, seeded from startCurrencyAmount or else from the balance before this addition.
	/// afterIncrementCurrencyAmount is the balance afterwards and is used by the final UI update.
	/// </summary>
	private IEnumerator CollectCurrencyByParts(Vector3 startPosition, bool useUnscaledTime, System.Action onComplete, Constants.Gameplay.CurrencyTypes currencyType, BigInteger currencyToAdd, string leanplumEventSource, IHittable hittableObjectToFollow = null, Transform transformToFollow = null, int steps = 1, float waitBetweenStepsInterval = 0.05f, float? delay = null, Vector3? targetOverridePosition = null, string tweenID = null, MonoBehaviour targetParent = null, bool incrementActualCurrency = true, BigInteger startCurrencyAmount = null, bool updateUIOnComplete = true)
	{
		BigInteger currencyAmount = startCurrencyAmount;
		BigInteger afterIncrementCurrencyAmount = null;
		System.Action<System.DateTime, BigInteger> currencyStepCompleteCallback = null;
		// One base time for every UI update in this run. Each step adds its index in ticks and the
		// final update adds steps ticks, so the updates carry increasing stamps and the final one
		// is the latest.
		System.DateTime currencyUpdateDate = System.DateTime.Now;
		Vector3 targetPosition = Vector3.zero;
		switch(currencyType)
		{
			case Constants.Gameplay.CurrencyTypes.Coins:

				if(currencyAmount == null)
				{
					currencyAmount = (coins * 1);
				}

				currencyStepCompleteCallback = OnCoinsChangedUpdateUI;
				// Flights end 5 units below the icon's z, and each flight starts at this same z,
				// so it travels at one depth.
				targetPosition = gui.TopBar.CoinsSprite.transform.position - Vector3.forward * 5.0f;
				
				if(tweenID == null)
				{
					tweenID = "topBarCoinsCollect";
				}

				// With incrementActualCurrency false, only the animation and UI updates run and
				// the balance is left as it is.
				if(incrementActualCurrency)
				{
					coins += currencyToAdd;

					MainManager.Instance.Leanplum.Track("coinsEarn", new Dictionary<string, object>
					{
						{ "source", leanplumEventSource },
						{ "amount", Utils.ConvertBigIntegerToUlong(coins) },
						{ "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] }
					});

					IncrementAchievement(Constants.Gameplay.AchievementTypes.CollectXCoins, currencyToAdd);
				}

				afterIncrementCurrencyAmount = (coins * 1);

				break;
			case Constants.Gameplay.CurrencyTypes.Diamonds:

				if(currencyAmount == null)
				{
					currencyAmount = (diamonds * 1);
				}

				currencyStepCompleteCallback = OnDiamondsChangedUpdateUI;
				targetPosition = gui.TopBar.DiamondsSprite.transform.position - Vector3.forward * 5.0f;
				
				if(tweenID == null)
				{
					tweenID = "topBarDiamondsCollect";
				}

				if(incrementActualCurrency)
				{
					diamonds += currencyToAdd;

					MainManager.Instance.Leanplum.Track("diamondsEarn", new Dictionary<string, object>
					{
						{ "source", leanplumEventSource },
						{ "amount", Utils.ConvertBigIntegerToUlong(diamonds) },
						{ "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] }
					});
				}

				afterIncrementCurrencyAmount = (diamonds * 1);

				break;
			case Constants.Gameplay.CurrencyTypes.Skulls:

				if(currencyAmount == null)
				{
					currencyAmount = (skulls * 1);
				}

				currencyStepCompleteCallback = OnSkullsChangedUpdateUI;
				targetPosition = gui.GameplayBar.ArtefactsButton.transform.position - Vector3.forward * 5.0f;
				
				if(tweenID == null)
				{
					tweenID = "gameplayBarSkullsCollect";
				}

				if(incrementActualCurrency)
				{
					skulls += currencyToAdd;
				}

				afterIncrementCurrencyAmount = (skulls * 1);

				break;
		}

		if(targetOverridePosition.HasValue)
		{
			targetPosition = targetOverridePosition.Value;
		}

		if(targetParent == null)
		{
			// Skulls go to the gameplay bar and the other currencies to the top bar. The parent's
			// active state decides whether flights are spawned and how long the coroutine waits.
			targetParent = (currencyType == Constants.Gameplay.CurrencyTypes.Skulls ? (MonoBehaviour)gui.GameplayBar : gui.TopBar);
		}

		// The delay comes after the balance was changed, so the stored amount is already final
		// while the animation waits.
		if(delay.HasValue)
		{
			if (useUnscaledTime)
            {
                yield return new WaitForSecondsRealtime(delay.Value);
            }
            else
            {
                yield return new WaitForSeconds(delay.Value);
            }
		}

		// Starts true only when flights will be spawned. The last flight's OnComplete clears it,
		// and so does the parent becoming inactive. If the parent is inactive now, spawning is
		// skipped and the coroutine goes straight to the final update.
		bool waitForCompletion = targetParent.isActiveAndEnabled;
		if(targetParent.isActiveAndEnabled)
		{
			// At most one flight per unit of currency: adding 3 with steps 5 gives 3 flights of 1.
			if(currencyToAdd < steps)
			{
				steps = BigInteger.ToInt32(currencyToAdd);
			}
			
			// Integer division: adding 10 in 4 steps gives 2 per flight, so each label shows 2 and
			// the running total reaches start+8. The final update with
			// afterIncrementCurrencyAmount then brings the UI to the true balance.
			BigInteger stepIncrement = (currencyToAdd / steps);
			
			for(int i = 0; i < steps; i++)
			{
				if(!targetParent.isActiveAndEnabled)
				{
					waitForCompletion = false;

					break;
				}

				// Re-read on each step so that later flights start from wherever a moving source
				// is now.
				if(hittableObjectToFollow != null)
				{
					startPosition = hittableObjectToFollow.GetCenterPosition();
				}
				else if(transformToFollow != null)
				{
					startPosition = transformToFollow.position;
				}

				EllipsoidParticleEmitter dynamicParticles = MainManager.Instance.Pool.GetNextDynamicParticles(DynamicPool.ParticlesTypes.Currency);
				tk2dSprite dynamicSprite = MainManager.Instance.Pool.GetNextDynamicSprite();
				CustomTextMesh dynamicText = MainManager.Instance.Pool.GetNextDynamicText();

				switch(currencyType)
				{
					case Constants.Gameplay.CurrencyTypes.Coins:

						dynamicSprite.SetSprite(MainManager.Instance.UIAtlas, "coin");
						dynamicText.TextMeshComponent.color = new Color(0.9725f, 0.8862f, 0.2666f);

						break;
					case Constants.Gameplay.CurrencyTypes.Diamonds:

						dynamicSprite.SetSprite(MainManager.Instance.UIAtlas, "diamonds");
						dynamicText.TextMeshComponent.color = new Color(1.0f, 1.0f, 1.0f);
						
						break;
					case Constants.Gameplay.CurrencyTypes.Skulls:

						dynamicSprite.SetSprite(MainManager.Instance.UIAtlas, "skulls");
						dynamicText.TextMeshComponent.color = new Color(1.0f, 1.0f, 1.0f);

						break;
				}
				
				// Sprite and text are children of the particle object, so the arc sequence on the
				// particles moves all three together.
				dynamicParticles.transform.parent = transform;
				dynamicParticles.transform.position = new Vector3(startPosition.x, startPosition.y, targetPosition.z);
				
				dynamicSprite.transform.parent = dynamicParticles.transform;
				dynamicSprite.transform.localPosition = Vector3.forward * 0.1f;

				dynamicText.transform.parent = dynamicParticles.transform;
				// Text sits just right of the icon's half-width and is anchored on its left edge.
				dynamicText.transform.localPosition = new Vector3(dynamicSprite.GetBounds().extents.x, -0.05f, 0.1f);
				dynamicText.TextMeshComponent.anchor = TextAnchor.MiddleLeft;
				dynamicText.TextMeshComponent.text = MainManager.Instance.WrapBigInteger(stepIncrement);
				
				MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.CoinCollect);
				
				// The tween ID lets other code complete or kill this run's flights as a group.
				Sequence targetSequence = MainManager.Instance.Pool.GetArcSequence(dynamicParticles, targetPosition, useUnscaledTime);
				targetSequence.SetId(tweenID);

				// The running total and step index are copied into per-iteration locals, so each
				// closure reports its own step's values rather than the last ones.
				currencyAmount += stepIncrement;
				BigInteger currentCurrencyAmount = (currencyAmount * 1);
				int stepIndex = i;
				
				// Only non-final steps wait between spawns; the final flight's completion is what
				// ends the polling loop below.
				if(i < steps - 1)
				{
					targetSequence.OnComplete(() => 
					{
						MainManager.Instance.Pool.FinishUsingParticles(dynamicParticles);
						MainManager.Instance.Pool.FinishUsingSprite(dynamicSprite);
						MainManager.Instance.Pool.FinishUsingText(dynamicText);
						
						currencyStepCompleteCallback(currencyUpdateDate.AddTicks(stepIndex), currentCurrencyAmount);
					});
					
					if(!useUnscaledTime)
					{
						yield return new WaitForSeconds(waitBetweenStepsInterval);
					}
					else
					{
						yield return new WaitForSecondsRealtime(waitBetweenStepsInterval);
					}
				}
				else
				{
					targetSequence.OnComplete(() => 
					{
						MainManager.Instance.Pool.FinishUsingParticles(dynamicParticles);
						MainManager.Instance.Pool.FinishUsingSprite(dynamicSprite);
						MainManager.Instance.Pool.FinishUsingText(dynamicText);
						
						currencyStepCompleteCallback(currencyUpdateDate.AddTicks(stepIndex), currentCurrencyAmount);

						// This local is captured and shared with the coroutine; clearing it here
						// releases the polling loop below.
						waitForCompletion = false;
					});
				}
			}
		}

		

		// Polls every 0.05 s, in the same scaled or real time as the flights, until the final
		// flight lands or the parent is disabled.
		while(waitForCompletion)
		{
			if(!targetParent.isActiveAndEnabled)
			{
				waitForCompletion = false;

				break;
			}

			if(!useUnscaledTime)
			{
				yield return new WaitForSeconds(0.05f);
			}
			else
			{
				yield return new WaitForSecondsRealtime(0.05f);
			}
		}

		// Pushes the real balance after all step totals, stamped steps ticks past the base so it
		// follows every step update.
		if(updateUIOnComplete)
		{
			currencyStepCompleteCallback(currencyUpdateDate.AddTicks(steps), afterIncrementCurrencyAmount);
		}

		if(onComplete != null)
		{
			onComplete();
		}
	}
	#endregion
	
	#region INGREDIENTS
	/// <summary>
	/// Adds one ingredient at once, then flies a pooled background sprite carrying the ingredient
	/// icon to the potion button or to overrideTargetTransform. The pooled items are returned only
	/// after the follow-arc coroutine ends.
	/// </summary>
	private void CollectIngredientWithDynamicUI(Vector3 startPosition, bool useUnscaledTime, System.Action onComplete, Constants.Gameplay.IngredientTypes ingredientType, int zOffset = 0, bool incrementActualIngredients = true, Transform overrideTargetTransform = null, MonoBehaviour overrideParentComponent = null)
	{
		if(incrementActualIngredients)
		{
			ingredientAmountsDictionary[ingredientType]++;
			IncrementAchievement(Constants.Gameplay.AchievementTypes.CollectXIngredients, 1);
		}

		Transform targetTransform = gui.GameplayBar.PotionButton.transform;
		if(overrideTargetTransform != null)
		{
			targetTransform = overrideTargetTransform;
		}

		MonoBehaviour parentComponent = this;
		if(overrideParentComponent != null)
		{
			parentComponent = overrideParentComponent;
		}

		Vector3 ingredientFlyTargetPosition = targetTransform.position - Vector3.forward * 5.0f;

		EllipsoidParticleEmitter dynamicParticles = MainManager.Instance.Pool.GetNextDynamicParticles(DynamicPool.ParticlesTypes.Currency);
		dynamicParticles.transform.parent = parentComponent.transform;
		// zOffset places each flight 0.2 units per step lower than the target depth, so several
		// flights launched together sit at distinct depths.
		dynamicParticles.transform.position = new Vector3(startPosition.x, startPosition.y, (ingredientFlyTargetPosition.z - (zOffset * 0.2f)));

		tk2dSprite dynamicSprite = MainManager.Instance.Pool.GetNextDynamicSprite();
		dynamicSprite.transform.parent = dynamicParticles.transform;
		dynamicSprite.transform.localPosition = Vector3.forward * 0.1f;
		dynamicSprite.SetSprite(MainManager.Instance.UIAtlas, "ingredientFlyBgr");
		dynamicSprite.scale = new Vector3(1.5f, 1.5f, 1.0f);

		tk2dSprite dynamicSprite2 = MainManager.Instance.Pool.GetNextDynamicSprite();
		dynamicSprite2.transform.parent = dynamicSprite.transform;
		// The icon is drawn slightly in front of its background and, as a child, moves with it.
		dynamicSprite2.transform.localPosition = -Vector3.forward * 0.05f;
		dynamicSprite2.SetSprite(MainManager.Instance.UIAtlas, Constants.Gameplay.GetIngredientSpriteName(ingredientType));
		dynamicSprite2.scale = new Vector3(1.5f, 1.5f, 1.0f);

		MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.IngredientCollect);

		// The coroutine runs on this manager, so the flight and its cleanup depend on this object
		// staying active.
		StartCoroutine(CollectIngredientWrapperCoroutine(dynamicParticles, targetTransform, useUnscaledTime, true, 1.0f, () =>
		{
			MainManager.Instance.Pool.FinishUsingParticles(dynamicParticles);
			MainManager.Instance.Pool.FinishUsingSprite(dynamicSprite);
			MainManager.Instance.Pool.FinishUsingSprite(dynamicSprite2);

			if(onComplete != null)
			{
				onComplete();
			}
		}, parentComponent));
	}

	private IEnumerator CollectIngredientWrapperCoroutine(Component target, Transform targetTransform, bool useUnscaledTime, bool scaleDownNearDestination, float speedMultiplier, System.Action onComplete, MonoBehaviour parentComponent)
	{
		// Waits for the nested follow-arc coroutine to finish before running the cleanup callback;
		// parentComponent is forwarded unchanged.
		yield return StartCoroutine(MainManager.Instance.Pool.GetFollowArcCoroutine(target, targetTransform, parentComponent, useUnscaledTime, scaleDownNearDestination, speedMultiplier));

		onComplete();
	}
	#endregion

	#region OTHER
	/// <summary>
	/// Lightest flight: a single pooled sprite with no particles or text, moved at the target's
	/// depth by the pool's arc sequence and returned to the pool on completion. speedMultiplier and
	/// scaleDownNearDestination pass straight through to the arc.
	/// </summary>
	private void CollectSomethingWithDynamicUI(string tweenID, Vector3 startPosition, Vector3 targetPosition, bool useUnscaledTime, System.Action onComplete, bool scaleDownNearDestination, float speedMultiplier, tk2dSpriteCollectionData collection, string sprite)
	{
		tk2dSprite dynamicSprite = MainManager.Instance.Pool.GetNextDynamicSprite();
		dynamicSprite.transform.parent = transform;
		dynamicSprite.transform.position = new Vector3(startPosition.x, startPosition.y, targetPosition.z);
		dynamicSprite.SetSprite(collection, sprite);

		Sequence targetSequence = MainManager.Instance.Pool.GetArcSequence(dynamicSprite, targetPosition, useUnscaledTime, scaleDownNearDestination, speedMultiplier);
		targetSequence.SetId(tweenID);
		targetSequence.OnComplete(() => 
		{
			MainManager.Instance.Pool.FinishUsingSprite(dynamicSprite);

			if(onComplete != null)
			{
				onComplete();
			}
		});
	}
	#endregion
	
	#region FLOWERS
	/// <summary>
	/// Throws a pooled treasure sprite, riding on a particle carrier, via midPosition to
	/// targetPosition; startPosition only sets where it appears.
	/// </summary>
	public void PerformThrowTreasureFlight(Vector3 startPosition, Vector3 midPosition, Vector3 targetPosition, bool useUnscaledTime, System.Action onComplete)
	{
		EllipsoidParticleEmitter dynamicParticles = MainManager.Instance.Pool.GetNextDynamicParticles(DynamicPool.ParticlesTypes.Currency);
		dynamicParticles.transform.parent = transform;
		dynamicParticles.transform.position = new Vector3(startPosition.x, startPosition.y, targetPosition.z);

		tk2dSprite dynamicSprite = MainManager.Instance.Pool.GetNextDynamicSprite();
		dynamicSprite.transform.parent = dynamicParticles.transform;
		dynamicSprite.transform.localPosition = Vector3.forward * 0.1f;
		dynamicSprite.SetSprite(MainManager.Instance.UIAtlas, "treasure");
		dynamicSprite.scale = new Vector3(0.786f, 0.786f, 1.0f);

		MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.CoinCollect);

		StartCoroutine(TreasureCollectWrapperCoroutine(dynamicParticles, startPosition, midPosition, targetPosition, useUnscaledTime, () =>
		{
			MainManager.Instance.Pool.FinishUsingParticles(dynamicParticles);
			MainManager.Instance.Pool.FinishUsingSprite(dynamicSprite);

			if(onComplete != null)
			{
				onComplete();
			}
		}));
	}
	
	private IEnumerator TreasureCollectWrapperCoroutine(Component target, Vector3 startPosition, Vector3 midPosition, Vector3 targetPosition, bool useUnscaledTime, System.Action onComplete)
	{
		// The throw coroutine is started on the top bar, so its run is tied to that object's
		// active state rather than to this manager's.
		yield return gui.TopBar.StartCoroutine(MainManager.Instance.Pool.GetThrowCoroutine(target, midPosition, targetPosition, useUnscaledTime));

		onComplete();
	}
	#endregion
	
	#region OFFERS
	// The starter-pack banner, once unlocked (boss StarterPackAdUnlockedOnBoss of mega boss
	// StarterPackAdUnlockedOnMegaBoss) and not bought: at start and after a long suspension every
	// time, after a boss kill (inGame) once per save.
	private void TryToShowStarterPackAd(bool inGame)
	{
		if (MainManager.Instance.StarterInAppPurchased || (inGame && starterPackAdShownInGame))
		{
			return;
		}
		int unlockMegaBoss = MainManager.Instance.DynamicBalanceData.StarterPackAdUnlockedOnMegaBoss;
		// Example with mega boss 2 and boss 3 as the unlock: mega boss 1 returns, mega boss 2 at
		// boss 2 returns, and mega boss 2 at boss 3 or any boss of mega boss 3 passes.
		if (actualMegabossLevel < unlockMegaBoss || (actualMegabossLevel == unlockMegaBoss && bossLevel < MainManager.Instance.DynamicBalanceData.StarterPackAdUnlockedOnBoss))
		{
			return;
		}
		if (inGame)
		{
			// The flag is set before the window is queued, so the in-game check above blocks later
			// kills even while this banner is still waiting in the queue.
			starterPackAdShownInGame = true;
		}
		gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsWindow(gui.TopGUIOverlay.BannerWindow, () =>
		{
			// SetData is deferred into the queued entry's callback rather than called here.
			gui.TopGUIOverlay.BannerWindow.SetData();
		}));
	}
	#endregion

	#region GET INGREDIENTS CHEST
	private IEnumerator CollectGetIngredientsCoroutine()
	{
		// Passing true also runs the OnComplete of flights still in the air from an earlier chest,
		// so their sprites return to the pool and their buttons update before this batch starts.
		DOTween.Complete("getingredientsreward", true);
		
		Dictionary<Constants.Gameplay.IngredientGroups, int> actualIngredientsDicationary = new Dictionary<Constants.Gameplay.IngredientGroups, int>();
		List<Constants.Gameplay.IngredientTypes> visualIngredientsList = new List<Constants.Gameplay.IngredientTypes>();
		
		// Grants 1+2+3+4 = 10 ingredients, each of the type GetMostRareIngredientFromGroup returns
		// for its group.
		actualIngredientsDicationary.Add(Constants.Gameplay.IngredientGroups.Black, 1);
		actualIngredientsDicationary.Add(Constants.Gameplay.IngredientGroups.Yellow, 2);
		actualIngredientsDicationary.Add(Constants.Gameplay.IngredientGroups.Red, 3);
		actualIngredientsDicationary.Add(Constants.Gameplay.IngredientGroups.Green, 4);
		
		foreach(KeyValuePair<Constants.Gameplay.IngredientGroups, int> entry in actualIngredientsDicationary)
		{
			for(int i = 0; i < entry.Value; i++)
			{
				Constants.Gameplay.IngredientTypes ingredientType = GetMostRareIngredientFromGroup(entry.Key);

				visualIngredientsList.Add(ingredientType);
				// Counts change here, before any flight, so breaking out of the animation loop
				// below still leaves the reward granted.
				ingredientAmountsDictionary[ingredientType]++;
			}

			IncrementAchievement(Constants.Gameplay.AchievementTypes.CollectXIngredients, entry.Value);
		}
		
		// Shuffled so that the flights mix groups instead of arriving group by group.
		Utils.ShuffleList(visualIngredientsList);
		
		int counter = 0;
		foreach(Constants.Gameplay.IngredientTypes entry in visualIngredientsList)
		{
			if(!gui.PotionSection.isActiveAndEnabled)
			{
				break;
			}

			// Per-iteration copy captured by the OnComplete closure.
			Constants.Gameplay.IngredientTypes entryCopy = entry;
			
			IngredientButton targetButton = gui.PotionSection.IngredientButtonsDictionary[entryCopy];
			
			tk2dSprite dynamicSprite2 = MainManager.Instance.Pool.GetNextDynamicSprite();
			dynamicSprite2.transform.parent = gui.PotionSection.transform;
			// The start z is 5 plus counter*0.01 below the button (counter 3 gives z - 5.03),
			// which separates overlapping sprites in depth.
			dynamicSprite2.transform.position = new Vector3(gui.PotionSection.RouletteButton.transform.position.x, gui.PotionSection.RouletteButton.transform.position.y, targetButton.transform.position.z - 5.0f - counter * 0.01f);
			dynamicSprite2.SetSprite(MainManager.Instance.UIAtlas, Constants.Gameplay.GetIngredientSpriteName(entryCopy));
			dynamicSprite2.transform.DOMove(targetButton.transform.position - Vector3.forward * (5.0f - counter * 0.01f), 0.5f).SetEase(Ease.InQuad).SetId("getingredientsreward").OnComplete(() => 
			{
				MainManager.Instance.Pool.FinishUsingSprite(dynamicSprite2);

				// A button's displayed count is refreshed only when its sprite lands.
				UpdateGUIPotionSectionIngredient(entryCopy);
			});
			
			counter++;
			
			// Real-time waits happen only between spawns, with none after the last one.
			if(counter < visualIngredientsList.Count)
			{
				yield return new WaitForSecondsRealtime(0.05f);
			}
		}
	}
	#endregion
	
	#region GET MANA POTION
	private IEnumerator CollectGetManaCoroutine()
	{
		// Completes earlier mana flights, with their callbacks, before a new refill starts.
		DOTween.Complete("getmanareward", true);

		System.DateTime manaUpdateDate = System.DateTime.Now;
		// actualManaCopy holds the pre-refill value and climbs by stepIncrement per flight for the
		// interim UI updates, while mana itself gets the full refill at once.
		int actualManaCopy = mana;
		
		mana += MainManager.Instance.DynamicBalanceData.ManaRefreshAmount;
		
		// When the refill reaches or passes MaxMana, restoring stops and lastManaIncomeDate is set
		// to the current UTC time.
		manaIsRestoringNow = (mana < MainManager.Instance.DynamicBalanceData.MaxMana);
		
		if(!manaIsRestoringNow)
		{
			lastManaIncomeDate = System.DateTime.UtcNow;
		}
		
		// Up to 10 flights, fewer when the refill is smaller: a refill of 5 gives 5 flights of 1,
		// and one of 25 gives 10 flights of 2 by integer division.
		int steps = 10;
		
		if(MainManager.Instance.DynamicBalanceData.ManaRefreshAmount < steps)
		{
			steps = MainManager.Instance.DynamicBalanceData.ManaRefreshAmount;
		}
		
		int stepIncrement = (MainManager.Instance.DynamicBalanceData.ManaRefreshAmount / steps);
		
		for(int i = 0; i < steps; i++)
		{
			// Stops spawning if the dragons bar is no longer shown; the mana was already added
			// above.
			if(gui.CurrentGameplayBarType != Constants.UI.GameplayBarTypes.Dragons)
			{
				break;
			}

			actualManaCopy += stepIncrement;
			int manaCopy = actualManaCopy;
			int stepIndex = i;
			
			// Advances the shared stamp by i ticks on each step (totals 0, 1, 3, 6 ...); the
			// closures read this variable when they run.
			manaUpdateDate = manaUpdateDate.AddTicks(i);
			
			tk2dSprite dynamicSprite = MainManager.Instance.Pool.GetNextDynamicSprite();
			dynamicSprite.transform.parent = gui.DragonsBar.ManaContainer;
			dynamicSprite.transform.localPosition = new Vector3(gui.DragonsBar.RefreshManaButton.transform.localPosition.x, gui.DragonsBar.RefreshManaButton.transform.localPosition.y, -5.0f);
			dynamicSprite.SetSprite(MainManager.Instance.UIAtlas, "mana");
			
			Vector3 fillTargetPosition = new Vector3(gui.DragonsBar.ManaIcon.transform.localPosition.x, gui.DragonsBar.ManaIcon.transform.localPosition.y, dynamicSprite.transform.localPosition.z);
			
			dynamicSprite.transform.DOLocalMove(fillTargetPosition, 0.25f).SetEase(Ease.InQuad).SetId("getmanareward").OnComplete(() =>
			{
				MainManager.Instance.Pool.FinishUsingSprite(dynamicSprite);
				
				// Non-final flights pass the interim total, while the last one passes int.MinValue
				// in place of a total.
				if(stepIndex < steps - 1)
				{
					OnManaChanged(manaUpdateDate, manaCopy);
				}
				else
				{
					OnManaChanged(manaUpdateDate, int.MinValue);
				}
			});
			
			if(i < steps - 1)
			{
				yield return new WaitForSecondsRealtime(0.05f);
			}
		}
	}
	#endregion
}
