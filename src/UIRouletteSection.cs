/*
 * Drives the roulette popup: it lays out the wheel, currency pads and presenter sprite against the
 * camera rectangle, shows the reward slots, and runs the watch-video-then-spin flow. Init lays
 * things out and wires the buttons, PostInit sets the slot icons and the starting wheel angle, and
 * SetDataOnEnable refreshes labels and button visibility whenever the popup is shown. The video
 * flags move in order: PrepareToWatchVideo, then VideoWatchedSuccessfully or ResetAfterVideo, then
 * Spin. Spin animates the wheel, blocks SetCurrentReward while the wheel turns, and raises
 * OnSpinFinished when it stops.
 */
#region Using Directives

using System;
using DG.Tweening;
using ScottGarland;
using UnityEngine;

#endregion

public class UIRouletteSection : MonoBehaviour {
	[SerializeField] private tk2dUIItem _closeButton = null;
	[SerializeField] private tk2dSprite _closeButtonSprite = null;

	[SerializeField] private BoxCollider _tapBlocker = null;
	
	[SerializeField] private tk2dTiledSprite _background = null;
	
	[SerializeField] private Transform _wheelContainer = null;

	[SerializeField] private tk2dUIItem _watchVideoButton = null;
	[SerializeField] private tk2dSprite _watchVideoButtonSprite = null;
	[SerializeField] private tk2dTextMesh _watchVideoButtonText = null;
	[SerializeField] private Transform _watchCancelButtonContainer = null;
	[SerializeField] private tk2dUIItem _watchCancelButton = null;
	[SerializeField] private tk2dUIItem _spinButton = null;

	[SerializeField] private tk2dSprite _wheelSprite = null;
	[SerializeField] private tk2dSprite _wheelTipSprite = null;
	[SerializeField] private tk2dSprite[] _rewardSprites = null;
	[SerializeField] private ScrollWithText _titleScroll = null;

	[SerializeField] private tk2dSprite _ladySprite = null;
	[SerializeField] private Transform _questionTextContainer = null;
	[SerializeField] private tk2dTextMesh _questionText = null;
	[SerializeField] private tk2dTextMesh[] _rewardTexts = null;
	[SerializeField] private tk2dSprite _highlightFlare = null;
	[SerializeField] private tk2dSprite _ladySpeechSprite = null;
	[SerializeField] private tk2dTextMesh _ladySpeechText = null;
	[SerializeField] private tk2dSprite _ladyOrbSprite = null;
	[SerializeField] private tk2dTextMesh _ladyOrbMultiplierText = null;
	[SerializeField] private EllipsoidParticleEmitter _ladyOrbParticlesEmitter = null;
	[SerializeField] private ParticleAnimator _ladyOrbParticlesAnimator = null;

	[SerializeField] private UICurrencyPad _coinsPad = null;
	[SerializeField] private UICurrencyPad _diamondsPad = null;

	[SerializeField] private Transform _watchVideoButtonVideoBlocker = null;

    /// <summary>
    /// The first tween is the long speed-based spin and the second settles the wheel onto a slot;
    /// OnDisable completes whichever one is set.
    /// </summary>
    private Tweener _spinTweener = null, _spinTweener2 = null;

	/// <summary>
	/// Set for the whole spin so the reward display cannot change under the spinning wheel; the
	/// settle tween's completion clears it.
	/// </summary>
	private bool _rewardSetBlocked = false;

	/// <summary>
	/// Set by VideoWatchedSuccessfully and cleared when a spin finishes; SetDataOnEnable and
	/// SetCurrentReward read it to choose between the spin button and the watch-video controls.
	/// </summary>
	private bool _videoWatched = false;

	/// <summary>
	/// Kept inverted so IsInInitialState reads true by default; it is true only between
	/// PrepareToWatchVideo and ResetAfterVideo (Init also clears it).
	/// </summary>
	private bool _isNotInInitialState = false;

