/*
 * Drives one boss enemy: spawning, the leftward rush across the screen, status effects and the hit
 * and death animations. InitBoss or InitMegaBoss resets the object for a new fight. PrepareToRush
 * then Rush move it through the ReadyToRush and RushingNow states, and an outside caller steps it
 * with CustomUpdate every frame and InfrequentUpdate on a fixed .05-second cadence. Poison, freeze
 * and stun are flags and timers shared by the two update methods, the property setters and Hit,
 * and the setters also switch their particles and sprites. A killing blow starts
 * DeathAnimationCoroutine, which carries the boss down on the fall animator, reports horse contact
 * and finally invokes the caller's callback.
 */
using System;
using System.Collections;
using DG.Tweening;
using ScottGarland;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Only LateUpdate is a Unity message here. Movement and timers advance only when an outside owner
/// calls CustomUpdate and InfrequentUpdate.
/// </summary>
public class BossController : MonoBehaviour,IHittable,IGameEntity
{
	/// <summary>
	/// It starts with an empty delegate, so HandleOnFireTick can raise it with no null check even
	/// when nothing is subscribed.
	/// </summary>
	public event Action<IHittable,BigInteger> OnFireTick = delegate { };
	
	public delegate void OnRushFinishedHandler(BossController target, bool thisWasFirstRush);
	public event OnRushFinishedHandler OnRushFinished;
	/// <summary>
	/// The handler is copied to a local before the null test, so an unsubscribe between the test
	/// and the call cannot leave it null.
	/// </summary>
	private void DispatchOnRushFinished(BossController target, bool thisWasFirstRush)
	{
		OnRushFinishedHandler handler = OnRushFinished;
		if(handler != null)
		{
			handler(target, thisWasFirstRush);
		}
	}
	
	public delegate void OnPoisonTickHandler(IHittable target, BigInteger damage);
	public event OnPoisonTickHandler OnPoisonTick;
	/// <summary>
	/// Each tick passes the whole absorbed poison total as the damage. Nothing here reduces that
	/// total, so it stays the same until something assigns PoisonDamageAbsorbed.
	/// </summary>
	private void DispatchOnPoisonTick()
	{
		OnPoisonTickHandler handler = OnPoisonTick;
		if(handler != null)
		{
			handler(this, this.PoisonDamageAbsorbed);
		}
	}
	
	public delegate void OnHorseContactedWhenDeadHandler(BossController target);
	public event OnHorseContactedWhenDeadHandler OnHorseContactedWhenDead;
	/// <summary>
	/// Raised at most once per death fall, from DeathAnimationCoroutine, when the falling collider
	/// first overlaps an "LHorse" collider.
	/// </summary>
	private void DispatchOnHorseContactedWhenDead()
	{
		OnHorseContactedWhenDeadHandler handler = OnHorseContactedWhenDead;
		if(handler != null)
		{
			handler(this);
		}
	}
	
	/// <summary>
	/// A caps the bounce-back speed per update at BossSpeed times 2.25 and stretches the hit tween
	/// timings. For BossSpeed 10 the cap is 22.5.
	/// </summary>
	private const float BOUNCE_MULTIPLIER_A = 2.25f;
	/// <summary>
	/// B sets the total bounce-back distance, in speed units. BossSpeed 10 gives 225, which at the
	/// 22.5 cap lasts 10 rushing updates; a critical hit gives 393.75.
	/// </summary>
	private const float BOUNCE_MULTIPLIER_B = 22.5f;

