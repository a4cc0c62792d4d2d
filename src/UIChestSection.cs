/*
 * Drives a full-screen treasure chest panel. Init lays out the window, close button, horse area
 * and coin pad against MainManager's camera rectangle. SetData and SetDataWithEffects then switch
 * the exchange button, double button and both chest icons between a locked state and an exchange
 * state. The two setters share three nullable cache fields, which let the animated setter replay
 * its transition only when an input changes. CollectChestReward flies a pooled coin from the chest
 * to the coin pad and raises OnNeedToUpdateCurrency, while SetSpeedUpData builds the horse
 * speed-up text and animator speed; OnDisable completes the "chestFades" and "chestCoinsCollect"
 * tweens through a frame-delayed call.
 */
using UnityEngine;
using DG.Tweening;

public class UIChestSection : MonoBehaviour 
{
	// Close button
	[SerializeField] tk2dUIItem 	_closeButton;
	[SerializeField] tk2dSprite 	_closeButtonSprite;

	// Tap blocker
	[SerializeField] BoxCollider 	_tapBlocker;

	// Window
	[SerializeField] tk2dTiledSprite 	_background;
	[SerializeField] tk2dSprite 		_windowBackground;
	[SerializeField] ScrollWithText 	_windowTitleScroll;

	// Chest
	[SerializeField] tk2dSprite 	chestIconSprite;
	[SerializeField] tk2dSprite 	chestIconSprite2;
	[SerializeField] tk2dTextMesh	descriptionText;
	[SerializeField] tk2dTextMesh 	openChestText;

	// Exchange
	[SerializeField] tk2dUIItem 	exchangeButton;
	[SerializeField] tk2dSprite 	exchangeButtonSprite;
	[SerializeField] tk2dTextMesh 	exchangeText;
	[SerializeField] tk2dTextMesh	numberOfChestsText;
	[SerializeField] tk2dUIItem 	doubleButton;

	// Horse
	[SerializeField] Transform 	_horseContainer;
	[SerializeField] Animator 	_horseAnimator;
	[SerializeField] tk2dTextMesh 	_speedUpTimerText;
	[SerializeField] tk2dUIItem _watchButton;
	[SerializeField] tk2dTextMesh 	_watchButtonText;

	// Currency
	[SerializeField] UICurrencyPad _coinsPad;

	// Video ads
	[SerializeField] Transform _doubleButtonVideoBlocker;
	[SerializeField] Transform _watchButtonVideoBlocker;

	/// <summary>
	/// The caches start as null so the first SetDataWithEffects call always animates, and both
	/// setters write them at the end. Going by the code, _enoughTreasuresToExchange holds true when
	/// treasures are below the minimum, not when there are enough.
	/// </summary>
	bool? 	_enoughTreasuresToExchange 	= null;
	int?	_chestsDoubleState			= null;
	bool?	_tutorialMode				= null;

	/// <summary>
	/// Raised with the total coin amount and update date when a coin flight lands, or straight away
	/// when the panel is inactive.
	/// </summary>
	public event System.Action<Constants.Gameplay.CurrencyTypes, ScottGarland.BigInteger, System.DateTime> OnNeedToUpdateCurrency;
	/// <summary>
	/// Invokes the event only when at least one handler is subscribed, so an unobserved panel can
	/// still collect rewards.
	/// </summary>
	void DispatchOnNeedToUpdateCurrency(Constants.Gameplay.CurrencyTypes type,
	                                    ScottGarland.BigInteger currentCurrencyAmount,
	                                    System.DateTime currencyUpdateDate)
	{
		if(OnNeedToUpdateCurrency != null)
		{
			OnNeedToUpdateCurrency(type, currentCurrencyAmount, currencyUpdateDate);
		}
	}

	/// <summary>
	/// These properties expose the serialized buttons read-only; nothing in this class subscribes
	/// to their clicks.
	/// </summary>
	public tk2dUIItem CloseButton
	{
		get
		{
			return _closeButton;
		}
	}

	public tk2dUIItem ExchangeButton
	{
		get
		{
			return exchangeButton;
		}
	}
	public tk2dUIItem DoubleButton
	{
		get
		{
			return doubleButton;
		}
	}
	public tk2dUIItem WatchButton
	{
		get
		{
			return _watchButton;
		}
	}

