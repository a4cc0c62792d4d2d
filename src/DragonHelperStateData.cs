/*
 * Tracks the timer state of one dragon helper: idle (Null), Summoned until TargetDate, or
 * Refilling, along with a summon count capped at three. Summon and RefillAndSummon start a timer
 * whose length comes from that dragon type's balance data. UpdateTimers, SetNextState and Reset
 * drop the state back to Null, and state changes raise OnStateChanged. The state is saved to and
 * restored from a compact JSON object.
 */
using Boomlagoon.JSON;
using System;

public class DragonHelperStateData : IDuplicatable<DragonHelperStateData> {
    /// <summary>
    /// State is serialized as its integer value under "s", so these numbers must stay stable for
    /// saved data to load.
    /// </summary>
    public enum States {
        Null = 0,
        Summoned = 2,
        Refilling = 3
    }

    /// <summary>
    /// Both events start with an empty handler, so they can be raised without a null check,
    /// including from the constructors before anyone subscribes.
    /// </summary>
    public event Action<DragonHelperStateData> OnStateChanged = delegate { };

    public event Action<DragonHelperStateData> OnTimerStateStayed = delegate { };

    public DragonHelperStateData(Constants.Gameplay.DragonHelperTypes newDragonType, States newState, DateTime newTargetDate, int newSummons) {
        DragonType = newDragonType;
        State = newState;
        TargetDate = newTargetDate;
        Summons = newSummons;
        UpdateTimers();
    }

    public DragonHelperStateData(Constants.Gameplay.DragonHelperTypes newDragonType, JSONObject serializedJSON) {
        DragonType = newDragonType;
        State = (States)(int)serializedJSON.GetNumber("s");
        TargetDate = DateTime.FromOADate(serializedJSON.GetNumber("td"));
        // Older saves may lack "ns", in which case the count starts at 0. TargetDate round-trips
        // through an OLE Automation date stored as a double.
        Summons = serializedJSON.ContainsKey("ns") ? (int)serializedJSON.GetNumber("ns") : 0;
        UpdateTimers();
    }

    public Constants.Gameplay.DragonHelperTypes DragonType {
        get;
        private set;
    }

    public States State {
        get;
        private set;
    }

    public DateTime TargetDate {
        get;
        private set;
    }

    public int Summons {
        get;
        private set;
    }

    public JSONObject GetSerializedJSON() {
        return new JSONObject {
            { "s", (int)State },
            { "td", TargetDate.ToOADate() },
            { "ns", Summons }
        };
    }

    /// <summary>
    /// A summon ends only once the current UTC time reaches TargetDate; until then
    /// OnTimerStateStayed reports that it is still running. A Refilling state is cleared at once,
    /// without checking TargetDate. Null is left alone.
    /// </summary>
    public void UpdateTimers() {
        switch (State) {
            case States.Summoned:
                if (DateTime.UtcNow >= TargetDate) {
                    State = States.Null;
                    OnStateChanged(this);
                } else {
                    OnTimerStateStayed(this);
                }
                break;
            case States.Refilling:
                State = States.Null;
                OnStateChanged(this);
                break;
        }
    }

    public void Summon(bool incrementSummons) {
        if (State == States.Null) {
            TargetDate = DateTime.UtcNow.AddSeconds(MainManager.Instance.DynamicBalanceData.DragonHelpersDictionary[DragonType].SummonDuration);
            State = States.Summoned;
            // Summons never rises above 3, although further summons still go ahead. The caller
            // decides whether this summon counts.
            if (incrementSummons && Summons < 3) {
                Summons++;
            }
            OnStateChanged(this);
        }
    }

    public void RefillAndSummon() {
        // Does nothing unless the state is Refilling. Unlike Summon, it always counts the summon,
        // again capped at 3.
        if (State == States.Refilling) {
            TargetDate = DateTime.UtcNow.AddSeconds(MainManager.Instance.DynamicBalanceData.DragonHelpersDictionary[DragonType].SummonDuration);
            State = States.Summoned;
            if (Summons < 3) {
                Summons++;
            }
            OnStateChanged(this);
        }
    }

    /// <summary>
    /// Clears the count without raising OnStateChanged.
    /// </summary>
    public void ResetSummons() {
        Summons = 0;
    }

    /// <summary>
    /// Raises OnStateChanged even when the state was already Null.
    /// </summary>
    public void Reset() {
        State = States.Null;
        OnStateChanged(this);
    }

    public void SetNextState() {
        switch (State) {
            case States.Summoned:
            case States.Refilling:
                State = States.Null;
                OnStateChanged(this);
                break;
        }
    }

    /// <summary>
    /// With DragonRefillCheaperOverTime off, the full price applies in any state. Otherwise a
    /// refilling dragon pays in proportion to the time left, truncated and clamped between 1 and
    /// the full price: a price of 10 with 30 of 60 seconds left gives 5, and an overdue timer still
    /// costs 1. Any other state costs 0.
    /// </summary>
    public int CalculateRefillSkipPrice() {
        if (!MainManager.Instance.DynamicBalanceData.DragonRefillCheaperOverTime) {
            return MainManager.Instance.DynamicBalanceData.DragonRefillPrice;
        } else if (State == States.Refilling) {
            return (int)Utils.Clamp(MainManager.Instance.DynamicBalanceData.DragonRefillPrice * TargetDate.Subtract(DateTime.UtcNow).TotalSeconds / MainManager.Instance.DynamicBalanceData.DragonHelpersDictionary[DragonType].RefillDuration, 1.0, (double)MainManager.Instance.DynamicBalanceData.DragonRefillPrice);
        } else {
            return 0;
        }
    }

    /// <summary>
    /// Returns the fraction of the current timer still left, not a 0–100 value: 15 of 60 seconds
    /// left gives 0.25. It goes negative once TargetDate has passed and the state has not yet been
    /// updated.
    /// </summary>
    public float CalculateTimeoutPercentage() {
        switch (State) {
            case States.Summoned:
                return (float)(TargetDate.Subtract(DateTime.UtcNow).TotalSeconds / MainManager.Instance.DynamicBalanceData.DragonHelpersDictionary[DragonType].SummonDuration);
            case States.Refilling:
                return (float)(TargetDate.Subtract(DateTime.UtcNow).TotalSeconds / MainManager.Instance.DynamicBalanceData.DragonHelpersDictionary[DragonType].RefillDuration);
            default:
                return 0.0f;
        }
    }

    #region IDuplicatable implementation

    /// <summary>
    /// The copy is built through the constructor, so UpdateTimers runs again: a Refilling or
    /// expired Summoned original yields a Null copy. Event subscribers are not carried over.
    /// </summary>
    public DragonHelperStateData Copy() {
        return new DragonHelperStateData(DragonType, State, TargetDate, Summons);
    }

    #endregion
}
