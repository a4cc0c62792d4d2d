/*
 * Drives one monster: its stats, walking, hit reactions and its two ways of leaving play, a fall
 * on death and a walk to the right when hypnotized. Init can be called again on the same object;
 * it resets transforms, health, poison, fire and speech, and builds helper objects only once. An
 * owner calls CustomUpdate each frame to set speed and move, and InfrequentUpdate, whose timers
 * assume steps of 0.05. Hit cuts health, and on defeat starts a coroutine that signals the owner
 * through onFinishedCallback only once speech and fire particles are gone. Neighbor links and
 * events let the owner chain monsters together.
 */
using System;
using System.Collections;
using DG.Tweening;
using ScottGarland;
using UnityEngine;

public class MonsterController : MonoBehaviour, IHittable, IGameEntity
{
    /// <summary>
    /// Starts with an empty handler, so HandleOnFireTick can invoke it without a null check; the
    /// other events are null-checked in their Dispatch methods.
    /// </summary>
    public event Action<IHittable, BigInteger> OnFireTick = (target, damage) => { };
    /// <summary>
    /// Raised from InfrequentUpdate about every fourth call while PoisonDamageAbsorbed is positive,
    /// carrying the whole absorbed amount.
    /// </summary>
    public event OnPoisonTickHandler OnPoisonTick;
    /// <summary>
    /// Raised at most once per death fall, the first time the falling monster's collider rectangle
    /// overlaps a collider that the raycaster reports.
    /// </summary>
    public event OnHorseContactedWhenDeadHandler OnHorseContactedWhenDead;
    //Additional callback to an existing one in IHittable, because it needs specific handling when hypnotizing,
    //and we have access to MonsterController already in that context, so it's not necessary to create a specific
    //HypnotizedMonsterController, which would also perform this dispatching in a similar way.
    public event Action<MonsterController> OnMonsterDied;
    
    /// <summary>
    /// Raised by a hypnotized monster each time it reaches the x position of a monster to its
    /// right; the first argument is the hypnotized one.
    /// </summary>
    public event Action<MonsterController, MonsterController> OnHypnotizedEncounteredAnotherMonster;

    /// <summary>
    /// Walking animation; InfrequentUpdate toggles its speed between 0 and 1, and it is disabled
    /// during the death fall.
    /// </summary>
    [SerializeField] private Animator animator;
    [SerializeField] private tk2dSprite sprite;
    [SerializeField] private BoxCollider2D boxCollider;
    [SerializeField] private tk2dUIProgressBar healthBar;
    [SerializeField] private tk2dSprite healthBarBackgroundSprite;
    [SerializeField] private tk2dClippedSprite healthBarFillSprite;
    [SerializeField] private EllipsoidParticleEmitter poisonParticles;
    [SerializeField] private tk2dSprite speechBubbleSprite;
    [SerializeField] private tk2dTextMesh speechBubbleText;
    /// <summary>
    /// Holds the fall animation; during death it is moved under the monster's parent and the
    /// monster is placed under fallAnimator.
    /// </summary>
    [SerializeField] private Transform fallAnimationContainer;
    [SerializeField] private Animator fallAnimator;
    [SerializeField] private Transform monsterTransform;

    /// <summary>
    /// Created on the first Init and used only by DeathAnimationCoroutine to test for horse
    /// contact.
    /// </summary>
    private AreaCaster raycaster;
    /// <summary>
    /// Vertical motion source; while IsValid is true, each update sets the monster's y to CurrentY.
    /// </summary>
    private JumpData jumpData;

    private Constants.Enemy.MonsterTypes type;
    private Vector2 speed;

    /// <summary>
    /// Poison damage per tick; zero or negative means the monster is not poisoned.
    /// </summary>
    private BigInteger poisonDamageAbsorbed;
    /// <summary>
    /// Counts down by 0.05 per InfrequentUpdate from 0.2, giving a poison tick about every fourth
    /// call; it is not reset when poison ends.
    /// </summary>
    private float poisonImmunityInterval;

    private HittableByFire hittableByFireComponent;

    /// <summary>
    /// While true, LateUpdate pins monsterTransform to lockedRotation.
    /// </summary>
    private bool lockRotation = false;
    private Quaternion lockedRotation;

    /// <summary>
    /// Random size from 0.9 to 1, also used to size the health bar and to flip the sprite when
    /// hypnotized.
    /// </summary>
    private float visualScale;
    private int visualSubtype;

    /// <summary>
    /// DOTween id shared by every hit sequence of this monster, built once from GetHashCode so a
    /// new shake can complete the old one.
    /// </summary>
    private string enemyHitAnimationID;

    private PlayerController _player;

    /// <summary>
    /// Decremented by 0.05 per InfrequentUpdate; Speak sets it to 3, so the bubble closes after
    /// about 60 calls.
    /// </summary>
    private float speakCounter;
    /// <summary>
    /// True while a released bubble floats and fades; the end-of-life coroutines wait on it before
    /// calling back.
    /// </summary>
    private bool speakingIsBeingPropagated;

