/*
 * Drives a full-screen rating panel. Init fits the panel to the camera rect, builds two lookups
 * over the serialized stat items and subscribes to each item's OnSendStar. Update raycasts touches
 * against item colliders and raises OnStatItemTouched. Stars sent by items arc to the rating text,
 * and a newly earned star flies into its slot, lights it and sends a diamond reward to the
 * diamonds pad, which raises OnNeedToUpdateCurrency. Every tween carries a string id, so OnDisable
 * can force-complete them. Init must run before a touch reaches Update, because the collider
 * lookup is created there.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ScottGarland;
using DG.Tweening;

using Constants;
using static Constants.Gameplay;

public class UIRatingSection : MonoBehaviour {

	#region Events

	public event Action<StatItem> OnStatItemTouched;

	/// <summary>
	/// Checks for subscribers first, so raising with no listeners does nothing; the currency
	/// dispatcher below works the same way.
	/// </summary>
	void DispatchOnStatItemTouched(StatItem target) {
		if (OnStatItemTouched != null) {
			OnStatItemTouched(target);
		}
	}

	public event Action<CurrencyTypes, BigInteger, DateTime> OnNeedToUpdateCurrency;

	/// <summary>
	/// The diamond-collect path passes null for the amount, so listeners must accept a null amount
	/// and take the time as when collection began.
	/// </summary>
	void DispatchOnNeedToUpdateCurrency(CurrencyTypes type, BigInteger currentCurrencyAmount, DateTime currencyUpdateDate) {
		if (OnNeedToUpdateCurrency != null) {
			OnNeedToUpdateCurrency(type, currentCurrencyAmount, currencyUpdateDate);
		}
	}

	#endregion
	//=========================================================

	#region Inspector fields

	[SerializeField]
	tk2dUIItem _closeButton;
	public tk2dUIItem CloseButton {
		get {
			return _closeButton;
		}
	}

	[SerializeField]
	tk2dSprite _closeButtonSprite;
	public tk2dSprite CloseButtonSprite {
		get {
			return _closeButtonSprite;
		}
	}

	[SerializeField]
	BoxCollider _tapBlocker;

	[SerializeField]
	tk2dTiledSprite _background;

	[SerializeField]
	Transform _statItemsContainer;
	public Transform StatItemsContainer {
		get {
			return _statItemsContainer;
		}
	}

	[SerializeField]
	List<StatItem> _statItemsList;

	/// <summary>
	/// Filled in Init from the serialized list; a second item with the same StatTypes makes Add
	/// throw.
	/// </summary>
	Dictionary<StatTypes, StatItem> _statItemsDictionary;

	public Dictionary<StatTypes, StatItem> StatItemsDictionary {
		get {
			return _statItemsDictionary;
		}
	}

	/// <summary>
	/// Maps each item's collider back to its item for the raycast in Update; a shared collider
	/// makes Add throw.
	/// </summary>
	Dictionary<Collider, StatItem> _statItemCollidersDictionary;

	[SerializeField]
	ScrollWithText _statsTitleScroll;

	[SerializeField]
	tk2dTextMesh _ratingText;

	[SerializeField]
	tk2dTextMesh _ratingSubText;

	[SerializeField]
	List<tk2dSprite> _ratingStars;

	[SerializeField]
	tk2dTextMesh _ratingNextStarText;

	[SerializeField]
	tk2dSprite _ratingNextStarRewardSprite;

	[SerializeField]
	tk2dTextMesh _ratingNextStarRewardText;

	[SerializeField]
	tk2dUIItem _leaderboardButton;
	public tk2dUIItem LeaderboardButton {
		get {
			return _leaderboardButton;
		}
	}

	[SerializeField]
	tk2dSprite _leaderboardButtonSprite;

	[SerializeField]
	tk2dUIItem _facebookShareButton;
	public tk2dUIItem FacebookShareButton {
		get {
			return _facebookShareButton;
		}
	}

	[SerializeField]
	UICurrencyPad _diamondsPad;

	#endregion
	//=========================================================

	public void Init(Dictionary<StatTypes, BigInteger> actualStatsDictionary, Dictionary<StatTypes, BigInteger> displayedStatsDictionary) {
		// Centres the panel on the camera in x and y but keeps its depth.
		transform.position = new Vector3(
			0f,
			0f,
			transform.position.z
		);

		_tapBlocker.size = new Vector3(
			MainManager.Instance.GlobalCameraRect.size.x,
			MainManager.Instance.GlobalCameraRect.size.y,
			_tapBlocker.size.z
		);

		// Sizes the tiled background at 100 per world unit, rounded up; a 5.625-unit-wide rect
		// gives 563.
		_background.dimensions = new Vector2(
			Mathf.CeilToInt(MainManager.Instance.GlobalCameraRect.size.x * 100f),
			Mathf.CeilToInt(MainManager.Instance.GlobalCameraRect.size.y * 100f)
		);

		// Puts the close button in the top-right corner, inset by half its bounds plus the UI
		// offset. The diamonds pad below reads this position, so it must come first.
		_closeButton.transform.position = new Vector3(
			MainManager.Instance.GlobalCameraRect.xMax - _closeButtonSprite.GetBounds().extents.x - UI.UIScreenOffset,
			MainManager.Instance.GlobalCameraRect.yMax - _closeButtonSprite.GetBounds().extents.y - UI.UIScreenOffset,
			_closeButton.transform.position.z
		);

		_statItemsDictionary = new Dictionary<StatTypes, StatItem>();
		_statItemCollidersDictionary = new Dictionary<Collider, StatItem>();
		// Each item shows the displayed value and gets the pending difference in star units.
		// Actual 250, displayed 100 and coefficient 50 give (250 - 100) / 50 = 3. A type missing
		// from either dictionary throws.
		foreach (StatItem item in _statItemsList) {
			item.Init();
			item.SetData(displayedStatsDictionary[item.Type]);
			item.SetStatsDifference((actualStatsDictionary[item.Type] - displayedStatsDictionary[item.Type]) / (BigInteger)MainManager.Instance.DynamicBalanceData.RatingStarAppearCoefficients[item.Type]);
			item.OnSendStar += HandleStatItemOnSendStar;

			_statItemsDictionary.Add(item.Type, item);
			_statItemCollidersDictionary.Add(item.Collider, item);
		}

		_statsTitleScroll.SetText(MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.PersonalStats));

		// On iPhone X the pad sits below the top edge with the extra vertical offset; elsewhere it
		// shares the close button's height.
		if (MainManager.Instance.isIPhoneX) {
			_diamondsPad.transform.position = new Vector3(
				MainManager.Instance.GlobalCameraRect.xMin + _diamondsPad.GetBounds().extents.x + UI.UIScreenOffset,
				MainManager.Instance.GlobalCameraRect.yMax - _diamondsPad.GetBounds().extents.y - MainManager.Instance.IPhoneXVerticalOffset - UI.UIScreenOffset,
				_diamondsPad.transform.position.z
			);
		}
		else {
			_diamondsPad.transform.position = new Vector3(
				MainManager.Instance.GlobalCameraRect.xMin + _diamondsPad.GetBounds().extents.x + UI.UIScreenOffset,
				CloseButton.transform.position.y,
				_diamondsPad.transform.position.z
			);
		}

		_leaderboardButtonSprite.SetSprite("gsLogo");
	}

	void Update() {
		for (int i = 0; i < Input.touchCount; i++) {
			Touch touch = Input.GetTouch(i);
			// Began, Moved and Stationary all count, so a held finger raises the event again every
			// frame; Ended and Canceled touches are ignored.
			if ((touch.phase == TouchPhase.Began) || (touch.phase == TouchPhase.Moved) || (touch.phase == TouchPhase.Stationary)) {
				RaycastHit hit;
				// Only the first collider hit is checked, so anything in front of a stat item
				// keeps it from being reported.
				if (Physics.Raycast(MainManager.Instance.GlobalCameraUnity.ScreenPointToRay(touch.position), out hit) && _statItemCollidersDictionary.ContainsKey(hit.collider)) {
					DispatchOnStatItemTouched(_statItemCollidersDictionary[hit.collider]);
				}
			}
		}
	}

	void OnDisable() {
		if (MainManager.Instance != null) {
			// The tweens are completed through FrameDelayedCall under a per-instance key. Passing
			// true runs their OnComplete callbacks, which return pooled objects to the pool and
			// light stars even when the panel closes mid-animation. Order matters: completing
			// ratingStarCreate starts a ratingDiamondsCollect sequence, which the next line then
			// completes.
			MainManager.Instance.FrameDelayedCall(
				"rating" + GetHashCode().ToString(),
				() => {
					DOTween.Complete("ratingStarsCollect", true);
					DOTween.Complete("ratingStarCreate", true);
					DOTween.Complete("ratingDiamondsCollect", true);
				},
				MainManager.DelayedCallStopMode.Kill
			);
		}
	}

	/// <summary>
	/// targetRatingIndex is the count of earned stars. With 2, stars 0 and 1 turn opaque white and
	/// the rest black at half alpha. It also indexes the next threshold and reward.
	/// </summary>
	public void UpdateRatingTextAndStars(BigInteger rating, int targetRatingIndex, bool setStarsColor) {
		_ratingText.text = rating.ToString();

		if (setStarsColor) {
			for (int i = 0; i < _ratingStars.Count; i++) {
				if (i < targetRatingIndex) {
					_ratingStars[i].color = new Color(1f, 1f, 1f, 1f);
				}
				else {
					_ratingStars[i].color = new Color(0f, 0f, 0f, 0.5f);
				}
			}
		}

		// Past the last threshold, the MaxStars text replaces the next-star line and the reward
		// sprite and text are hidden.
		if (targetRatingIndex < MainManager.Instance.DynamicBalanceData.RatingScoresForStars.Count) {
			// The trailing spaces leave room on the last line for the reward sprite placed below.
			string rewardText = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.Reward) + "     ";

			// The ^C tags are tk2d inline colours. They show white text with the next threshold in
			// green, and white again afterwards.
			_ratingNextStarText.text = "^CFFFFFFFF" +
												  MainManager.Instance.GlobalLocalization.GetEntryWithParams(
													  LocalizationManager.Entries.NextStar,
													  new string[] {
														  "^C00FE00FF" +
														  MainManager.Instance.WrapBigInteger(MainManager.Instance.DynamicBalanceData.RatingScoresForStars[targetRatingIndex]) +
														  "^CFFFFFFFF"
													  }) + "\n" + rewardText;
			_ratingNextStarText.Commit();

			_ratingNextStarRewardSprite.gameObject.SetActive(true);
			// X puts the sprite just right of the width of the Reward word. Y drops from the text
			// origin by half the text height plus half a line and half the line spacing, to sit on
			// the final line.
			_ratingNextStarRewardSprite.transform.localPosition = new Vector3(
				_ratingNextStarText.transform.localPosition.x + _ratingNextStarText.GetEstimatedMeshBoundsForString(MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.Reward)).extents.x + _ratingNextStarRewardSprite.GetBounds().extents.x,
				_ratingNextStarText.transform.localPosition.y - _ratingNextStarText.GetEstimatedMeshBoundsForString(_ratingNextStarText.text).size.y * 0.5f - _ratingNextStarText.font.lineHeight * 0.5f - _ratingNextStarText.LineSpacing * 0.5f,
				_ratingNextStarRewardSprite.transform.localPosition.z
			);

			_ratingNextStarRewardText.gameObject.SetActive(true);
			_ratingNextStarRewardText.text = MainManager.Instance.WrapBigInteger(MainManager.Instance.DynamicBalanceData.DiamondsRewardForStars[targetRatingIndex]);
			_ratingNextStarRewardText.Commit();
			// Places the reward amount right of the sprite's centre by its half-width, nudged
			// slightly down.
			_ratingNextStarRewardText.transform.localPosition = new Vector3(
				_ratingNextStarRewardSprite.transform.localPosition.x + _ratingNextStarRewardSprite.GetBounds().extents.x,
				_ratingNextStarRewardSprite.transform.localPosition.y - 0.05f,
				_ratingNextStarRewardText.transform.localPosition.z
			);
		}
		else {
			_ratingNextStarText.text = "^CFFFFFFFF" + MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.MaxStars);

			_ratingNextStarRewardSprite.gameObject.SetActive(false);
			_ratingNextStarRewardText.gameObject.SetActive(false);
		}
	}

	#region Rating stars

	/// <summary>
	/// Takes a pooled star at 10x scale, parents it beside slot index and starts it just off the
	/// right screen edge at y 0, 15 units nearer than the slot. It moves to the slot over 0.75 s
	/// and shrinks to the slot's scale over the second half.
	/// </summary>
	public void CreateRatingStarWithEffects(int index) {
		tk2dSprite starSprite = MainManager.Instance.Pool.GetNextDynamicSprite();
		starSprite.SetSprite(
			MainManager.Instance.UIAtlas,
			"star"
		);
		starSprite.transform.parent = _ratingStars[index].transform.parent;
		starSprite.transform.localScale = new Vector3(
			10f,
			10f,
			1f
		);
		starSprite.transform.position = new Vector3(
			MainManager.Instance.GlobalCameraRect.max.x + starSprite.GetBounds().extents.x * starSprite.transform.localScale.x + UI.UIScreenOffset,
			0f,
			_ratingStars[index].transform.position.z - 15f
		);

		Sequence starScaleAndMoveSequence = DOTween.Sequence();
		starScaleAndMoveSequence.SetId("ratingStarCreate");

		starScaleAndMoveSequence.Insert(
			0f,
			starSprite.transform.DOMove(
				_ratingStars[index].transform.position - Vector3.forward * 15f,
				0.75f
			).SetEase(Ease.InCubic)
		);

		starScaleAndMoveSequence.Insert(
			0.375f,
			starSprite.transform.DOScale(
				_ratingStars[index].transform.localScale,
				0.375f
			).SetEase(Ease.InCubic)
		);

		// The isActiveAndEnabled check skips the shake and sound when the sequence is
		// force-completed after the panel is disabled.
		starScaleAndMoveSequence.OnComplete(() => {
			CompleteAchievingRatingStar(starSprite, index);

			if (this.isActiveAndEnabled) {
				MainManager.Instance.ShakeCamera(1f, 1f);

				// Make sure that the sound effect is played only once
				MainManager.Instance.GlobalSound.PlaySoundExclusively(
					SoundManager.Sounds.HardLandShake,
					1f,
					0f,
					1f
				);
			}
		});
	}

	/// <summary>
	/// Returns the flying star to the pool, lights slot index and starts that star's diamond reward
	/// from where the flying star ended.
	/// </summary>
	void CompleteAchievingRatingStar(tk2dSprite starSprite, int index) {
		MainManager.Instance.Pool.FinishUsingSprite(starSprite);

		_ratingStars[index].color = new Color(1f, 1f, 1f, 1f);

		CollectDiamondsAfterRatingStarAchieved(starSprite.transform.position, MainManager.Instance.DynamicBalanceData.DiamondsRewardForStars[index]);
	}

	/// <summary>
	/// The Vector2 drops z; the particles take their depth from the pad target. The update time is
	/// taken now, before the arc finishes.
	/// </summary>
	void CollectDiamondsAfterRatingStarAchieved(Vector2 startPosition, BigInteger diamondsToAdd) {
		Vector3 resultPosition = _diamondsPad.GetSpritePosition() - Vector3.forward * 5f;
		DateTime currencyUpdateDate = DateTime.Now;

		EllipsoidParticleEmitter particles = MainManager.Instance.Pool.GetNextDynamicParticles(DynamicPool.ParticlesTypes.Currency);
		// Parented under the close button, so the effect lives inside this panel's hierarchy.
		particles.transform.parent = _closeButton.transform;
		particles.transform.position = new Vector3(
			startPosition.x,
			startPosition.y,
			resultPosition.z
		);

		tk2dSprite particleSprite = MainManager.Instance.Pool.GetNextDynamicSprite();
		particleSprite.SetSprite(
			MainManager.Instance.UIAtlas,
			"diamonds"
		);
		particleSprite.transform.parent = particles.transform;
		particleSprite.transform.localPosition = Vector3.forward * 0.1f;

		// The amount label is parented to the diamond sprite and sits right of it, so it travels
		// with the particles.
		CustomTextMesh t = MainManager.Instance.Pool.GetNextDynamicText();
		t.transform.parent = particleSprite.transform;
		t.transform.localPosition = new Vector3(
			particleSprite.GetBounds().extents.x,
			-0.05f,
			0.1f
		);
		t.TextMeshComponent.color = new Color(1f, 1f, 1f);
		t.TextMeshComponent.anchor = TextAnchor.MiddleLeft;
		t.TextMeshComponent.text = MainManager.Instance.WrapBigInteger(diamondsToAdd);

		Sequence collectSequence = MainManager.Instance.Pool.GetArcSequence(
			particles,
			resultPosition,
			false,
			false,
			1f
		);
		collectSequence.SetId("ratingDiamondsCollect");
		// Returns all three pooled objects, then asks listeners to refresh the diamonds using the
		// captured time.
		collectSequence.OnComplete(() => {
			MainManager.Instance.Pool.FinishUsingParticles(particles, false);
			MainManager.Instance.Pool.FinishUsingSprite(particleSprite);
			MainManager.Instance.Pool.FinishUsingText(t);

			DispatchOnNeedToUpdateCurrency(CurrencyTypes.Diamonds, null, currencyUpdateDate);
		});

		MainManager.Instance.GlobalSound.PlaySound(
			SoundManager.Sounds.CoinCollect,
			1f,
			0f,
			1f,
			0.1f
		);
	}

	/// <summary>
	/// Flies one pooled star from the sending item's star to the rating text, then calls the
	/// callback if one was given.
	/// </summary>
	void HandleStatItemOnSendStar(StatItem target, tk2dSprite star, Action onFirstStarArrivedCallback) {
		Vector3 starTargetPosition = _ratingText.transform.position - Vector3.forward * 5f;
		// Smaller z is nearer here. If the item is nearer than the target, the target moves 5
		// units in front of the item so the star doesn't pass behind it.
		if (target.transform.position.z < starTargetPosition.z) {
			starTargetPosition.z = target.transform.position.z - 5f;
		}

		tk2dSprite currentStarSprite = MainManager.Instance.Pool.GetNextDynamicSprite();
		currentStarSprite.SetSprite(
			MainManager.Instance.UIAtlas,
			"star"
		);
		currentStarSprite.transform.parent = _closeButton.transform;
		currentStarSprite.transform.position = new Vector3(
			star.transform.position.x,
			star.transform.position.y,
			starTargetPosition.z
		);
		currentStarSprite.scale = new Vector3(
			0.75f,
			0.75f,
			1f
		);

		// Tagged ratingStarsCollect so OnDisable can complete it and still return the sprite and
		// fire the callback.
		Sequence moveSequence = MainManager.Instance.Pool.GetArcSequence(currentStarSprite, starTargetPosition, false, false, 2f);
		moveSequence.SetId("ratingStarsCollect");
		moveSequence.OnComplete(() => {
			MainManager.Instance.Pool.FinishUsingSprite(currentStarSprite);

			if (onFirstStarArrivedCallback != null) {
				onFirstStarArrivedCallback();
			}
		});

		MainManager.Instance.GlobalSound.PlaySound(
			SoundManager.Sounds.CoinCollect,
			1f,
			0f,
			1f,
			0.1f
		);
	}

	#endregion
	//=========================================================

	#region Diamonds

	public void SetDiamondsData(BigInteger diamonds) {
		// Shows the amount in the pad through WrapBigInteger formatting.
		_diamondsPad.SetText(MainManager.Instance.WrapBigInteger(diamonds));
	}

	#endregion
	//=========================================================

	public void SetStatsMultiplier(int multiplier) {
		// Multipliers above 1 append a green suffix, so 3 gives the TotalRating entry followed by
		// "3x"; 1 or less shows the plain entry.
		if (multiplier > 1) {
			_ratingSubText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.TotalRating) + " ^C00FE00FF" + multiplier + "x";
		}
		else {
			_ratingSubText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.TotalRating);
		}
	}
}
