/*
 * Drives the knight in a side-scrolling fight. Each frame CustomUpdate measures the horizontal gap
 * between the player's collider front edge and the nearest monster's left edge. It switches
 * between Idle and Run from that gap, sets speed.x, and raises OnWorldTranslate on every Run
 * frame. Attack gathers targets in weapon range, rolls damage between the bounds set by SyncLevel,
 * and passes it through ApplyEquipmentEffect. It then decides whether the hit is critical, plays a
 * random kick and raises OnAttack. Init, SyncLevel and equipping a sword and a ring must come
 * before any damage or crit query, because those paths dereference the stored equipment and the
 * target list.
 */
using System.Collections.Generic;
using DG.Tweening;
using ScottGarland;
using UnityEngine;

public class PlayerController : MonoBehaviour
{
    public enum States
    {
        Idle = 0,
        Run  = 1
    }

    /// <summary>
    /// Attack picks a kick by casting Random.Range(2, 5) to this enum, which gives 2, 3 or 4
    /// because the int overload excludes its upper bound, so the three kicks must keep exactly
    /// those values.
    /// </summary>
    public enum AnimatorStates
    {
        Idle    = 0,
        Walk    = 1,
        Kick01  = 2,
        Kick02  = 3,
        Kick03  = 4
    }

    /// <summary>
    /// The last flag tells knight hits apart from others. This class always passes true, and
    /// EnemyHitRebound uses the same flag to choose between the knight's rebound and the
    /// auto-attack helper's.
    /// </summary>
    public delegate void OnAttackHandler(List<GameObject> monstersInAttackRangeList, BigInteger damage,
        bool critical, bool attackPerformedByKnight);
    public event OnAttackHandler OnAttack;

    private void DispatchOnAttack(List<GameObject> monstersInAttackRangeList, BigInteger damage, bool critical)
    {
        if(OnAttack != null) OnAttack(monstersInAttackRangeList, damage, critical, attackPerformedByKnight: true);
    }

    public event System.Action OnWorldTranslate;
    
    private void DispatchOnWorldTranslate()
    {
        if(OnWorldTranslate != null) OnWorldTranslate();
    }

    /// <summary>
    /// Speeds are in hundredths of a unit per frame at 60 fps: the step is speed / 100 *
    /// smoothDeltaTime * 60, so at 60 fps MAX_SPEED moves 0.08 units per frame, or 0.16 in rage
    /// mode.
    /// </summary>
    public const float MAX_SPEED = 8f;
    /// <summary>
    /// The knight stops running once the gap to the nearest monster is approximately 0.7 or less.
    /// </summary>
    public const float MONSTER_APPROACH_DISTANCE = 0.7f;
    /// <summary>
    /// Spear mode doubles this reach to 3.12 for both monsters and rushing bosses.
    /// </summary>
    public const float WEAPON_RANGE_DISTANCE = 1.56f;
    public const int BASE_CRITICAL_MULTIPLIER = 9;
    
    [SerializeField] private Animator animator;
    [SerializeField] private AnimatorExtension animatorExtensionComponent;
    [SerializeField] private Transform animatorContainer;
    [SerializeField] private BoxCollider2D boxCollider;
    
    [SerializeField] private tk2dSprite bodySprite;
    [SerializeField] private tk2dSprite headSprite;
    [SerializeField] private tk2dSprite helmetSprite;
    [SerializeField] private tk2dSprite leftHandSprite;
    [SerializeField] private tk2dSprite rightHandSprite;
    [SerializeField] private tk2dSprite weaponSprite;

    [SerializeField] private AutoTapHelper autoAttackHelper;
    [SerializeField] private Transform      playerTransform;

    public AutoTapHelper AutoAttackHelper
    {
        get { return autoAttackHelper; }
    }

    public Transform PlayerTransform
    {
        get { return playerTransform; }
    }
    
    private States state;
    public States State
    {
        get { return state; }
    }
    
    /// <summary>
    /// Holds the last clip chosen, so ChangeState can tell that a kick is still playing and leave
    /// it alone.
    /// </summary>
    private AnimatorStates animatorState;
    
    /// <summary>
    /// Only x is ever written, in the same hundredths-per-frame scale as MAX_SPEED.
    /// </summary>
    private Vector2 speed;
    public  Vector2 Speed
    {
        get { return speed; }
    }

