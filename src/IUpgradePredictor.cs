/*
 * Contract for predicting an upgrade's target buys and cost from a current level and offset.
 */
using UnityEngine;
using Constants;

public interface IUpgradePredictor
{
  Gameplay.UpgradeTypes Type { get; }

  int GetTargetBuys();

  ScottGarland.BigInteger GetTargetCost();

  void SetCurrentLevelAndOffset(int currentLevel, int levelOffset, bool updateState = true);
}