    #region Events
    public event Action OnWatchVideo;
	/// <summary>
	/// Each Dispatch helper checks for subscribers first, so raising an event with no listeners
	/// does nothing.
	/// </summary>
	void DispatchOnWatchVideo () { if ( OnWatchVideo != null ) OnWatchVideo(); }

	/// <summary>
	/// Carries the reward type that was passed to Spin, raised only after the settle tween
	/// completes.
	/// </summary>
	public event Action<int> OnSpinFinished;
	void DispatchOnSpinFinished ( int newRewardType ) { if ( OnSpinFinished != null ) OnSpinFinished( newRewardType ); }

	public event Action OnSpinStarted;
	void DispatchOnSpinStarted () { if ( OnSpinStarted != null ) OnSpinStarted(); }
    #endregion

	public tk2dUIItem CloseButton { get { return _closeButton; } }
	public tk2dUIItem WatchCancelButton { get { return _watchCancelButton; } }
	public UICurrencyPad CoinsPad { get { return _coinsPad; } }
	public UICurrencyPad DiamondsPad { get { return _diamondsPad; } }

	/// <summary>
	/// Places every element from MainManager's GlobalCameraRect, so it must run after that
	/// rectangle is known and before PostInit or SetDataOnEnable.
	/// </summary>
	public void Init () {
		transform.position = new Vector3( 0f, 0f, transform.position.z );

		// Sizes the collider to the whole camera rectangle so taps cannot reach anything behind
		// the popup.
		_tapBlocker.size = new Vector3( MainManager.Instance.GlobalCameraRect.size.x, MainManager.Instance.GlobalCameraRect.size.y, _tapBlocker.size.z );
		
		// The tiled background's dimensions are the camera size times 100, rounded up; for
		// example, a 6.4 by 11.36 rect gives 640 by 1136.
		_background.dimensions = new Vector2( Mathf.CeilToInt( MainManager.Instance.GlobalCameraRect.size.x * 100f ), Mathf.CeilToInt( MainManager.Instance.GlobalCameraRect.size.y * 100f ) );

		// Pins the close button to the top-right corner, inset by half its sprite size plus the UI
		// screen offset.
		_closeButton.transform.position = new Vector3( MainManager.Instance.GlobalCameraRect.xMax - _closeButtonSprite.GetBounds().extents.x - Constants.UI.UIScreenOffset, MainManager.Instance.GlobalCameraRect.yMax - _closeButtonSprite.GetBounds().extents.y - Constants.UI.UIScreenOffset, _closeButton.transform.position.z );

		// On iPhone X the wheel is placed from the top edge minus the notch offset and half the
		// title scroll height, not from the close button's height.
		if ( MainManager.Instance.isIPhoneX ) {
			_wheelContainer.transform.localPosition = new Vector3( 0f, MainManager.Instance.GlobalCameraRect.yMax - MainManager.Instance.IPhoneXVerticalOffset - Constants.UI.UIScreenOffset - _titleScroll.transform.localPosition.y - _titleScroll.GetMainScrollHeight() * 0.5f, _wheelContainer.transform.localPosition.z );


		} else {
			_wheelContainer.transform.localPosition = new Vector3( 0f, _closeButton.transform.localPosition.y - _titleScroll.transform.localPosition.y, _wheelContainer.transform.localPosition.z );
		}

		_titleScroll.SetText( MainManager.Instance.GlobalLocalization.GetEntry( LocalizationManager.Entries.MagicSpin ) );

		_coinsPad.transform.position = new Vector3( MainManager.Instance.GlobalCameraRect.xMin + _coinsPad.GetBounds().extents.x + Constants.UI.UIScreenOffset, _titleScroll.transform.position.y, _coinsPad.transform.position.z );
        // The diamonds pad sits directly below the coins pad, the two separated by their
        // half-heights plus the screen offset.
        _diamondsPad.transform.position = new Vector3( _coinsPad.transform.position.x, _coinsPad.transform.position.y - _coinsPad.GetBounds().extents.y - _diamondsPad.GetBounds().extents.y - Constants.UI.UIScreenOffset, _diamondsPad.transform.position.z);

		_coinsPad.gameObject.SetActive( false );
		_diamondsPad.gameObject.SetActive( false );

		// The speech bubble's x is derived from the presenter's resting position but never exceeds
		// 1.15.
		_ladySpeechSprite.transform.position = new Vector3( Mathf.Min( MainManager.Instance.GlobalCameraRect.xMax - _ladySprite.GetBounds().extents.x * 0.66f - _ladySprite.GetBounds().extents.x + _ladySpeechSprite.GetBounds().size.x * 0.15f, 1.15f ), _ladySpeechSprite.transform.position.y, _ladySpeechSprite.transform.position.z );

		// The buttons only raise events; the owner of this section reacts to them and later calls
		// Spin or the video methods.
		_spinButton.OnClick += DispatchOnSpinStarted;

		_watchVideoButton.OnClick += DispatchOnWatchVideo;

		_spinTweener = null;
		_spinTweener2 = null;

		_videoWatched = false;

		_isNotInInitialState = false;
	}