    public Constants.Enemy.MonsterTypes Type { get { return type; } } 

    public BigInteger InitialHealth { get; private set; }
    public BigInteger Health { get; private set; }
    public bool IsStillAlive { get { return Health > 0; } }

    public Vector2 Speed { get { return speed; } }

    /// <summary>
    /// Setting a positive value tints the sprite green and translucent and restarts the particles
    /// at the center; each such set clears existing particles. Setting zero or less restores white
    /// and stops emission, but the particle object stays active until InfrequentUpdate sees no
    /// particles left.
    /// </summary>
    public BigInteger PoisonDamageAbsorbed
    {
        get { return poisonDamageAbsorbed; }
        set
        {
            poisonDamageAbsorbed = value;
            if (poisonDamageAbsorbed.IsNegative || poisonDamageAbsorbed.IsZero)
            {
                sprite.color = new Color(1, 1, 1, 1);
                poisonParticles.emit = false;
            }
            else
            {
                sprite.color = new Color(0.75f, 1f, 0.6f, 0.75f);
                poisonParticles.transform.position = GetCenterPosition() - Vector3.forward * 0.2f;
                poisonParticles.gameObject.SetActive(true);
                poisonParticles.ClearParticles();
                poisonParticles.emit = true;
            }
        }
    }
    
    public HittableByFire FireComponent { get { return hittableByFireComponent; } }
    public string EnemyTag { get; private set; }
    
    /// <summary>
    /// Links set from outside; the left one decides what CustomUpdate walks toward, the right one
    /// is followed by HypnotizeCoroutine.
    /// </summary>
    public MonsterController ActiveMonsterToTheLeft { get; set; }
    public MonsterController ActiveMonsterToTheRight { get; set; }

    public bool IsSpeaking { get; private set; } 

