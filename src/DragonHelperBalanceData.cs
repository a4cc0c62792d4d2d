/*
 * Holds the tuning numbers for one dragon helper type, read once from a JSON object and read-only
 * afterward. Counts are narrowed from the JSON number, so manaForSummon is truncated toward zero.
 * DragonHelperStateData reads SummonDuration and RefillDuration from here as seconds when it sets
 * and measures its timers.
 */
using Boomlagoon.JSON;

public class DragonHelperBalanceData {
    public DragonHelperBalanceData(Constants.Gameplay.DragonHelperTypes newType, JSONObject serializedJSON) {
        Type = newType;
        ShootInterval = (float)serializedJSON.GetNumber("shootInterval");
        SummonDuration = (float)serializedJSON.GetNumber("summonDuration");
        RefillDuration = (float)serializedJSON.GetNumber("refillDuration");
        ManaForSummon = (int)serializedJSON.GetNumber("manaForSummon");
    }

    public Constants.Gameplay.DragonHelperTypes Type {
        get;
        private set;
    }

    public float ShootInterval {
        get;
        private set;
    }

    public float SummonDuration {
        get;
        private set;
    }

    public float RefillDuration {
        get;
        private set;
    }

    public int ManaForSummon {
        get;
        private set;
    }
}