	public bool IsMega { get; private set; }
	public Constants.Enemy.BossStates State { get { return this.state; } }
	public int Lives { get; set; }
	public BigInteger InitialHealth { get; private set; }
	public BigInteger Health { get; private set; }
	/// <summary>
	/// Hit sets Health to exactly 0 on a kill, and any value of 0 or below counts as dead, which
	/// stops both update methods from doing anything.
	/// </summary>
	public bool IsStillAlive { get { return this.Health > 0; } }
	public Vector2 Speed { get { return this.speed; } }
	public bool AlreadyRushed { get { return this.alreadyRushed; } }
	public BigInteger PoisonDamageAbsorbed
	{
		get { return this.poisonDamageAbsorbed; }
		// The setter also drives the visuals. A positive value tints the sprite green and
		// translucent and restarts the poison particles, clearing existing ones. Zero or negative
		// restores white and only stops emission; InfrequentUpdate disables the particle object
		// once it is empty.
		set
		{
			this.poisonDamageAbsorbed = value;

			if(!(this.poisonDamageAbsorbed.IsNegative || this.poisonDamageAbsorbed.IsZero))
			{
				this.sprite.color = new Color(.75f, 1f, .6f, .75f);
				this.poisonParticles.transform.position = GetCenterPosition() - (Vector3.forward * .2f);
				this.poisonParticles.gameObject.SetActive(true);
				this.poisonParticles.ClearParticles();
				this.poisonParticles.emit = true;
			}
			else
			{
				this.sprite.color = new Color(1f, 1f, 1f, 1f);
				this.poisonParticles.emit = false;
			}
		}
	}
	public HittableByFire FireComponent { get { return this.hittableByFireComponent; } }
	public float FrozenManuallyTimeout
	{
		get { return this.frozenManuallyTimeout; }
		set
		{
			// The value is clamped to 0..999. The boss is frozen while the ability flag is set or
			// the timeout compares above zero through Utils.CompareFloatApprox with a .001
			// tolerance.
			this.frozenManuallyTimeout = Mathf.Clamp(value, 0f, 999f);
			
			SetFrozen(this.frozenByAbility || Utils.CompareFloatApprox(this.frozenManuallyTimeout, 0f, .001f) > 0);
		}
	}
	/// <summary>
	/// The two freeze sources are OR-ed together. Calling Freeze(false) keeps the boss frozen while
	/// a manual timeout remains.
	/// </summary>
	public void Freeze(bool abilityIsActive)
	{
		this.frozenByAbility = abilityIsActive;
		
		SetFrozen(this.frozenByAbility || Utils.CompareFloatApprox(this.frozenManuallyTimeout, 0f, .001f) > 0);
	}
	public bool Frozen { get; private set; }
	/// <summary>
	/// Visuals change only when the frozen flag actually flips, unless forceSet is true, so
	/// repeated calls do not restart the particles. On unfreeze the ice object is hidden at once,
	/// but the snow only stops emitting; InfrequentUpdate disables it once no particles are left.
	/// </summary>
	private void SetFrozen(bool newFrozen, bool forceSet=false)
	{
		if(forceSet || newFrozen != this.Frozen)
		{
			this.Frozen = newFrozen;
		
			if(this.Frozen)
			{
				this.freezeIceParticles.transform.position = GetCenterPosition() - (Vector3.forward * .3f);
				this.freezeIceParticles.gameObject.SetActive(true);
				this.freezeIceParticles.ClearParticles();
				this.freezeIceParticles.emit = true;
				this.freezeSnowParticles.transform.position = GetCenterPosition() - (Vector3.forward * .4f);
				this.freezeSnowParticles.gameObject.SetActive(true);
				this.freezeSnowParticles.ClearParticles();
				this.freezeSnowParticles.emit = true;
			}
			else
			{
				this.freezeIceParticles.gameObject.SetActive(false);
				this.freezeSnowParticles.emit = false;
			}
		}
	}
	[SerializeField] private Animator animator;
	[SerializeField] private tk2dSprite sprite;
	[SerializeField] private BoxCollider2D boxCollider;
	[SerializeField] private tk2dUIProgressBar healthBar;
	[SerializeField] private tk2dSprite healthBarBackgroundSprite;
	[SerializeField] private tk2dClippedSprite healthBarFillSprite;
	[SerializeField] private EllipsoidParticleEmitter poisonParticles;
	[SerializeField] private EllipsoidParticleEmitter freezeIceParticles;
	[SerializeField] private EllipsoidParticleEmitter freezeSnowParticles;
	[SerializeField] private EllipsoidParticleEmitter ghostParticles;
	[SerializeField] private Transform fallAnimationContainer;
	[SerializeField] private Animator fallAnimator;
	[SerializeField] private tk2dSprite stunSprite;
	[SerializeField] private Transform bossTransform;

	/// <summary>
	/// Used only during the death fall, to look for "LHorse" colliders under the boss's collider
	/// rectangle.
	/// </summary>
	private AreaCaster raycaster;
	/// <summary>
	/// Vertical hop state set by JumpHitAnimation; CustomUpdate reads it while rushing.
	/// </summary>
	private JumpData jumpData;
	private Constants.Enemy.BossStates state;
	private Vector2 speed;
	private bool alreadyRushed;
	private BigInteger poisonDamageAbsorbed;
	private float poisonImmunityInterval;
	private HittableByFire hittableByFireComponent;
	private float frozenManuallyTimeout;
	private bool frozenByAbility;
	private float stunTimeout;
	private bool stunned;
	/// <summary>
	/// While this is set, LateUpdate forces bossTransform.rotation back to lockedRotation after
	/// animation has run.
	/// </summary>
	private bool lockRotation;
	private Quaternion lockedRotation;
	private bool bouncingBack;
	/// <summary>
	/// Remaining bounce-back travel, in the same units as speed.x. Each rushing update subtracts
	/// the speed it used.
	/// </summary>
	private float bounceBackDistance;
	private float poisonSlowDownPercentage;
	/// <summary>
	/// DOTween id for the hit sequence, built once per object from GetHashCode. Starting a new hit
	/// completes the previous one through this id.
	/// </summary>
	private string enemyHitAnimationID;
	public float StunTimeout
	{
		get { return this.stunTimeout; }
		set
		{
			// The value is clamped to 0..999, and stunned is derived from it. The star tween is
			// restarted only when stunned flips.
			this.stunTimeout = Mathf.Clamp(value, 0f, 999f);

			var newStunned = (Utils.CompareFloatApprox(this.stunTimeout, 0f, .001f) > 0);
			if(this.stunned != newStunned)
			{
				this.stunned = newStunned;

				// Any grow or shrink tween still running for this boss is killed first, so the two
				// can never run against each other on the same scale.
				DOTween.Kill("stun" + GetHashCode(), false);
				if(this.stunned)
				{
					if(!this.stunSprite.gameObject.activeSelf)
					{
						this.stunSprite.gameObject.SetActive(true);
					}

					this.stunSprite.transform.DOScale(new Vector3(1f, 1f, this.stunSprite.transform.localScale.z), .1f).SetEase(Ease.OutSine).SetId("stun" + GetHashCode());
				}
				else
				{
					// Shrinking takes .5 seconds, and the sprite is deactivated only when the
					// tween completes. CustomUpdate keeps spinning it while it is still active.
					this.stunSprite.transform.DOScale(new Vector3(0f, 0f, this.stunSprite.transform.localScale.z), .5f).SetEase(Ease.OutSine).SetId("stun" + GetHashCode()).OnComplete(() =>
					{
						this.stunSprite.gameObject.SetActive(false);
					});
				}
			}
		}
	}
	public string EnemyTag { get; private set; }
	