    public bool SpearModeIsActive { get; private set; }
    public bool SuperSpearPotionApplied { get; set; }
    public bool Damage10XPotionApplied { get; set; }
    public bool Critical50PotionApplied { get; set; }
    public bool RageModeApplied { get; set; }
    
    /// <summary>
    /// Values of 1 or less are ignored by MultiplyDamageByAllDamageMultipliers, so 0 leaves damage
    /// unchanged rather than zeroing it.
    /// </summary>
    public int DamageMultiplierFromIAP { get; set; }
    
    public EquipmentData EquippedSwordData { get; private set; }
    public EquipmentData EquippedRingData { get; private set; }
    public ArmorData EquippedArmorData { get; private set; }

    /// <summary>
    /// Set by SyncLevel. minDamage is half of maxDamage with integer division, so a maximum of 7
    /// gives a minimum of 3.
    /// </summary>
    private BigInteger maxDamage;
    private BigInteger minDamage;
    
    /// <summary>
    /// The same list instance is cleared and refilled by every Attack and passed to OnAttack, so a
    /// subscriber that keeps it sees its contents change on the next attack.
    /// </summary>
    private List<GameObject> enemiesInAttackRangeList;

    /// <summary>
    /// When this is null, GetDistanceToMonster returns XBorderFar, so the knight keeps running.
    /// </summary>
    public  MonsterController NearestMonster { get; set; }

    /// <summary>
    /// Counts consecutive attacks that had targets but did not crit. Attacks that hit nothing leave
    /// it unchanged.
    /// </summary>
    private int hitsWithoutCriticalHit = 0;

    public void Init()
    {
        enemiesInAttackRangeList = new List<GameObject>();

        // When any animation finishes, the handler returns a finished kick to Idle or Walk
        // according to the current state.
        animatorExtensionComponent.OnAnimationFinished += HandlePlayerAnimatorOnAnimationFinished;
        
        autoAttackHelper.Init();

        // Starts with an empty armor so ApplyEquipmentEffect can query its dictionary before any
        // armor is equipped. EquipNewArmor merges into this instance instead of replacing it.
        EquippedArmorData = new ArmorData(null, null, null, new Dictionary<Constants.Gameplay.EquipmentAffectedPropertyTypes, BigInteger>(), 0, 0);
    }

    public void CustomUpdate(bool rageModeIsActive)
    {
        // With no nearest monster this is XBorderFar, so an idle knight starts running.
        var dist = GetDistanceToMonster(NearestMonster);

        switch(state)
        {
            case States.Idle:
                {
                    // CompareFloatApprox is used here as a three-way comparison: positive when the
                    // gap is larger than the approach distance.
                    var compareDistanceToApproach = Utils.CompareFloatApprox(dist, MONSTER_APPROACH_DISTANCE);

                    if(compareDistanceToApproach > 0)
                    {
                        // ChangeState zeroes speed.x, so on the switching frame nothing moves. The
                        // Run branch sets a speed from the next call on.
                        ChangeState(States.Run);
                    }
                    else
                    {
                        if(Utils.CompareFloatApprox(speed.x, 0f) != 0)
                        {
                            speed.x = 0f;
                        }
                    }
                }
                break;

            case States.Run:
                {
                    var compareDistanceToApproach = Utils.CompareFloatApprox(dist, MONSTER_APPROACH_DISTANCE);

                    if(compareDistanceToApproach > 0)
                    {
                        // Predicts the gap left after one full-speed step this frame. With a gap
                        // of 0.75 at 60 fps and no rage, the step is 0.08 and 0.67 < 0.7, so the
                        // else branch slows the knight down.
                        var compareDistanceAfterThisFrame = Utils.CompareFloatApprox((dist - ((MAX_SPEED * (rageModeIsActive ? 2 : 1)) / 100f) * Time.smoothDeltaTime * 60f), MONSTER_APPROACH_DISTANCE);

                        if(compareDistanceAfterThisFrame >= 0)
                        {
                            speed.x = MAX_SPEED * (rageModeIsActive ? 2 : 1);
                        }
                        else
                        {
                            // Picks the speed whose step closes the gap to exactly 0.7. With a gap
                            // of 0.75 at 60 fps, (0.05 * 100) / (1/60) / 60 = 5, so the step is
                            // 0.05.
                            speed.x = (dist - MONSTER_APPROACH_DISTANCE) * 100f / Time.smoothDeltaTime / 60f;
                        }
                    }
                    else
                    {
                        ChangeState(States.Idle);
                    }

                    // This is raised on every Run frame, including the frame that switches to
                    // Idle, when speed.x has just been reset to 0.
                    DispatchOnWorldTranslate();
                }
                break;
        }
    }

