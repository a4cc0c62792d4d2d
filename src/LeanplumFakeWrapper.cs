/*
 * Offline implementation of ILeanplumWrapper. Init builds MonetizationData straight from the
 * bundled text assets and at once reports a failed start. Tracking and user attribute calls do
 * nothing, and OnVarsChanged is never raised.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class LeanplumFakeWrapper : MonoBehaviour, ILeanplumWrapper
{
    public bool IsSupported
    {
        get { return true; }
    }

    public MonetizationData MonetizationData { get; private set; }

    public void Init()
    {
        MonetizationData = new MonetizationData(Resources.Load<TextAsset>("Data/monEnc").text, Resources.Load<TextAsset>("Data/monSha").text);
        // The event is raised synchronously inside Init, so only handlers attached before Init is
        // called receive the false result.
        OnStarted(false);
    }

    // ILeanplumWrapper

    public event Action<bool> OnStarted = a => { };
    public event Action OnVarsChanged = () => { };

    public void Track(string eventName, Dictionary<string, object> eventParams) {}

    public void Track(string eventName, string eventParam) {}

    public void SetUserAttributes(string playerID, int playerLevel, bool treasureHorseTutorialCompleted, double totalDollarsSpent, int totalSharesMade, ScottGarland.BigInteger totalTaps) {}
}