	/// <summary>
	/// Each slot i shows the sprite of reward entry i, so both arrays must be at least as long as
	/// _rewardTexts.
	/// </summary>
	public void PostInit ( int currentRewardType, BigInteger miniCoinsRerward ) {
		for ( int i = 0; i < _rewardTexts.Length; i++ ) {
			_rewardSprites[i].SetSprite( MainManager.Instance.DynamicBalanceData.ReturnRouletteRewards[i].SpriteID );
		}

		// A slot sits at (type - 1) * 45 - 90 degrees, eight slots of 45 degrees; type 1 gives -90
		// and type 3 gives 0.
		_wheelSprite.transform.localRotation = Quaternion.AngleAxis( ( currentRewardType - 1 ) * 45 - 90, Vector3.forward );

        // Reward type 0 means no active reward, so the watch-to-spin presentation is shown.
        SetCurrentReward( 0, DateTime.UtcNow );
	}

	/// <summary>
	/// Rebuilds the slot labels each time the popup opens, because the coin rewards scale with the
	/// current miniCoinsRerward.
	/// </summary>
	public void SetDataOnEnable ( BigInteger miniCoinsRerward ) {
		for ( int i = 0; i < _rewardTexts.Length; i++ ) {
			switch ( MainManager.Instance.DynamicBalanceData.ReturnRouletteRewards[i].Type ) {
				case Constants.Gameplay.RouletteRewardTypes.Multiplier:
					var multiplayerReward = (RouletteRewardMultiplierData)MainManager.Instance.DynamicBalanceData.ReturnRouletteRewards[i];
					_rewardTexts[i].text = "x" + multiplayerReward.Multiplier;
					_rewardTexts[i].color = Color.white;
				break;
				case Constants.Gameplay.RouletteRewardTypes.Currency:
					var currencyReward = (RouletteRewardCurrencyData)MainManager.Instance.DynamicBalanceData.ReturnRouletteRewards[i];

					switch ( currencyReward.CurrencyType ) {
						case Constants.Gameplay.CurrencyTypes.Coins:
							// A coin slot shows its amount multiplied by miniCoinsRerward, so an
							// amount of 5 with 200 mini coins reads as the wrapped form of 1000;
							// diamond slots show the raw amount.
							_rewardTexts[i].text = MainManager.Instance.WrapBigInteger( currencyReward.CurrencyAmount * miniCoinsRerward );
							_rewardTexts[i].color = new Color( 0.97f, 0.88f, 0.26f );
						break;
						case Constants.Gameplay.CurrencyTypes.Diamonds:
							_rewardTexts[i].text = MainManager.Instance.WrapBigInteger( currencyReward.CurrencyAmount );
							_rewardTexts[i].color = Color.white;
						break;
						default:
							throw new Exception( "no other currencies are implemented here" );
					}
				break;
			}
		}

		// Before a video is watched the question and video buttons are shown; afterwards only the
		// spin button is.
		_questionText.gameObject.SetActive( !_videoWatched );
		
		_watchVideoButton.gameObject.SetActive( !_videoWatched );
		_watchCancelButton.gameObject.SetActive( !_videoWatched );
		
		_spinButton.gameObject.SetActive( _videoWatched );

		// Places the presenter just off the right edge, then slides her in over 0.25 s; the true
		// flag lets the tween run independent of the time scale.
		_ladySprite.transform.localPosition = new Vector3( MainManager.Instance.GlobalCameraRect.xMax + _ladySprite.GetBounds().extents.x, MainManager.Instance.GlobalCameraRect.yMin + _ladySprite.GetBounds().extents.y * 0.66f, _ladySprite.transform.localPosition.z);

		_ladySprite.transform.DOLocalMoveX( MainManager.Instance.GlobalCameraRect.xMax - _ladySprite.GetBounds().extents.x * 0.66f, 0.25f, false ).SetUpdate( UpdateType.Normal, true );
    }