	/// <summary>
	/// Every position here comes from the camera rectangle or from an element placed earlier in
	/// this method, so the order of steps matters. For example, the horse container needs the
	/// window background, which needs the close button or title scroll.
	/// </summary>
	public void Init() 
	{
		transform.position = new Vector3(0.0f, 0.0f, transform.position.z);

		// Stretches the tap blocker collider over the whole camera rectangle in x and y, keeping
		// its own depth.
		_tapBlocker.size = new Vector3(MainManager.Instance.GlobalCameraRect.size.x,
		                               MainManager.Instance.GlobalCameraRect.size.y,
		                               _tapBlocker.size.z);
		
		// Scales the camera size by 100 and rounds up, so a rectangle 10.241 units wide gives a
		// tiled width of 1025.
		_background.dimensions = new Vector2(Mathf.CeilToInt(MainManager.Instance.GlobalCameraRect.size.x * 100.0f),
		                                     Mathf.CeilToInt(MainManager.Instance.GlobalCameraRect.size.y * 100.0f));

        // Puts the close button in the top-right corner, half its sprite size plus UIScreenOffset
        // in from each edge. With xMax 5, extents.x 0.4 and offset 0.2, this gives x = 4.4.
        _closeButton.transform.position = new Vector3(MainManager.Instance.GlobalCameraRect.xMax - _closeButtonSprite.GetBounds().extents.x - Constants.UI.UIScreenOffset,
		                                              MainManager.Instance.GlobalCameraRect.yMax - _closeButtonSprite.GetBounds().extents.y - Constants.UI.UIScreenOffset,
		                                              _closeButton.transform.position.z);

		// On iPhone X the title hangs from the top edge, lowered by IPhoneXVerticalOffset, and the
		// window sits under the title's full height. Otherwise both are placed relative to the
		// close button.
		if(MainManager.Instance.isIPhoneX)
		{
		    _windowTitleScroll.transform.position = new Vector3(0.0f,
		                                                        MainManager.Instance.GlobalCameraRect.yMax - MainManager.Instance.IPhoneXVerticalOffset - Constants.UI.UIScreenOffset,
		                                                        _windowTitleScroll.transform.position.z);
		    // Sets the window centre so that its top edge meets the point the title's total height
		    // reaches below the title's y.
		    _windowBackground.transform.position = new Vector3(0.0f,
		                                                       _windowTitleScroll.transform.position.y - _windowTitleScroll.GetTotalHeight() - _windowBackground.GetBounds().extents.y,
		                                                       _windowBackground.transform.position.z);
		}
		else
		{
		    // Raises the title by half its main scroll height above the close button's centre.
		    _windowTitleScroll.transform.position = new Vector3(0.0f,
		                                                        CloseButton.transform.position.y + (_windowTitleScroll.GetMainScrollHeight() * 0.5f),
		                                                        _windowTitleScroll.transform.position.z);
		    // The window's top edge sits UIScreenOffset below the close button's bottom edge.
		    _windowBackground.transform.position = new Vector3(0.0f,
		                                                       CloseButton.transform.position.y - _closeButtonSprite.GetBounds().extents.y - Constants.UI.UIScreenOffset - _windowBackground.GetBounds().extents.y,
		                                                       _windowBackground.transform.position.z);
		}

		_windowTitleScroll.SetText(MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.Treasures));

		// Centres the horse vertically between the camera bottom and the window's bottom edge.
		// With yMin -5, window y 1 and extents.y 2, the window bottom is -1 and the horse y is -3.
		_horseContainer.transform.position = new Vector3(0.0f, ((MainManager.Instance.GlobalCameraRect.yMin + _windowBackground.transform.position.y - _windowBackground.GetBounds().extents.y) * 0.5f), _horseContainer.transform.position.z);

