/*
 * Contract for scene entities that expose their center, sprite center, center offset and
 * GameObject.
 */
using UnityEngine;

public interface IGameEntity
{
  Vector3 GetCenterPosition();
  Vector3 GetCenterOffset();
  Vector3 GetSpriteCenterPosition();
  GameObject GetGameObject();
}