    /// <summary>
    /// boss and megaBoss are dereferenced without checks. megaBoss is only considered when boss is
    /// not rushing, so at most one boss is added per attack.
    /// </summary>
    public void Attack(BossController boss, BossController megaBoss, bool playCriticalHitSound)
    {
        enemiesInAttackRangeList.Clear();

        var mult = SpearModeIsActive ? 2 : 1;

        if(NearestMonster != null)
        {
            var distanceToMonster = GetDistanceToMonster(NearestMonster);

            // Only the upper bound is checked, so a monster that overlaps the player gives a
            // negative distance and is still hit.
            if(distanceToMonster <= WEAPON_RANGE_DISTANCE * mult) enemiesInAttackRangeList.Add(NearestMonster.gameObject);

            // With the spear, the next active monster to the right of the nearest one can also be
            // hit, if it is within the doubled reach.
            if(SpearModeIsActive && NearestMonster.ActiveMonsterToTheRight != null)
            {
                var nearestMonsterToTheRight = NearestMonster.ActiveMonsterToTheRight;

                var distanceToMonsterToTheRight = GetDistanceToMonster(nearestMonsterToTheRight);

                if(distanceToMonsterToTheRight <= WEAPON_RANGE_DISTANCE * mult) enemiesInAttackRangeList.Add(nearestMonsterToTheRight.gameObject);
            }
        }

        if(boss.State == Constants.Enemy.BossStates.RushingNow)
        {
            var distance = boss.transform.position.x - (boss.GetCollider().size.x * 0.5f) - GetFirstCollidingPoint(false).x;

            // A rushing boss counts on both sides of the front edge, from -range to +range, so one
            // that has passed the player by up to the reach is still hit.
            if(distance <= WEAPON_RANGE_DISTANCE * mult && distance >= -WEAPON_RANGE_DISTANCE * mult)
            {
                enemiesInAttackRangeList.Add(boss.gameObject);
            }
        }
        else if(megaBoss.State == Constants.Enemy.BossStates.RushingNow)
        {
            var distance = megaBoss.transform.position.x - (megaBoss.GetCollider().size.x * 0.5f) - GetFirstCollidingPoint(false).x;

            if(distance <= WEAPON_RANGE_DISTANCE * mult && distance >= -WEAPON_RANGE_DISTANCE * mult)
            {
                enemiesInAttackRangeList.Add(megaBoss.gameObject);
            }
        }
        
        // Damage is rolled even when nothing is in range, so OnAttack always receives a value.
        var damage = GetActualDamage(0);
        
        var critical = false;
        if(enemiesInAttackRangeList.Count > 0)
        {
            var criticalHitChance = GetCriticalHitChance();
            
            var randomValue = UnityEngine.Random.Range(0, 101);
            
            // Pity rule: when the chance is 1 to 20, a critical is forced after 100 / chance
            // misses in a row, e.g. chance 10 forces one after 10 plain hits. Range(0, 101) yields
            // 0..100, so a chance of 0 still crits on a roll of 0. Because of short-circuit
            // evaluation, the division only runs when the chance is 1 to 20 and the roll
            // failed.
            if(randomValue <= criticalHitChance || criticalHitChance > 0 && criticalHitChance <= 20 && hitsWithoutCriticalHit >= 100 / criticalHitChance)
            {
                critical = true;
                // A critical multiplies the already equipment-adjusted damage by 9, so a 120 hit
                // becomes 1080.
                damage *= GetCriticalHitMultiplier();
                hitsWithoutCriticalHit = 0;
            }
            else
            {
                hitsWithoutCriticalHit++;
            }
        }

        // Starts a random kick even when nothing is in range.
        SetAnimatorState((AnimatorStates)UnityEngine.Random.Range(2, 5));

        // OnAttack is raised even when the target list is empty.
        DispatchOnAttack(enemiesInAttackRangeList, damage, critical);    

        // The critical sound needs both a critical and the caller's permission. Otherwise the
        // normal attack sound plays.
        MainManager.Instance.GlobalSound.PlaySound((critical && playCriticalHitSound) ? SoundManager.Sounds.CriticalHit : SoundManager.Sounds.KnightAttack);
    }