	/// <summary>
	/// This resets every per-fight value, so the same object can be reused. The raycaster, the fire
	/// component subscription and the hit id are created only on the first call, so
	/// HandleOnFireTick is subscribed once. A null newHealth means full health.
	/// </summary>
	public void InitBoss(int bossType, BigInteger newInitialHealth, bool alreadyRushedAtLeastOnce=false, BigInteger newHealth=null)
	{
		if(this.raycaster == null)
		{
			this.raycaster = new AreaCaster(1, "LHorse");
		}

		if(this.jumpData == null)
		{
			this.jumpData = new JumpData();
		}
		else
		{
			this.jumpData.Init();
		}
		
		this.bossTransform.localPosition = new Vector3(Constants.Gameplay.XBorderFar, -3.56f, -4f);
		this.bossTransform.localRotation = Quaternion.Euler(Vector3.zero);
		this.bossTransform.localScale = new Vector3(1f, 1f, 1f);
		this.tag = "Boss";
		this.sprite.transform.localRotation = Quaternion.Euler(Vector3.zero);
		this.sprite.transform.localScale = new Vector3(1f, 1f, 1f);
		this.sprite.color = Color.white;
		this.animator.enabled = true;
		this.fallAnimationContainer.transform.localPosition = Vector3.zero;
		this.fallAnimationContainer.gameObject.SetActive(false);
		this.fallAnimator.transform.localPosition = new Vector3(0f, 0f, -1.5f);
		this.fallAnimator.transform.localRotation = Quaternion.Euler(Vector3.zero);
		this.fallAnimator.transform.localScale = new Vector3(1f, 1f, 1f);
		this.fallAnimator.enabled = false;
		this.stunSprite.transform.localScale = new Vector3(0f, 0f, 1f);	
		this.IsMega = false;
		this.Lives = 0;
		this.state = Constants.Enemy.BossStates.Hidden;
		// The tag is "b" plus the type padded to two digits; bossType 7 gives "b07".
		this.EnemyTag = "b" + bossType.ToString("00");
		this.InitialHealth = newInitialHealth;
		this.Health = (newHealth == null ? newInitialHealth : newHealth);
		this.speed = Vector2.zero;	
		this.alreadyRushed = alreadyRushedAtLeastOnce;
		// The value is assigned through the property so the tint and poison particles are reset as
		// well.
		this.PoisonDamageAbsorbed = 0;
		// forceSet makes sure the ice and snow particles are switched off even if Frozen is
		// already false.
		SetFrozen(false, true);
		this.StunTimeout = 0;
		this.poisonImmunityInterval = .2f;
		if(this.hittableByFireComponent == null)
		{
			this.hittableByFireComponent = GetComponentInChildren<HittableByFire>();
			this.hittableByFireComponent.Init(this);
			this.hittableByFireComponent.OnHit += HandleOnFireTick;
		}
		this.hittableByFireComponent.Reset(true);
		this.lockRotation = false;
		this.lockedRotation = (Quaternion.AngleAxis(0f, Vector3.forward));
		this.bouncingBack = false;
		this.bounceBackDistance = 0f;

		// Types up to 30 come from BossesAtlas, higher types from BossesAtlas2, and both use the
		// sprite name "boss_NN".
		if(bossType <= 30)
		{
			this.sprite.SetSprite(MainManager.Instance.BossesAtlas, "boss_" + bossType.ToString("00"));
		}
		else
		{
			this.sprite.SetSprite(MainManager.Instance.BossesAtlas2, "boss_" + bossType.ToString("00"));
		}
		// The collider is as wide as the sprite's untrimmed half-width (extents.x) and as tall as
		// its full untrimmed height, so it is narrower than the drawn sprite.
		this.boxCollider.size = new Vector2(this.sprite.GetUntrimmedBounds().extents.x, this.sprite.GetUntrimmedBounds().size.y);
		this.boxCollider.offset = new Vector2(0f, sprite.GetBounds().center.y);

		this.healthBar.gameObject.SetActive(true);
		this.healthBar.transform.localPosition = new Vector3(0f, this.sprite.GetBounds().max.y + .1f, this.healthBar.transform.localPosition.z);
		this.healthBarBackgroundSprite.scale = new Vector3(this.boxCollider.size.x / 0.32f, .5f, 1f);	// 0.32f is field width/height
		// The fill is .2 smaller than the background on both axes. A 1.6-wide collider gives a
		// background scale of 5 by .5 and a fill of 4.8 by .3.
		this.healthBarFillSprite.scale = new Vector3(this.healthBarBackgroundSprite.scale.x - .2f, this.healthBarBackgroundSprite.scale.y - .2f, 1f);
		this.healthBar.Value = Utils.GetBigIntegerPercentage(InitialHealth, Health);

		// The stun sprite is raised by the sprite's full height minus its own half-height.
		this.stunSprite.transform.localPosition = new Vector3(0f, this.sprite.GetBounds().size.y - this.stunSprite.GetBounds().extents.y, this.stunSprite.transform.localPosition.z);

		if(this.enemyHitAnimationID == null)
		{
			this.enemyHitAnimationID = GetHashCode() + "enemyhit";
		}
	}
	/// <summary>
	/// This matches InitBoss, but sets IsMega and Lives and picks its sprite from the mega boss
	/// atlases.
	/// </summary>
	public void InitMegaBoss(int megaBossLevel, int newLives, BigInteger newInitialHealth, bool alreadyRushedAtLeastOnce=false, BigInteger newHealth=null)
	{
		if(this.raycaster == null)
		{
			this.raycaster = new AreaCaster(1, "LHorse");
		}

		if(this.jumpData == null)
		{
			this.jumpData = new JumpData();
		}
		else
		{
			this.jumpData.Init();
		}
		
		this.bossTransform.localPosition = new Vector3(Constants.Gameplay.XBorderFar, -3.56f, -4f);
		this.bossTransform.localRotation = Quaternion.Euler(Vector3.zero);
		this.bossTransform.localScale = new Vector3(1f, 1f, 1f);
		this.tag = "Boss";
		this.sprite.transform.localRotation = Quaternion.Euler(Vector3.zero);
		this.sprite.transform.localScale = new Vector3(1f, 1f, 1f);
		this.sprite.color = Color.white;
		this.animator.enabled = true;
		this.fallAnimationContainer.transform.localPosition = Vector3.zero;
		this.fallAnimationContainer.gameObject.SetActive(false);
		this.fallAnimator.transform.localPosition = new Vector3(0f, 0f, -1.5f);
		this.fallAnimator.transform.localRotation = Quaternion.Euler(Vector3.zero);
		this.fallAnimator.transform.localScale = new Vector3(1f, 1f, 1f);
		this.fallAnimator.enabled = false;
		this.stunSprite.transform.localScale = new Vector3(0f, 0f, 1f);	
		this.IsMega = true;
		this.Lives = newLives;
		this.state = Constants.Enemy.BossStates.Hidden;
		// A mega boss with more than one life has no EnemyTag and uses its ghost sprite. Only the
		// last life gets "mbNN".
		this.EnemyTag = (this.Lives <= 1 ? "mb" + megaBossLevel.ToString("00") : null);
		this.InitialHealth = newInitialHealth;
		this.Health = (newHealth == null ? newInitialHealth : newHealth);
		this.speed = Vector2.zero;	
		this.alreadyRushed = alreadyRushedAtLeastOnce;
		this.PoisonDamageAbsorbed = 0;
		SetFrozen(false, true);
		this.StunTimeout = 0;
		this.poisonImmunityInterval = .2f;
		if(this.hittableByFireComponent == null)
		{
			this.hittableByFireComponent = GetComponentInChildren<HittableByFire>();
			this.hittableByFireComponent.Init(this);
			this.hittableByFireComponent.OnHit += HandleOnFireTick;
		}
		this.hittableByFireComponent.Reset(true);
		this.lockRotation = false;
		this.lockedRotation = (Quaternion.AngleAxis(0f, Vector3.forward));
		this.bouncingBack = false;
		this.bounceBackDistance = 0f;

		if(this.Lives > 1)
		{
			// The level wraps into 1..10: level 13 gives (12 % 10) + 1 = 3, so "megabossGhost_03";
			// level 10 gives 10.
			this.sprite.SetSprite(MainManager.Instance.MegaBossesGhostsAtlas, "megabossGhost_" + (((megaBossLevel) - 1)%10 + 1).ToString("00"));
			this.ghostParticles.gameObject.SetActive(true);
		}
		else
		{
			this.sprite.SetSprite(MainManager.Instance.MegaBossesAtlas, "megaboss_" + (((megaBossLevel) - 1)%10 + 1).ToString("00"));
			this.ghostParticles.gameObject.SetActive(false);
		}
		this.boxCollider.size = new Vector2(this.sprite.GetUntrimmedBounds().extents.x, this.sprite.GetUntrimmedBounds().size.y);
		this.boxCollider.offset = new Vector2(0f, this.sprite.GetBounds().center.y);

		this.healthBar.gameObject.SetActive(true);
		this.healthBar.transform.localPosition = new Vector3(0f, this.sprite.GetBounds().max.y + .1f, this.healthBar.transform.localPosition.z);
		this.healthBarBackgroundSprite.scale = new Vector3(this.boxCollider.size.x / 0.32f, .5f, 1f);	// 0.32f is field width/height
		this.healthBarFillSprite.scale = new Vector3(this.healthBarBackgroundSprite.scale.x - .2f, this.healthBarBackgroundSprite.scale.y - .2f, 1f);
		this.healthBar.Value = Utils.GetBigIntegerPercentage(InitialHealth, Health);

		this.stunSprite.transform.localPosition = new Vector3(0f, this.sprite.GetBounds().size.y - this.stunSprite.GetBounds().extents.y, this.stunSprite.transform.localPosition.z);

		if(this.enemyHitAnimationID == null)
		{
			this.enemyHitAnimationID = GetHashCode() + "enemyhit";
		}
	}
	