    /// <summary>
    /// Restarts the bubble from scale zero even if it is already showing: DOKill stops a running
    /// grow or shrink, and both alphas go back to 1 because PropagateSpeakingToParent fades them to
    /// 0. Random.Range with integers excludes the upper bound, so one of the five speech sounds is
    /// always played.
    /// </summary>
    public void Speak(string text)
    {
        speechBubbleText.text = text;
        
        IsSpeaking = true;
        speakCounter = 3f;
        
        speechBubbleSprite.gameObject.SetActive(true);
        speechBubbleSprite.transform.DOKill();
        speechBubbleSprite.transform.localScale = new Vector3(0, 0, 1);
        speechBubbleSprite.transform.localPosition = new Vector3(0.7f, 2f, -2f);
        speechBubbleSprite.transform.localRotation = Quaternion.Euler(Vector3.zero);
        
        speechBubbleSprite.color = new Color(speechBubbleSprite.color.r, speechBubbleSprite.color.g, speechBubbleSprite.color.b, 1f);
        speechBubbleText.color =  new Color(speechBubbleText.color.r, speechBubbleText.color.g, speechBubbleText.color.b, 1f);
        
        speechBubbleSprite.transform.DOScale(new Vector3(1, 1, 1), 0.1f);
        
        switch (UnityEngine.Random.Range(0,5))
        {
            case 0:
                MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.MonsterSpeech1);
                break;
            case 1:
                MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.MonsterSpeech2);
                break; 
            case 2:
                MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.MonsterSpeech3);
                break; 
            case 3:
                MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.MonsterSpeech4);
                break; 
            case 4:
                MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.MonsterSpeech5);
                break;
        }
    }
    
    /// <summary>
    /// Immediate hides the bubble at once, as Init needs; otherwise it shrinks over 0.1 s and then
    /// deactivates.
    /// </summary>
    private void StopSpeaking(bool immediate)
    {
        IsSpeaking = false;
        speakCounter = 0f;

        speechBubbleSprite.transform.DOKill();
        if (!immediate)
        {
            speechBubbleSprite.transform.DOScale(new Vector3(0, 0, 1), 0.1f).OnComplete(() => speechBubbleSprite.gameObject.SetActive(false));
        }
        else
        {
            speechBubbleSprite.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Hands the bubble to the monster's parent, keeping its world pose, so it stays put while the
    /// monster falls or walks away. It rises one unit over 1 s while both alphas fade to 0 over 0.5
    /// s after a 0.5 s delay; when the rise ends it returns under this object and clears
    /// speakingIsBeingPropagated.
    /// </summary>
    private void PropagateSpeakingToParent()
    {
        speakingIsBeingPropagated = true;
        speechBubbleSprite.transform.SetParent(monsterTransform.parent, true);
        DOTween.ToAlpha(() => speechBubbleSprite.color, param => {speechBubbleSprite.color = param;}, 0, 0.5f).SetDelay(0.5f).SetId(speechBubbleSprite);
        speechBubbleSprite.transform.DOBlendableMoveBy(Vector3.up, 1f, false).OnComplete((() =>
        {
            speechBubbleSprite.transform.SetParent(transform, false);
            speakingIsBeingPropagated = false;
        }));
        DOTween.ToAlpha(() => speechBubbleText.color, param => {speechBubbleText.color = param;}, 0, 0.5f).SetDelay(0.5f).SetId(speechBubbleSprite);

        // Cleared so InfrequentUpdate does not run StopSpeaking and kill the bubble's tweens while
        // it floats away.
        IsSpeaking = false;
    }
    
    /// <summary>
    /// Places the monster on the ground line y = -3.56, the same value JumpHitAnimation passes as
    /// the ground height. monstersLevel indexes MonstersHealthList from 1, so it must be at least
    /// 1.
    /// </summary>
    public void Init(float xPosition, float monsterZCounter, PlayerController player, Constants.Enemy.MonsterTypes newType, int monstersLevel, int environmentType, bool spawnDamagedPotionApplied, BigInteger strongMonsterHealthMultiplier, float kingdomHealthMultiplier, int bossLevel, int hardenOverTimeBossCounter)
    {
        monsterTransform.localPosition = new Vector3(xPosition, -3.56f, monsterZCounter);
        monsterTransform.localRotation = Quaternion.Euler(Vector3.zero);
        monsterTransform.localScale = new Vector3(1, 1, 1);
        
        gameObject.layer = Constants.Layers.ENEMIES;
        sprite.transform.localPosition = Vector3.zero;
        sprite.transform.localRotation = Quaternion.Euler(Vector3.zero);
        sprite.transform.localScale = new Vector3(1, 1, 1);
        sprite.color = Color.white;
        
        animator.enabled = true;
        // Kept still until InfrequentUpdate sees leftward speed.
        animator.speed = 0;
        
        fallAnimationContainer.transform.localPosition = Vector3.zero;
        fallAnimationContainer.gameObject.SetActive(false);
        fallAnimator.transform.localPosition = new Vector3(0, 0, -1.5f);
        fallAnimator.transform.localRotation = Quaternion.Euler(Vector3.zero);
        fallAnimator.transform.localScale = new Vector3(1, 1, 1);
        fallAnimator.enabled = false;

        type = newType;
        
        
        // Health = base for the level × kingdomHealthMultiplier × (1 + ((bossLevel − 1) mod
        // MegaBossRushInterval) × increment) × (1 + hardenOverTimeBossCounter × over-time
        // increment). With bossLevel 7, interval 5, increment 0.1, counter 2, over-time increment
        // 0.05 and kingdom 1: 6 mod 5 = 1, so 1.1 × 1.1 = 1.21 times the base. For Strong the base
        // is first multiplied by strongMonsterHealthMultiplier. Other types keep the previous
        // health.
        switch (type)
        {
            case Constants.Enemy.MonsterTypes.Normal:                
                InitialHealth = Utils.MultiplyBigIntegerByFloat(MainManager.Instance.DynamicBalanceData.MonstersHealthList[monstersLevel - 1], kingdomHealthMultiplier
                                * ((1 + ((bossLevel - 1) % (MainManager.Instance.DynamicBalanceData.MegaBossRushInterval)
                                        * MainManager.Instance.DynamicBalanceData.MonstersHealthIncrementMultiplier))
                                   * (1 + ((hardenOverTimeBossCounter
                                            * MainManager.Instance.DynamicBalanceData.MonstersHealthIncrementMultiplierOverTime)))));
                Health = InitialHealth;
                // Spawns already hurt at 25 to 75 percent of InitialHealth; the health bar shows
                // the reduced share.
                if (spawnDamagedPotionApplied)
                {
                    Health = Utils.MultiplyBigIntegerByFloat(Health, UnityEngine.Random.Range(0.25f, 0.75f));
                }
                break;
            case Constants.Enemy.MonsterTypes.Strong:
                InitialHealth = Utils.MultiplyBigIntegerByFloat(MainManager.Instance.DynamicBalanceData.MonstersHealthList[monstersLevel - 1] * strongMonsterHealthMultiplier, kingdomHealthMultiplier
                                * (1 + (((bossLevel - 1) % (MainManager.Instance.DynamicBalanceData.MegaBossRushInterval))
                                        * MainManager.Instance.DynamicBalanceData.MonstersHealthIncrementMultiplier))
                                   * (1 + ((hardenOverTimeBossCounter
                                            * MainManager.Instance.DynamicBalanceData.MonstersHealthIncrementMultiplierOverTime))));
                Health = InitialHealth;
                if (spawnDamagedPotionApplied)
                {
                    Health = Utils.MultiplyBigIntegerByFloat(Health, UnityEngine.Random.Range(0.25f, 0.75f));
                }
                break;
        }

        SetEnvironmentType(environmentType);

        // The collider is half the sprite's untrimmed width and its full height, centered on the
        // untrimmed bounds.
        visualScale = UnityEngine.Random.Range(0.9f, 1f);
        sprite.scale = new Vector3(visualScale, visualScale, sprite.scale.z);
        boxCollider.size = new Vector2(sprite.GetUntrimmedBounds().size.x / 2f, sprite.GetUntrimmedBounds().size.y);
        boxCollider.offset = new Vector2(sprite.GetUntrimmedBounds().center.x, sprite.GetUntrimmedBounds().center.y);

        healthBar.gameObject.SetActive(true);
        healthBar.transform.localPosition = new Vector3(sprite.GetBounds().center.x, sprite.GetBounds().max.y + 0.1f, healthBar.transform.localPosition.z);
        healthBarBackgroundSprite.scale = new Vector3(boxCollider.size.x / 0.32f / visualScale, 0.5f, 1f);
        // The fill is 0.2 smaller than the background on both axes.
        healthBarFillSprite.scale = new Vector3(healthBarBackgroundSprite.scale.x - 0.2f, healthBarBackgroundSprite.scale.y - 0.2f, 1f);
        healthBar.Value = Utils.GetBigIntegerPercentage(InitialHealth, Health);
        speed = Vector2.zero;
        // Set through the property so the tint is cleared and poison emission stops.
        PoisonDamageAbsorbed = 0;
        poisonImmunityInterval = 0.2f;
        
        // Looked up and subscribed only on the first Init, so repeat Init calls do not stack OnHit
        // handlers.
        if (hittableByFireComponent == null)
        {
            hittableByFireComponent = GetComponentInChildren<HittableByFire>();
            hittableByFireComponent.Init(this);
            hittableByFireComponent.OnHit += HandleOnFireTick;
        }
        
        hittableByFireComponent.Reset(true);

        if (raycaster == null)
        {
            raycaster = new AreaCaster(1, new string[] { "LHorse" });
        }

        if (jumpData == null)
        {
            jumpData = new JumpData();
        }
        else
        {
            jumpData.Init();
        }

        // Hides any bubble left over from an earlier use at once, with no shrink tween.
        StopSpeaking(true);
        
        _player = player;
        
        // Built on the first Init only, so the id stays the same for this object.
        if (enemyHitAnimationID == null)
        {
            enemyHitAnimationID = GetHashCode() + "enemyhit";
        }
    }
    
    /// <summary>
    /// Speeds use units of 1/100 per 1/60 s, so a frame moves speed/100 × dt × 60. With no left
    /// neighbor the monster closes on the player down to MONSTER_APPROACH_DISTANCE; otherwise it
    /// closes the gap to its left neighbor. When the next step would overshoot, speed is chosen to
    /// land exactly: gap 0.01, dt 1/60 gives −0.01 × 100 / (1/60) / 60 = −1, a step of −0.01. A
    /// negative gap yields a positive speed that pushes the monster back.
    /// </summary>
    public void CustomUpdate()
    {
        // Speed is doubled while the player is idle. It is negated so a positive balance value
        // walks the monster left.
        var finalSpeed = -MainManager.Instance.DynamicBalanceData.MonsterSpeed * (_player.State == PlayerController.States.Idle ? 2 : 1);
        
        if (ActiveMonsterToTheLeft == null)
        {
            var distanceToPlayer = GetDistanceToPlayer();
            var compareDistanceToPlayer = Utils.CompareFloatApprox(distanceToPlayer, PlayerController.MONSTER_APPROACH_DISTANCE, 0.001f);
            if (compareDistanceToPlayer > 0)
            {
                var compareDistanceToPlayerAfterThisFrame = Utils.CompareFloatApprox(distanceToPlayer + finalSpeed/100f * Time.smoothDeltaTime * 60, PlayerController.MONSTER_APPROACH_DISTANCE, 0.001f);
                if (compareDistanceToPlayerAfterThisFrame >= 0)
                {
                    speed.x = finalSpeed;
                }
                else
                {
                    speed.x = -(distanceToPlayer - PlayerController.MONSTER_APPROACH_DISTANCE) * 100f / Time.smoothDeltaTime / 60;
                }
            }
            else if (compareDistanceToPlayer < 0)
            {
                speed.x = -(distanceToPlayer - PlayerController.MONSTER_APPROACH_DISTANCE) * 100f / Time.smoothDeltaTime / 60;
            }
            else
            {
                speed.x = 0;
            }
        }
        else
        {
            var distance = GetDistanceToNearestMonster();
            var compareDistance = Utils.CompareFloatApprox(distance, 0f, 0.001f);
            if (compareDistance > 0)
            {
                var compareNextFrame = Utils.CompareFloatApprox(distance + finalSpeed/100f * Time.smoothDeltaTime * 60, 0f, 0.001f);
                if (compareNextFrame >= 0)
                {
                    speed.x = finalSpeed;
                }
                else
                {
                    speed.x = -(distance) * 100f / Time.smoothDeltaTime / 60;
                }
            }
            else if (compareDistance < 0)
            {
                speed.x = -(distance) * 100f / Time.smoothDeltaTime / 60;
            }
            else
            {
                speed.x = 0;
            }
        }

        // speed.y is a whole displacement for this frame, not scaled by time, so the y follows
        // CurrentY.
        if (jumpData.IsValid())
        {
            jumpData.Update();
            speed.y = jumpData.CurrentY - transform.localPosition.y;
        }
        else
        {
            speed.y = 0;
        }
        
        monsterTransform.Translate(speed.x / 100f * Time.smoothDeltaTime * 60, speed.y, 0f);
    }
    
    /// <summary>
    /// Moves by the player's speed in the same units but opposite, so monsters scroll as the player
    /// moves.
    /// </summary>
    public void PlayerTranslate(float playerSpeedX)
    {
        monsterTransform.Translate(-playerSpeedX / 100f * Time.smoothDeltaTime * 60, 0f, 0f);
    }
    
    /// <summary>
    /// Runs after animation, so while locked it overrides any rotation the parent fall animation
    /// applies to monsterTransform.
    /// </summary>
    private void LateUpdate()
    {
        if (lockRotation)
        {
            monsterTransform.rotation = lockedRotation;
        }
    }

    /// <summary>
    /// The walk animation plays only while moving left; positive speed.x, from being pushed back,
    /// leaves the animator speed as it was.
    /// </summary>
    public void InfrequentUpdate()
    {       
        if (speed.x < 0 && animator.speed == 0)
        {
            animator.speed = 1;
        }
        else if (speed.x == 0 && animator.speed > 0)
        {
            animator.speed = 0;
        }

        // A counter at zero or below closes the bubble on the next call, with the shrink tween.
        if (IsSpeaking)
        {
            if (speakCounter <= 0f)
            {
                StopSpeaking(false);
            }
            else if (speakCounter > 0f)
            {
                speakCounter -= 0.05f;
            }
        }
        
        // Starting from 0.2, four decrements of 0.05 bring the interval to about zero, then it
        // resets to 0.2 and a tick is sent.
        if (!PoisonDamageAbsorbed.IsZero && !PoisonDamageAbsorbed.IsNegative)
        {
            poisonImmunityInterval -= 0.05f;
            if (poisonImmunityInterval <= 0)
            {
                poisonImmunityInterval = 0.2f;
                DispatchOnPoisonTick();
            }
        }

        // The particle object is switched off only once emitted particles have died out, so
        // stopping emission does not cut them short.
        if (PoisonDamageAbsorbed.IsZero || PoisonDamageAbsorbed.IsNegative)
        {
            if (poisonParticles.gameObject.activeSelf && poisonParticles.particleCount == 0)
            {
                poisonParticles.gameObject.SetActive(false);
            }
        }
        
        hittableByFireComponent.InfrequentUpdate();

    }
    
    private void DispatchOnPoisonTick()
    {
        if (OnPoisonTick != null)
        {
            OnPoisonTick(this, PoisonDamageAbsorbed);
        }
    }
    
    private void DispatchOnHorseContactedWhenDead()
    {
        if (OnHorseContactedWhenDead != null)
        {
            OnHorseContactedWhenDead(this);
        }
    }

    private void DispatchOnMonsterDied()
    {
        if (OnMonsterDied != null)
        {
            OnMonsterDied(this);
        }
    }

    private void DispatchOnHypnotizedEncounteredAnotherMonster(MonsterController anotherMonster)
    {
        if (OnHypnotizedEncounteredAnotherMonster != null)
        {
            OnHypnotizedEncounteredAnotherMonster(this, anotherMonster);
        }
    }
    
    #region IHittable implementation

    /// <summary>
    /// Returns NoResult and changes nothing once Health is 0, so hits on a dying monster are
    /// ignored. OnMonsterDied is dispatched before Health is set to 0, so its handlers still see
    /// the old Health. Hypnotize defeats the monster whatever the damage; any damage type not
    /// listed throws.
    /// </summary>
    public Constants.Enemy.HitResults Hit(BigInteger damage, float damageCoefficient, Constants.Gameplay.DamageTypes damageType, bool critical, Action<MonsterController, Constants.Enemy.HitResults> onFinishedCallback)
    {
        Constants.Enemy.HitResults hitResult = Constants.Enemy.HitResults.NoResult;
        if (IsStillAlive)
        {
            switch (damageType)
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
                case Constants.Gameplay.DamageTypes.DinoLightning:
                case Constants.Gameplay.DamageTypes.SkeletonBomb:
                case Constants.Gameplay.DamageTypes.SpikeHurricane:
                case Constants.Gameplay.DamageTypes.OtherDamage:
                {
                    // Damage equal to health defeats: Health 100 and damage 100 give 0, which is
                    // not above 0, and Health is clamped to 0.
                    if (Health - damage > 0)
                    {
                        hitResult = Constants.Enemy.HitResults.Injured;
                        Health -= damage;
                        healthBar.Value = Utils.GetBigIntegerPercentage(InitialHealth, Health);
                        
                        // These three types launch a jump instead of the shake; JumpHitAnimation
                        // throws for any type outside its own switch.
                        if (damageType != Constants.Gameplay.DamageTypes.DinoLightning
                            && damageType != Constants.Gameplay.DamageTypes.SkeletonBomb
                            && damageType != Constants.Gameplay.DamageTypes.SpikeHurricane)
                        {
                            HitAnimation(critical);
                        }
                        else
                        {
                            JumpHitAnimation(damageCoefficient, damageType);
                        }
                    }
                    else
                    {
                        DispatchOnMonsterDied();
                        hitResult = Constants.Enemy.HitResults.Defeated;
                        Health = 0;
                        healthBar.Value = Utils.GetBigIntegerPercentage(InitialHealth, Health);

                        StartCoroutine(DeathAnimationCoroutine(onFinishedCallback, hitResult));
                        
                        // A death sound plays on about 5 percent of kills; Range(0, 3) picks one
                        // of three.
                        if (UnityEngine.Random.value <= 0.05f)
                        {
                            switch (UnityEngine.Random.Range(0, 3))
                            {
                                case 0:
                                    MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.MonsterDeath1);
                                    break;
                                case 1:
                                    MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.MonsterDeath2);
                                    break;
                                case 2:
                                    MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.MonsterDeath3);
                                    break;
                            }
                        }
                    }
                    
                    break;

                }
                case Constants.Gameplay.DamageTypes.Hypnotize:
                    DispatchOnMonsterDied();
                    hitResult = Constants.Enemy.HitResults.Defeated;
                    Health = 0;
                    healthBar.Value = Utils.GetBigIntegerPercentage(InitialHealth, Health);
                    StartCoroutine(HypnotizeCoroutine(onFinishedCallback));
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        
        return hitResult;
    }
    
    #endregion

    /// <summary>
    /// Completing the earlier sequence with the same id first snaps the sprite back to its rest
    /// pose before the new shake. The tilt, stretch and shift happen in 0.01 s; the return starts
    /// at 0.05 × multiplier and lasts as long, so a normal hit ends at 0.1 s and a critical one, at
    /// 1.75 times, ends at 0.175 s.
    /// </summary>
    private Sequence HitAnimation(bool critical)
    {
        DOTween.Complete(enemyHitAnimationID);
        
        var multiplier = critical ? 1.75f : 1f;

        var sequence = DOTween.Sequence().SetId(enemyHitAnimationID);

        sequence.Insert(0, sprite.transform.DOLocalRotate(Vector3.forward * UnityEngine.Random.Range(-15f, -10f) * multiplier, 0.01f, RotateMode.Fast));
        
        sequence.Insert(0, sprite.transform.DOScaleY(1 + 0.15f * multiplier, 0.01f));
        sequence.Insert(0, sprite.transform.DOLocalMoveX(0.1f * multiplier, 0.01f));

        sequence.Insert(0.05f * multiplier, sprite.transform.DOLocalRotate(Vector3.zero, 0.05f * multiplier, RotateMode.Fast));        
        sequence.Insert(0.05f * multiplier, sprite.transform.DOScaleY(1, 0.05f * multiplier));        
        sequence.Insert(0.05f * multiplier, sprite.transform.DOLocalMoveX(0f, 0.05f * multiplier));
        
        return sequence;
    }
    
    /// <summary>
    /// Each case passes the ground line −3.56, a fourth value of −3.56 plus an offset, and the
    /// current local y. The offset is 2 for Hypnotize, 0.75 to 1.25 for DinoLightning,
    /// damageCoefficient for SkeletonBomb and 2.75 to 3.25 for SpikeHurricane.
    /// </summary>
    private void JumpHitAnimation(float damageCoefficient, Constants.Gameplay.DamageTypes damageType)
    {
        switch (damageType)
        {
            case Constants.Gameplay.DamageTypes.Hypnotize:
                jumpData.Init(0.025f, 0.25f, -3.56f, -3.56f + 2, transform.localPosition.y);
                break;
            case Constants.Gameplay.DamageTypes.DinoLightning:
                jumpData.Init(0.01f, 0.1f, -3.56f, -3.56f + UnityEngine.Random.Range(0.75f, 1.25f), transform.localPosition.y);
                break;
            case Constants.Gameplay.DamageTypes.SkeletonBomb:
                jumpData.Init(0.05f, 0.25f, -3.56f, -3.56f + damageCoefficient, transform.localPosition.y);
                break;    
            case Constants.Gameplay.DamageTypes.SpikeHurricane:
                jumpData.Init(0.5f, 0.5f, -3.56f, -3.56f + UnityEngine.Random.Range(2.75f, 3.25f), transform.localPosition.y);
                break;    
            default:
                throw new ArgumentOutOfRangeException();
        }

    }

    /// <summary>
    /// Moves the monster to the default layer and hides its health bar, then hands it to a random
    /// fall clip. Range(1, 11) picks fall01 to fall10. The fall container is placed under the
    /// monster's parent at the monster's world position, and the monster goes under fallAnimator
    /// keeping its world pose, so the clip carries it.
    /// </summary>
    private IEnumerator DeathAnimationCoroutine(Action<MonsterController, Constants.Enemy.HitResults> onFinishedCallback, Constants.Enemy.HitResults currentHitResult)
    {
        DOTween.Complete(enemyHitAnimationID);

        if (IsSpeaking)
        {
            PropagateSpeakingToParent();
        }
                
        Transform originalParent = monsterTransform.parent;
        Vector3 originalPosition = monsterTransform.position;

        hittableByFireComponent.Reset(false);
        
        gameObject.layer = Constants.Layers.DEFAULT;
        healthBar.gameObject.SetActive(false);

        animator.enabled = false;
        fallAnimationContainer.transform.SetParent(monsterTransform.parent, false);
        fallAnimationContainer.transform.position = originalPosition;
        fallAnimationContainer.gameObject.SetActive(true);
        
        fallAnimator.enabled = true;
        fallAnimator.Play(string.Format("fall{0:00}", UnityEngine.Random.Range(1, 11)), 0, 0);
        
        monsterTransform.SetParent(fallAnimator.transform, true);

        bool alreadyContactedHorse = false;
        // Polls every 0.05 s until the monster is a collider's height below the camera's bottom
        // edge. The horse test uses the collider's world rectangle and stops after the first hit;
        // the loop breaks at once, so contact is dispatched a single time.
        while (monsterTransform.position.y > MainManager.Instance.GlobalCameraRect.yMin - boxCollider.size.y)
        {
            if (!alreadyContactedHorse)
            {
                raycaster.UpdateWithRectangle(new Vector2(boxCollider.bounds.min.x, boxCollider.bounds.max.y),
                                      new Vector2(boxCollider.bounds.max.x, boxCollider.bounds.min.y));
                if (raycaster.NumContactedColliders > 0)
                {
                    for(int i = 0; i < raycaster.NumContactedColliders; ++i)
                    {
                        alreadyContactedHorse = true;
                        DispatchOnHorseContactedWhenDead();
                        break;
                    }
                }
            }      
            yield return new WaitForSeconds(0.05f);
        }

        fallAnimator.enabled = false;
        
        // Restores the hierarchy from before the fall: the monster back under its recorded parent,
        // the fall container back under this object.
        monsterTransform.SetParent(originalParent, true);
        fallAnimationContainer.transform.SetParent(transform, false);

        // Clears poison through the property, then waits for the floating bubble and any visible
        // fire particles before the callback.
        PoisonDamageAbsorbed = 0;
        hittableByFireComponent.SyncParticlesManually();
        
        while (speakingIsBeingPropagated || hittableByFireComponent.GetIfAnyParticlesAreVisible())
        {
            yield return new WaitForSeconds(0.05f);
        }
        
        if (onFinishedCallback != null)
        {
            onFinishedCallback(this, currentHitResult);
        }
    }

    /// <summary>
    /// Flips the sprite by a negative x scale and plays the walk five times faster. speed.x =
    /// MonsterSpeed × 5, now positive, so the monster heads right; MonsterSpeed 2 gives 10, or 0.1
    /// units per 60 fps frame. The jump runs one step per frame before any walking.
    /// </summary>
    private IEnumerator HypnotizeCoroutine(Action<MonsterController, Constants.Enemy.HitResults> onFinishedCallback)
    {
        DOTween.Complete(enemyHitAnimationID);

        if (IsSpeaking)
        {
            PropagateSpeakingToParent();
        }
        
        hittableByFireComponent.Reset(false);

        gameObject.layer = Constants.Layers.DEFAULT;
        healthBar.gameObject.SetActive(false);

        animator.speed = 5;
        
        sprite.scale = new Vector3( -visualScale, visualScale, sprite.scale.z);

        speed.x = MainManager.Instance.DynamicBalanceData.MonsterSpeed * animator.speed;
        
        JumpHitAnimation(1, Constants.Gameplay.DamageTypes.Hypnotize);
        
        while (jumpData.IsValid())
        {
            jumpData.Update();
            speed.y = jumpData.CurrentY - transform.localPosition.y;
            monsterTransform.Translate(0f, speed.y, 0f);
            yield return null;
        }

        // While on screen, it walks to each right neighbor's x in turn, dispatches the encounter,
        // then follows that neighbor's own right link, read live at each step.
        var nextMonster = ActiveMonsterToTheRight;
        while (nextMonster != null && Utils.CompareFloatApprox(transform.localPosition.x, MainManager.Instance.GlobalCameraRect.xMax, 0.001f) < 0)
        {
            while (Utils.CompareFloatApprox(transform.localPosition.x, nextMonster.transform.localPosition.x, 0.001f) < 0)
            {
                transform.Translate(speed.x / 100f * Time.smoothDeltaTime * 60, 0f, 0f);
                yield return null;
            }
            
            DispatchOnHypnotizedEncounteredAnotherMonster(nextMonster);

            nextMonster = nextMonster.ActiveMonsterToTheRight;
        }

        // Keeps walking until it is half its untrimmed width past the camera's right edge.
        while (Utils.CompareFloatApprox(transform.localPosition.x, MainManager.Instance.GlobalCameraRect.xMax + GetUntrimmedBounds().extents.x, 0.001f) < 0)
        {
            transform.Translate(speed.x / 100f * Time.smoothDeltaTime * 60, 0f, 0f);
            yield return null;
        }
        
        PoisonDamageAbsorbed = 0;
        hittableByFireComponent.SyncParticlesManually();
        
        while (speakingIsBeingPropagated || hittableByFireComponent.GetIfAnyParticlesAreVisible())
        {
            yield return new WaitForSeconds(0.05f);
        }
        
        if (onFinishedCallback != null)
        {
            onFinishedCallback(this, Constants.Enemy.HitResults.Defeated);
        }
    }

    /// <summary>
    /// Locks the current world rotation, moves the fall container to the monster's position while
    /// keeping the container's z, and restarts a random fall clip from its start. The rotation is
    /// held for one 0.05 s wait, then released to the clip.
    /// </summary>
    public IEnumerator BounceOffTheHorseCoroutine()
    {
        lockRotation = true;
        lockedRotation = monsterTransform.rotation;
        fallAnimationContainer.transform.position = new Vector3(monsterTransform.position.x, monsterTransform.position.y, fallAnimationContainer.transform.position.z);
        fallAnimator.Play(string.Format("fall{0:00}", UnityEngine.Random.Range(1, 11)), 0, 0);   
        yield return new WaitForSeconds(0.05f);
        lockRotation = false;
    }
    
    /// <summary>
    /// Monster x minus half its collider width, minus the x of the player's first colliding point;
    /// positive means a gap.
    /// </summary>
    public float GetDistanceToPlayer()
    {        
        return (monsterTransform.position.x - GetCollider().size.x * 0.5f)  - _player.GetFirstCollidingPoint(false).x;
    }
    
    /// <summary>
    /// Gap to the left neighbor: this x minus the neighbor's x minus the neighbor's full collider
    /// width. With no neighbor it returns XBorderFar.
    /// </summary>
    public float GetDistanceToNearestMonster()
    {
        if (ActiveMonsterToTheLeft != null)
        {
            return monsterTransform.position.x - ActiveMonsterToTheLeft.transform.position.x - ActiveMonsterToTheLeft.GetCollider().size.x;
        }
                   
        return Constants.Gameplay.XBorderFar;
    }

    /// <summary>
    /// Normal picks subtype 1 to 6 and pads both numbers to two digits: environment 3 and subtype 5
    /// give tag "m0305" and sprite "monster_03_05". Strong gives "f03" and "fat_03" with subtype
    /// −1. Each call re-rolls the Normal subtype.
    /// </summary>
    public void SetEnvironmentType(int environmentType)
    {
        switch (type)
        {
            case Constants.Enemy.MonsterTypes.Normal:
                visualSubtype = UnityEngine.Random.Range(1, 7);
                EnemyTag = "m" + environmentType.ToString("00") + visualSubtype.ToString("00");
                sprite.SetSprite(string.Format("monster_{0}_{1}", environmentType.ToString("00"), visualSubtype.ToString("00")));
                break;
            case Constants.Enemy.MonsterTypes.Strong:
                visualSubtype = -1;
                EnemyTag = "f" + environmentType.ToString("00");
                sprite.SetSprite(string.Format("fat_{0}", environmentType.ToString("00")));
                break;
        }
    }

    /// <summary>
    /// World point at the height of the sprite bounds' center, straight above monsterTransform's
    /// origin.
    /// </summary>
    public Vector3 GetCenterPosition()
    {
        return monsterTransform.TransformPoint(0, sprite.GetBounds().center.y, 0);
    }
    
    /// <summary>
    /// Same height, but through the sprite's own transform, so hit-shake offsets and tilt are
    /// included.
    /// </summary>
    public Vector3 GetSpriteCenterPosition()
    {
        return sprite.transform.TransformPoint(0, sprite.GetBounds().center.y, 0);
    }
    
    public Vector3 GetCenterOffset()
    {
        return Vector3.up * sprite.GetBounds().center.y;
    }
    
    public GameObject GetGameObject()
    {
        return gameObject;
    }

    /// <summary>
    /// Any type other than Strong maps to Monster.
    /// </summary>
    public Constants.Enemy.EnemyTypes GetEnemyType()
    {
        switch (type)
        {
            case Constants.Enemy.MonsterTypes.Normal:
                return Constants.Enemy.EnemyTypes.Monster;
            case Constants.Enemy.MonsterTypes.Strong:
                return Constants.Enemy.EnemyTypes.StrongMonster;
        }

        return Constants.Enemy.EnemyTypes.Monster;
    }
    
    public Bounds GetUntrimmedBounds()
    {
        return sprite.GetUntrimmedBounds();
    }

    public BoxCollider2D GetCollider()
    {
        return boxCollider;
    }
    
    /// <summary>
    /// Fire ticks after death are dropped, so OnFireTick is only raised for living monsters.
    /// </summary>
    private void HandleOnFireTick(BigInteger damage)
    {
        if (IsStillAlive)
        {
            OnFireTick(this, damage);
        }
    }
    
    public delegate void OnHorseContactedWhenDeadHandler(MonsterController target);
    public delegate void OnPoisonTickHandler(IHittable target, BigInteger damage);
}