    /// <summary>
    /// The cleanup waits a frame through FrameDelayedCall, keyed with this instance's hash so each
    /// section keeps its own entry. Completing the spin tween runs its OnComplete, which builds the
    /// settle tween with zero duration because the component is no longer active.
    /// </summary>
    void OnDisable () {
		if ( MainManager.Instance != null ) {
			MainManager.Instance.FrameDelayedCall( "roulette" + GetHashCode(), () => {
				if ( _spinTweener != null ) {
					_spinTweener.Complete();
				}
				else if ( _spinTweener2 != null ) {
					_spinTweener2.Complete();
				}

				if ( _ladySprite != null ) {
					_ladySprite.transform.DOComplete();
				}
			}, MainManager.DelayedCallStopMode.Kill );
		}
	}

	/// <summary>
	/// Ignored while a spin is running. rewardType is one-based, so entry rewardType - 1 is read,
	/// and only a Multiplier entry counts as an active reward; any other type takes the same path
	/// as 0.
	/// </summary>
	public void SetCurrentReward ( int rewardType, DateTime expireDate ) {
		if ( _rewardSetBlocked ) return;

		RouletteRewardMultiplierData rouletteMultiplierData = null;

		if ( rewardType > 0 && MainManager.Instance.DynamicBalanceData.ReturnRouletteRewards[rewardType - 1].Type == Constants.Gameplay.RouletteRewardTypes.Multiplier ) {
			rouletteMultiplierData = (RouletteRewardMultiplierData)MainManager.Instance.DynamicBalanceData.ReturnRouletteRewards[rewardType - 1];
		}

		if ( rouletteMultiplierData != null ) {
			_questionText.text = MainManager.Instance.GlobalLocalization.GetEntry( LocalizationManager.Entries.WatchShortVideoToRespin );
			_watchVideoButtonText.text = MainManager.Instance.GlobalLocalization.GetEntry( LocalizationManager.Entries.WatchAgain );

			// The flare is reparented under the rewarded slot only when it first becomes active,
			// so later calls just leave it spinning in place.
			if ( !_highlightFlare.gameObject.activeSelf ) {
				_highlightFlare.gameObject.SetActive( true );
				_highlightFlare.transform.parent = _rewardSprites[rewardType - 1].transform;
				_highlightFlare.transform.localPosition = Vector3.forward * 0.05f;
			}

			// The remaining time is shown as its Hours, Minutes and Seconds components, two digits
			// each; 1 h 5 min 9 s reads "01:05:09".
			TimeSpan expireTime = expireDate.Subtract( DateTime.UtcNow );
			_ladySpeechText.text = MainManager.Instance.GlobalLocalization.GetEntryWithParams( LocalizationManager.Entries.RouletteLadyTextRewardActive, new string[] { rouletteMultiplierData.Multiplier.ToString(), expireTime.Hours.ToString( "00" ) + ":" + expireTime.Minutes.ToString( "00" ) + ":" + expireTime.Seconds.ToString( "00" ) } );

			// The orb colour is set up only when emission starts, so repeat calls with the same
			// reward skip it. Only multiplier IDs 1 to 3 have a colour, and any other ID throws.
			if ( !_ladyOrbParticlesEmitter.emit ) {
				Color orbColor;

				switch ( rouletteMultiplierData.ID ) {
					case 1:
						ColorUtility.TryParseHtmlString( "#BBEE00FF", out orbColor );
					break;
					case 2:
						ColorUtility.TryParseHtmlString( "#00CCFFFF", out orbColor );
					break;
					case 3:
						ColorUtility.TryParseHtmlString( "#FF5555FF", out orbColor );
					break;
					default:
						throw new Exception( "wrong reward type for particles" );
				}

				_ladyOrbSprite.color = orbColor;

				// The five particle colour keys share the orb colour with alpha 0, 0.5, 1, 0.5, 0,
				// so particles fade in and then out.
				_ladyOrbParticlesAnimator.colorAnimation = new Color[] { new Color( orbColor.r, orbColor.g, orbColor.b, 0f ), new Color( orbColor.r, orbColor.g, orbColor.b, 0.5f ), new Color( orbColor.r, orbColor.g, orbColor.b, 1f ), new Color( orbColor.r, orbColor.g, orbColor.b, 0.5f ), new Color( orbColor.r, orbColor.g, orbColor.b, 0f ) };

				_ladyOrbParticlesEmitter.emit = true;
			}

			if ( !_ladyOrbMultiplierText.gameObject.activeSelf ) {
				_ladyOrbMultiplierText.gameObject.SetActive( true );
				_ladyOrbMultiplierText.text = "x" + rouletteMultiplierData.Multiplier;
			}

			_watchCancelButtonContainer.gameObject.SetActive( true );

			_watchVideoButtonSprite.SetSprite( "btn" );

			// With an active multiplier the video button moves left to x = -2 to make room for the
			// cancel button container; the else branch puts it back at 0.
			_watchVideoButton.transform.localPosition = new Vector3( -2f, _watchVideoButton.transform.localPosition.y, _watchVideoButton.transform.localPosition.z );
		}
		else {
			_questionText.text = MainManager.Instance.GlobalLocalization.GetEntry( LocalizationManager.Entries.WatchShortVideoToSpin );
			_watchVideoButtonText.text = MainManager.Instance.GlobalLocalization.GetEntry( LocalizationManager.Entries.Watch );

			if ( _highlightFlare.gameObject.activeSelf ) {
				_highlightFlare.gameObject.SetActive( false );
			}

			_ladySpeechText.text = MainManager.Instance.GlobalLocalization.GetEntry( LocalizationManager.Entries.RouletteLadyTextRewardInactive );

			if ( _ladyOrbParticlesEmitter.emit ) {
				_ladyOrbSprite.color = Color.white;

				_ladyOrbParticlesEmitter.emit = false;
			}

			if ( _ladyOrbMultiplierText.gameObject.activeSelf ) {
				_ladyOrbMultiplierText.gameObject.SetActive( false );
			}

			_watchCancelButtonContainer.gameObject.SetActive( false );

			_watchVideoButtonSprite.SetSprite( "btnRed" );

			_watchVideoButton.transform.localPosition = new Vector3( 0f, _watchVideoButton.transform.localPosition.y, _watchVideoButton.transform.localPosition.z );
		}

		// The pointer tip appears once there is something to spin for or a multiplier is already
		// held.
		_wheelTipSprite.gameObject.SetActive( _videoWatched || rouletteMultiplierData != null );

		// The question is hidden once the held multiplier reaches MaxRouletteRewardMultiplier,
		// since there is nothing higher to respin for.
		_questionTextContainer.gameObject.SetActive( rouletteMultiplierData == null || rouletteMultiplierData.Multiplier < MainManager.Instance.DynamicBalanceData.MaxRouletteRewardMultiplier );
	}

