/*
 * Turns each helper dragon's shot into gameplay effects. A dispatcher switches on the dragon type
 * and does one of four things: spawn pooled projectiles, restart a timed fire-area coroutine, fire
 * a chained lightning strike, or restart a spikes coroutine. Every spawned projectile is parented
 * to the manager and given a depth that shifts with the count of tracked projectiles. It is then
 * subscribed to the manager's contact and destroy handlers and added to allProjectilesList before
 * Init. Targeting walks the active-monster chain rightward from activeMonsterNearestToPlayer. It
 * prefers a rushing, living boss or mega boss when the objective is to kill one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using ScottGarland;
using UnityEngine;
using Random = UnityEngine.Random;

public partial class GameplayManager : MonoBehaviour, IGameplayManager
{
    /// <summary>
    /// Any type without a case throws ArgumentOutOfRangeException. Most branches end with
    /// ShootRebound on the shooter. GreenDino11 rebounds inside GreenDragonLightning, and only when
    /// a target exists. SpiderInitial doesn't rebound here.
    /// </summary>
    private void HandleDragonHelperOnShoot(DragonHelperController target)
    {
        switch (target.DragonType)
        {
            case Constants.Gameplay.DragonHelperTypes.PurpleInitial1:
                var newPurpleProjectile = miniPool.GetProjectileFromPool();
                newPurpleProjectile.SetType(Constants.OtherObjects.ProjectileTypes.DragonFireball);
                newPurpleProjectile.transform.parent = transform;
                // The spawn x is a third of the dragon's half-width ahead of its centre. The z
                // starts at -6 and moves further negative the farther the dragon's local z is from
                // 2. It also shifts 0.0001 per tracked projectile so overlapping projectiles get
                // distinct depths. Example: local z 0.5 with 10 tracked projectiles gives -6 - 1.5
                // - 0.001 = -7.501.
                newPurpleProjectile.transform.position = new Vector3(target.transform.position.x + target.GetBounds().extents.x * 0.33f, target.transform.position.y, -6f - Mathf.Abs(target.transform.localPosition.z -  2f) - 0.0001f * allProjectilesList.Count);
                // The same hook-up pattern is used for every projectile in this method: both
                // events are subscribed and the projectile is tracked, then Init runs.
                newPurpleProjectile.OnEnemyContacted += HandleProjectileOnEnemyContacted;
                newPurpleProjectile.OnDestroy += HandleProjectileOnDestroy;
                this.allProjectilesList.Add(newPurpleProjectile);
                // The landing x lies at least 2 units ahead of the projectile and never below 2. A
                // projectile at x -3 gives a minimum of 2, so x is drawn from 2 to 8. At x 1 the
                // minimum becomes 3. The y is a fixed offset below the manager's own position.
                var minTargetPositionX = Mathf.Max(newPurpleProjectile.transform.position.x + 2f, 2f);
                var targetPosition = new Vector2(Random.Range(minTargetPositionX, 8f), transform.position.y + -3.56f);
                newPurpleProjectile.SetDragonFireballData(targetPosition, target.DragonType);
                newPurpleProjectile.Init(this, player, 0);
                // Critical shots need the artefact at level 1 or higher. The counter counts
                // non-critical shots down. The shot fired when it is already 0 becomes critical,
                // and the counter is reloaded for the next cycle.
                if (artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.FirstDragonCriticalFireball] > 0)
                {
                    if (dragonCriticalFireballCounter > 0)
                    {
                        dragonCriticalFireballCounter--;
                    }
                    else
                    {
                        newPurpleProjectile.UpgradeToCritical();
                        // The chance table is indexed by artefact level minus one. The reload is
                        // 100 divided by that chance plus a random jitter of up to ±1, rounded.
                        // Example: a chance of 20 gives 5 plus or minus up to 1, so 4 to 6 plain
                        // shots follow each critical one.
                        dragonCriticalFireballCounter = Mathf.RoundToInt(100f / MainManager.Instance.DynamicBalanceData.DragonCriticalChances[artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.FirstDragonCriticalFireball] - 1] + Random.Range(-1f, 1f));
                    }
                }
                MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.ArrowShoot, 1, 0, Random.Range(0.8f, 1.2f), 0.1f);
                target.ShootRebound();
                break;
            // Only one red fire area runs at a time. A running one is stopped before a new one
            // starts. A stopped coroutine never reaches its own closing lines, so its handle is
            // cleared here instead.
            case Constants.Gameplay.DragonHelperTypes.RedFire3:
                if (redDragonFireCoroutine != null)
                {
                    StopCoroutine(redDragonFireCoroutine);
                    redDragonFireCoroutine = null;
                }
                redDragonFireCoroutine = StartCoroutine(RedDragonFireCoroutine());
                target.ShootRebound();
                break;
            case Constants.Gameplay.DragonHelperTypes.GreenDino11:
                GreenDragonLightning();
                break;
            case Constants.Gameplay.DragonHelperTypes.GreenGorinich17:
                // Three daggers are spawned, with i = 0, 1 and 2. The x shifts are -0.1, +0.3 and
                // -0.1 from the base (even i subtracts 0.1, odd i subtracts -0.3). The y shifts
                // are -0.4, 0 and +0.4. Each dagger passes its index to Init.
                for (var i = 0; i < 3; i++)
                {
                    var newDaggerProjectile = miniPool.GetProjectileFromPool();
                    newDaggerProjectile.SetType(Constants.OtherObjects.ProjectileTypes.GorinichDagger);
                    newDaggerProjectile.transform.parent = transform;
                    newDaggerProjectile.transform.position = new Vector3(target.transform.position.x + target.GetBounds().extents.x * 0.33f - (i % 2 == 0 ? 0.1f : -0.3f), target.transform.position.y - 0.4f + i * 0.4f, -6f - Mathf.Abs(target.transform.localPosition.z -  2f) - 0.0001f * allProjectilesList.Count);
                    newDaggerProjectile.OnEnemyContacted += HandleProjectileOnEnemyContacted;
                    newDaggerProjectile.OnDestroy += HandleProjectileOnDestroy;
                    this.allProjectilesList.Add(newDaggerProjectile);
                    newDaggerProjectile.Init(this, player, i);
                }
                MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.ArrowShoot, 1, 0, Random.Range(0.8f, 1.2f), 0.1f);
                target.ShootRebound();
                break;
            case Constants.Gameplay.DragonHelperTypes.WhiteSkeleton15:
                var newSkullProjectile = miniPool.GetProjectileFromPool();
                newSkullProjectile.SetType(Constants.OtherObjects.ProjectileTypes.SkeletonBomb);

                // The skull gets a pooled invisible button under the first attack button. It is
                // sized 1.5 times the skull's bounds and given the skull's transform. The button
                // is only enabled while the ControlledSkeletonHeads artefact level is above 0.
                var invisibleButton = miniPool.GetInvisibleButtonFromPool();
                invisibleButton.transform.parent = gui.AttackButtonTransforms[0];
                // The local position is set first to fix the button's z at 7 units along negative
                // z under its parent. The next line then overwrites only world x and y, keeping
                // that z.
                invisibleButton.transform.localPosition = -Vector3.forward * 7f;
                invisibleButton.transform.position = new Vector3(newSkullProjectile.transform.position.x, newSkullProjectile.transform.position.y, invisibleButton.transform.position.z);
                invisibleButton.SetData(newSkullProjectile.GetBounds().size * 1.5f, newSkullProjectile.transform);
                invisibleButton.SetEnabled(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.ControlledSkeletonHeads] > 0);
                newSkullProjectile.LinkedInvisibleButton = invisibleButton;

                // Fuse particles are parented to the skull and nudged 0.01 toward negative z, the
                // same direction used for projectile depth ordering. They are stored on the
                // projectile as LinkedParticles.
                var particlesWrapper = miniPool.GetProjectileFuseParticlesFromPool();
                particlesWrapper.transform.parent = newSkullProjectile.transform;
                particlesWrapper.transform.localPosition = -Vector3.forward * 0.01f;
                newSkullProjectile.LinkedParticles = particlesWrapper;

                newSkullProjectile.transform.parent = transform;
                newSkullProjectile.transform.position = new Vector3(target.transform.position.x + target.GetBounds().extents.x * 0.33f, target.transform.position.y, -6f - Mathf.Abs(target.transform.localPosition.z -  2f) - 0.0001f * allProjectilesList.Count);
                newSkullProjectile.OnEnemyContacted += HandleProjectileOnEnemyContacted;
                newSkullProjectile.OnDestroy += HandleProjectileOnDestroy;
                this.allProjectilesList.Add(newSkullProjectile);
                newSkullProjectile.Init(this, player, 0);
                MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.ArrowShoot, 1, 0, Random.Range(0.8f, 1.2f), 0.1f);
                target.ShootRebound();
                break;
            // Five dragon types share one spawn path. The inner switch only picks the projectile
            // type and attaches a particle effect. RoyalRuby gets no particles.
            case Constants.Gameplay.DragonHelperTypes.GreySpike6:
            case Constants.Gameplay.DragonHelperTypes.BrownArmor8:
            case Constants.Gameplay.DragonHelperTypes.OrangePhoenix13:
            case Constants.Gameplay.DragonHelperTypes.BrownViking18:
            case Constants.Gameplay.DragonHelperTypes.YellowRoyal19:
                var newTypicalProjectile = miniPool.GetProjectileFromPool();
                switch (target.DragonType)
                {
                    case Constants.Gameplay.DragonHelperTypes.OrangePhoenix13:
                        newTypicalProjectile.SetType(Constants.OtherObjects.ProjectileTypes.PhoenixAsteroid);
                        var asteroidParticles = miniPool.GetProjectileAsteroidParticlesFromPool();
                        asteroidParticles.transform.parent = newTypicalProjectile.transform;
                        asteroidParticles.transform.localPosition = -Vector3.forward * 0.01f;
                        newTypicalProjectile.LinkedParticles = asteroidParticles;
                        break;
                    case Constants.Gameplay.DragonHelperTypes.BrownViking18:
                        newTypicalProjectile.SetType(Constants.OtherObjects.ProjectileTypes.VikingAxe);
                        var vikingParticles = miniPool.GetProjectileFuseParticlesFromPool();
                        vikingParticles.transform.parent = newTypicalProjectile.transform;
                        vikingParticles.transform.localPosition = -Vector3.forward * 0.01f;
                        newTypicalProjectile.LinkedParticles = vikingParticles;
                        break;
                    case Constants.Gameplay.DragonHelperTypes.YellowRoyal19:
                        newTypicalProjectile.SetType(Constants.OtherObjects.ProjectileTypes.RoyalRuby);
                        break;
                    case Constants.Gameplay.DragonHelperTypes.BrownArmor8:
                        newTypicalProjectile.SetType(Constants.OtherObjects.ProjectileTypes.ArmorArrow);
                        var armorParticles = miniPool.GetProjectileFuseParticlesFromPool();
                        armorParticles.transform.parent = newTypicalProjectile.transform;
                        armorParticles.transform.localPosition = -Vector3.forward * 0.01f;
                        newTypicalProjectile.LinkedParticles = armorParticles;
                        break;
                    case Constants.Gameplay.DragonHelperTypes.GreySpike6:
                        newTypicalProjectile.SetType(Constants.OtherObjects.ProjectileTypes.GreyHurricane);
                        var hurricaneParticles = miniPool.GetProjectileHurricaneParticlesFromPool();
                        hurricaneParticles.transform.parent = newTypicalProjectile.transform;
                        hurricaneParticles.transform.localPosition = -Vector3.forward * 0.01f;
                        newTypicalProjectile.LinkedParticles = hurricaneParticles;
                        break;
                }
                newTypicalProjectile.transform.parent = transform;
                newTypicalProjectile.transform.position = new Vector3(target.transform.position.x + target.GetBounds().extents.x * 0.33f, target.transform.position.y, -6f - Mathf.Abs(target.transform.localPosition.z -  2f) - 0.0001f * allProjectilesList.Count);
                newTypicalProjectile.OnEnemyContacted += HandleProjectileOnEnemyContacted;
                newTypicalProjectile.OnDestroy += HandleProjectileOnDestroy;
                this.allProjectilesList.Add(newTypicalProjectile);
                // BrownArmor8 passes 2 to Init and the other four pass 0.
                if (target.DragonType == Constants.Gameplay.DragonHelperTypes.BrownArmor8)
                {
                    newTypicalProjectile.Init(this, player, 2);
                }
                else
                {
                    newTypicalProjectile.Init(this, player, 0);
                }
                // OrangePhoenix13 is the only type in this group fired without the ArrowShoot
                // sound.
                if (target.DragonType != Constants.Gameplay.DragonHelperTypes.OrangePhoenix13)
                {
                    MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.ArrowShoot, 1, 0, Random.Range(0.8f, 1.2f), 0.1f);
                }
                target.ShootRebound();
                break;
            // Ten dragon types fire a DragonFireball aimed at a ground point or at an enemy.
            case Constants.Gameplay.DragonHelperTypes.YellowFat2:
            case Constants.Gameplay.DragonHelperTypes.CyanSnow4:
            case Constants.Gameplay.DragonHelperTypes.GreenLeaf5:
            case Constants.Gameplay.DragonHelperTypes.BlueRain7:
            case Constants.Gameplay.DragonHelperTypes.PinkBubble9:
            case Constants.Gameplay.DragonHelperTypes.BlueCrystal10:
            case Constants.Gameplay.DragonHelperTypes.GreyMecha12:
            case Constants.Gameplay.DragonHelperTypes.WhitePony14:
            case Constants.Gameplay.DragonHelperTypes.GreenCobra16:
            case Constants.Gameplay.DragonHelperTypes.PurpleCloud20:
                var newTypicalProjectile2 = miniPool.GetProjectileFromPool();
                newTypicalProjectile2.SetType(Constants.OtherObjects.ProjectileTypes.DragonFireball);
                newTypicalProjectile2.transform.parent = transform;
                newTypicalProjectile2.transform.position = new Vector3(target.transform.position.x + target.GetBounds().extents.x * 0.33f, target.transform.position.y, -6f - Mathf.Abs(target.transform.localPosition.z -  2f) - 0.0001f * allProjectilesList.Count);
                newTypicalProjectile2.OnEnemyContacted += HandleProjectileOnEnemyContacted;
                newTypicalProjectile2.OnDestroy += HandleProjectileOnDestroy;
                this.allProjectilesList.Add(newTypicalProjectile2);
                // The landing x must be at least 2 units ahead of the projectile and 0.7 beyond
                // the player's first colliding point, whichever is larger. The upper bound is the
                // camera's right edge. A random point in that range is the fallback target when no
                // enemy is picked.
                var minTargetPositionX2 = Mathf.Max(newTypicalProjectile2.transform.position.x + 2f, player.GetFirstCollidingPoint(false).x + 0.7f);
                var targetPosition2 = new Vector2(Random.Range(minTargetPositionX2, MainManager.Instance.GlobalCameraRect.xMax), transform.position.y + -3.56f);
                var bossTargeted = false;
                // A rushing, living boss overrides the random point only when it lies strictly
                // between the minimum x and the camera's right edge. Only x is replaced by the
                // boss centre; y keeps the ground value.
                if (activeObjective.Type == ObjectiveData.Types.KillBoss && boss.State == Constants.Enemy.BossStates.RushingNow && boss.IsStillAlive)
                {
                    if (boss.transform.position.x > minTargetPositionX2 && boss.transform.position.x < MainManager.Instance.GlobalCameraRect.xMax)
                    {
                        targetPosition2.x = (boss as IHittable).GetCenterPosition().x;
                        bossTargeted = true;
                    }
                } 
                else if (activeObjective.Type == ObjectiveData.Types.KillMegaBoss && megaBoss.State == Constants.Enemy.BossStates.RushingNow && megaBoss.IsStillAlive)
                {
                    if (megaBoss.transform.position.x > minTargetPositionX2 && megaBoss.transform.position.x < MainManager.Instance.GlobalCameraRect.xMax)
                    {
                        targetPosition2.x = (megaBoss as IHittable).GetCenterPosition().x;
                        bossTargeted = true;
                    }
                }
                // The monster walk goes from the monster nearest the player to the right while
                // monsters stay left of the camera edge. It collects those past the minimum x. For
                // PurpleCloud20 the loop breaks after the first node, so only the nearest monster
                // is considered. If that monster is too close, the random ground point is kept.
                if (!bossTargeted && activeMonsterNearestToPlayer != null)
                {
                    var availableMonsters = new List<MonsterController>();
                    var currentMonsterController = activeMonsterNearestToPlayer;
                    while (currentMonsterController != null && currentMonsterController.transform.position.x < MainManager.Instance.GlobalCameraRect.xMax)
                    {
                        if (currentMonsterController.transform.position.x > minTargetPositionX2)
                        {
                            availableMonsters.Add(currentMonsterController);
                        }
                        currentMonsterController = currentMonsterController.ActiveMonsterToTheRight;
                        if (target.DragonType == Constants.Gameplay.DragonHelperTypes.PurpleCloud20)
                        {
                            break;
                        }
                    }
                    if (availableMonsters.Count > 0)
                    {
                        var randomIndex = Random.Range(0, availableMonsters.Count);
                        // Unlike the boss case, a picked monster replaces both x and y of the
                        // target with its centre position.
                        targetPosition2 = availableMonsters[randomIndex].GetCenterPosition();
                    }
                }
                newTypicalProjectile2.SetDragonFireballData(targetPosition2, target.DragonType);
                newTypicalProjectile2.Init(this, player, 0);
                MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.ArrowShoot, 1, 0, Random.Range(0.8f, 1.2f), 0.1f);
                target.ShootRebound();
                break;
            case Constants.Gameplay.DragonHelperTypes.SpiderInitial:
                if (spiderSpikesCoroutine != null)
                {
                    StopCoroutine(spiderSpikesCoroutine);
                    spiderSpikesCoroutine = null;
                }
                // SpiderInitial restarts the spikes coroutine with true. Any earlier run is
                // stopped first, so only one spikes run exists.
                spiderSpikesCoroutine = StartCoroutine(SpiderSpikesCoroutine(true));
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }
    
    /// <summary>
    /// Deals fire damage every 0.1 seconds to enemies inside a moving x window ahead of the red
    /// dragon. The run lasts the dragon's ShootInterval minus 0.25 seconds. Example: an interval of
    /// 3 gives 2.75 seconds, about 28 ticks. The window opens from minX toward maxX and later
    /// closes from the left.
    /// </summary>
    private IEnumerator RedDragonFireCoroutine()
    {
        var redDragon = dragonHelpersDictionary[Constants.Gameplay.DragonHelperTypes.RedFire3];
        var initialPosition = new Vector3(redDragon.transform.position.x + redDragon.GetBounds().extents.x * 0.32f, redDragon.transform.position.y - 0.32f, -6f - 0.0001f * allProjectilesList.Count);
        miniPool.SetDragonFireballParticlesActive(Constants.Gameplay.DragonHelperTypes.RedFire3, initialPosition, true);
        // Each tick deals 10% of the Dragon3 upgrade damage at its current level, after all of the
        // player's damage multipliers.
        var damage = Utils.MultiplyBigIntegerByFloat(dragonUpgradePredictorsDictionary[Constants.Gameplay.UpgradeTypes.Dragon3].GetDamageForCurrentLevel(), 0.1f);
        damage = player.MultiplyDamageByAllDamageMultipliers(damage);
        var minX = initialPosition.x + 2f;
        var maxX = initialPosition.x + 7f;
        var currentMinX = minX;
        // The window starts with zero width at minX. It stays empty until the leading edge starts
        // moving.
        var currentMaxX = minX;
        // The flame particles switch off after 15 ticks, about 1.5 seconds, even though damage
        // continues. Setting the timeout to -1 keeps the switch-off branch from running again.
        var turnFireOffTimeout = 1.5f;
        var damageTimeoutOffset = 0.4f;
        var initialTotalTimeLeft = MainManager.Instance.DynamicBalanceData.DragonHelpersDictionary[redDragon.DragonType].ShootInterval - 0.25f;
        var totalTimeLeft = initialTotalTimeLeft;
        var xMoveTotalTime = 0.8f;
        while (totalTimeLeft > 0f)
        {
            if (turnFireOffTimeout > 0f)
            {
                turnFireOffTimeout -= 0.1f;
                if (turnFireOffTimeout <= 0f)
                {
                    turnFireOffTimeout = -1;
                    miniPool.SetDragonFireballParticlesActive(Constants.Gameplay.DragonHelperTypes.RedFire3, initialPosition, false);
                }
            }
            var bossHit = false;
            // A boss inside the window takes the tick's hit instead of monsters. Monsters are only
            // swept when no boss was hit that tick.
            if (activeObjective.Type == ObjectiveData.Types.KillBoss && boss.State == Constants.Enemy.BossStates.RushingNow && boss.IsStillAlive)
            {
                if (boss.transform.position.x >= currentMinX && boss.transform.position.x <= currentMaxX)
                {
                    HitEnemy(boss.gameObject, damage, Constants.Gameplay.DamageTypes.Fire, false, 1f);
                    bossHit = true;
                }
            }
            else if (activeObjective.Type == ObjectiveData.Types.KillMegaBoss && megaBoss.State == Constants.Enemy.BossStates.RushingNow && megaBoss.IsStillAlive)
            {
                if (megaBoss.transform.position.x >= currentMinX && megaBoss.transform.position.x <= currentMaxX)
                {
                    HitEnemy(megaBoss.gameObject, damage, Constants.Gameplay.DamageTypes.Fire, false, 1f);
                    bossHit = true;
                }
            }
            if (!bossHit)
            {
                var currentMonsterController = activeMonsterNearestToPlayer;
                // Monsters are visited left to right, so the walk stops at the first one past the
                // window's right edge.
                while (currentMonsterController != null && currentMonsterController.transform.position.x <= currentMaxX)
                {
                    if (currentMonsterController.transform.position.x >= currentMinX)
                    {
                        HitEnemy(currentMonsterController.gameObject, damage, Constants.Gameplay.DamageTypes.Fire, false, 1f);
                    }
                    currentMonsterController = currentMonsterController.ActiveMonsterToTheRight;
                }
            }
            // Edge updates come after the damage, so each tick uses the window computed on the
            // previous tick. In the final 0.8 seconds the left edge rises toward maxX. Example:
            // with 0.4 s left, currentMinX = minX + 5 × 0.5 = minX + 2.5.
            if (totalTimeLeft < xMoveTotalTime)
            {
                currentMinX = minX + (maxX - minX) * (1f - totalTimeLeft / xMoveTotalTime);
            }
            // The right edge starts moving 0.4 seconds into the run and sweeps across over the
            // next 0.8 seconds. Before 0.4 s its value sits below minX, so nothing is hit.
            // Example: at 0.8 s elapsed it is minX + 5 × 0.5. After the last update it keeps its
            // final value.
            if (initialTotalTimeLeft - totalTimeLeft - damageTimeoutOffset < xMoveTotalTime)
            {
                currentMaxX = minX + (maxX - minX) * ((initialTotalTimeLeft - totalTimeLeft - damageTimeoutOffset) / xMoveTotalTime);
            }
            totalTimeLeft -= 0.1f;
            yield return new WaitForSeconds(0.1f);
        }
        // This line only runs when the loop finishes on its own. It turns the particles off and
        // clears the handle, so the next shot sees no active run.
        miniPool.SetDragonFireballParticlesActive(Constants.Gameplay.DragonHelperTypes.RedFire3, initialPosition, false);
        redDragonFireCoroutine = null;
    }
    
    /// <summary>
    /// Picks one lightning target. First choice is a rushing, living boss or mega boss between the
    /// player's reach plus 0.7 and the camera's right edge. Otherwise a random on-screen monster
    /// past that point is chosen. Only monster targets allow chaining, with a budget of 5 extra
    /// hops instead of 1. If nothing qualifies, the dragon doesn't rebound and no sound or camera
    /// shake happens.
    /// </summary>
    private void GreenDragonLightning()
    {
        var greenDragon = dragonHelpersDictionary[Constants.Gameplay.DragonHelperTypes.GreenDino11];
        // Lightning uses the full Dragon11 damage for the current level, multiplied by all of the
        // player's damage multipliers.
        var damage = dragonUpgradePredictorsDictionary[Constants.Gameplay.UpgradeTypes.Dragon11].GetDamageForCurrentLevel();
        damage = player.MultiplyDamageByAllDamageMultipliers(damage);
        var minTargetPositionX = player.GetFirstCollidingPoint(false).x + 0.7f;

        IHittable lightningTarget = null;
        bool chainingAvailable = false;
        if (activeObjective.Type == ObjectiveData.Types.KillBoss && boss.State == Constants.Enemy.BossStates.RushingNow && boss.IsStillAlive
            && boss.transform.position.x >= minTargetPositionX && boss.transform.position.x <= MainManager.Instance.GlobalCameraRect.xMax)
        {
            lightningTarget = boss;
        }
        else if (activeObjective.Type == ObjectiveData.Types.KillMegaBoss && megaBoss.State == Constants.Enemy.BossStates.RushingNow && megaBoss.IsStillAlive
            && megaBoss.transform.position.x >= minTargetPositionX && megaBoss.transform.position.x <= MainManager.Instance.GlobalCameraRect.xMax)
        {
            lightningTarget = megaBoss;
        }
        else if (activeMonsterNearestToPlayer != null)
        {
            var availableMonsters = new List<IHittable>();
            var currentMonsterController = activeMonsterNearestToPlayer;
            while (currentMonsterController != null && currentMonsterController.transform.position.x <= MainManager.Instance.GlobalCameraRect.xMax)
            {
                if (currentMonsterController.transform.position.x >= minTargetPositionX)
                {
                    availableMonsters.Add(currentMonsterController);
                }
                currentMonsterController = currentMonsterController.ActiveMonsterToTheRight;
            }
            
            if (availableMonsters.Count > 0)
            {
                var randomIndex = Random.Range(0, availableMonsters.Count);
                lightningTarget = availableMonsters[randomIndex];
                chainingAvailable = true;
            }
        }

        // One shared counter is passed by reference to every branch of the chain, so hops to the
        // left and right draw from a single budget.
        var step = new RefValue<int>(0);
        if (lightningTarget != null)
        {
            greenDragon.ShootRebound();
            // The bolt starts at an offset from the green dragon's centre. The first hit uses a
            // coefficient of 1, and each strike's visual lasts 0.3 seconds.
            StartCoroutine(ChainLightningCoroutine(chainingAvailable ? 5 : 1, step, 0, greenDragon, new Vector2(greenDragon.GetBounds().extents.x * 0.45f, -0.12f), lightningTarget, damage, 1f, 0.3f, chainingAvailable));
            MainManager.Instance.ShakeCamera(0.4f, 0.5f);
            MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.LightningUse, 1, 0, 1, 0.1f);
        }
    }

    /// <summary>
    /// Hits the target with the original damage times the coefficient and starts the bolt visual.
    /// After 0.05 seconds it may spread to neighbouring monsters. Direction 0 spreads both ways, -1
    /// only left and 1 only right, so the chain moves outward and never doubles back. Chaining
    /// stops when the shared step budget is used up or the scaled damage reaches zero.
    /// </summary>
    private IEnumerator ChainLightningCoroutine(int totalSteps, RefValue<int> step, int direction, IGameEntity lightningSource, Vector2 sourceOffset, IHittable lightningTarget, BigInteger originalDamage, float damageCoefficient, float duration, bool chainingAvailable)
    {
        var damage = Utils.MultiplyBigIntegerByFloat(originalDamage, damageCoefficient);
        StartCoroutine(LightningStrikeFXCoroutine(lightningSource, sourceOffset, lightningTarget, duration));
        HitEnemy(lightningTarget.GetGameObject(), damage, Constants.Gameplay.DamageTypes.DinoLightning, false, damageCoefficient);
        yield return new WaitForSeconds(0.05f);
        // The budget is checked once, before both branches. One node can therefore start two hops
        // and push the step past totalSteps by one.
        if (chainingAvailable && step.Object < totalSteps && !damage.IsZero)
        {
            // Chaining is only enabled for monster targets, and hops only go to monster
            // neighbours, so the target is treated as a MonsterController here.
            var targetMonster = lightningTarget as MonsterController;
            if (direction <= 0 && targetMonster.ActiveMonsterToTheLeft != null)
            {
                // A neighbour qualifies when it is left of the camera's right edge and within 2
                // units of the current target.
                if (targetMonster.ActiveMonsterToTheLeft.transform.position.x <= MainManager.Instance.GlobalCameraRect.xMax && targetMonster.transform.position.x - targetMonster.ActiveMonsterToTheLeft.transform.position.x <= 2f)
                {
                    lightningSource = lightningTarget;
                    // The coefficient is reduced in place. When the first target branches both
                    // ways, the left neighbour is hit at 0.75 and the right at 0.5625. Each
                    // further hop multiplies by another 0.75.
                    damageCoefficient *= 0.75f;
                    step.Object++;
                    StartCoroutine(ChainLightningCoroutine(totalSteps, step, -1, lightningSource, Vector2.zero, targetMonster.ActiveMonsterToTheLeft, originalDamage, damageCoefficient, duration, chainingAvailable));
                }
            }
            if (direction >= 0 && targetMonster.ActiveMonsterToTheRight != null)
            {
                if (targetMonster.ActiveMonsterToTheRight.transform.position.x <= MainManager.Instance.GlobalCameraRect.xMax && targetMonster.ActiveMonsterToTheRight.transform.position.x - targetMonster.transform.position.x <= 2f)
                {
                    lightningSource = lightningTarget;
                    damageCoefficient *= 0.75f;
                    step.Object++;
                    StartCoroutine(ChainLightningCoroutine(totalSteps, step, 1, lightningSource, Vector2.zero, targetMonster.ActiveMonsterToTheRight, originalDamage, damageCoefficient, duration, chainingAvailable));
                }
            }
        }
    }
    
    /// <summary>
    /// Draws the bolt as a tiled sprite stretched from the source to the target, plus an impact
    /// sprite on the target. Both are refreshed every 0.05 seconds for the given duration, so they
    /// follow moving entities. Both sprites come from the shared pool and are returned when the
    /// loop ends.
    /// </summary>
    private IEnumerator LightningStrikeFXCoroutine(IGameEntity source, Vector2 sourceOffset, IHittable target, float duration)
    {
        var angle = 0f;
        var distance = 0f;
        var newLightningTiledSprite = MainManager.Instance.Pool.GetNextDynamicTiledSprite();
        newLightningTiledSprite.transform.parent = this.transform;
        newLightningTiledSprite.SetSprite(MainManager.Instance.GameplayAtlas, "sp_02_b");
        newLightningTiledSprite.scale = new Vector2(1f, 2f);
        newLightningTiledSprite.anchor = tk2dBaseSprite.Anchor.UpperCenter;
        var newLightningHitSprite = MainManager.Instance.Pool.GetNextDynamicSprite();
        newLightningHitSprite.transform.parent = this.transform;
        newLightningHitSprite.SetSprite(MainManager.Instance.GameplayAtlas, Random.value >= 0.5f ? "sp_02_c" : "sp_02_d");
        newLightningHitSprite.transform.transform.rotation = Quaternion.AngleAxis(Random.Range(-20, 20), Vector3.forward);
        // The impact sprite is scaled by enemy type: 1.5 for strong monsters, 2.5 for a boss, 3.5
        // for a mega boss and 1 for any other type.
        if (target.GetEnemyType() == Constants.Enemy.EnemyTypes.StrongMonster)
        {
            newLightningHitSprite.scale = new Vector3(1.5f, 1.5f, 1f);
        }
        else if (target.GetEnemyType() == Constants.Enemy.EnemyTypes.Boss)
        {
            newLightningHitSprite.scale = new Vector3(2.5f, 2.5f, 1f);
        }
        else if (target.GetEnemyType() == Constants.Enemy.EnemyTypes.MegaBoss)
        {
            newLightningHitSprite.scale = new Vector3(3.5f, 3.5f, 1f);
        } 
        else
        {
            newLightningHitSprite.scale = new Vector3(1f, 1f, 1f);
        }
        
        var useTimeLeft = duration;
        while (useTimeLeft > 0)
        {
            var sourcePosition = source.GetSpriteCenterPosition();
            sourcePosition = new Vector3(sourcePosition.x + sourceOffset.x, sourcePosition.y + sourceOffset.y, sourcePosition.z);
            var targetPosition = target.GetSpriteCenterPosition();
            
            // Atan2 of source minus target points from the target to the source. Subtracting 90
            // degrees turns the upper-centre-anchored sprite so it hangs from the source toward
            // the target. Example: a target straight below the source gives 90 - 90 = 0, so no
            // rotation.
            angle = Mathf.Atan2(sourcePosition.y - targetPosition.y, sourcePosition.x - targetPosition.x) * Mathf.Rad2Deg - 90;
            distance = Vector2.Distance(sourcePosition, targetPosition);
            newLightningTiledSprite.transform.position = new Vector3(sourcePosition.x, sourcePosition.y, targetPosition.z - 2.1f);
            newLightningTiledSprite.transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
            // The width is fixed at 32. The length is the distance times 100, divided by the
            // vertical scale of 2, minus a random 0 to 31 so the bolt's end flickers. Example: a
            // distance of 3 gives 150 minus up to 31.
            newLightningTiledSprite.dimensions = new Vector2(32, distance * 100f / newLightningTiledSprite.scale.y - Random.Range(0, 32));
            // The horizontal scale sign is flipped on a coin toss each tick, relative to its
            // current value, so the bolt mirrors at random.
            newLightningTiledSprite.transform.localScale = new Vector3(newLightningTiledSprite.transform.localScale.x * (Random.value >= 0.5f ? -1 : 1), newLightningTiledSprite.transform.localScale.y, newLightningTiledSprite.transform.localScale.z);
            // The impact sprite alternates between its two frames on every tick.
            newLightningHitSprite.SetSprite(newLightningHitSprite.CurrentSprite.name == "sp_02_c" ? "sp_02_d" : "sp_02_c");
            newLightningHitSprite.transform.position = new Vector3(targetPosition.x, targetPosition.y, targetPosition.z - 2f);
            useTimeLeft -= 0.05f;
            // No wait follows the last tick, so the sprites return to the pool right away. A 0.3
            // second duration gives about six ticks.
            if (useTimeLeft > 0)
            {
                yield return new WaitForSeconds(0.05f);
            }    
        }
        MainManager.Instance.Pool.FinishUsingTiledSprite(newLightningTiledSprite);
        MainManager.Instance.Pool.FinishUsingSprite(newLightningHitSprite);
    }
}
