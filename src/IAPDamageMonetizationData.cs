/*
 * Reads the timing and strength settings for damage-boosting purchases from a JSON object. "sd" is
 * taken as minutes, "ld" as days, and "mu" as a whole-number multiplier truncated from the JSON
 * number. MonetizationData builds one from its "dmgiap" object.
 */
using System;
using Boomlagoon.JSON;
using ScottGarland;
using UnityEngine;
using Constants;

public class IAPDamageMonetizationData {
    public IAPDamageMonetizationData(JSONObject json) {
        ShortDuration = TimeSpan.FromMinutes(json.GetNumber("sd"));
        LongDuration = TimeSpan.FromDays(json.GetNumber("ld"));
        CommonDamageMultiplier = (int)json.GetNumber("mu");
    }

    public TimeSpan ShortDuration { get; private set; }

    public TimeSpan LongDuration { get; private set; }

    public int CommonDamageMultiplier { get; private set; }

    public override string ToString() {
        return string.Format("[IAPDamageMonetizationData: ShortDuration={0}, LongDuration={1}, CommonDamageMultiplier={2}]", ShortDuration, LongDuration, CommonDamageMultiplier);
    }
}
