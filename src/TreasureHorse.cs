/*
 * Drives a treasure horse that runs from the left camera edge to the right and back again, with an
 * optional mirror horse running the opposite way. Init measures the trip speed and wires taps, and
 * the owner then calls CustomUpdate every frame to move both horses and flip them at the edges.
 * Several modifiers multiply the speed: a potion, an ad speed-up and a one-trip tap boost. A
 * diamond counter decides which trips carry a diamond, and events report each arrival and each
 * tap.
 */
using UnityEngine;
using DG.Tweening;

public class TreasureHorse : MonoBehaviour
{
	/// <summary>
	/// Raised with the diamond flag as it stood during the trip just finished, before the next
	/// trip's flag is chosen.
	/// </summary>
	public delegate void OnHorseArrivedHandler(bool withDiamond);
	public event OnHorseArrivedHandler OnHorseArrived;
	private void DispatchOnHorseArrived(bool withDiamond)
	{
		if (OnHorseArrived != null) OnHorseArrived(withDiamond);
	}

	/// <summary>
	/// The flag is true only for the tap that turns on the tap boost for the current trip; later
	/// taps on the same trip pass false.
	/// </summary>
	public delegate void OnHorseTapHandler(bool firstTapPerTurn);
	public event OnHorseTapHandler OnHorseTap;
	private void DispatchOnHorseTap(bool firstTapPerTurn)
	{
		if (OnHorseTap != null) OnHorseTap(firstTapPerTurn);
	}

	[SerializeField]
	private tk2dUIItem turboButton;
	[SerializeField]
	private GameObject horseAnimatorContainer;
	[SerializeField]
	private GameObject horseReflectionContainer;
	[SerializeField]
	private Animator horseAnimator;
	[SerializeField]
	private tk2dSprite treasureSprite;
	[SerializeField]
	private tk2dSprite diamondSprite;

	[SerializeField]
	private BoxCollider2D collisionCollider;
	public BoxCollider HorseCollider { get; private set; }

	[SerializeField]
	private EllipsoidParticleEmitter speedUpParticles;
	
	[SerializeField]
	private tk2dUIItem mirrorTurboButton;
	[SerializeField]
	private GameObject mirrorHorseAnimatorContainer;
	[SerializeField]
	private GameObject mirrorHorseReflectionContainer;
	[SerializeField]
	private Animator mirrorHorseAnimator;
	[SerializeField]
	private tk2dSprite mirrorTreasureSprite;
	[SerializeField]
	private tk2dSprite mirrorDiamondSprite;

	[SerializeField]
	private BoxCollider2D mirrorCollisionCollider;

	[SerializeField]
	private EllipsoidParticleEmitter mirrorSpeedUpParticles;

	[SerializeField]
	private ScrollWithText hangarAccelerationScroll;

	private bool returningFromHangar;
	/// <summary>
	/// The visible horse body, which moves and scales inside the turbo button; the button transform
	/// is what actually travels across the screen.
	/// </summary>
	public Transform HorseTransform { get { return horseAnimatorContainer.transform; } }
	public bool ReturningFromHangar { get { return returningFromHangar; } }
	/// <summary>
	/// Set only at an arrival, once the diamond counter runs out, so it covers the whole next trip.
	/// </summary>
	private bool isLoadedWithDiamond;

	/// <summary>
	/// Base speed in world units per second, chosen so that one full out-and-back trip of two
	/// camera widths takes one income interval.
	/// </summary>
	private float calculatedSpeedX;
	/// <summary>
	/// Base speed times every active multiplier; animator playback speed is this divided by the
	/// base, so the legs speed up with the horse.
	/// </summary>
	private float currentSpeedX;

	/// <summary>
	/// Blocks a new tap hop while one is playing, so the tween chains do not overlap.
	/// </summary>
	private bool horseTapIsAnimatingNow;

	/// <summary>
	/// Lasts for one trip only: each arrival and Reset clears it.
	/// </summary>
	public bool TapSpeedBoostApplied { get; private set; }