	/// <summary>
	/// Hides every button, including close, while the video plays; ResetAfterVideo restores the
	/// same four objects if the video does not pay out.
	/// </summary>
	public void PrepareToWatchVideo() {
		_isNotInInitialState = true; 
		_questionText.gameObject.SetActive(false);
		_watchVideoButton.gameObject.SetActive(false);
		_watchCancelButton.gameObject.SetActive(false);
		_closeButton.gameObject.SetActive(false);
    }

	public void ResetAfterVideo() {
		_isNotInInitialState = false; 
		_questionText.gameObject.SetActive(true);
		_watchVideoButton.gameObject.SetActive(true);
		_watchCancelButton.gameObject.SetActive(true);
		_closeButton.gameObject.SetActive(true);
    }

	/// <summary>
	/// Shows the spin button and brings back the close button that PrepareToWatchVideo hid.
	/// </summary>
	public void VideoWatchedSuccessfully() {
		_videoWatched = true;

		_wheelTipSprite.gameObject.SetActive( true );
		_spinButton.gameObject.SetActive( true );

		_closeButton.gameObject.SetActive( true );
	}

	/// <summary>
	/// The target is the slot angle, plus a random integer offset from -20 up to 19, minus 360.
	/// Since each loop pass subtracts 0.3 to 0.9 from 1, the loop runs two to four times, giving
	/// three to five extra turns in all. For type 3 with offset 10 and two passes the target is 0 +
	/// 10 - 360 - 720 = -1070.
	/// </summary>
	public void Spin( int newRewardType ) {
		_rewardSetBlocked = true;

		_spinButton.gameObject.SetActive( false );

		_closeButton.gameObject.SetActive( false );

		float targetAngle = ( newRewardType - 1 ) * 45 - 90;

		var targetSprite = _rewardSprites[newRewardType - 1];

		// The offset stays below half a slot (22.5 degrees), so the later rounding to a multiple
		// of 45 lands back on the chosen slot.
		targetAngle += UnityEngine.Random.Range( -20, 20 ) - 360;

			float angleTranslate = 1;

			while ( angleTranslate > 0 ) {
				angleTranslate -= UnityEngine.Random.Range( 0.3f, 0.9f );

				targetAngle -= 360f;
			}

		MainManager.Instance.GlobalSound.PlaySoundLoop( SoundManager.Sounds.RouletteSpin, false );

		// Speed-based at 320 degrees per second with OutQuad easing, so longer targets take
		// longer; FastBeyond360 keeps the full turns instead of taking the shortest path.
		_spinTweener = _wheelSprite.transform.DORotate( Vector3.forward * targetAngle, 320f, RotateMode.FastBeyond360 ).SetSpeedBased( true ).SetEase( Ease.OutQuad );
		_spinTweener.OnUpdate( () => {
			// Loop volume is 1 - 1.25 times progress, clamped, so the sound is silent by 80% of
			// the spin.
			MainManager.Instance.GlobalSound.ChangePlayingSoundLoopVolume( SoundManager.Sounds.RouletteSpin, Mathf.Clamp( 1f - _spinTweener.ElapsedPercentage( true ) * 1.25f, 0f, 1f ) );
		} );

		_spinTweener.OnComplete( () => {
	
			// Settles onto the nearest 45-degree multiple: -1070 / 45 rounds to -24, and -24 * 45
			// % 360 gives 0, the slot for type 3. The settle lasts 0.5 s with a bounce, or no time
			// if the component is inactive.
			_spinTweener2 = _wheelSprite.transform.DORotate( Vector3.forward * ( Mathf.RoundToInt( targetAngle / 45f ) * 45f % 360f ), isActiveAndEnabled ? 0.5f : 0f, RotateMode.Fast ).SetEase( Ease.OutBounce );
			_spinTweener2.OnUpdate( () => {
				MainManager.Instance.GlobalSound.ChangePlayingSoundLoopVolume( SoundManager.Sounds.RouletteSpin, 1f - _spinTweener2.ElapsedPercentage( true ) );
			} );
			_spinTweener2.OnComplete( () => {
				// The spin consumes the watched video, so another spin needs a new video, and
				// reward updates are unblocked before listeners hear the result.
				_videoWatched = false;
				_rewardSetBlocked = false;

				MainManager.Instance.GlobalSound.StopSoundLoop( SoundManager.Sounds.RouletteSpin );
                DispatchOnSpinFinished(newRewardType);
            } );
		} );
    }