		// The coin pad hugs the left edge with UIScreenOffset, and its top edge is level with the
		// title scroll's y.
		_coinsPad.transform.position = new Vector3(MainManager.Instance.GlobalCameraRect.xMin + _coinsPad.GetBounds().extents.x + Constants.UI.UIScreenOffset,
		                                           _windowTitleScroll.transform.position.y - _coinsPad.GetBounds().extents.y,
		                                           _coinsPad.transform.position.z);
	}
	/// <summary>
	/// Does nothing when no MainManager instance exists. The call key includes this object's hash
	/// code, so each panel gets its own delayed call, which forces both tween groups to their end a
	/// frame later.
	/// </summary>
	void OnDisable()
	{
		if(MainManager.Instance != null)
		{
			MainManager.Instance.FrameDelayedCall(("chest" + this.GetHashCode()), () =>
			{
				DG.Tweening.DOTween.Complete("chestCoinsCollect");
				DG.Tweening.DOTween.Complete("chestFades");
			}, MainManager.DelayedCallStopMode.Kill);
		}
	}
	/// <summary>
	/// The counter texts refresh on every call. The button state animates only when the locked
	/// result, tutorial mode or double state differs from the caches, or any cache is null. Each
	/// transition shrinks the elements over 0.1 s, swaps their content, then grows the visible ones
	/// back. SetUpdate(true) makes these tweens ignore Time.timeScale.
	/// </summary>
	public void SetDataWithEffects(int treasures,
	                               int maxTreasures,
	                               ScottGarland.BigInteger exchangeReward,
	                               int minimumTreasuresToExchange,
	                               bool tutorialMode,
	                               int chestsDoubleState)
	{
		// Treasures 3 and maximum 10 show as "3 / 10".
		numberOfChestsText.text 	= treasures + " / " + maxTreasures;
		openChestText.text			= MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.ChestsInstructions,
		                                                                                 				 new string[]{treasures.ToString(), maxTreasures.ToString()});

		// Example: the cache holds true (locked) and treasures now reach the minimum, so false !=
		// true and the transition runs. A repeat call with the same three inputs skips the
		// transition and only refreshes the texts.
		if(_enoughTreasuresToExchange != (treasures < minimumTreasuresToExchange) ||
		   !_enoughTreasuresToExchange.HasValue ||
		   _tutorialMode != tutorialMode ||
		   !_tutorialMode.HasValue ||
		   _chestsDoubleState != chestsDoubleState ||
		   !_chestsDoubleState.HasValue)
		{
			// Killing earlier fades stops an interrupted transition's completion callback from
			// later overwriting the state chosen here.
			DG.Tweening.DOTween.Kill("chestFades");
			
			// Locked branch: both buttons are disabled at once, and only the exchange button and
			// main chest icon grow back. The double button and the second icon stay at zero scale.
			if(treasures < minimumTreasuresToExchange)
			{
				exchangeButton.enabled = false;
				doubleButton.enabled = false;
				// The shrink of the exchange button carries the completion callback, so sprites,
				// texts and positions change while the elements are invisible.
				exchangeButton.transform.DOScale(new Vector3(0.0f, 0.0f, 1.0f), 0.1f).SetUpdate(true).SetId("chestFades")
					.OnComplete(() =>
					{
						exchangeButtonSprite.SetSprite("btnUnavailable");
						exchangeText.text 		= MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.AchCollectXChests, new string[]{minimumTreasuresToExchange.ToString()});
						descriptionText.text 	= MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.ExchangeInstructionsUnavailable);
						chestIconSprite.SetSprite("chestClosed");

						// Centred at x = 0 because no double button is shown beside it.
						exchangeButton.transform.localPosition = new Vector3(0.0f, exchangeButton.transform.localPosition.y, exchangeButton.transform.localPosition.z);
						chestIconSprite.transform.localPosition = new Vector3(0.0f, chestIconSprite.transform.localPosition.y, chestIconSprite.transform.localPosition.z);

						exchangeButton.transform.DOScale(new Vector3(1.0f, 1.0f, 1.0f), 0.1f).SetUpdate(true).SetId("chestFades");
						chestIconSprite.transform.DOScale(new Vector3(1.0f, 1.0f, 1.0f), 0.1f).SetUpdate(true).SetId("chestFades");
					});
				chestIconSprite.transform.DOScale(new Vector3(0.0f, 0.0f, 1.0f), 0.1f).SetUpdate(true).SetId("chestFades");
				doubleButton.transform.DOScale(new Vector3(0.0f, 0.0f, 1.0f), 0.1f).SetUpdate(true).SetId("chestFades");
				chestIconSprite2.transform.DOScale(new Vector3(0.0f, 0.0f, 1.0f), 0.1f).SetUpdate(true).SetId("chestFades");
			}
			else
			{
				// Buttons stay disabled for the whole transition and are re-enabled only in the
				// callback. This means a tap cannot land while they are scaling.
				exchangeButton.enabled = false;
				doubleButton.enabled = false;
				exchangeButton.transform.DOScale(new Vector3(0.0f, 0.0f, 1.0f), 0.1f).SetUpdate(true).SetId("chestFades")
					.OnComplete(() =>
					{
						// The exchange button is enabled unless the double state is 1. The double
						// button is enabled only outside tutorial mode with state 0.
						exchangeButton.enabled = !(chestsDoubleState == 1);
						doubleButton.enabled = (!tutorialMode && chestsDoubleState == 0);

						// State 0 gives "btn" and an open chest. State 1 gives the unavailable
						// sprite and a full chest. Any other positive state, for example 2, gives
						// an enabled "btn", a full chest and no double button.
						exchangeButtonSprite.SetSprite((chestsDoubleState == 1 ? "btnUnavailable" : "btn"));
						exchangeText.text 			= MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.Exchange);
						descriptionText.text 		= MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.GetXCoins,
						                                                                             				 new string[]{MainManager.Instance.WrapBigInteger(exchangeReward)});
						chestIconSprite.SetSprite((chestsDoubleState > 0 ? "chestFull" : "chestOpen"));

						// When the double button is shown, the exchange button and chest shift
						// 1.75 local units left to make room; otherwise they return to x = 0.
						exchangeButton.transform.localPosition = new Vector3((!tutorialMode && chestsDoubleState == 0 ? -1.75f : 0.0f), exchangeButton.transform.localPosition.y, exchangeButton.transform.localPosition.z);
						chestIconSprite.transform.localPosition = new Vector3((!tutorialMode && chestsDoubleState == 0 ? -1.75f : 0.0f), chestIconSprite.transform.localPosition.y, chestIconSprite.transform.localPosition.z);

						exchangeButton.transform.DOScale(new Vector3(1.0f, 1.0f, 1.0f), 0.1f).SetUpdate(true).SetId("chestFades");
						chestIconSprite.transform.DOScale(new Vector3(1.0f, 1.0f, 1.0f), 0.1f).SetUpdate(true).SetId("chestFades");

						// The double button and second icon grow back only under the same
						// condition that enables the double button.
						if(!tutorialMode && chestsDoubleState == 0)
						{
							doubleButton.transform.DOScale(new Vector3(1.0f, 1.0f, 1.0f), 0.1f).SetUpdate(true).SetId("chestFades");
							chestIconSprite2.transform.DOScale(new Vector3(1.0f, 1.0f, 1.0f), 0.1f).SetUpdate(true).SetId("chestFades");
						}
					});

				chestIconSprite.transform.DOScale(new Vector3(0.0f, 0.0f, 1.0f), 0.1f).SetUpdate(true).SetId("chestFades");
				doubleButton.transform.DOScale(new Vector3(0.0f, 0.0f, 1.0f), 0.1f).SetUpdate(true).SetId("chestFades");
				chestIconSprite2.transform.DOScale(new Vector3(0.0f, 0.0f, 1.0f), 0.1f).SetUpdate(true).SetId("chestFades");
			}
		}

		// Writing the caches after the branch makes the next call compare against this state.
		_enoughTreasuresToExchange 	= (treasures < minimumTreasuresToExchange);
		_tutorialMode 				= tutorialMode;
		_chestsDoubleState 			= chestsDoubleState;
	}
	/// <summary>
	/// Gives the same end state as SetDataWithEffects but sets localScale directly, without any
	/// cache comparison. It still updates the caches, so a later animated call with the same inputs
	/// does not replay the transition.
	/// </summary>
	public void SetData(int treasures,
	                    int maxTreasures,
	                    ScottGarland.BigInteger exchangeReward,
	                    int minimumTreasuresToExchange,
	                    bool tutorialMode,
	                    int chestsDoubleState)
	{
		numberOfChestsText.text = treasures + " / " + maxTreasures;
		openChestText.text 		= MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.ChestsInstructions,
		                                                                                 	 new string[]{treasures.ToString(), maxTreasures.ToString()});
		
		{
			// Kills pending fades so a half-finished animated transition cannot run its callback
			// and overwrite this immediate state.
			DG.Tweening.DOTween.Kill("chestFades");
			
			if(treasures < minimumTreasuresToExchange)
			{
				exchangeButton.enabled = false;
				doubleButton.enabled = false;

				exchangeButtonSprite.SetSprite("btnUnavailable");
				exchangeText.text 			= MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.AchCollectXChests, new string[]{minimumTreasuresToExchange.ToString()});
				descriptionText.text		= MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.ExchangeInstructionsUnavailable);
				chestIconSprite.SetSprite("chestClosed");

				exchangeButton.transform.localPosition 	 = new Vector3(0.0f, exchangeButton.transform.localPosition.y, exchangeButton.transform.localPosition.z);
				chestIconSprite.transform.localPosition  = new Vector3(0.0f, chestIconSprite.transform.localPosition.y, chestIconSprite.transform.localPosition.z);

				// Hidden elements use scale (0, 0, 1), keeping z at 1 as the animated path does.
				exchangeButton.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                chestIconSprite.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
				doubleButton.transform.localScale = new Vector3(0.0f, 0.0f, 1.0f);
				chestIconSprite2.transform.localScale = new Vector3(0.0f, 0.0f, 1.0f); 
			}
			else
			{
				// Same enable rules as the animated callback.
				exchangeButton.enabled = !(chestsDoubleState == 1);
				doubleButton.enabled = (!tutorialMode && chestsDoubleState == 0);
				
				exchangeButtonSprite.SetSprite((chestsDoubleState == 1 ? "btnUnavailable" : "btn"));
				exchangeText.text 			= MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.Exchange);
				descriptionText.text 		= MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.GetXCoins,
				                                                                             			 new string[]{MainManager.Instance.WrapBigInteger(exchangeReward)});
				chestIconSprite.SetSprite((chestsDoubleState > 0 ? "chestFull" : "chestOpen"));

				exchangeButton.transform.localPosition = new Vector3((!tutorialMode && chestsDoubleState == 0 ? -1.75f : 0.0f), exchangeButton.transform.localPosition.y, exchangeButton.transform.localPosition.z);
				chestIconSprite.transform.localPosition = new Vector3((!tutorialMode && chestsDoubleState == 0 ? -1.75f : 0.0f), chestIconSprite.transform.localPosition.y, chestIconSprite.transform.localPosition.z);

				exchangeButton.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                chestIconSprite.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

				// Unlike the animated path, this path explicitly zeroes the double button and
				// second icon when they are not shown. As a result it also works from any leftover
				// scale.
				if(!tutorialMode && chestsDoubleState == 0)
				{
					doubleButton.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
					chestIconSprite2.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
				}
				else
				{
					doubleButton.transform.localScale = new Vector3(0.0f, 0.0f, 1.0f);
					chestIconSprite2.transform.localScale = new Vector3(0.0f, 0.0f, 1.0f); 
				}
			}
		}
		
		_enoughTreasuresToExchange 	= (treasures < minimumTreasuresToExchange);
		_tutorialMode 				= tutorialMode;
		_chestsDoubleState 			= chestsDoubleState;
	}
	/// <summary>
	/// Passes an already formatted string straight to the coin pad.
	/// </summary>
	public void SetCoinsData(string coinsString)
	{
		_coinsPad.SetText(coinsString);
	}
	/// <summary>
	/// The flight runs from the chest icon's world position to the coin pad sprite's position, with
	/// 5 subtracted from z.
	/// </summary>
	public void CollectChestReward(ScottGarland.BigInteger coinsToAdd, ScottGarland.BigInteger totalCoins, System.DateTime currencyUpdateDate, System.Action onComplete = null)
	{
		Vector3 from = chestIconSprite.transform.position;
		Vector3 to = (_coinsPad.GetSpritePosition() - (Vector3.forward * 5.0f));
		
		// When the panel is inactive or disabled, the animation is skipped and the currency update
		// is dispatched at once. In that path onComplete is never invoked.
		if(this.isActiveAndEnabled)
		{
			// Three pooled objects are chained: the sprite is parented to the particles and the
			// text to the sprite, so moving the particles along the arc carries the coin and its
			// label.
			var dynamicParticles = MainManager.Instance.Pool.GetNextDynamicParticles(DynamicPool.ParticlesTypes.Currency);
			var dynamicSprite = MainManager.Instance.Pool.GetNextDynamicSprite();
			var dynamicText = MainManager.Instance.Pool.GetNextDynamicText();
			
			dynamicParticles.transform.parent = _background.transform;
			// The particles start at the chest's x and y but already at the target's z, so the arc
			// keeps one depth.
			dynamicParticles.transform.position = new Vector3(from.x, from.y, to.z);
			
			dynamicSprite.SetSprite(MainManager.Instance.UIAtlas, "coin");
			dynamicSprite.transform.parent = dynamicParticles.transform;
			dynamicSprite.transform.localPosition = (Vector3.forward * 0.1f);
			
			dynamicText.transform.parent = dynamicSprite.transform;
			// Places the label just past the coin sprite's right extent, slightly lower and 0.1
			// deeper, anchored middle-left so longer amounts grow rightwards.
			dynamicText.transform.localPosition = new Vector3(dynamicSprite.GetBounds().extents.x, -0.05f, 0.1f);
			dynamicText.TextMeshComponent.color = new Color(0.9725f, 0.8862f, 0.2666f);
			dynamicText.TextMeshComponent.anchor = TextAnchor.MiddleLeft;
			dynamicText.TextMeshComponent.text = MainManager.Instance.WrapBigInteger(coinsToAdd);

			var sequence = MainManager.Instance.Pool.GetArcSequence(dynamicParticles,
			                                                        to, false);
			// This id lets OnDisable complete an in-flight coin.
			sequence.SetId("chestCoinsCollect");
			sequence.OnComplete(() =>
			                    {
				// Each pooled object goes back to the pool only after landing. This must happen
				// here, since these objects are not released anywhere else.
				MainManager.Instance.Pool.FinishUsingParticles(dynamicParticles);
				MainManager.Instance.Pool.FinishUsingSprite(dynamicSprite);
				MainManager.Instance.Pool.FinishUsingText(dynamicText);
				
				// The total is dispatched after landing, so the pad's amount changes as the coin
				// arrives rather than when it leaves.
				DispatchOnNeedToUpdateCurrency(Constants.Gameplay.CurrencyTypes.Coins, totalCoins, currencyUpdateDate);
				
				if(onComplete != null)
				{
					onComplete();
				}
			});
			
			MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.CoinCollect);
		}
		else
		{
			DispatchOnNeedToUpdateCurrency(Constants.Gameplay.CurrencyTypes.Coins, totalCoins, currencyUpdateDate);
		}
	}
	/// <summary>
	/// Builds the watch-offer line and the active-timer line and sets the horse animator speed.
	/// horseSpeedUpIndex indexes HorseAccelerationDurations. Below the treasure maximum, an index
	/// of 0 or less offers duration[0], an index within the list offers the "again" text with
	/// duration[index], and a larger index hides the button.
	/// </summary>
	public void SetSpeedUpData(bool horseSpeedUpIsActive, System.DateTime horseSpeedUpExpireDate, int horseSpeedUpIndex, int treasures, int maxTreasures)
	{
		{
			string watchButtonString = null;

			if(treasures < maxTreasures)
			{
				if(horseSpeedUpIndex <= 0)
				{
					_watchButton.gameObject.SetActive(true);

					// The duration is wrapped in the same markup prefix and suffix used for every
					// highlighted value in this method.
					watchButtonString = MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.WatchVideoAndSpeedUpHorse,
					                                                                               new string[]{"^CF8E244FF" + MainManager.Instance.DynamicBalanceData.HorseAccelerationDurations[0].ToString() + "^CFFFFFFFF"});
					_watchButtonText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.Watch);
				}
				else if(horseSpeedUpIndex < MainManager.Instance.DynamicBalanceData.HorseAccelerationDurations.Count)
				{
					_watchButton.gameObject.SetActive(true);

					watchButtonString = MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.WatchVideoAndSpeedUpHorseAgain,
					                                                                               new string[]{"^CF8E244FF" + MainManager.Instance.DynamicBalanceData.HorseAccelerationDurations[horseSpeedUpIndex].ToString() + "^CFFFFFFFF"});
					_watchButtonText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.WatchAgain);
				}
				else
				{
					_watchButton.gameObject.SetActive(false);
				}
			}
			else
			{
				// At or above the maximum, the watch button is always hidden. A max-treasures
				// message appears only while speed-ups remain in the list.
				if(horseSpeedUpIndex < MainManager.Instance.DynamicBalanceData.HorseAccelerationDurations.Count)
				{
					watchButtonString = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.HorseSpeedUpMaxTreasures);
				}

				_watchButton.gameObject.SetActive(false);
			}

			string horseSpeedUpActiveString = null;

			if(horseSpeedUpIsActive)
			{
				// Subtracting UtcNow means the expire date is expected in UTC. Only the Hours
				// component is shown, so 1 day 2 h 3 min 4 s prints "02:03:04".
				var timeLeft = horseSpeedUpExpireDate.Subtract(System.DateTime.UtcNow);

				// The timer wording depends on whether more speed-ups remain in the duration list.
				if(horseSpeedUpIndex < MainManager.Instance.DynamicBalanceData.HorseAccelerationDurations.Count)
				{
					horseSpeedUpActiveString = MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.HorseSpeedUpTimeLeft,
					                                                                                      new string[]{"^CF8E244FF" + timeLeft.Hours.ToString("00") + ":" + timeLeft.Minutes.ToString("00") + ":" + timeLeft.Seconds.ToString("00") + "^CFFFFFFFF"});
				}
				else
				{
					horseSpeedUpActiveString = MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.HorseSpeedUpMaxTimeLeft,
					                                                                                      new string[]{"^CF8E244FF" + timeLeft.Hours.ToString("00") + ":" + timeLeft.Minutes.ToString("00") + ":" + timeLeft.Seconds.ToString("00") + "^CFFFFFFFF"});
				}
			}
			
			// The horse stops at full treasures, runs at 4x during a speed-up and at 1x otherwise.
			// The approximate comparison means the speed is written only when it actually changes.
			if(treasures >= maxTreasures)
			{
				if(_horseAnimator.speed.CompareFloatApprox(0.0f) != 0)
				{
					_horseAnimator.speed = 0.0f;
				}
			}
			else if(horseSpeedUpIsActive)
			{
				if(_horseAnimator.speed.CompareFloatApprox(4.0f) != 0)
				{
					_horseAnimator.speed = 4.0f;
				}
			}
			else
			{
				if(_horseAnimator.speed.CompareFloatApprox(1.0f) != 0)
				{
					_horseAnimator.speed = 1.0f;
				}
			}

			// Both lines are always joined by a newline, even when empty. An active timer with no
			// offer therefore still sits on the second line.
			_speedUpTimerText.text = (watchButtonString == null ? string.Empty : ("^CFFFFFFFF" + watchButtonString)) + "\n" +
				(horseSpeedUpActiveString == null ? string.Empty : ("^CFFFFFFFF" + horseSpeedUpActiveString));
		}
	}
	public void SetVideoAdsAvailable(bool videoAdsAvailable)
	{
		// Only _doubleButtonVideoBlocker is null-checked, but both blockers are toggled together.
		// They are shown when video ads are unavailable.
		if(_doubleButtonVideoBlocker != null)
		{
			_doubleButtonVideoBlocker.gameObject.SetActive(!videoAdsAvailable);
			_watchButtonVideoBlocker.gameObject.SetActive(!videoAdsAvailable);
		}
	}
	/// <summary>
	/// Returns the sprite's bounds, not the bounds of the tk2dUIItem collider.
	/// </summary>
	public Bounds GetChestExchangeButtonBounds()
	{
		return exchangeButtonSprite.GetBounds();
	}
}