	public bool SpeedPotionApplied { get; private set; }
	public bool MirrorModeIsActive { get; private set; }
	public bool AdSpeedUpIsActive { get; private set; }

	/// <summary>
	/// Must run before CustomUpdate or Reset, since both divide by calculatedSpeedX, which is zero
	/// until this sets it.
	/// </summary>
	public void Init(tk2dTiledSprite horseCaveSprite)
	{
		HorseCollider = turboButton.GetComponent<BoxCollider>();

		// Both buttons start at the bottom edge of the cave sprite, the main one at the left
		// camera edge and the mirror one at the right.
		turboButton.transform.position = new Vector3(MainManager.Instance.GlobalCameraRect.xMin, horseCaveSprite.transform.position.y - horseCaveSprite.GetBounds().extents.y, turboButton.transform.position.z);
		mirrorTurboButton.transform.position = new Vector3(MainManager.Instance.GlobalCameraRect.xMax, horseCaveSprite.transform.position.y - horseCaveSprite.GetBounds().extents.y, mirrorTurboButton.transform.position.z);

		// Example: a camera width of 10 and an interval of 5 give (10*2)/5 = 4 units per second,
		// so each leg takes 2.5 seconds.
		calculatedSpeedX = (MainManager.Instance.GlobalCameraRect.size.x * 2) / MainManager.Instance.DynamicBalanceData.TreasureIncomeInterval;

		// The modifiers are cleared before Reset so that the first speed is the plain base speed.
		SpeedPotionApplied = false;
		AdSpeedUpIsActive = false;
		Reset();

		hangarAccelerationScroll.SetText("x2");

		turboButton.OnDown += HandleTurboButtonOnDown;
		mirrorTurboButton.OnDown += HandleTurboButtonOnDown;
	}

	public void Reset()
	{
		TapSpeedBoostApplied = false;
		// Potion x4, tap x4 and ad x2 multiply together, so with all three active the speed is 32
		// times the base and the animators play at 32.
		currentSpeedX = calculatedSpeedX * (SpeedPotionApplied ? 4 : 1) * (TapSpeedBoostApplied ? 4 : 1) * (AdSpeedUpIsActive ? 2 : 1);
		returningFromHangar = false;
		isLoadedWithDiamond = false;

		turboButton.transform.position = new Vector3(MainManager.Instance.GlobalCameraRect.xMin, turboButton.transform.position.y, turboButton.transform.position.z);
		// The main horse shows treasure only on the way back, while the mirror horse shows it only
		// on the way out, so the two always look opposite.
		treasureSprite.gameObject.SetActive(returningFromHangar);
		diamondSprite.gameObject.SetActive(returningFromHangar && isLoadedWithDiamond);
		horseReflectionContainer.transform.localScale = new Vector3(returningFromHangar ? -1 : 1, 1, 1);
		horseAnimator.speed = currentSpeedX/calculatedSpeedX;

		mirrorTurboButton.transform.position = new Vector3(MainManager.Instance.GlobalCameraRect.xMax, mirrorTurboButton.transform.position.y, mirrorTurboButton.transform.position.z);
		mirrorTreasureSprite.gameObject.SetActive(!returningFromHangar);
		mirrorDiamondSprite.gameObject.SetActive(!returningFromHangar && isLoadedWithDiamond);
		mirrorHorseReflectionContainer.transform.localScale = new Vector3(returningFromHangar ? 1 : -1, 1, 1);
		mirrorHorseAnimator.speed = currentSpeedX/calculatedSpeedX;

		// Stops any tap hop or bounce punch in progress and snaps the body back to its resting
		// height and scale.
		horseTapIsAnimatingNow = false;
		horseAnimatorContainer.transform.DOKill();
		horseAnimatorContainer.transform.localPosition = new Vector3(horseAnimatorContainer.transform.localPosition.x, -0.55f, horseAnimatorContainer.transform.localPosition.z);
		horseAnimatorContainer.transform.localScale = new Vector3(horseAnimatorContainer.transform.localScale.x, 1, horseAnimatorContainer.transform.localScale.z);
		
		mirrorHorseAnimatorContainer.transform.DOKill();
		mirrorHorseAnimatorContainer.transform.localPosition = new Vector3(mirrorHorseAnimatorContainer.transform.localPosition.x, -0.55f, mirrorHorseAnimatorContainer.transform.localPosition.z);
		mirrorHorseAnimatorContainer.transform.localScale = new Vector3(mirrorHorseAnimatorContainer.transform.localScale.x, 1, mirrorHorseAnimatorContainer.transform.localScale.z);
	}