	/// <summary>
	/// This is a fraction applied only while poison is positive; 0.3 leaves the boss at 70% of its
	/// rushing speed.
	/// </summary>
	public void SetPoisonSlowDownPercantage(float newValue)
	{
		this.poisonSlowDownPercentage = newValue;
	}

	/// <summary>
	/// Speeds are in hundredths of a world unit per 60 fps frame: Translate uses speed.x / 100 *
	/// smoothDeltaTime * 60. A speed of -10 at 60 fps moves -0.1 units per frame. speed.y is
	/// applied as a direct position delta.
	/// </summary>
	public void CustomUpdate()
	{
		if(IsStillAlive)
		{
			switch(this.state)
			{
				case Constants.Enemy.BossStates.ReadyToRush:
				{
					// Move to right border before rushing
					if(this.bossTransform.localPosition.x > MainManager.Instance.GlobalCameraRect.xMax)
					{
						// Walks in at three quarters of BossSpeed and stops once its x reaches the
						// camera's right edge. It then waits there until Rush is called.
						this.speed.x = -MainManager.Instance.DynamicBalanceData.BossSpeed * .75f;
					}
					else
					{
						this.speed.x = 0f;
					}					
					this.speed.y = 0f;
					break;
				}

				case Constants.Enemy.BossStates.Hidden:
				case Constants.Enemy.BossStates.Defeated:
				{
					this.speed.x = 0f;
					this.speed.y = 0f;
					break;
				}

				case Constants.Enemy.BossStates.RushingNow:
				{
					// Either rush horizontally or continue backwards
					if(this.bossTransform.localPosition.x > MainManager.Instance.GlobalCameraRect.xMin - this.sprite.GetBounds().extents.x * 1.25f - this.sprite.GetBounds().center.x)
					{
						if(!this.bouncingBack)
						{
							// Freezing stops leftward movement but not a bounce-back, which is
							// handled in the else branch below.
							if(this.Frozen)
							{
								this.speed.x = 0f;
							}
							else if(this.stunned)
							{
								// Stunned bosses move at one fifth speed, and poison multiplies
								// that by 1 minus the slow-down. BossSpeed 10 with a .5 slow-down
								// gives -10 / 5 * .5 = -1.
								this.speed.x = -MainManager.Instance.DynamicBalanceData.BossSpeed / 5f * (this.PoisonDamageAbsorbed > 0 ? (1f - poisonSlowDownPercentage) : 1f);
							}
							else
							{
								this.speed.x = -MainManager.Instance.DynamicBalanceData.BossSpeed * (this.PoisonDamageAbsorbed > 0 ? (1f - poisonSlowDownPercentage) : 1f);
							}
						}
						else
						{
							// Bounce-back moves right at up to BossSpeed * 2.25 per update and
							// uses up the remaining distance by the same amount.
							this.speed.x = Mathf.Clamp(this.bounceBackDistance, 0f, MainManager.Instance.DynamicBalanceData.BossSpeed * BOUNCE_MULTIPLIER_A);
							this.bounceBackDistance -= this.speed.x;

							// If the next step would cross the right limit (the camera edge minus
							// the sprite's half-width), the speed is replaced by the clamped
							// remaining gap.
							if(this.bossTransform.localPosition.x + this.speed.x/100f * Time.smoothDeltaTime*60f > MainManager.Instance.GlobalCameraRect.xMax - this.sprite.GetBounds().extents.x - this.sprite.GetBounds().center.x)
							{
								this.speed.x = Mathf.Clamp(MainManager.Instance.GlobalCameraRect.xMax - this.sprite.GetBounds().extents.x - this.sprite.GetBounds().center.x - bossTransform.localPosition.x, 0f, MainManager.Instance.DynamicBalanceData.BossSpeed * BOUNCE_MULTIPLIER_A);
							}

							// Once the distance is used up, the next update resumes the normal
							// leftward rush.
							if(this.bounceBackDistance <= 0f)
							{
								this.bouncingBack = false;
								this.bounceBackDistance = 0f;
							}
						}

						// Hit jump
						if(this.jumpData.IsValid())
						{
							this.jumpData.Update();
							// jumpData supplies an absolute target y, and the difference from the
							// current y becomes this frame's vertical delta.
							this.speed.y = this.jumpData.CurrentY - this.transform.localPosition.y;
						}
						else
						{
							this.speed.y = 0f;
						}
					}
					else
					{
						// This is read before alreadyRushed is set, so only the first completed
						// rush reports true.
						bool thisWasFirstRush = !this.alreadyRushed;

						this.speed = Vector2.zero;
						this.alreadyRushed = true;
						// State stays RushingNow and the position does not change. Unless a
						// handler changes the state, for example through Hide or PrepareToRush,
						// the event is raised again on the next update.
						DispatchOnRushFinished(this, thisWasFirstRush);
					}
					break;
				}
			}
			
			this.bossTransform.Translate(this.speed.x/100f * Time.smoothDeltaTime*60f, this.speed.y, 0f);
		}

		if(this.stunSprite.gameObject.activeSelf)
		{
			// Spins at 60 degrees per second clockwise. This runs even when the boss is dead, so a
			// shrinking star keeps turning.
			this.stunSprite.transform.Rotate(Vector3.forward * -60f * Time.smoothDeltaTime);
		}
	}

