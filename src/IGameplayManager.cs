/*
 * Contract for the gameplay controller behind the cannon, poison, spear mode, lightning, snowball,
 * fire and freeze effects. It also gives the action area bounds and player damage per equipment
 * property.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Constants;

public interface IGameplayManager
{
  /// <summary>
  /// transform and StartCoroutine match the members a MonoBehaviour inherits, so such an
  /// implementer satisfies them without extra code.
  /// </summary>
  Transform transform { get; }

  Coroutine StartCoroutine(IEnumerator coroutine);

  IEnumerator ShootCannonCoroutine();

  void DropPoison(bool normalDrop);

  void SetSpearMode(bool active);

  /// <summary>
  /// The returned list has the same type that LightningCoroutine takes, so targets can be picked
  /// first and then passed in.
  /// </summary>
  List<IHittable> GetLightningTargets(bool fromPowerup);

  IEnumerator LightningCoroutine(bool fromPowerup, List<IHittable> lightningTargets);

  void LaunchSnowball(BossController target);

  IEnumerator CreateFireParticlesCoroutine(bool fromPowerup);

  BossController GetSnowballOrFreezeTarget();

  void FreezeTarget(BossController target);

  void UnfreezeAllTargets();

  Bounds GetActionAreaBounds();

  ScottGarland.BigInteger GetActualPlayerDamage(Gameplay.EquipmentAffectedPropertyTypes type);
}