	/// <summary>
	/// When needToMove is false the horses stay where they are and their animators pause. Movement
	/// uses smoothDeltaTime, so the speed does not jump after a single slow frame.
	/// </summary>
	public void CustomUpdate(bool needToMove)
	{
		if (needToMove)
		{
			if (!returningFromHangar)
			{
				turboButton.transform.Translate(currentSpeedX*Time.smoothDeltaTime, 0, 0);
				mirrorTurboButton.transform.Translate(-currentSpeedX*Time.smoothDeltaTime, 0, 0);
				// The turbo button can overshoot the edge by up to one frame's movement and is not
				// clamped back; the next leg starts from where it stopped.
				if (turboButton.transform.position.x >= MainManager.Instance.GlobalCameraRect.xMax)
				{
					// The flag is captured before it is cleared and possibly set again for the
					// next trip.
					var arrivedWithDiamond = isLoadedWithDiamond;

					returningFromHangar = true;
					isLoadedWithDiamond = false;
					if (diamondModeArtefactLevel > 0)
					{
						// At this edge returningFromHangar has just become true, so the counter
						// always counts down. At the left edge only mirror mode makes it count
						// down.
						if (returningFromHangar || MirrorModeIsActive)
						{
							diamondModeCounter--;
							if (diamondModeCounter <= 0)
							{
								// Example: a chance of 25 gives 100/25 = 4, plus a random offset
								// between -1 and 1, which rounds to 3, 4 or 5 counted arrivals
								// until the next diamond.
								diamondModeCounter = Mathf.RoundToInt(100f/Constants.Gameplay.GetHorseDiamondChance(diamondModeArtefactLevel) + Random.Range(-1f, 1f));
								isLoadedWithDiamond = true;
							}
						}
					}
					TapSpeedBoostApplied = false;
					currentSpeedX = calculatedSpeedX * (SpeedPotionApplied ? 4 : 1) * (TapSpeedBoostApplied ? 4 : 1) * (AdSpeedUpIsActive ? 2 : 1);

					treasureSprite.gameObject.SetActive(returningFromHangar);
					diamondSprite.gameObject.SetActive(returningFromHangar && isLoadedWithDiamond);
					horseReflectionContainer.transform.localScale = new Vector3(returningFromHangar ? -1 : 1, 1, 1);
					horseAnimator.speed = currentSpeedX/calculatedSpeedX;

					mirrorTreasureSprite.gameObject.SetActive(!returningFromHangar);
					mirrorDiamondSprite.gameObject.SetActive(!returningFromHangar && isLoadedWithDiamond);
					mirrorHorseReflectionContainer.transform.localScale = new Vector3(returningFromHangar ? 1 : -1, 1, 1);
					mirrorHorseAnimator.speed = currentSpeedX/calculatedSpeedX;

					// The right edge counts as an arrival only in mirror mode, where the mirror
					// horse has just reached its own end.
					if (MirrorModeIsActive)
					{
						DispatchOnHorseArrived(arrivedWithDiamond);
					}
				}
			}
			else
			{
				turboButton.transform.Translate(-currentSpeedX*Time.smoothDeltaTime, 0, 0);
				mirrorTurboButton.transform.Translate(currentSpeedX*Time.smoothDeltaTime, 0, 0);
				if (turboButton.transform.position.x <= MainManager.Instance.GlobalCameraRect.xMin)
				{
					var arrivedWithDiamond = isLoadedWithDiamond;

					returningFromHangar = false;
					isLoadedWithDiamond = false;
					if (diamondModeArtefactLevel > 0)
					{
						if (returningFromHangar || MirrorModeIsActive)
						{
							diamondModeCounter--;
							if (diamondModeCounter <= 0)
							{
								diamondModeCounter = Mathf.RoundToInt(100f/Constants.Gameplay.GetHorseDiamondChance(diamondModeArtefactLevel) + Random.Range(-1f, 1f));
								isLoadedWithDiamond = true;
							}
						}
					}
					TapSpeedBoostApplied = false;
					currentSpeedX = calculatedSpeedX * (SpeedPotionApplied ? 4 : 1) * (TapSpeedBoostApplied ? 4 : 1) * (AdSpeedUpIsActive ? 2 : 1);

					treasureSprite.gameObject.SetActive(returningFromHangar);
					diamondSprite.gameObject.SetActive(returningFromHangar && isLoadedWithDiamond);
					horseReflectionContainer.transform.localScale = new Vector3(returningFromHangar ? -1 : 1, 1, 1);
					horseAnimator.speed = currentSpeedX/calculatedSpeedX;

					mirrorTreasureSprite.gameObject.SetActive(!returningFromHangar);
					mirrorDiamondSprite.gameObject.SetActive(!returningFromHangar && isLoadedWithDiamond);
					mirrorHorseReflectionContainer.transform.localScale = new Vector3(returningFromHangar ? 1 : -1, 1, 1);
					mirrorHorseAnimator.speed = currentSpeedX/calculatedSpeedX;

					// Reaching the left edge always raises the event, mirror mode or not.
					DispatchOnHorseArrived(arrivedWithDiamond);
				}
			}

			// Brings the animators back up to speed after a pause; while they already run at 1 or
			// faster it leaves them alone.
			if (horseAnimator.speed < 1f)
			{
				mirrorHorseAnimator.speed = horseAnimator.speed = currentSpeedX/calculatedSpeedX;
			}
		}
		else
		{
			if (horseAnimator.speed > 0)
			{
				mirrorHorseAnimator.speed = horseAnimator.speed = 0;
			}
		}
	}