    public void EnemyHitRebound(bool critical, bool attackPerformedByKnight)
    {
        if(attackPerformedByKnight)
        {
            // Finishes any running rebound with the same string id, so the container snaps to its
            // rest pose before the new one starts and tilts do not pile up.
            DOTween.Complete(GetHashCode() + "enemyhitRebound");

            // A critical doubles the tilt, the shake size and every duration.
            var mult = critical ? 2f : 1f;

            var s = DOTween.Sequence();
            
            s.SetId(GetHashCode() + "enemyhitRebound");
            
            // Tilts 1 to 2 degrees about z, or 2 to 4 on a critical, while a horizontal shake runs
            // over the same time.
            s.Insert(0f, animatorContainer.transform.DOLocalRotate(Vector3.forward * Random.Range(1f, 2f) * mult, 0.01f));

            s.Insert(0f, animatorContainer.transform.DOShakePosition(0.05f * mult, Vector3.left * 0.1f * mult, 15, 30f, false, true));
            // After the shake, rotation returns to zero and local x returns to 0, so the
            // container's rest pose is local x 0 with no rotation.
            s.Insert(0.05f * mult, animatorContainer.transform.DOLocalRotate(Vector3.zero, 0.05f * mult));
            s.Insert(0.05f * mult, animatorContainer.transform.DOLocalMoveX(0f, 0.05f * mult));
        }
        else
        {
            autoAttackHelper.EnemyHitRebound(critical);
        }
    }

    /// <summary>
    /// Same tween shape as the hit rebound but stronger: mult is 3 + index * 0.33, so index 3 gives
    /// 3.99, with a 5 to 6 degree base tilt. It uses its own id, so it does not complete a running
    /// hit rebound.
    /// </summary>
    public void DemoRebound(int index)
    {
        DOTween.Complete(GetHashCode() + "demoRebound");

        var mult = 3f + index * 0.33f;
        
        var s = DOTween.Sequence();
            
        s.SetId(GetHashCode() + "demoRebound");
        
        s.Insert(0f, animatorContainer.transform.DOLocalRotate(Vector3.forward * Random.Range(5f, 6f) * mult, 0.01f * mult));

        s.Insert(0f, animatorContainer.transform.DOShakePosition(0.05f * mult, Vector3.left * 0.1f * mult, 15, 30f, false, true));
        s.Insert(0.05f * mult, animatorContainer.transform.DOLocalRotate(Vector3.zero, 0.05f * mult));
        s.Insert(0.05f * mult, animatorContainer.transform.DOLocalMoveX(0f, 0.05f * mult));
    }

    public void ChangeState(States newState, object[] additionalParams = null)
    {
        state = newState;

        switch(newState)
        {
            case States.Idle:
                speed.x = 0f;
                break;

            case States.Run:
                speed.x = 0f;
                break;
        }

        // A kick in progress is not cut off. HandlePlayerAnimatorOnAnimationFinished later picks
        // Idle or Walk from the state stored here.
        if(animatorState != AnimatorStates.Kick01 && animatorState != AnimatorStates.Kick02 && animatorState != AnimatorStates.Kick03)
        {
            switch(newState)
            {
                case States.Idle:
                    SetAnimatorState(AnimatorStates.Idle);
                    break;

                case States.Run:
                    SetAnimatorState(AnimatorStates.Walk);
                    break;
            }
        }
    }

    /// <summary>
    /// heroLevel is 1-based: level 1 reads element 0 of KnightDamageList.
    /// </summary>
    public void SyncLevel(int heroLevel)
    {
        maxDamage = MainManager.Instance.DynamicBalanceData.KnightDamageList[heroLevel - 1];
        minDamage = maxDamage / 2;
    }