	public void SetCoinsData ( string coinsString ) {
		_coinsPad.SetText( coinsString );
	}

	/// <summary>
	/// In tutorial mode the pad is placed 2 units closer to the camera than overrideParent, which
	/// must then be supplied; otherwise its local z goes back to -2.
	/// </summary>
	public void SetCoinsTutorialMode ( bool tutorialMode, Transform overrideParent = null ) {
		if ( tutorialMode ) {
			_coinsPad.transform.position = new Vector3( _coinsPad.transform.position.x, _coinsPad.transform.position.y, overrideParent.transform.position.z - 2f );
		}
		else {
			_coinsPad.transform.localPosition = new Vector3(_coinsPad.transform.localPosition.x, _coinsPad.transform.localPosition.y, -2f);
		}
	}

	public void SetDiamondsData ( string diamondsString ) {
		_diamondsPad.SetText( diamondsString );
	}

	/// <summary>
	/// The blocker covers the video button while no ad is available; a section without a blocker
	/// ignores the call.
	/// </summary>
	public void SetVideoAdsAvailable ( bool videoAdsAvailable ) {
		if ( _watchVideoButtonVideoBlocker != null ) {
			_watchVideoButtonVideoBlocker.gameObject.SetActive( !videoAdsAvailable );
		}
	}

