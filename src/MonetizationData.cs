/*
 * Holds the monetization settings delivered as an encrypted, signed string: purchase profit
 * amounts, a free profit amount, a version, the Grisha flag, and settings for the starter pack,
 * the mega pack and purchasable damage boosts. The constructor and later refreshes both go through
 * UpdateData. UpdateData decrypts the string with CryptoHelper, parses the JSON, and passes the
 * pack and damage objects to IAPPacksMonetizationData and IAPDamageMonetizationData.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Boomlagoon.JSON;
using ScottGarland;
using UnityEngine;

public class MonetizationData {

    public MonetizationData(string data, string sha) {
        UpdateData(data, sha);
    }

    public ulong Version { get; private set; }

    public List<BigInteger> InAppProfitsList { get; private set; }

    public BigInteger FreeInAppProfit { get; private set; }

    public bool Grisha { get; private set; }

    public IAPPacksMonetizationData StarterPackData { get; private set; }

    public IAPPacksMonetizationData MegaPackData { get; private set; }

    public IAPDamageMonetizationData DamageData { get; private set; }

    public void UpdateData(string data, string sha) {
        // Decryption runs outside the try block, so its exceptions reach the caller; only parsing
        // failures are caught below.
        string serializedJSONString = CryptoHelper.ExtractEncryptedData(data, sha, "YOUR_MONETIZATION_KEY");
        try {
            // Every field is parsed into a local first, and the properties are assigned only after
            // all parsing succeeds. A bad or incomplete payload therefore leaves every previous
            // value in place, or the defaults if this is the first call from the constructor.
            JSONObject json = JSONObject.Parse(serializedJSONString);
            ulong newVersion = (ulong)json["v"].Number;
            List<BigInteger> newInAppProfitsList = new List<BigInteger>(); ;
            JSONArray arr = json["i"].Array;
            // Each profit in "i" is a decimal string parsed into a BigInteger, and the array order
            // is kept.
            for (int i = 0; i < arr.Length; i++) {
                newInAppProfitsList.Add(new BigInteger(arr[i].Str));
            }
            BigInteger newFreeInAppProfit = new BigInteger(json["f"].Str);
            bool newGrisha = GetGrisha(json["mav"].Str);
            IAPPacksMonetizationData newStarterPackData = new IAPPacksMonetizationData(json["sp"].Obj);
            IAPPacksMonetizationData newMegaPackData = new IAPPacksMonetizationData(json["mp"].Obj);
            IAPDamageMonetizationData newIAPDamageMonetizationData = new IAPDamageMonetizationData(json["dmgiap"].Obj);
            Version = newVersion;
            InAppProfitsList = newInAppProfitsList;
            FreeInAppProfit = newFreeInAppProfit;
            Grisha = newGrisha;
            StarterPackData = newStarterPackData;
            MegaPackData = newMegaPackData;
            DamageData = newIAPDamageMonetizationData;
        }
        catch { }
    }

    private bool GetGrisha(string mavStr) {
        // An app installed from the store by this particular installer always gets true, whatever
        // the minimum version says.
        if (Application.installMode == ApplicationInstallMode.Store && string.Equals(Application.installerName, "com.android.vending")) {
            return true;
        }
        float currentVersion = 0.0f;
        float mavVersion = 0.0f;
        // Both versions are read as invariant-culture floats, and a string that fails to parse
        // counts as 0. The approximate comparison with a 0.001 tolerance gives true when the app
        // version is at least the "mav" value: app 1.3 against 1.25 gives true, and 1.2 against
        // 1.25 gives false.
        float.TryParse(Application.version, NumberStyles.Any, CultureInfo.InvariantCulture, out currentVersion);
        float.TryParse(mavStr, NumberStyles.Any, CultureInfo.InvariantCulture, out mavVersion);
        return Utils.CompareFloatApprox(currentVersion, mavVersion, 0.001f) >= 0; ;
    }

    public override string ToString() {
        return string.Format("[MonetizationData: Version={0}, InAppProfitsList={1}, FreeInAppProfit={2}, Grisha={3}, StarterPackData={4}, MegaPackData={5}, DamageData={6}]", Version, Utils.PrintList(InAppProfitsList), FreeInAppProfit, Grisha, StarterPackData, MegaPackData, DamageData);
    }
}