	/// <summary>
	/// Every timer here drops by a fixed .05 per call, so the method assumes it is called every .05
	/// seconds. A StunTimeout of 1 lasts 20 calls, and poison ticks every 4 calls (.2 / .05).
	/// </summary>
	public void InfrequentUpdate()
	{
		if(IsStillAlive)
		{
			// Pause animation while standing still
			if(this.speed.x < 0f && this.animator.speed == 0f)
			{
				this.animator.speed = 1f;
			}
			else if(this.speed.x == 0f && this.animator.speed > 0f)
			{
				this.animator.speed = 0f;
			}

			if(this.state == Constants.Enemy.BossStates.RushingNow)
			{
				// Poison ticks
				if(!this.PoisonDamageAbsorbed.IsZero && !this.PoisonDamageAbsorbed.IsNegative)
				{
					this.poisonImmunityInterval -= .05f;
					
					if(this.poisonImmunityInterval <= 0f)
					{
						this.poisonImmunityInterval = .2f;

						DispatchOnPoisonTick();
					}
				}

				// Fire ticks
				if(this.state == Constants.Enemy.BossStates.RushingNow)
				{
					this.hittableByFireComponent.InfrequentUpdate();
				}
			}
			
			// Stun timeout
			if(this.stunned)
			{
				// The value is assigned through the property so that reaching zero clears stunned
				// and starts the shrink tween.
				this.StunTimeout -= .05f;
			}

			// Ice timeout
			if(this.Frozen)
			{
				// This shortens only the manual timeout; a freeze from the ability flag stays
				// until Freeze(false) is called.
				this.FrozenManuallyTimeout -= .05f;
			}

			// Disable poison particles if appropriate
			if(this.PoisonDamageAbsorbed.IsZero || this.PoisonDamageAbsorbed.IsNegative)
			{
				// The object is hidden only after its last particle has faded, so the particles
				// already emitted are not cut off.
				if(this.poisonParticles.gameObject.activeSelf && this.poisonParticles.particleCount == 0)
				{
					this.poisonParticles.gameObject.SetActive(false);
				}
			}

			// Disable frozen snow particles if appropriate
			if(!this.Frozen)
			{
				if(this.freezeSnowParticles.gameObject.activeSelf && this.freezeSnowParticles.particleCount == 0)
				{
					this.freezeSnowParticles.gameObject.SetActive(false);
				}
			}
		}
	}