    /// <summary>
    /// In spear mode only the sword data is stored. SetSpearModeActive(false) later shows the sword
    /// sprite from EquippedSwordData. Other equipment types are ignored.
    /// </summary>
    public void EquipNewItem(Constants.Gameplay.EquipmentTypes equipmentType, EquipmentData newEquipmentData)
    {
        switch(equipmentType)
        {
            case Constants.Gameplay.EquipmentTypes.Swords:
                {
                    EquippedSwordData = newEquipmentData;
                    
                    if(!SpearModeIsActive)
                    {
                        weaponSprite.SetSprite(MainManager.Instance.GameplayAtlas, "sword_" + EquippedSwordData.SpriteType);
                        
                        autoAttackHelper.ChangeWeaponSprite("sword_" + EquippedSwordData.SpriteType);
                    }
                }
                    break;

            case Constants.Gameplay.EquipmentTypes.Rings:
                EquippedRingData = newEquipmentData;
                break;
        }
    }

    /// <summary>
    /// The look comes from the chosen armor and the mechanics from the last unlocked one, so
    /// equipping an older armor keeps the newest armor's stats.
    /// </summary>
    public void EquipNewArmor(int equippedArmorIndex, int armorIndexLastUnlocked)
    {
        EquippedArmorData.MergeAppearanceAndUtilityData(MainManager.Instance.ArmorDataList[equippedArmorIndex]);
        EquippedArmorData.MergeMechanics(MainManager.Instance.ArmorDataList[armorIndexLastUnlocked]);

        // Only body, helmet and hand sprites change. headSprite is left as it is.
        bodySprite.SetSprite(MainManager.Instance.PlayerBodyAtlas, EquippedArmorData.SpriteType + "_body");
        helmetSprite.SetSprite(MainManager.Instance.PlayerBodyAtlas, EquippedArmorData.SpriteType + "_head");
        leftHandSprite.SetSprite(MainManager.Instance.PlayerBodyAtlas, EquippedArmorData.SpriteType + "_left_hand");
        rightHandSprite.SetSprite(MainManager.Instance.PlayerBodyAtlas, EquippedArmorData.SpriteType + "_right_hand");
    }

