/*
 * Contract for an analytics service: init with a started event, a vars-changed event, monetization
 * data, tracking events with a parameter dictionary or one string, and setting player attributes.
 */
using System;
using System.Collections.Generic;

public interface ILeanplumWrapper
{
  event Action<bool> OnStarted;
  event Action OnVarsChanged;

  bool IsSupported { get; }

  MonetizationData MonetizationData { get; }

  void Init();

  void Track(string eventName, Dictionary<string, object> eventParams);
  void Track(string eventName, string eventParam);

  void SetUserAttributes(string playerID,
    int playerLevel,
    bool treasureHorseTutorialCompleted,
    double totalDollarsSpent,
    int totalSharesMade,
    ScottGarland.BigInteger totalTaps);
}