	void LateUpdate()
	{
		if(this.lockRotation)
		{
			this.bossTransform.rotation = this.lockedRotation;
		}
	}
	
	/// <summary>
	/// Clears poison, fire, freeze and stun, and keeps the boss on the default layer until Rush
	/// moves it to ENEMIES. A real rush starts 1.25 half-widths past the right edge, and
	/// CustomUpdate walks it in. A fake rush starts past the left edge.
	/// </summary>
	public void PrepareToRush(bool fakeRush)
	{
		this.PoisonDamageAbsorbed = 0;
		this.poisonImmunityInterval = .2f;
		this.hittableByFireComponent.Reset(true);
		SetFrozen(false, true);
		this.StunTimeout = 0;

		this.bouncingBack = false;
		this.bounceBackDistance = 0f;
		
		this.state = Constants.Enemy.BossStates.ReadyToRush;
		this.gameObject.layer = Constants.Layers.DEFAULT;
		this.sprite.gameObject.SetActive(true);
		if(!fakeRush)
		{
			this.bossTransform.localPosition = new Vector3(MainManager.Instance.GlobalCameraRect.xMax + this.sprite.GetBounds().extents.x * 1.25f - this.sprite.GetBounds().center.x, this.bossTransform.localPosition.y, this.bossTransform.localPosition.z);
		}
		else
		{
			this.bossTransform.localPosition = new Vector3(MainManager.Instance.GlobalCameraRect.xMin - this.sprite.GetBounds().extents.x * 1.25f - this.sprite.GetBounds().center.x, this.bossTransform.localPosition.y, this.bossTransform.localPosition.z);
		}

		MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.BossAppear, 1f, _pitchMax:1f, _pitchMin:.1f, _boostableSounds:SoundManager.BOSS_SOUNDS);	
	}
	
	/// <summary>
	/// PrepareToRush must be called first, because this only changes the state and layer and does
	/// not position the boss.
	/// </summary>
	public void Rush()
	{
		this.state = Constants.Enemy.BossStates.RushingNow;
		this.gameObject.layer = Constants.Layers.ENEMIES;
	}

	public void Hide()
	{
		this.state = Constants.Enemy.BossStates.Hidden;
		this.gameObject.layer = Constants.Layers.DEFAULT;
		this.sprite.gameObject.SetActive(false);
		// XBorderFar is also the x where both init methods place the boss.
		this.bossTransform.localPosition = new Vector3(Constants.Gameplay.XBorderFar, this.bossTransform.localPosition.y, this.bossTransform.localPosition.z);
	}

	public void Defeat()
	{
		this.state = Constants.Enemy.BossStates.Defeated;
		this.gameObject.layer = Constants.Layers.DEFAULT;
		// Only tweens on this.transform are killed; sprite hit tweens and the stun tween are left
		// running.
		if(DOTween.IsTweening(this.transform))
		{
			this.transform.DOKill();
		}
	}

	public void RestoreHealth()
	{
		this.Health = this.InitialHealth;
		this.healthBar.Value = Utils.GetBigIntegerPercentage(InitialHealth, Health);
	}

	/// <summary>
	/// Returns NoResult for a boss already at zero health, Injured if it survives and Defeated
	/// otherwise. The boss state is not checked. Every listed damage type is handled the same way,
	/// and any other type throws. The callback runs only after a kill, from the death coroutine.
	/// </summary>
	public Constants.Enemy.HitResults Hit(BigInteger damage, float damageCoefficient, Constants.Gameplay.DamageTypes damageType, bool critical, bool bounceHit, Transform nextPowerupButtonSkullsContainer, Action<BossController,Constants.Enemy.HitResults,bool> onFinishedCallback, bool demoMode=false)
	{
		Constants.Enemy.HitResults result = Constants.Enemy.HitResults.NoResult;

		if(IsStillAlive)
		{
			switch(damageType)
			{
				case Constants.Gameplay.DamageTypes.Sword:
				case Constants.Gameplay.DamageTypes.Spear:
				case Constants.Gameplay.DamageTypes.Lightning:
				case Constants.Gameplay.DamageTypes.Snowball:
				case Constants.Gameplay.DamageTypes.Cannon:
				case Constants.Gameplay.DamageTypes.Bow:
				case Constants.Gameplay.DamageTypes.Poison:
				case Constants.Gameplay.DamageTypes.Fire:
				case Constants.Gameplay.DamageTypes.Freeze:
				case Constants.Gameplay.DamageTypes.Hypnotize:
				case Constants.Gameplay.DamageTypes.DinoLightning:
				case Constants.Gameplay.DamageTypes.SkeletonBomb:
				case Constants.Gameplay.DamageTypes.SpikeHurricane:
				case Constants.Gameplay.DamageTypes.OtherDamage:
				{
					// The boss survives only if damage is strictly less than Health. Health 100
					// with damage 100 is a kill, and Health is set to 0.
					if(this.Health - damage > 0)
					{
						result = Constants.Enemy.HitResults.Injured;
                        this.Health -= damage;
						this.healthBar.Value = Utils.GetBigIntegerPercentage(InitialHealth, Health);
							
						// Bounce hits and most damage types play the sprite shake. DinoLightning,
						// SkeletonBomb and SpikeHurricane without a bounce make the boss hop
						// instead.
						if(bounceHit || (damageType != Constants.Gameplay.DamageTypes.DinoLightning && damageType != Constants.Gameplay.DamageTypes.SkeletonBomb && damageType != Constants.Gameplay.DamageTypes.SpikeHurricane))
						{
							HitAnimation(critical, bounceHit, demoMode);
						}
						else
						{
							JumpHitAnimation(damageCoefficient, damageType);
						}

						if(bounceHit)
						{
							this.bouncingBack = true;
							// This replaces any bounce still in progress. BossSpeed 10 with a
							// critical gives 10 * 22.5 * 1.75 = 393.75.
							this.bounceBackDistance = MainManager.Instance.DynamicBalanceData.BossSpeed * BOUNCE_MULTIPLIER_B * (critical ? 1.75f : 1f);
						}
					}
					else
					{
						result = Constants.Enemy.HitResults.Defeated;
						this.Health = 0;
						this.healthBar.Value = Utils.GetBigIntegerPercentage(InitialHealth, Health);

						StartCoroutine(DeathAnimationCoroutine(onFinishedCallback, result, nextPowerupButtonSkullsContainer));

						// Random.Range with int bounds excludes the maximum, so one of three death
						// sounds is picked. Mega bosses get a lower maximum pitch.
						switch(Random.Range(0, 3))
						{
							case 0: MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.BossDeath1, _volumeScale:1f, _pitchMax:(this.IsMega == false ? 1f : 0.66f), _pitchMin:.1f, _boostableSounds:SoundManager.BOSS_SOUNDS); break;
							case 1: MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.BossDeath2, _volumeScale:1f, _pitchMax:(this.IsMega == false ? 1f : 0.66f), _pitchMin:.1f, _boostableSounds:SoundManager.BOSS_SOUNDS); break;
							case 2: MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.BossDeath3, _volumeScale:1f, _pitchMax:(this.IsMega == false ? 1f : 0.66f), _pitchMin:.1f, _boostableSounds:SoundManager.BOSS_SOUNDS); break;
						}
					}
					break;
				}
				
				default:
				{
					throw new ArgumentOutOfRangeException();
				}
			}
		}

		return result;
	}
	/// <summary>
	/// Completing the previous sequence first snaps the sprite back to rest before the new shake. A
	/// critical, non-demo, non-bounce hit tilts by -17.5 to -26.25 degrees, stretches y to 1.2625
	/// and shifts x by .175, then returns from .0875 seconds over .0875 seconds.
	/// </summary>
	private Sequence HitAnimation(bool critical, bool bounceHit, bool demoMode = false)
	{
		DOTween.Complete(this.enemyHitAnimationID);

		float tweenMultiplier = (critical ? 1.75f : 1f) * (demoMode ? .75f : 1f);
		float tweenMultiplierHit = (bounceHit ? BOUNCE_MULTIPLIER_A : 1f);
		
		Sequence hitSequence = DOTween.Sequence().SetId(this.enemyHitAnimationID);

		hitSequence.Insert(0f, this.sprite.transform.DOLocalRotate(Vector3.forward * Random.Range(-15f, -10f) * tweenMultiplier, .01f));
		hitSequence.Insert(0f, this.sprite.transform.DOScaleY(1f + .15f * tweenMultiplier, .01f));
		
		if(!bounceHit)
		{
			// A bounce hit replaces the plain shift with a .75-high jump and stretches the timings
			// by 2.25.
			hitSequence.Insert(0f, this.sprite.transform.DOLocalMoveX(.1f * tweenMultiplier, .01f * tweenMultiplierHit));
		}
		else
		{
			hitSequence.Insert (0f, this.sprite.transform.DOLocalJump(Vector3.right * .1f * tweenMultiplier, .75f, 1, .1f * tweenMultiplierHit));
		}
		
		hitSequence.Insert(.05f * tweenMultiplier * tweenMultiplierHit, this.sprite.transform.DOLocalRotate(Vector3.zero, .05f * tweenMultiplier * tweenMultiplierHit));
		hitSequence.Insert(.05f * tweenMultiplier * tweenMultiplierHit, this.sprite.transform.DOScaleY(1f, .05f * tweenMultiplier * tweenMultiplierHit));
		hitSequence.Insert(.05f * tweenMultiplier * tweenMultiplierHit, this.sprite.transform.DOLocalMoveX(0f, .05f * tweenMultiplier * tweenMultiplierHit));

		return hitSequence;
	}
	/// <summary>
	/// The third argument, -3.56, matches the y both init methods give the boss. The fourth
	/// argument is -3.56 plus .375 to .625 for DinoLightning, plus half of damageCoefficient for
	/// SkeletonBomb, and plus 1.375 to 1.625 for SpikeHurricane.
	/// </summary>
	private void JumpHitAnimation(float damageCoefficient, Constants.Gameplay.DamageTypes damageType)
	{
		switch(damageType)
		{
			case Constants.Gameplay.DamageTypes.DinoLightning:
			{
				this.jumpData.Init(.01f, .1f, -3.56f, -3.56f + Random.Range(.75f, 1.25f) * .5f, this.transform.localPosition.y);
				break;
			}
			case Constants.Gameplay.DamageTypes.SkeletonBomb:
			{
				this.jumpData.Init(.05f, .25f, -3.56f, -3.56f + damageCoefficient * .5f, this.transform.localPosition.y);
				break;
			}
			case Constants.Gameplay.DamageTypes.SpikeHurricane:
			{
				this.jumpData.Init(.5f, .5f, -3.56f, -3.56f + Random.Range(2.75f, 3.25f) * .5f, this.transform.localPosition.y);
				break;
			}
			default:
			{
				throw new ArgumentOutOfRangeException();
			}
		}
	}
	/// <summary>
	/// The fall container is moved out to the boss's parent at the boss's world position, and the
	/// boss is then reparented under the fall animator with its world pose kept. This lets one of
	/// ten random clips, fall01 to fall10, carry it down. Both parents are restored at the end.
	/// </summary>
	private IEnumerator DeathAnimationCoroutine(Action<BossController,Constants.Enemy.HitResults,bool> onFinishedCallback, Constants.Enemy.HitResults currentHitResult, Transform nextPowerupButtonSkullsContainer)
	{
		DOTween.Complete(this.enemyHitAnimationID);

		var originalParent = this.bossTransform.parent;
        var originalPosition = this.bossTransform.position;
		this.hittableByFireComponent.Reset(false);
		this.healthBar.gameObject.SetActive(false);

		// Displays death animation and handles skulls fall animation
		this.animator.enabled = false;
		this.fallAnimationContainer.transform.SetParent(this.bossTransform.parent, false);
		this.fallAnimationContainer.transform.position = originalPosition;
		this.fallAnimationContainer.gameObject.SetActive(true);
		this.fallAnimator.enabled = true;
		this.fallAnimator.Play("fall" + string.Format("{0:00}", Random.Range(1, 11)));
		this.bossTransform.SetParent(this.fallAnimator.transform, true);

		bool alreadyContactedHorse = false;
		// Without a skulls container the loop runs until the boss is one collider height below the
		// camera bottom. With one, it stops one collider height above the container. It checks
		// every .05 seconds.
		while((nextPowerupButtonSkullsContainer == null && this.bossTransform.position.y > MainManager.Instance.GlobalCameraRect.yMin - this.boxCollider.size.y) || (nextPowerupButtonSkullsContainer != null && this.bossTransform.position.y > nextPowerupButtonSkullsContainer.position.y + this.boxCollider.size.y))
		{
			if(!alreadyContactedHorse)
			{
				this.raycaster.UpdateWithRectangle(new Vector2(this.boxCollider.bounds.min.x, this.boxCollider.bounds.max.y), new Vector2(this.boxCollider.bounds.max.x, this.boxCollider.bounds.min.y));
				if(this.raycaster.NumContactedColliders > 0)
				{
					// The loop body ends on its first pass, so however many colliders are hit the
					// event is raised once and the check is then skipped.
					for(int i = 0; i < this.raycaster.NumContactedColliders; ++i)
					{
						alreadyContactedHorse = true;
						DispatchOnHorseContactedWhenDead();
						break;
					}
				}
			}

			yield return new WaitForSeconds(.05f);
		}

		this.fallAnimator.enabled = false;
			
		// Scale skulls down / move skulls towards next powerup button
		if(nextPowerupButtonSkullsContainer != null)
		{
			Sequence deathSeq = DOTween.Sequence();

			// Over .5 seconds the skulls shrink to a tenth and fly to the container, and are then
			// hidden by a zero scale.
			deathSeq.Insert(0f, this.fallAnimator.transform.DOScale(new Vector3(.1f, .1f, 1f), .5f).SetEase(Ease.InSine));
			deathSeq.Insert(0f, this.fallAnimator.transform.DOMove(nextPowerupButtonSkullsContainer.transform.position, .5f).SetEase(Ease.InSine));
			yield return deathSeq.WaitForCompletion();

			this.fallAnimator.transform.localScale = new Vector3(0f, 0f, 1f);
		}

		this.bossTransform.SetParent(originalParent, true);
		// worldPositionStays is false here, so the container returns under this.transform with its
		// local position unchanged.
		this.fallAnimationContainer.transform.SetParent(this.transform, false);
		this.PoisonDamageAbsorbed = 0;
		SetFrozen(false, false);
		this.StunTimeout = 0;

		// Wait for fire particles to completely disappear before calling finish callback
		this.hittableByFireComponent.SyncParticlesManually();
		// Fire particle clearance is sped up every .05 seconds until none remain visible, and only
		// then is the callback invoked.
		while(this.hittableByFireComponent.GetIfAnyParticlesAreVisible())
		{
			this.hittableByFireComponent.SpeedUpParticlesClearance();
			yield return new WaitForSeconds(.05f);
		}

		if(onFinishedCallback != null)
		{
			onFinishedCallback(this, currentHitResult, false);
		}
	}
	/// <summary>
	/// The caller must start this with StartCoroutine. For .05 seconds LateUpdate holds the current
	/// rotation, while the fall container is moved to the boss's x and y and a new random fall clip
	/// is played.
	/// </summary>
	public IEnumerator BounceOffTheHorseCoroutine()
	{
		this.lockRotation = true;
		this.lockedRotation = this.bossTransform.rotation;
		
		this.fallAnimationContainer.transform.position = new Vector3(this.bossTransform.position.x, this.bossTransform.position.y, this.fallAnimationContainer.transform.position.z);

		this.fallAnimator.Play("fall" + string.Format("{0:00}", Random.Range(1, 11)));
		
		yield return new WaitForSeconds(.05f);
		
		this.lockRotation = false;
	}

	private void HandleOnFireTick(BigInteger damage)
	{
		// Fire damage is forwarded only while the boss is alive, so ticks arriving during the
		// death fall are dropped.
		if(IsStillAlive)
		{
			OnFireTick(this, damage);
		}
	}

	public Vector3 GetCenterPosition()
	{
		// Uses bossTransform's own x origin and the sprite bounds' centre height, so hit animation
		// offsets on the sprite are ignored.
		return this.bossTransform.TransformPoint(0f, this.sprite.GetBounds().center.y, 0f);
	}

	public Vector3 GetSpriteCenterPosition()
	{
		// Goes through the sprite's transform, so the result follows the sprite's current hit
		// tilt, stretch and shift.
		return this.sprite.transform.TransformPoint(0f, this.sprite.GetBounds().center.y, 0f);
	}

	public Vector3 GetCenterOffset()
	{
		return (Vector3.up * this.sprite.GetBounds().center.y);
	}

	public GameObject GetGameObject()
	{
		return this.gameObject;
	}

	public Constants.Enemy.EnemyTypes GetEnemyType()
	{
		return (this.IsMega ? Constants.Enemy.EnemyTypes.MegaBoss : Constants.Enemy.EnemyTypes.Boss);
	}

	public BoxCollider2D GetCollider()
	{
		return this.boxCollider;
	}

}
