/*
 * Read-only description of a roulette reward: its index, type, ID and sprite ID.
 */
using UnityEngine;
using Constants;

public interface IRouletteRewardData
{
  int Index { get; }
  Gameplay.RouletteRewardTypes Type { get; }
  int ID { get; }
  string SpriteID { get; }
}