    public void SetSpearModeActive(bool active)
    {
        SpearModeIsActive = active;

        if(active)
        {
            // No atlas is passed here, unlike the sword calls, so the name is looked up in the
            // sprite's current collection.
            weaponSprite.SetSprite("sp_01_a");
            autoAttackHelper.ChangeWeaponSprite("sp_01_a");

            MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.SpearUse);
        }
        else
        {
            // Turning spear mode off needs a sword to be equipped already.
            autoAttackHelper.ChangeWeaponSprite("sword_" + EquippedSwordData.SpriteType);
            weaponSprite.SetSprite(MainManager.Instance.GameplayAtlas, "sword_" + EquippedSwordData.SpriteType);
        }
    }

    /// <summary>
    /// The factors compound: 100 with the 10x potion and rage gives 100 * 10 * 5 = 5000, and an IAP
    /// multiplier of 3 makes it 15000.
    /// </summary>
    public BigInteger MultiplyDamageByAllDamageMultipliers(BigInteger initialValue)
    {
        if(Damage10XPotionApplied) initialValue *= 10;
        if(RageModeApplied) initialValue *= 5;
        if(DamageMultiplierFromIAP > 1) initialValue *= DamageMultiplierFromIAP;

        return initialValue;
    }

    /// <summary>
    /// Order matters: the spear bonus first, then the global multipliers (skipped for crit chance),
    /// then flat bonuses from sword, ring and armor, then compounding AllDamage percentages, and
    /// last the 50 crit floor. Other property types only get the multipliers. potentialSword
    /// replaces the equipped sword for previews, while ring and armor still count unless
    /// ignoreArmorAndRings is set.
    /// </summary>
    public BigInteger ApplyEquipmentEffect(Constants.Gameplay.EquipmentAffectedPropertyTypes affectedPropertyType,
        BigInteger initialValue, EquipmentData potentialSword = null, bool ignoreArmorAndRings = false)
    {
        if(affectedPropertyType == Constants.Gameplay.EquipmentAffectedPropertyTypes.HeroDamage && SpearModeIsActive)
        {
            // The spear doubles hero damage, or quadruples it with the super spear potion: 100
            // becomes 200 or 400.
            initialValue += SuperSpearPotionApplied ? initialValue * 3 : initialValue;
        }

        if(affectedPropertyType != Constants.Gameplay.EquipmentAffectedPropertyTypes.CriticalChance)
        {
            initialValue = MultiplyDamageByAllDamageMultipliers(initialValue);
        }

        switch(affectedPropertyType)
        {
            case Constants.Gameplay.EquipmentAffectedPropertyTypes.HeroDamage:
            case Constants.Gameplay.EquipmentAffectedPropertyTypes.CannonDamage:
            case Constants.Gameplay.EquipmentAffectedPropertyTypes.SnowDamage:
            case Constants.Gameplay.EquipmentAffectedPropertyTypes.LightningDamage:
            case Constants.Gameplay.EquipmentAffectedPropertyTypes.PoisonDamage:
            case Constants.Gameplay.EquipmentAffectedPropertyTypes.FireDamage:
            case Constants.Gameplay.EquipmentAffectedPropertyTypes.CriticalChance:
                if(potentialSword == null)
                {
                    if(EquippedSwordData.AffectedPropertiesDictionary.ContainsKey(affectedPropertyType))
                    {
                        initialValue += EquippedSwordData.AffectedPropertiesDictionary[affectedPropertyType];
                    }
                }
                else
                {
                    if(potentialSword.AffectedPropertiesDictionary.ContainsKey(affectedPropertyType))
                    {
                        initialValue += potentialSword.AffectedPropertiesDictionary[affectedPropertyType];
                    }
                }

                // The ring and armor are dereferenced here, so both must be set before any call
                // that does not ignore them.
                if(!ignoreArmorAndRings)
                {
                    if(EquippedRingData.AffectedPropertiesDictionary.ContainsKey(affectedPropertyType))
                    {
                        initialValue += EquippedRingData.AffectedPropertiesDictionary[affectedPropertyType];
                    }

                    if(EquippedArmorData.AffectedPropertiesDictionary.ContainsKey(affectedPropertyType))
                    {
                        initialValue += EquippedArmorData.AffectedPropertiesDictionary[affectedPropertyType];
                    }
                }
                break;
        }

        switch(affectedPropertyType)
        {
            case Constants.Gameplay.EquipmentAffectedPropertyTypes.HeroDamage:
            case Constants.Gameplay.EquipmentAffectedPropertyTypes.CannonDamage:
            case Constants.Gameplay.EquipmentAffectedPropertyTypes.SnowDamage:
            case Constants.Gameplay.EquipmentAffectedPropertyTypes.LightningDamage:
            case Constants.Gameplay.EquipmentAffectedPropertyTypes.PoisonDamage:
            case Constants.Gameplay.EquipmentAffectedPropertyTypes.FireDamage:
                if(potentialSword == null)
                {
                    if(EquippedSwordData.AffectedPropertiesDictionary.ContainsKey(Constants.Gameplay.EquipmentAffectedPropertyTypes.AllDamage))
                    {
                        // Each AllDamage percent applies to the value already raised by the
                        // previous ones. For 1000 with sword 10 and ring 20, the sword adds 100 to
                        // reach 1100, then the ring adds 220 to reach 1320. The percent is
                        // converted with BigInteger.ToInt32 and divided by 100f.
                        initialValue += Utils.MultiplyBigIntegerByFloat(initialValue, BigInteger.ToInt32(EquippedSwordData.AffectedPropertiesDictionary[Constants.Gameplay.EquipmentAffectedPropertyTypes.AllDamage]) / 100f);
                    }
                }
                else
                {
                    if(potentialSword.AffectedPropertiesDictionary.ContainsKey(Constants.Gameplay.EquipmentAffectedPropertyTypes.AllDamage))
                    {
                        initialValue += Utils.MultiplyBigIntegerByFloat(initialValue, BigInteger.ToInt32(potentialSword.AffectedPropertiesDictionary[Constants.Gameplay.EquipmentAffectedPropertyTypes.AllDamage]) / 100f);
                    }
                }

                if(!ignoreArmorAndRings)
                {
                    if(EquippedRingData.AffectedPropertiesDictionary.ContainsKey(Constants.Gameplay.EquipmentAffectedPropertyTypes.AllDamage))
                    {
                        initialValue += Utils.MultiplyBigIntegerByFloat(initialValue, BigInteger.ToInt32(EquippedRingData.AffectedPropertiesDictionary[Constants.Gameplay.EquipmentAffectedPropertyTypes.AllDamage]) / 100f);
                    }

                    if(EquippedArmorData.AffectedPropertiesDictionary.ContainsKey(Constants.Gameplay.EquipmentAffectedPropertyTypes.AllDamage))
                    {
                        initialValue += Utils.MultiplyBigIntegerByFloat(initialValue, BigInteger.ToInt32(EquippedArmorData.AffectedPropertiesDictionary[Constants.Gameplay.EquipmentAffectedPropertyTypes.AllDamage]) / 100f);
                    }
                }
                break;

            case Constants.Gameplay.EquipmentAffectedPropertyTypes.CriticalChance:
                // The potion raises the chance to at least 50 and never lowers a higher chance.
                if(Critical50PotionApplied)
                {
                    if(initialValue < 50)
                    {
                        initialValue = 50;
                    }
                }
                break;
        }

        return initialValue;
    }

    //Vanilla Critical Hit Chance
    public BigInteger GetCriticalHitChance()
    {
        // The result is compared in Attack with a roll from 0 to 100, so 50 or more means at least
        // half of the hits are critical.
        return ApplyEquipmentEffect(Constants.Gameplay.EquipmentAffectedPropertyTypes.CriticalChance, MainManager.Instance.DynamicBalanceData.BaseCriticalChance);
    }

    //Vanilla Critical Hit Multiplier
    public BigInteger GetCriticalHitMultiplier()
    {
        return BASE_CRITICAL_MULTIPLIER;
    }

    //Vanilla Damage function. Simple stuff
    public BigInteger GetActualDamage(int mode = 0, bool includingEquipment = true)
    {
        // A positive mode gives the maximum, a negative mode the minimum, and zero a value from
        // Utils.GetRandom between the two.
        BigInteger damage = 0;

        if(mode > 0) damage = maxDamage;
        else if(mode < 0) damage = minDamage;
        else damage = Utils.GetRandom(minDamage, maxDamage);

        if(includingEquipment) damage = ApplyEquipmentEffect(Constants.Gameplay.EquipmentAffectedPropertyTypes.HeroDamage, damage);

        return damage;
    }

    //Getting Critical hit/damages after applying items' affects
    //Without actual update to the current stats
    public BigInteger GetCriticalHitChanceWithPotentialSword(EquipmentData potentialSword)
    {
        return ApplyEquipmentEffect(Constants.Gameplay.EquipmentAffectedPropertyTypes.CriticalChance, MainManager.Instance.DynamicBalanceData.BaseCriticalChance, potentialSword);
    }

    /// <summary>
    /// Same as GetActualDamage, but equipment is always applied and potentialSword stands in for
    /// the equipped sword.
    /// </summary>
    public BigInteger GetActualDamageWithPotentialSword(int mode, EquipmentData potentialSword)
    {
        BigInteger damage = 0;

        if(mode > 0) damage = maxDamage;
        else if(mode < 0) damage = minDamage;
        else damage = Utils.GetRandom(minDamage, maxDamage);

        damage = ApplyEquipmentEffect(Constants.Gameplay.EquipmentAffectedPropertyTypes.HeroDamage, damage, potentialSword);

        return damage;
    }

    private void SetAnimatorState(AnimatorStates newAnimatorState)
    {
        animatorState = newAnimatorState;

        switch(animatorState)
        {
            case AnimatorStates.Idle:
                // Idle reuses the Walk clip frozen at its first frame (speed 0) instead of a
                // separate idle clip.
                animator.speed = 0f;
                animator.Play("Walk", 0, 0f);
                break;

            case AnimatorStates.Walk:
                animator.speed = 1f;
                animator.Play("Walk", 0, 0f);
                break;

            case AnimatorStates.Kick01:
                animator.speed = 1f;
                animator.Play("Kick01", 0, 0f);
                break;

            case AnimatorStates.Kick02:
                animator.speed = 1f;
                animator.Play("Kick02", 0, 0f);
                break;

            case AnimatorStates.Kick03:
                animator.speed = 1f;
                animator.Play("Kick03", 0, 0f);
                break;
        }
    }

    private void HandlePlayerAnimatorOnAnimationFinished(Animator target, string animationName)
    {
        // animationName is ignored. Any finished animation while a kick is recorded sends the
        // animator back to Idle or Walk.
        if(animatorState == AnimatorStates.Kick01 || animatorState == AnimatorStates.Kick02 || animatorState == AnimatorStates.Kick03)
        {
            switch (state) {
                case States.Idle:
                    SetAnimatorState(AnimatorStates.Idle);
                    break;

                case States.Run:
                    SetAnimatorState(AnimatorStates.Walk);
                    break;
            }
        }
    }

    private float GetDistanceToMonster(MonsterController monster)
    {
        if(monster != null)
        {
            // The gap is the monster's center x minus half its collider width, minus the player's
            // front edge. A monster at 5 with width 1 has its left edge at 4.5, and a front edge
            // at 3.8 gives 0.7.
            return monster.transform.position.x - (monster.GetCollider().size.x * 0.5f) - GetFirstCollidingPoint(false).x;
        }

        return Constants.Gameplay.XBorderFar;
    }

    public Vector3 GetFirstCollidingPoint(bool useLocalCoords = false)
    {
        // Adds half the collider width to the transform's position. The collider's offset and the
        // transform's scale are not part of the sum.
        return (useLocalCoords ? playerTransform.localPosition : playerTransform.position) + (Vector3.right * boxCollider.size.x * 0.5f);
    }

    public Bounds GetVisualBounds()
    {
        // Covers the body and helmet sprites only. Hands and weapon are not included.
        var bounds = bodySprite.GetBounds();

        bounds.Encapsulate(helmetSprite.GetBounds());

        return bounds;
    }

    public Bounds GetCollisionBounds()
    {
        return boxCollider.bounds;
    }

    /// <summary>
    /// Steps playerTransform toward newX by at most the remaining distance, clamped to [minX,
    /// maxX]. It moves forward at four times the boss speed, backward at the boss speed while the
    /// target is alive, and at four times that speed once it is dead. The walk animation runs at
    /// double speed during the fast moves.
    /// </summary>
    public void LerpLocalPositionTo(float newX, float minX, float maxX, bool targetIsAlive, float playerDefaultX)
    {
        var cmp = Utils.CompareFloatApprox(newX, playerTransform.localPosition.x);

        if(cmp != 0)
        {
            var distance = Mathf.Abs(newX - playerTransform.position.x);

            var deltaX = 0f;
            if(cmp > 0)
            {
                // The step is BossSpeed / 100 per 60 fps frame, times 4, capped by the remaining
                // distance so it does not overshoot.
                deltaX = Mathf.Min((MainManager.Instance.DynamicBalanceData.BossSpeed / 100f) * Time.smoothDeltaTime * 60f * 4f, distance);
                
                if(animatorState == AnimatorStates.Walk) animator.speed = 2f;
            }
            else if(cmp < 0 && targetIsAlive)
            {
                deltaX = -Mathf.Min((MainManager.Instance.DynamicBalanceData.BossSpeed / 100f) * Time.smoothDeltaTime * 60f, distance);
                
                if(animatorState == AnimatorStates.Walk) animator.speed = 1f;
            }
            else if(cmp < 0 && !targetIsAlive)
            {
                deltaX = -Mathf.Min((MainManager.Instance.DynamicBalanceData.BossSpeed / 100f) * Time.smoothDeltaTime * 60f * 4f, distance);
                
                if(animatorState == AnimatorStates.Walk) animator.speed = 2f;
            }

            playerTransform.localPosition = new Vector3(Mathf.Clamp(playerTransform.localPosition.x + deltaX, minX, maxX), playerTransform.localPosition.y, playerTransform.localPosition.z);
            
            // Sets the helper's local x from this component's own transform: (1 - t) * 2 clamped
            // to 0 to 2, with t = (x - playerDefaultX) / (xMax * 0.25 - playerDefaultX). With a
            // default of 0 and xMax 8, x = 1 gives t = 0.5 and a local x of 1.
            autoAttackHelper.transform.localPosition = new Vector3(Mathf.Clamp((1f - (transform.position.x - playerDefaultX) / (MainManager.Instance.GlobalCameraRect.xMax * 0.25f - playerDefaultX)) * 2f, 0f, 2f), autoAttackHelper.transform.localPosition.y, autoAttackHelper.transform.localPosition.z);
        }
        else
        {
            // Once the target is reached, a sped-up walk drops back to normal speed.
            if(animatorState == AnimatorStates.Walk && animator.speed > 1f)    animator.speed = 1.0f;
        }        
    }
}