	public void SetDiamondsTutorialMode ( bool tutorialMode, Transform overrideParent = null ) {
		if ( tutorialMode ) {
			_diamondsPad.transform.position = new Vector3( _diamondsPad.transform.position.x, _diamondsPad.transform.position.y, overrideParent.transform.position.z - 2f );
		}
		else {
			_diamondsPad.transform.localPosition = new Vector3(_diamondsPad.transform.localPosition.x, _diamondsPad.transform.localPosition.y, -2f);
		}
	}

    /// <summary>
    /// Overwrites the presenter's y every frame to bob her 0.2 units around her resting height,
    /// leaving x to the slide-in tween.
    /// </summary>
    void Update () {
		_ladySprite.transform.localPosition = new Vector3( _ladySprite.transform.localPosition.x, MainManager.Instance.GlobalCameraRect.yMin + _ladySprite.GetBounds().extents.y * 0.66f + Mathf.Sin(Time.timeSinceLevelLoad) * 0.2f, _ladySprite.transform.localPosition.z );

		// Turns the flare at 60 degrees per second, clockwise seen from the camera.
		if ( _highlightFlare.isActiveAndEnabled ) {
			_highlightFlare.transform.Rotate( Vector3.forward, -60f * Time.smoothDeltaTime );
		}
	}

	/// <summary>
	/// Runs after the wheel tweens each frame and resets every reward icon's world rotation, so the
	/// icons stay upright while the wheel turns.
	/// </summary>
	void LateUpdate () {
		foreach ( tk2dSprite sprite in _rewardSprites ) {
			sprite.transform.rotation = Quaternion.AngleAxis( 0f, Vector3.forward );
		}
	}

	public bool IsInInitialState() { 
		return !_isNotInInitialState;
    }
}