	/// <summary>
	/// The boost flag switches on at once, but the speed only rises when the mirror horse's hop has
	/// landed, about 0.33 seconds later.
	/// </summary>
	private void HandleTurboButtonOnDown()
	{
		var speedBoostWasAlreadyApplied = TapSpeedBoostApplied;
		TapSpeedBoostApplied = true;
		if (!speedBoostWasAlreadyApplied && !horseTapIsAnimatingNow)
		{
			horseTapIsAnimatingNow = true;
			horseAnimatorContainer.transform.DOLocalMoveY(-0.05f, 0.03f).OnComplete(() => {
				horseAnimatorContainer.transform.DOLocalMoveY(-0.55f, 0.3f).SetEase(Ease.InQuad);
			});
			mirrorHorseAnimatorContainer.transform.DOLocalMoveY(-0.05f, 0.03f).OnComplete(() => {
				mirrorHorseAnimatorContainer.transform.DOLocalMoveY(-0.55f, 0.3f).SetEase(Ease.InQuad).OnComplete(() => {
					// If an arrival has cleared the boost before the hop lands, the flags match
					// again and the speed stays as the arrival set it. A tap during the hop that
					// turns the boost back on makes them differ, so the speed is recomputed.
					if (speedBoostWasAlreadyApplied != TapSpeedBoostApplied)
					{
						currentSpeedX = calculatedSpeedX * (SpeedPotionApplied ? 4 : 1) * (TapSpeedBoostApplied ? 4 : 1) * (AdSpeedUpIsActive ? 2 : 1);
						horseAnimator.speed = currentSpeedX/calculatedSpeedX;
						mirrorHorseAnimator.speed = currentSpeedX/calculatedSpeedX;
					}
					horseTapIsAnimatingNow = false;
				});
			});
		}

		// The event fires for every tap, including taps made while a hop is still playing.
		DispatchOnHorseTap(!speedBoostWasAlreadyApplied);
	}

