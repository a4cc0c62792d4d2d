/*
 * Contract for entities that can be hit: enemy type, tag and alive state, on top of IGameEntity.
 */
using UnityEngine;
using Constants;

public interface IHittable : IGameEntity
{
  Enemy.EnemyTypes GetEnemyType();

  string EnemyTag { get; }
  bool IsStillAlive { get; }
}
