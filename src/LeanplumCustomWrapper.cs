/*
 * Sets up and wraps the Leanplum SDK behind ILeanplumWrapper. Init picks the SDK backend (native
 * in the editor, Android elsewhere), sets the app version, picks development or production
 * credentials from the build type, defines two remote string variables seeded from bundled text
 * assets, builds MonetizationData from them, prepares the user attribute dictionary, subscribes to
 * SDK events and starts the SDK. When variables change, MonetizationData is refreshed before
 * OnVarsChanged is raised. Track calls are dropped until the SDK reports it has started.
 * SetUserAttributes relies on the dictionary that Init creates, so Init must run first.
 */
using System;
using System.Collections.Generic;
using LeanplumSDK;
using UnityEngine;

public class LeanplumCustomWrapper : MonoBehaviour, ILeanplumWrapper
{
    public bool IsSupported
    {
        get { return true; }
    }

    public MonetizationData MonetizationData { get; private set; }

    public void Init()
    {
        string appID;
        string prodKey;
        string devKey;

        appID = "YOUR_LEANPLUM_APP_ID";
        prodKey = "YOUR_LEANPLUM_PRODUCTION_KEY";
        devKey = "YOUR_LEANPLUM_DEVELOPMENT_KEY";

        string bundleVersion = Application.version;

        if (Application.isEditor)
        {
            // The editor cannot reach a device plugin, so it uses the native C# backend; every
            // other runtime gets the Android backend.
            LeanplumFactory.SDK = new LeanplumNative();
        }
        else
        {
            LeanplumFactory.SDK = new LeanplumAndroid();
        }

        SocketUtilsFactory.Utils = new SocketUtils();

        if (!String.IsNullOrEmpty(bundleVersion))
        {
            Leanplum.SetAppVersion(bundleVersion);
        }


        // Debug builds report under the development key and release builds under the production
        // key, so data from test builds stays apart from live data.
        if (Debug.isDebugBuild)
            Leanplum.SetAppIdForDevelopmentMode(appID, devKey);
        else
            Leanplum.SetAppIdForProductionMode(appID, prodKey);


        // The variables are defined before Leanplum.Start below, and the bundled text assets give
        // the default values they hold until the server sends different ones.
        _monetizationJSON = Var.Define("mon_json", Resources.Load<TextAsset>("Data/monEnc").text);
        _monetizationJSONSHA = Var.Define("mon_sha1", Resources.Load<TextAsset>("Data/monSha").text);
        // At this point the variables still hold their defaults, so MonetizationData starts from
        // the bundled data; HandleAPIOnVarsChanged replaces it later.
        MonetizationData = new MonetizationData(_monetizationJSON.Value, _monetizationJSONSHA.Value);

        // Most keys start as null and are filled by SetUserAttributes. StoreBuild and the bundle
        // code are fixed here once and are resent with every later update.
        _userAttributesDictionary = new Dictionary<string, object>
        {
            {USEATR_PLAYER_ID, null},
            {USEATR_PLAYER_LEVEL, null},
            {USEATR_TUTORIAL_COMPLETE, null},
            {USEATR_PAYING_USER, null},
            {USEATR_BIG_WHALE, null},
            {USEATR_SOCIAL_CONNECTED, null},
            {USEATR_TOTAL_TAPS, null},
            {USEATR_STORE_BUILD, Application.installMode == ApplicationInstallMode.Store ? 1 : 0},
            {USEATR_APP_BUNDLE_CODE, 402}
        };

        // The handlers are attached before Start so that the start and variable callbacks are not
        // missed.
        Leanplum.Started += HandleAPIOnStarted;
        Leanplum.VariablesChanged += HandleAPIOnVarsChanged;

        Leanplum.Start();
    }

    // ILeanplumWrapper

    public event Action<bool> OnStarted = a => { };
    /// <summary>
    /// Both events start with empty delegates, so they can be raised without a null check even when
    /// nothing has subscribed.
    /// </summary>
    public event Action OnVarsChanged = () => { };

    public void Track(string eventName, Dictionary<string, object> eventParams)
    {
        // Events sent before the SDK reports it has started are dropped, not queued.
        if (Leanplum.HasStarted)
        {
            Leanplum.Track(eventName, eventParams);
        }
    }

    public void Track(string eventName, string eventParam)
    {
        if (Leanplum.HasStarted)
        {
            Leanplum.Track(eventName, eventParam);
        }
    }

    public void SetUserAttributes(string playerID, int playerLevel, bool treasureHorseTutorialCompleted, double totalDollarsSpent, int totalSharesMade, ScottGarland.BigInteger totalTaps)
    {
        _userAttributesDictionary[USEATR_PLAYER_ID] = playerID;
        _userAttributesDictionary[USEATR_PLAYER_LEVEL] = playerLevel;
        _userAttributesDictionary[USEATR_TUTORIAL_COMPLETE] = treasureHorseTutorialCompleted ? 1 : 0;
        // The flag is 1 only when Utils.CompareDoubleApprox returns 1 for the spend against 0 with
        // a tolerance of 0.001. The big-whale flag below uses the same test against 100.
        _userAttributesDictionary[USEATR_PAYING_USER] = Utils.CompareDoubleApprox(totalDollarsSpent, 0, 0.001f) == 1 ? 1 : 0;
        _userAttributesDictionary[USEATR_BIG_WHALE] = Utils.CompareDoubleApprox(totalDollarsSpent, 100, 0.001f) == 1 ? 1 : 0;
        _userAttributesDictionary[USEATR_TOTAL_TAPS] = MainManager.Instance.WrapBigInteger(totalTaps);
        _userAttributesDictionary[USEATR_SOCIAL_CONNECTED] = totalSharesMade > 0 ? 1 : 0;
        // The whole dictionary is sent each time, including the entries fixed in Init. This throws
        // if Init has not created the dictionary yet.
        Leanplum.SetUserAttributes(_userAttributesDictionary);
    }

    // private

    private void HandleAPIOnVarsChanged()
    {
        // The data is updated before subscribers are told, so handlers of OnVarsChanged read the
        // new values.
        MonetizationData.UpdateData(_monetizationJSON.Value, _monetizationJSONSHA.Value);
        OnVarsChanged();
    }

    private void HandleAPIOnStarted(bool success)
    {
        OnStarted(success);
    }

    // variables

    private const string USEATR_PLAYER_ID = "PlayerID";
    private const string USEATR_PLAYER_LEVEL = "PlayerLevel";
    private const string USEATR_TUTORIAL_COMPLETE = "isTutorialComplete";
    private const string USEATR_PAYING_USER = "isPayingUser";
    private const string USEATR_BIG_WHALE = "isBigWhale";
    private const string USEATR_SOCIAL_CONNECTED = "isSocialConnected";
    private const string USEATR_STORE_BUILD = "StoreBuild";
    private const string USEATR_APP_BUNDLE_CODE = "AppBundleCode";
    private const string USEATR_TOTAL_TAPS = "TotalTaps";

    private LeanplumSDK.Var<string> _monetizationJSON;
    private LeanplumSDK.Var<string> _monetizationJSONSHA;

    private Dictionary<string, object> _userAttributesDictionary;
}