	private int bounceModeArtefactLevel = 0;
	/// <summary>
	/// Any bounce level above zero allows bouncing; higher levels behave the same here.
	/// </summary>
	public bool CanEnemyBounceOff()
	{
		if (bounceModeArtefactLevel > 0) return true;
		return false;
	}

	public void BounceEnemyOff()
	{
		// Kill with complete set to true first runs any punch in progress to its end, so the new
		// punch starts from the normal scale.
		DOTween.Kill("bounceEnemy", true);
		horseAnimatorContainer.transform.DOPunchScale(-Vector3.up*0.3f, 1.2f, 6, 0.1f).SetId("bounceEnemy");
		mirrorHorseAnimatorContainer.transform.DOPunchScale(-Vector3.up*0.3f, 1.2f, 6, 0.1f).SetId("bounceEnemy");
	}

	public void ApplySpeedPotion(bool apply)
	{
		SpeedPotionApplied = apply;
		currentSpeedX = calculatedSpeedX * (SpeedPotionApplied ? 4 : 1) * (TapSpeedBoostApplied ? 4 : 1) * (AdSpeedUpIsActive ? 2 : 1);
		horseAnimator.speed = currentSpeedX/calculatedSpeedX;
		mirrorHorseAnimator.speed = currentSpeedX/calculatedSpeedX;
	}

	public void SetMirrorMode(bool isActive)
	{
		MirrorModeIsActive = isActive;
		mirrorTurboButton.gameObject.SetActive(isActive);
	}

	public void SetBounceMode(int artefactLevel)
	{
		bounceModeArtefactLevel = artefactLevel;
	}

	private int diamondModeArtefactLevel = 0;
	private int diamondModeCounter = 0;

	/// <summary>
	/// With forceDiamond set, or with a level of zero, the counter is zero. When the level is above
	/// zero, the next counted arrival takes it to -1 or lower and loads a diamond.
	/// </summary>
	public void SetDiamondMode(int artefactLevel, bool forceDiamond = false)
	{
		diamondModeArtefactLevel = artefactLevel;
		if (diamondModeArtefactLevel > 0 && !forceDiamond)
		{
			diamondModeCounter = Mathf.RoundToInt(100f/Constants.Gameplay.GetHorseDiamondChance(diamondModeArtefactLevel) + Random.Range(-1f, 1f));
		}
		else
		{
			diamondModeCounter = 0;
		}
	}

	/// <summary>
	/// Besides doubling the speed, this turns on the speed-up particles of both horses and shows
	/// the x2 scroll.
	/// </summary>
	public void SetAdSpeedUpMode(bool active)
	{
		AdSpeedUpIsActive = active;
		currentSpeedX = calculatedSpeedX * (SpeedPotionApplied ? 4 : 1) * (TapSpeedBoostApplied ? 4 : 1) * (AdSpeedUpIsActive ? 2 : 1);
		horseAnimator.speed = currentSpeedX/calculatedSpeedX;
		mirrorHorseAnimator.speed = currentSpeedX/calculatedSpeedX;
		speedUpParticles.emit = active;
		mirrorSpeedUpParticles.emit = active;
		hangarAccelerationScroll.gameObject.SetActive(active);
	}

	/// <summary>
	/// Goes through the button's own click path, so HandleTurboButtonOnDown runs and OnHorseTap is
	/// raised just as for a real tap.
	/// </summary>
	public void SimulateTap()
	{
		turboButton.SimulateClick();
	}

	public void SetUnlocked(bool unlocked)
	{
		gameObject.SetActive(unlocked);
	}

	public Bounds GetBounds()
	{
		return collisionCollider.bounds;
	}
}
