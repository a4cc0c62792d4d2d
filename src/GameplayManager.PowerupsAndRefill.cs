/*
 * Resolves projectile hits into enemy damage, keeps the powerup buttons in step with powerup
 * state, and runs the diamond-paid cooldown refill. When a projectile reports contact, a damage
 * source is picked by projectile type, bonuses are applied, and damage goes through HitEnemy;
 * several types also sweep a circle with the shared miscRaycaster to splash nearby enemies. On
 * destruction, pooled visuals are returned, both handlers are detached and the projectile is
 * queued in projectilesToDestroyList. The refill button starts RefillCooldownsWithFX, whose
 * callback deducts diamonds and raises the next price once the last effect lands.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using static Constants.Audio;
using static Constants.Gameplay;
using static Constants.UI;
using Facebook.Unity;
using System;
using Constants;
using DG.Tweening;
using ScottGarland;

public partial class GameplayManager : MonoBehaviour, IGameplayManager {

	/// <summary>
	/// Handles a projectile touching an enemy. Each case computes its own damage, and several reuse
	/// one splash pattern: disable the projectile's collider, query a circle of fixed radius, skip
	/// the enemy that was touched directly, and scale damage down by horizontal distance, capped at
	/// 75%.
	/// </summary>
	void HandleProjectileOnEnemyContacted (ProjectileController target, GameObject contactingEnemyGameObject) {
		// Starts at zero and is overwritten by whichever case matches; a type with no case deals
		// nothing.
		BigInteger projectileDamage = 0;

		switch (target.Type) {
			case OtherObjects.ProjectileTypes.Snowball:
				projectileDamage = GetActualPlayerDamage (EquipmentAffectedPropertyTypes.SnowDamage);

				StartCoroutine (CreateSnowballExplosionCoroutine (target.transform.position, false));

				MainManager.Instance.GlobalSound.PlaySound (SoundManager.Sounds.SnowHit, 1f);

				HitEnemy (contactingEnemyGameObject, projectileDamage, DamageTypes.Snowball);

				break;

			case OtherObjects.ProjectileTypes.Cannonball:
				// The cannon base damage is scaled by the projectile's own multiplier, which is
				// converted to BigInteger before multiplying.
				projectileDamage = GetActualPlayerDamage (EquipmentAffectedPropertyTypes.CannonDamage) * (BigInteger)target.DamageMultiplier;

				if (contactingEnemyGameObject.CompareTag ("Boss")) {
					// Bosses take extra cannon damage, a factor of 1 plus a bonus read from the
					// boss-damage artefact level.
					projectileDamage = Utils.MultiplyBigIntegerByFloat (projectileDamage, 1f + Constants.Gameplay.GetCannonBossDamageBonusMultiplier (artefactLevelsDictionary [Constants.Gameplay.ArtefactTypes.CannonDealsMoreDamageToBoss]));
				}

				// The explosion effect is told whether the splash artefact is owned, matching the
				// splash branch below.
				CreateCannonBallExplosion (target.transform.position, artefactLevelsDictionary [Constants.Gameplay.ArtefactTypes.CannonSplash] > 0);

				MainManager.Instance.GlobalSound.PlaySound (SoundManager.Sounds.CriticalHit, 1f, 0f, UnityEngine.Random.Range (0.8f, 1.2f));

				HitEnemy (contactingEnemyGameObject, projectileDamage, DamageTypes.Cannon);

				if (artefactLevelsDictionary [Constants.Gameplay.ArtefactTypes.CannonSplash] > 0) {
					// The projectile's collider is switched off during the circle query so that it
					// is not among the colliders returned, and it is switched back on afterwards.
					CircleCollider2D circleCollider = target.GetComponent <CircleCollider2D> ();
					circleCollider.enabled = false;

					miscRaycaster.UpdateWithCircle ((Vector2) target.transform.position, 2f);

					if (miscRaycaster.NumContactedColliders > 0) {
						for (int i = 0; i < miscRaycaster.NumContactedColliders; i++) {
							Collider2D contactingCollider = miscRaycaster.ContactingCollidersArray [i];

							if (contactingCollider.gameObject == contactingEnemyGameObject) {
								continue;
							}

							// Only horizontal distance counts, so an enemy directly above or below
							// the impact point gets the full capped share.
							float distanceToProjectile = Mathf.Abs (contactingCollider.transform.position.x - target.transform.position.x);
							// Falloff over a radius of 2. For example, a distance of 0.5 gives
							// 0.75 and a distance of 1 gives 0.5. A distance of 0.2 gives 0.9,
							// which is clamped to 0.75. A distance of 2 or more gives 0.
							float damageMultiplier = Mathf.Clamp (1f - distanceToProjectile / 2f, 0f, 0.75f);
							BigInteger actualProjectileDamage = Utils.MultiplyBigIntegerByFloat (projectileDamage, damageMultiplier);

							// Enemies at the edge of the radius, or any whose scaled damage rounds
							// to zero, are not hit at all.
							if (actualProjectileDamage > 0) {
								HitEnemy (contactingCollider.gameObject, actualProjectileDamage, DamageTypes.Cannon, false, damageMultiplier);
							}
						}
					}

					circleCollider.enabled = true;
				}

				break;

			case OtherObjects.ProjectileTypes.Arrow:
				// Arrows scale the player's actual damage by a balance multiplier, not the
				// equipment-based GetActualPlayerDamage.
				projectileDamage = player.GetActualDamage () * (BigInteger)MainManager.Instance.DynamicBalanceData.ArrowDamageMultiplier;

				HitEnemy (contactingEnemyGameObject, projectileDamage, DamageTypes.Bow);

				break;

			case OtherObjects.ProjectileTypes.PoisonDrop:
				// A poison drop deals 20% of the player's poison damage.
				projectileDamage = Utils.MultiplyBigIntegerByFloat (GetActualPlayerDamage (EquipmentAffectedPropertyTypes.PoisonDamage), 0.2f);

				// The same amount is added to the enemy's PoisonDamageAbsorbed. This runs only for
				// Monster or Boss tags; other tags still receive the hit below.
				if (contactingEnemyGameObject.CompareTag ("Monster")) {
					contactingEnemyGameObject.GetComponent <MonsterController> ().PoisonDamageAbsorbed += projectileDamage;
				} else if (contactingEnemyGameObject.CompareTag ("Boss")) {
					contactingEnemyGameObject.GetComponent <BossController> ().PoisonDamageAbsorbed += projectileDamage;
				}

				HitEnemy (contactingEnemyGameObject, projectileDamage, DamageTypes.Poison, false, 1f, false);

				break;

            case OtherObjects.ProjectileTypes.PoisonSupportDrop:
                // This takes 20% of 20%, which is 4% of the player's actual damage. For example,
                // 1000 becomes about 200 and then about 40, depending on how the helper rounds.
                projectileDamage = Utils.MultiplyBigIntegerByFloat(Utils.MultiplyBigIntegerByFloat(player.GetActualDamage(),0.2f), 0.2f);

                if (contactingEnemyGameObject.CompareTag("Monster")) {
                    contactingEnemyGameObject.GetComponent<MonsterController>().PoisonDamageAbsorbed += projectileDamage;
                }
                else if (contactingEnemyGameObject.CompareTag("Boss")) {
                    contactingEnemyGameObject.GetComponent<BossController>().PoisonDamageAbsorbed += projectileDamage;
                }

                HitEnemy(contactingEnemyGameObject, projectileDamage, DamageTypes.Poison, false, 1f, false);

                    break;

			case OtherObjects.ProjectileTypes.DragonFireball:
				// Dragon fireball damage comes from the upgrade predictor for the caster's upgrade
				// type, then passes through every player damage multiplier.
				projectileDamage = dragonUpgradePredictorsDictionary [Constants.Gameplay.GetUpgradeTypeForHelper (target.Caster)].GetDamageForCurrentLevel ();
				projectileDamage = player.MultiplyDamageByAllDamageMultipliers (projectileDamage);

				if (target.Caster == DragonHelperTypes.PurpleInitial1) {
					// A critical is recognised by exact float equality between the projectile's
					// multiplier and the balance critical multiplier.
					if (target.DamageMultiplier == MainManager.Instance.DynamicBalanceData.DragonCriticalDamageMultiplier) {
						// On a critical, the already multiplied damage is scaled again and dealt
						// to every active monster, not only the one touched.
						projectileDamage *= (BigInteger)target.DamageMultiplier;

						MainManager.Instance.ShakeCamera (0.4f, 0.75f);
						CreateCircleFX (new Color (1f, (float)100 / 255, 1f), 2f * target.DamageMultiplier, new Vector3 (target.transform.position.x, target.transform.position.y, -7f));

						// Walks the linked chain of active monsters from the one nearest the
						// player rightwards until it ends.
						for (var nextMonster = activeMonsterNearestToPlayer; nextMonster != null; nextMonster = nextMonster.ActiveMonsterToTheRight) {
							HitEnemy (nextMonster.gameObject, projectileDamage, DamageTypes.OtherDamage);
						}

						// The boss or mega boss is added only when the current objective targets
						// it and it is rushing and still alive.
						if (activeObjective.Type == ObjectiveData.Types.KillBoss && boss.State == Constants.Enemy.BossStates.RushingNow && boss.IsStillAlive) {
							HitEnemy (boss.gameObject, projectileDamage, DamageTypes.OtherDamage);
						} else if (activeObjective.Type == ObjectiveData.Types.KillMegaBoss && megaBoss.State == Constants.Enemy.BossStates.RushingNow && megaBoss.IsStillAlive) {
							HitEnemy (megaBoss.gameObject, projectileDamage, DamageTypes.OtherDamage);
						}
					} else {
						HitEnemy (contactingEnemyGameObject, projectileDamage, DamageTypes.OtherDamage);

                        // A non-critical hit can splash with the same radius-2 falloff used by the
                        // cannon. After the splash, a circle effect is drawn.
                        if (MainManager.Instance.DynamicBalanceData.DragonSplash) {
                            CircleCollider2D circleCollider = target.GetComponent<CircleCollider2D>();
                            circleCollider.enabled = false;

                            miscRaycaster.UpdateWithCircle((Vector2)target.transform.position, 2f);

                            if (miscRaycaster.NumContactedColliders > 0) {
                                for (int i = 0; i < miscRaycaster.NumContactedColliders; i++) {
                                    Collider2D contactingCollider = miscRaycaster.ContactingCollidersArray[i];

                                    if (contactingCollider.gameObject == contactingEnemyGameObject) {
                                        continue;
                                    }

                                    float distanceToProjectile = Mathf.Abs(contactingCollider.transform.position.x - target.transform.position.x);
                                    float damageMultiplier = Mathf.Clamp(1f - distanceToProjectile / 2f, 0f, 0.75f);
                                    BigInteger actualProjectileDamage = Utils.MultiplyBigIntegerByFloat(projectileDamage, damageMultiplier);

                                    if (actualProjectileDamage > 0) {
                                        HitEnemy(contactingCollider.gameObject, actualProjectileDamage, DamageTypes.OtherDamage, false, damageMultiplier);
                                    }
                                }
                            }

                            circleCollider.enabled = true;
                            CreateCircleFX(new Color(1f, (float)100 / 255, 1f), 2f, new Vector3(target.transform.position.x, target.transform.position.y, -7f));

                        }
					}
				} else {
					// Other dragons pick a damage type by caster, and some add side effects before
					// the hit.
					switch (target.Caster) {
						case DragonHelperTypes.PurpleCloud20:
							HitEnemy (contactingEnemyGameObject, projectileDamage, DamageTypes.Hypnotize);

							break;

						// This caster poisons like the drops above, adding to PoisonDamageAbsorbed
						// for monsters and bosses.
						case DragonHelperTypes.GreenCobra16:
							if (contactingEnemyGameObject.CompareTag ("Monster")) {
								contactingEnemyGameObject.GetComponent <MonsterController> ().PoisonDamageAbsorbed += projectileDamage;
							} else if (contactingEnemyGameObject.CompareTag ("Boss")) {
								contactingEnemyGameObject.GetComponent <BossController> ().PoisonDamageAbsorbed += projectileDamage;
							}

							HitEnemy (contactingEnemyGameObject, projectileDamage, DamageTypes.Poison, false, 1f, false);

							break;

						case DragonHelperTypes.CyanSnow4:
						case DragonHelperTypes.BlueCrystal10:
							// Only bosses get their manual freeze counter increased by one per
							// hit. Monsters just take the damage.
							if (contactingEnemyGameObject.CompareTag ("Boss")) {
								contactingEnemyGameObject.GetComponent <BossController> ().FrozenManuallyTimeout++;
							}
							HitEnemy (contactingEnemyGameObject, projectileDamage, DamageTypes.OtherDamage);

							break;

						default:
							HitEnemy (contactingEnemyGameObject, projectileDamage, DamageTypes.OtherDamage);

							break;
					}
				}

				// The explosion and sound play for every fireball, whichever branch was taken
				// above.
				CreateDragonFireballExplosion (target.Caster, new Vector3 (target.transform.position.x, target.transform.position.y, -7f));

				MainManager.Instance.GlobalSound.PlaySound (SoundManager.Sounds.CriticalHit, 1f, 0f, UnityEngine.Random.Range (0.8f, 1.2f));

				break;

			case OtherObjects.ProjectileTypes.GorinichDagger:
				// Daggers and the later single-target dragon projectiles read a fixed upgrade type
				// instead of the caster.
				projectileDamage = dragonUpgradePredictorsDictionary [Constants.Gameplay.UpgradeTypes.Dragon17].GetDamageForCurrentLevel ();
				projectileDamage = player.MultiplyDamageByAllDamageMultipliers (projectileDamage);

				HitEnemy (contactingEnemyGameObject, projectileDamage, DamageTypes.OtherDamage);

				break;

			case OtherObjects.ProjectileTypes.SkeletonBomb:
				// In this case, damage goes only to colliders that the radius-3 query finds,
				// excluding the contacting enemy.
				projectileDamage = dragonUpgradePredictorsDictionary [Constants.Gameplay.UpgradeTypes.Dragon15].GetDamageForCurrentLevel ();
				projectileDamage = player.MultiplyDamageByAllDamageMultipliers (projectileDamage);

				CircleCollider2D areaCollider = target.GetComponent <CircleCollider2D> ();
				areaCollider.enabled = false;

				miscRaycaster.UpdateWithCircle ((Vector2) target.transform.position, 3f);

				if (miscRaycaster.NumContactedColliders > 0) {
					for (int i = 0; i < miscRaycaster.NumContactedColliders; i++) {
						Collider2D contactingCollider = miscRaycaster.ContactingCollidersArray [i];

						if (contactingCollider.gameObject == contactingEnemyGameObject) {
							continue;
						}

						float distanceToProjectile = Mathf.Abs (contactingCollider.transform.position.x - target.transform.position.x);
						// Falloff over a radius of 3. For example, a distance of 1.5 gives 0.5,
						// and a distance of 0.6 gives 0.8, which is clamped to 0.75.
						float damageMultiplier = Mathf.Clamp (1f - distanceToProjectile / 3f, 0f, 0.75f);
						BigInteger actualProjectileDamage = Utils.MultiplyBigIntegerByFloat (projectileDamage, damageMultiplier);

						if (actualProjectileDamage > 0) {
							HitEnemy (contactingCollider.gameObject, actualProjectileDamage, DamageTypes.SkeletonBomb, false, damageMultiplier);
						}
					}
				}

				areaCollider.enabled = true;

				CreateCircleFX (new Color (1f, 1f, 1f), 3f, target.transform.position);
				MainManager.Instance.GlobalSound.PlaySound (SoundManager.Sounds.HardKickSpeedUp, 1f, 0f, 2.5f);
				MainManager.Instance.ShakeCamera (0.4f, 0.5f);

				break;

			case OtherObjects.ProjectileTypes.PhoenixAsteroid:
				projectileDamage = dragonUpgradePredictorsDictionary [Constants.Gameplay.UpgradeTypes.Dragon13].GetDamageForCurrentLevel ();
				projectileDamage = player.MultiplyDamageByAllDamageMultipliers (projectileDamage);

				// The areaCollider variable was declared in the SkeletonBomb section. Because
				// switch sections share one scope, it is reassigned here rather than declared
				// again.
				areaCollider = target.GetComponent <CircleCollider2D> ();
				areaCollider.enabled = false;

				miscRaycaster.UpdateWithCircle ((Vector2) target.transform.position, 4f);

				if (miscRaycaster.NumContactedColliders > 0) {
					for (int i = 0; i < miscRaycaster.NumContactedColliders; i++) {
						Collider2D contactingCollider = miscRaycaster.ContactingCollidersArray [i];

						if (contactingCollider.gameObject == contactingEnemyGameObject) {
							continue;
						}

						float distanceToProjectile = Mathf.Abs (contactingCollider.transform.position.x - target.transform.position.x);
						// Falloff over a radius of 4. For example, a distance of 2 gives 0.5, and
						// a distance of 3 gives 0.25.
						float damageMultiplier = Mathf.Clamp (1f - distanceToProjectile / 4f, 0f, 0.75f);
						BigInteger actualProjectileDamage = Utils.MultiplyBigIntegerByFloat (projectileDamage, damageMultiplier);

						if (actualProjectileDamage > 0) {
							HitEnemy (contactingCollider.gameObject, actualProjectileDamage, DamageTypes.OtherDamage, false, damageMultiplier);
						}
					}
				}

				areaCollider.enabled = true;

				CreateCircleFX (new Color (1f, 0.4f, 0.2f), 4f, target.transform.position);
				CreateDragonFireballExplosion (DragonHelperTypes.OrangePhoenix13, new Vector3 (target.transform.position.x, target.transform.position.y, -7f));
				MainManager.Instance.GlobalSound.PlaySound (SoundManager.Sounds.HardKickSpeedUp, 1f, 0f, 1f);
				MainManager.Instance.ShakeCamera (0.4f, 1f);

				break;

			case OtherObjects.ProjectileTypes.GreyHurricane:
				projectileDamage = dragonUpgradePredictorsDictionary [Constants.Gameplay.UpgradeTypes.Dragon6].GetDamageForCurrentLevel ();
				projectileDamage = player.MultiplyDamageByAllDamageMultipliers (projectileDamage);

				HitEnemy (contactingEnemyGameObject, projectileDamage, DamageTypes.SpikeHurricane);

				break;

			case OtherObjects.ProjectileTypes.VikingAxe:
				projectileDamage = dragonUpgradePredictorsDictionary [Constants.Gameplay.UpgradeTypes.Dragon18].GetDamageForCurrentLevel ();
				projectileDamage = player.MultiplyDamageByAllDamageMultipliers (projectileDamage);

				HitEnemy (contactingEnemyGameObject, projectileDamage, DamageTypes.OtherDamage);

				break;

			case OtherObjects.ProjectileTypes.RoyalRuby:
				projectileDamage = dragonUpgradePredictorsDictionary [Constants.Gameplay.UpgradeTypes.Dragon19].GetDamageForCurrentLevel ();
				projectileDamage = player.MultiplyDamageByAllDamageMultipliers (projectileDamage);

				HitEnemy (contactingEnemyGameObject, projectileDamage, DamageTypes.OtherDamage, false, 1f, true, false, 0, 3);

				break;

			case OtherObjects.ProjectileTypes.ArmorArrow:
				// The armor arrow sets the target on stackable fire for 3 seconds at full damage
				// and still deals a direct Fire hit below.
				projectileDamage = dragonUpgradePredictorsDictionary [Constants.Gameplay.UpgradeTypes.Dragon8].GetDamageForCurrentLevel ();
				projectileDamage = player.MultiplyDamageByAllDamageMultipliers (projectileDamage);

				if (contactingEnemyGameObject.CompareTag ("Monster")) {
					MonsterController monster = (MonsterController) contactingEnemyGameObject.GetComponent <MonsterController> ();

					monster.FireComponent.SetOnFireStackable (projectileDamage, 3f);

					if (monster.ActiveMonsterToTheLeft != null) {
						// A left neighbour within 1 unit horizontally also catches fire at half
						// damage. For example, a gap of 0.8 qualifies and a gap of 1.2 does not.
						if (monster.transform.position.x - monster.ActiveMonsterToTheLeft.transform.position.x <= 1f) {
							monster.ActiveMonsterToTheLeft.FireComponent.SetOnFireStackable (Utils.MultiplyBigIntegerByFloat (projectileDamage, 0.5f), 3f);
						}
					}

					// The right neighbour gets the same check, measured from the other side, so
					// both values stay non-negative when the chain is ordered left to right.
					if (monster.ActiveMonsterToTheRight != null) {
						if (monster.ActiveMonsterToTheRight.transform.position.x - monster.transform.position.x <= 1f) {
							monster.ActiveMonsterToTheRight.FireComponent.SetOnFireStackable (Utils.MultiplyBigIntegerByFloat (projectileDamage, 0.5f), 3f);
						}
					}
				} else if (contactingEnemyGameObject.CompareTag ("Boss")) {
					contactingEnemyGameObject.GetComponent <BossController> ().FireComponent.SetOnFireStackable (projectileDamage, 3f);
				}

				HitEnemy (contactingEnemyGameObject, projectileDamage, DamageTypes.Fire);

				break;
		}
	}

	/// <summary>
	/// Runs when a projectile is destroyed. It returns the pooled visuals tied to its type,
	/// unsubscribes both handlers and defers the actual removal to projectilesToDestroyList.
	/// </summary>
	void HandleProjectileOnDestroy (ProjectileController target) {
		if (target.Type == Constants.OtherObjects.ProjectileTypes.SkeletonBomb) {
			// The link is cleared before the button goes back to the pool, so the projectile no
			// longer refers to a pooled object that can be handed out again.
			InvisibleButton linkedInvisibleButton = target.LinkedInvisibleButton;
			target.LinkedInvisibleButton = null;

			miniPool.ReturnInvisibleButtonToPool (linkedInvisibleButton);
			miniPool.ReturnProjectileFuseParticlesToPool (target.LinkedParticles, 1.5f);
		}

		// Particle systems are returned with a 1.5 s delay. Skeleton bombs return their fuse
		// particles in the block above, so they do not reach these branches.
		if (target.Type == OtherObjects.ProjectileTypes.VikingAxe ||
			target.Type == OtherObjects.ProjectileTypes.ArmorArrow) {
			miniPool.ReturnProjectileFuseParticlesToPool (target.LinkedParticles, 1.5f);
		} else if (target.Type == OtherObjects.ProjectileTypes.PhoenixAsteroid) {
			miniPool.ReturnProjectileAsteroidParticlesToPool (target.LinkedParticles, 1.5f);
		} else if (target.Type == OtherObjects.ProjectileTypes.GreyHurricane) {
			miniPool.ReturnProjectileHurricaneParticlesToPool (target.LinkedParticles, 1.5f);
		}

		// Detaching both handlers stops this projectile from calling back into the manager after
		// it has been queued.
		target.OnEnemyContacted -= HandleProjectileOnEnemyContacted;
		target.OnDestroy -= HandleProjectileOnDestroy;

		projectilesToDestroyList.Add (target);
	}

	/// <summary>
	/// Converts a powerup's state into its button's visual state and a fill fraction from 0 to 1.
	/// Looking up a type that has no button throws.
	/// </summary>
	void HandlePowerupManagerOnPowerupStateChanged (PowerupManager.PowerupData target) {
		CooldownButton cooldownButton = gui.GameplayBar.PowerupButtonsDictionary [target.Type];

		switch (target.State) {
			case PowerupManager.PowerupStates.Available:
				if (target.Type != PowerupTypes.RapidSlash) {
					cooldownButton.SetStateAndCooldown (CooldownButton.States.Available, 0f);
				} else {
					// For RapidSlash, an Available state can still show as Using while use time
					// remains. For example, 3 s left of 10 gives 0.7, so the button shows Using. A
					// full 10 s left gives 0, so it shows Available.
					float usageCooldown = 1f - target.UseTimeLeft / target.InitialUseTime;

					if (Utils.CompareFloatApprox (usageCooldown, 0f) > 0) {
						cooldownButton.SetStateAndCooldown (CooldownButton.States.Using, usageCooldown);
					} else {
						cooldownButton.SetStateAndCooldown (CooldownButton.States.Available, usageCooldown);
					}
				}

				break;

			case PowerupManager.PowerupStates.Using:
				cooldownButton.SetStateAndCooldown (CooldownButton.States.Using, 1f - target.UseTimeLeft / target.InitialUseTime);

				break;

			case PowerupManager.PowerupStates.Reloading:
				if (target.IsRefillingNow && cooldownButton.CooldownValue != null) {
					// During a refill, the button animates from its current fill towards 1. With
					// 0.1 s left, the step is 0.75 - 0.5 × 0.75 = 0.375 of the way there.
					cooldownButton.SetStateAndCooldown (CooldownButton.States.Reloading, Mathf.Lerp (cooldownButton.CooldownValue.Value, 1f, 0.75f - (float)((target.AvailableDate - DateTime.UtcNow).TotalSeconds / 0.2f) * 0.75f));
				} else {
					// For a normal reload, 30 s remaining out of 120 gives a fill of 0.75.
					cooldownButton.SetStateAndCooldown (CooldownButton.States.Reloading, 1f - (float)((target.AvailableDate - DateTime.UtcNow).TotalSeconds / target.InitialCooldownTime));
				}

				break;

			case PowerupManager.PowerupStates.Blocked:
				cooldownButton.SetStateAndCooldown (CooldownButton.States.Unavailable, 0f);

				break;
		}
	}

	void HandlePowerupManagerOnReloadingChanged () {
		// Skipped while the reset-cooldowns tutorial is running, so the tutorial keeps control of
		// the refill button.
		if (activeTutorial == null || activeTutorial.ObjectA != TutorialGroups.ResetCooldowns) {
			bool isAllPowerupsAreReloaded = powerupManager.GetIfAllPowerupsAreReloaded ();

			// The refill button is shown only during a live boss or mega boss fight, past the
			// second unlock boss or the first mega boss level, while something is still reloading.
			// The second argument allows the optional tutorial while some remain.
			gui.TopBar.SetCooldownsRefillButtonActive ((activeObjective.Type == ObjectiveData.Types.KillBoss && boss.IsStillAlive || activeObjective.Type == ObjectiveData.Types.KillMegaBoss && megaBoss.IsStillAlive) && (actualMegabossLevel > 1 || bossLevel > MainManager.Instance.DynamicBalanceData.GetSecondUnlockBossNumber (actualMegabossLevel)) && !isAllPowerupsAreReloaded, bossesLeftToShowOptionalRefillTutorial > 0);

			// The in-app purchase refill item is updated only when that section is queued.
			if (gui.GetIfSectionIsInQueue (UI.SectionTypes.InAppPurchases)) {
				gui.InAppPurchasesSection.InAppPurchaseBestItemsContainer.SetRefillActive (!isAllPowerupsAreReloaded);
			}
		}
	}

	void HandleGUITopBarOnRefillCooldownsButtonBecameActive () {
		ShowTutorialGroup (TutorialGroups.ResetCooldowns);
	}

	void HandleGUITopBarOnRefillCooldownsOptionalTutorialBecameActive () {
		optionalRefillTutorialWasShownOnCurrentBoss = true;
	}

	/// <summary>
	/// The first click outside the gameplay bar only switches to that bar. Diamonds are checked
	/// next, and the charge itself happens in the effect callback.
	/// </summary>
	void HandleGUITopBarCooldownsRefillButtonOnClick () {
		if (gui.CurrentGameplayBarType != UI.GameplayBarTypes.Gameplay) {
			gui.ChangeGameplayBarType (UI.GameplayBarTypes.Gameplay, false);

			return;
		}

		if (diamonds < cooldownsRefillCost) {
			ShowNotEnoughPopup ("RefreshAbilities", cooldownsRefillCost);

			return;
		}

		RefillCooldownsWithFX (gui.TopBar.CooldownsRefillButton.transform.position, delegate {
			// Diamonds are deducted only when the last refill effect arrives, together with the
			// tracking and price updates.
			diamonds -= cooldownsRefillCost;

			Dictionary <string, object> diamondsTrackingDictionary = new Dictionary <string, object> { { "source", "RefreshAbilities" } };
			diamondsTrackingDictionary.Add ("amount", Utils.ConvertBigIntegerToUlong (diamonds));
			diamondsTrackingDictionary.Add ("playerLevel", upgradeLevelsDictionary [UpgradeTypes.Hero]);

			MainManager.Instance.Leanplum.Track ("diamondsSpent", diamondsTrackingDictionary);

			OnDiamondsChangedUpdateUI (DateTime.Now, null);

			// The price grows geometrically after each paid refill. For example, with a
			// coefficient of 2, a cost of 10 becomes 20 and then 40.
			cooldownsRefillCost *= (BigInteger)MainManager.Instance.DynamicBalanceData.CooldownRefillCostCoefficient;
			gui.TopBar.SetCooldownsRefillCost (cooldownsRefillCost);

			if (gui.GetIfSectionIsInQueue (UI.SectionTypes.InAppPurchases)) {
				gui.InAppPurchasesSection.InAppPurchaseBestItemsContainer.SetRefillPrice (cooldownsRefillCost);
			}

			Dictionary <string, object> trackingDictionary = new Dictionary <string, object> {
				{ "playerLevel", upgradeLevelsDictionary [UpgradeTypes.Hero] }
			};

			MainManager.Instance.Leanplum.Track ("refreshAbilitiesFromBoss", trackingDictionary);

			MainManager.Instance.Gow.Consume ("diamonds", Utils.ConvertBigIntegerToLong (cooldownsRefillCost), "game", 1L, "nodata");
		});

		HideTutorial (TutorialGroups.ResetCooldowns, TutorialTypes.ResetCooldownsFinal);
	}

	/// <summary>
	/// Refills the cooldowns with effect.
	/// </summary>
	/// <param name="sourcePosition">Source position.</param>
	/// <param name="onComplete">Is set only for boss cost for now, when it doesn't matter if the cooldowns will not be refilled by the effect. But for boss refills it's necessary to correctly remove the tutorial</param>
	void RefillCooldownsWithFX (Vector3 sourcePosition, Action onComplete = null) {
		// Flies one effect from sourcePosition to each reloading powerup button. The refill, the
		// unblocking and onComplete run together when the last effect arrives.
		MainManager.Instance.GlobalSound.PlaySound (SoundManager.Sounds.ResetCooldowns, 1f);

		// Both refill buttons stay blocked until UnblockCooldownsRefillButtonAfterReloadCoroutine
		// finishes, which prevents a second refill starting mid-flight.
		gui.TopBar.BlockCooldownsRefillButtonDuringReload ();
		gui.InAppPurchasesSection.InAppPurchaseBestItemsContainer.BlockCooldownsRefillButtonDuringReload ();

		// The list is taken before any effect starts, and that snapshot is what gets refilled.
		// With an empty list no effect is launched, and neither the refill nor onComplete runs.
		List <PowerupTypes> reloadingPowerupsList = powerupManager.GetReloadingPowerupsList ();
		int totalPowerupsToRefill = reloadingPowerupsList.Count;

		// Read once before the loop, so every callback uses the tutorial state from the moment the
		// refill started.
		bool tutorialMode = activeTutorial != null && activeTutorial.ObjectA == TutorialGroups.ResetCooldowns;

		foreach (PowerupTypes powerupType in reloadingPowerupsList) {
			// Each callback captures its own loop variable, so each one scales the button it flew
			// to. The callback also decrements the shared counter.
			CollectSomethingWithDynamicUI ("gameplayBarCooldownsRefill", sourcePosition, gui.GameplayBar.PowerupButtonsDictionary [powerupType].transform.position - Vector3.forward * 5f, false, delegate {
				if (tutorialMode) {
					gui.GameplayBar.ScaleUpPowerupButtonAfterRefilling (powerupType);
				}

				totalPowerupsToRefill--;

				if (totalPowerupsToRefill <= 0) {
					powerupManager.RefillPowerups (reloadingPowerupsList);

					StartCoroutine (UnblockCooldownsRefillButtonAfterReloadCoroutine ());

					if (onComplete != null) {
						onComplete ();
					}
				}
			}, false, 2f, MainManager.Instance.UIAtlas, "flareNoRetina");
		}
	}

	/// <summary>
	/// Counts down about 0.2 s in 0.05 s steps, but pauses the countdown for as long as the GUI
	/// locks gameplay. The buttons are therefore unblocked only after that much unlocked time.
	/// </summary>
	IEnumerator UnblockCooldownsRefillButtonAfterReloadCoroutine () {
		float timeout = 0.2f;

		while (timeout >= 0f) {
			while (gui.GUILocksGameplay) {
				yield return new WaitForSeconds (0.05f);
			}

			timeout -= 0.05f;
			yield return new WaitForSeconds (0.05f);
		}

		gui.TopBar.UnblockCooldownsRefillButtonAfterReload ();
		gui.InAppPurchasesSection.InAppPurchaseBestItemsContainer.UnblockCooldownsRefillButtonAfterReload ();
	}

	void HandleGUIGameplayBarOnPowerupButtonDown (CooldownButton target) {
		// All type-specific feedback below depends on this single success flag from the powerup
		// manager.
		bool isUsageSuccessfull = powerupManager.UsePowerup (target.AssociatedType);

		if (isUsageSuccessfull) {
			// On success, the use effect is placed just in front of the button and the tap
			// achievement goes up by one. On failure, only the error sound plays here.
			miniPool.CreatePowerupUseEffect (gui.GameplayBar.PowerupButtonsDictionary [target.AssociatedType].transform.position - Vector3.forward * 5f);
			IncrementAchievement (AchievementTypes.TapXTimes, (BigInteger)1);
		} else {
			MainManager.Instance.GlobalSound.PlaySound (SoundManager.Sounds.Error, 1f);
		}

		switch (target.AssociatedType) {
			case PowerupTypes.Spear:

				break;

			case PowerupTypes.Lightning:
				if (!isUsageSuccessfull) {
					gui.ShowNotification (MainManager.Instance.GlobalLocalization.GetEntry (LocalizationManager.Entries.LightningNoOneToStrike));
				}

				break;

			case PowerupTypes.Snowball:
				if (!isUsageSuccessfull) {
					gui.ShowNotification (MainManager.Instance.GlobalLocalization.GetEntry (LocalizationManager.Entries.SnowballOnlyForBosses));
				}

				break;

			case PowerupTypes.Cannon:
				if (isUsageSuccessfull) {
					MainManager.Instance.GlobalSound.PlaySound (SoundManager.Sounds.CannonUse, 1f);
				}

				break;

			case PowerupTypes.Bow:
				if (isUsageSuccessfull) {
					MainManager.Instance.GlobalSound.PlaySound (SoundManager.Sounds.BowUse, 1f);
				}

				break;

			case PowerupTypes.Poison:

				break;

			case PowerupTypes.Fire:
	            if (isUsageSuccessfull) {
	                MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.FireUse, 1f);
	            }

	            break;

			case PowerupTypes.Freeze:
				if (isUsageSuccessfull) {
					MainManager.Instance.GlobalSound.PlaySound (SoundManager.Sounds.FreezeUse, 1f);
				} else {
					gui.ShowNotification (MainManager.Instance.GlobalLocalization.GetEntry (LocalizationManager.Entries.FreezeOnlyForBosses));
				}

				break;

			case PowerupTypes.RapidSlash:
				if (isUsageSuccessfull) {
					MainManager.Instance.GlobalSound.PlaySound (SoundManager.Sounds.RapidSlashUse, 1f);
				} else {
					gui.ShowNotification (MainManager.Instance.GlobalLocalization.GetEntry (LocalizationManager.Entries.Unavailable));
				}

				break;
		}

		// These tutorials are hidden after any press of the matching button, whether the use
		// succeeded or not.
		if (MainManager.Instance.DynamicBalanceData.GetFirstUnlockablePowerup (actualMegabossLevel) == target.AssociatedType) {
			HideTutorial (TutorialGroups.UseFirstPowerup, TutorialTypes.UseFirstPowerup);
		}

		if (target.AssociatedType == PowerupTypes.Cannon) {
			HideTutorial (TutorialGroups.UseSecondPowerup, TutorialTypes.UseCannonPowerup);
		}
	}
}
