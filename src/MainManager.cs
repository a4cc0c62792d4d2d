/*
 * Boots the game and stays alive across scene loads as a single shared manager. Awake builds the
 * service wrappers, chooses 1x or 2x graphics from the screen height, and loads atlases, prefabs
 * and materials. LateInitCoroutine shows a splash, decrypts the balance data once and builds the
 * equipment, potion, artefact and enemy tables, and starts the third-party plugins once. It then
 * reads the encrypted save from PlayerPrefs, loads the target scene and fades the splash out.
 * ResetGame reruns that coroutine in its non-initial form, and cloud conflicts are settled by
 * comparing local and cloud progress. The initCompleted flag gates the per-second timers, pause
 * handling and cloud resolution.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Boomlagoon.JSON;
using DG.Tweening;
using ScottGarland;
using Facebook.Unity;

/// <summary>
/// Only the first instance survives: Awake on any later copy destroys that copy's game object, so
/// every caller reaches the first one through Instance.
/// </summary>
public class MainManager : MonoBehaviour
{
    /// <summary>
    /// Cast to int and used as Application.targetFrameRate in Awake.
    /// </summary>
    public const float NATIVE_FPS = 60f;

    /// <summary>
    /// Converts pixel offsets into world units; the reload splash places the loading text at -180 /
    /// 100 = -1.8 units.
    /// </summary>
    public const float PIXELS_TO_METER = 100f;

    /// <summary>
    /// Matches the larger of the two values Awake gives systemFontMultiplier, which is 2 or 4.
    /// </summary>
    public const int MAX_SYSTEM_FONT_MULTIPLER = 4;

    public const int BUNDLE_VERSION_CODE = 402;

    /// <summary>
    /// Written into the Fabric log line after the save is loaded.
    /// </summary>
    public const bool BUNDLE_RELEASE = true;

    #region Public Static Properties

    /// <summary>
    /// Assigned by the first Awake and not reassigned afterwards.
    /// </summary>
    public static MainManager Instance { get; private set; }

    #endregion

    #region Public Events

    /// <summary>
    /// Starts as an empty delegate, so Save can invoke it without a null check. Handlers run after
    /// Save copies the manager's own fields into SaveFile and before WriteSaveFile serializes it,
    /// so they can write their own state into the same save.
    /// </summary>
    public event Action OnSave = () => { };

    public event Action OnInAppsChanged;

    /// <summary>
    /// Copies the delegate into a local so the null check and the call use the same invocation
    /// list.
    /// </summary>
    private void DispatchOnInAppsChanged()
    {
        var onInAppsChanged = OnInAppsChanged;
        if (onInAppsChanged != null)
        {
            onInAppsChanged();
        }
    }

    /// <summary>
    /// Raised from OnApplicationPause, and only after initCompleted is set.
    /// </summary>
    public event Action<bool> OnAppPaused;

    private void DispatchOnAppPaused(bool paused)
    {
        var onAppPaused = OnAppPaused;
        if (onAppPaused != null)
        {
            onAppPaused(paused);
        }
    }

    /// <summary>
    /// Raised by ResetGame after initCompleted is cleared and before the special callback and the
    /// reload.
    /// </summary>
    public event Action OnReset;

    private void DispatchOnReset()
    {
        var onReset = OnReset;
        if (onReset != null)
        {
            onReset();
        }
    }

    /// <summary>
    /// Raised by TimersCoroutine once every 60 one-second ticks while initialization is complete.
    /// </summary>
    public event Action OnMinuteTick = () => { };

    #endregion

    #region Public Properties

    /// <summary>
    /// Reads ScreenExtents on the first access and returns that cached rect on every later read.
    /// </summary>
    public Rect GlobalCameraRect
    {
        get
        {
            if (globalCameraRect == null)
            {
                globalCameraRect = globalCamera.ScreenExtents;
            }
            return globalCameraRect.Value;
        }
    }
    /// <summary>
    /// Cached from the first read, like GlobalCameraRect.
    /// </summary>
    public Camera GlobalCameraUnity
    {
        get
        {
            if (globalCameraUnity == null)
            {
                globalCameraUnity = globalCamera.ScreenCamera;
            }
            return globalCameraUnity;
        }
    }

    /// <summary>
    /// 1.2 when the iPhone X check in Awake passes, otherwise 0.
    /// </summary>
    public float IPhoneXVerticalOffset { get; private set; }

    public bool isIPhoneX { get; private set; }

    /// <summary>
    /// The larger of the two native-to-target axis ratios. For example, a native resolution of
    /// 1125x2436 against a target of 640x1136 gives max(1.758, 2.144) = 2.144.
    /// </summary>
    public float CameraResolutionScale { get; private set; }

    /// <summary>
    /// Keyed by store product ID. InitLeanplumDependentObjects builds twelve entries, and
    /// LeanplumVarsChanged and the special-offer handlers update them in place.
    /// </summary>
    public Dictionary<string, InAppBasePurchaseData> InAppsDictionary { get; private set; }

    /// <summary>
    /// This flag and the next two are set by the Purchase methods, stored by Save, and ORed with
    /// the save values on each load, so a true value set in memory survives a reset.
    /// </summary>
    public bool PermanentInAppPurchased { get; private set; }

    public bool StarterInAppPurchased { get; private set; }

    public bool RemoveAdsPurchased { get; private set; }

    /// <summary>
    /// The setter passes the value to both Notifications and Gow. It enables local notifications
    /// before push notifications, and disables them in the reverse order. LateInitCoroutine first
    /// assigns it from the save after the plugin block has created Gow.
    /// </summary>
    public bool LocalNotificationsEnabled
    {
        get
        {
            return __localNotificationsEnabled;
        }
        set
        {
            __localNotificationsEnabled = value;
            if (__localNotificationsEnabled)
            {
                Notifications.SetNotificationsEnabled(true);
                Gow.SetPushNotificationsEnabled(true);
            }
            else
            {
                Gow.SetPushNotificationsEnabled(false);
                Notifications.SetNotificationsEnabled(false);
            }
        }
    }

    /// <summary>
    /// Copied from the save on load and written back by Save.
    /// </summary>
    public bool RateOfferAccepted { get; set; }

    /// <summary>
    /// Fabric, TapCore, Notifications and NativeUI are created in Awake. The other service wrappers
    /// below are created in LateInitCoroutine's one-time plugin block, so each stays null until
    /// that block reaches it.
    /// </summary>
    public IFabricWrapper Fabric { get; private set; }

	public ITapCWrapper TapCore { get; private set; }

    public INotificationsWrapper Notifications { get; private set; }

    public INativeUIWrapper NativeUI { get; private set; }

    public ILeaderboardsWrapper Leaderboards { get; private set; }

    public ICloudWrapper Cloud { get; private set; }

    public IBillingWrapper Billing { get; private set; }

    public ILeanplumWrapper Leanplum { get; private set; }

    public IAdsWrapper Ads { get; private set; }

    public IFBWrapper Facebook { get; private set; }

    public IAdjustWrapper Adjust { get; private set; }

    public IGOWWrapper Gow { get; private set; }

    public DateTime? LocalNotificationTimeRouletteFireDate { get; private set; }

    public DateTime? LocalNotificationArmorFireDate { get; private set; }

    public DateTime? LocalNotificationMissionFireDate { get; private set; }

    public SoundManager GlobalSound { get; private set; }

    public LocalizationManager GlobalLocalization { get; private set; }

	public FontsManager GlobalFonts { get; private set; }

    public DynamicPool Pool { get; private set; }

    /// <summary>
    /// Either 2 or 4, chosen in Awake from the screen height.
    /// </summary>
    public int SystemFontMultiplier
    {
        get
        {
            return systemFontMultiplier;
        }
    }

    /// <summary>
    /// True when the screen height is above 1136 pixels. It selects the tk2d "2x" platform before
    /// the atlases load.
    /// </summary>
    public bool Graphics2XMode { get; private set; }

    public GameObject SpritePrefab
    {
        get
        {
            return spritePrefab;
        }
    }

    public GameObject TiledSpritePrefab
    {
        get
        {
            return tiledSpritePrefab;
        }
    }

    public GameObject TextPrefab
    {
        get
        {
            return textPrefab;
        }
    }

    /// <summary>
    /// This atlas and the ones below are loaded by name in Awake, after the tk2d platform is set.
    /// </summary>
    public tk2dSpriteCollectionData GameplayAtlas { get; private set; }

    public tk2dSpriteCollectionData UIAtlas { get; private set; }

    public tk2dSpriteCollectionData UIAtlas2 { get; private set; }

    public tk2dSpriteCollectionData UIAtlas4 { get; private set; }

    public tk2dSpriteCollectionData MegaBossesAtlas { get; private set; }

    public tk2dSpriteCollectionData MegaBossesGhostsAtlas { get; private set; }

    public tk2dSpriteCollectionData BossesAtlas { get; private set; }

    public tk2dSpriteCollectionData BossesAtlas2 { get; private set; }

	public tk2dSpriteCollectionData PlayerBodyAtlas { get; private set; }

	/// <summary>
	/// Unlike the other loaded atlases, this one has a public setter, so other code can replace it.
	/// </summary>
	public tk2dSpriteCollectionData TropheysAtlas { get; set; }

    /// <summary>
    /// Starts as null, with ID -1, in Awake. Other code sets the background atlas and its ID
    /// together.
    /// </summary>
    public tk2dSpriteCollectionData CurrentBackgroundAtlas { get; set; }

    public int CurrentBackgroundAtlasID { get; set; }

    public tk2dSpriteCollectionData CurrentMegabossBackgroundAtlas { get; set; }

    public int CurrentMegabossBackgroundAtlasID { get; set; }

    /// <summary>
    /// A copy of the UI atlas material with the additive vertex-color shader, so the shared UI
    /// atlas material keeps its own shader.
    /// </summary>
    public Material UIAdditiveAtlasMaterial { get; private set; }

    public Material HSVMaterial { get; private set; }

    public Material HSVAdditiveMaterial { get; private set; }

    public GameObject MonsterPrefab { get; private set; }

    public GameObject ProjectilePrefab { get; private set; }

    public GameObject FireParticlesPrefab { get; private set; }

    public GameObject SnowParticlesPrefab { get; private set; }

    public GameObject SnowEffectPrefab { get; private set; }

    public GameObject CurrencyParticlesPrefab { get; private set; }

    public GameObject UpgradeButtonParticlesPrefab { get; private set; }

    public GameObject IngredientSwimAnimationPrefab { get; private set; }

    public GameObject DragonSpikesPrefab { get; private set; }

    public GameObject ProjectileFuseParticlesPrefab { get; private set; }

    public GameObject ProjectileAsteroidParticlesPrefab { get; private set; }

    public GameObject ProjectileWindParticlesPrefab { get; private set; }

    public GameObject InvisibleButtonPrefab { get; private set; }

    public GameObject EquipmentItemPrefab { get; private set; }

    public GameObject PotionItemPrefab { get; private set; }

    public GameObject AchievementItemPrefab { get; private set; }

    public GameObject ArtefactItemPrefab { get; private set; }

    public GameObject BossCarouselItemPrefab { get; private set; }

    /// <summary>
    /// Built on the first LateInitCoroutine pass only. The null check there keeps it, and all
    /// tables derived from it, across resets.
    /// </summary>
    public BalanceData DynamicBalanceData { get; private set; }

    public Constants.Global.BalanceType BalanceTypeUsed { get; private set; }

    /// <summary>
    /// Keys are "RN_1", "RN_2", ..., numbered in the order of the balance JSON's rings array.
    /// </summary>
    public Dictionary<string, EquipmentData> RingsDataDictionary { get; private set; }

    /// <summary>
    /// In the order of the balance armor object's keys, each with a 1-based order index.
    /// </summary>
    public List<ArmorData> ArmorDataList { get; private set; }

    /// <summary>
    /// Only balance potion keys that contain "item" are included, keyed by the type each PotionData
    /// parses.
    /// </summary>
    public Dictionary<Constants.Gameplay.PotionTypes, PotionData> PotionsDataDictionary { get; private set; }

    public List<PotionData> PotionsDataList { get; private set; }

    /// <summary>
    /// Each artefact's OrderID follows the sort in LateInitCoroutine.
    /// </summary>
    public Dictionary<Constants.Gameplay.ArtefactTypes, ArtefactData> ArtefactsDataDictionary { get; private set; }

    /// <summary>
    /// 119 entries: seven groups of six monsters plus one fatty (49), then 60 bosses and 10
    /// megabosses.
    /// </summary>
    public Dictionary<string, EnemyData> EnemyDataDictionary { get; private set; }

    /// <summary>
    /// Rebuilt from PlayerPrefs on every LateInitCoroutine pass. Save writes into this object
    /// before it is serialized.
    /// </summary>
    public SaveContainer SaveFile { get; private set; }

    public string PlayerID { get; private set; }

    public DateTime FirstLaunchDate { get; private set; }

    /// <summary>
    /// Counted in seconds by TimersCoroutine.
    /// </summary>
    public double TotalPlayTime { get; private set; }

    /// <summary>
    /// Incremented when more than five minutes have passed since the last suspend, either at load
    /// or on resume.
    /// </summary>
    public double CurrentSessionID { get; private set; }

    public double CurrentSessionPlayTime { get; private set; }

    /// <summary>
    /// A UTC time, set when the app pauses and stored by Save.
    /// </summary>
    public DateTime LastSessionSuspendDate { get; private set; }

    #endregion

    #region Private Values

    private tk2dCamera globalCamera;
    /// <summary>
    /// Null until GlobalCameraRect is first read.
    /// </summary>
    private Rect? globalCameraRect;
    private Camera globalCameraUnity;

    private bool disableCameraShaking;

    private bool __localNotificationsEnabled;

    /// <summary>
    /// Set from the success flag the cloud wrapper passes to its init callback. Save and
    /// SpecialCallbackNukeSaves touch the cloud only while this flag is true.
    /// </summary>
    private bool cloudServicesInited;
    /// <summary>
    /// Cleared when conflict resolution starts, restored by the resolution branches that write a
    /// save, and left false after the incompatible-version dialog.
    /// </summary>
    private bool cloudServicesAutosaveEnabled;
    /// <summary>
    /// Prevents a second resolution from running. LateInitCoroutine also waits on it before
    /// starting music and fading the splash.
    /// </summary>
    private bool cloudServicesConflictResolutionInProgress;

    private tk2dSprite splashSprite;
    private ScrollWithText loadingTextScroll;
    private ScrollWithText loadingInfoScroll;

    private int systemFontMultiplier;

    private List<string> lastEventsList;

    /// <summary>
    /// False until the target scene has loaded. While it is false, the timers don't count,
    /// OnApplicationPause does nothing, and cloud resolution waits. ResetGame clears it.
    /// </summary>
    private bool initCompleted;
    /// <summary>
    /// Makes the plugin block in LateInitCoroutine run once per app run, not once per reset.
    /// </summary>
    private bool pluginsInitCompleted;

    private GameObject spritePrefab;
    private GameObject tiledSpritePrefab;
    private GameObject textPrefab;

    #endregion

    #region Unity Callbacks

    /// <summary>
    /// Everything created here survives scene loads: the manager itself, the native UI object, and
    /// the camera and pool parented under it.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;

            DontDestroyOnLoad(gameObject);

            Fabric = new FabricCustomWrapper();

			TapCore = new TapCCustomWrapper();

            Notifications = new NotificationsCustomWrapper();

            // Subscribes before clearing leftover local notifications, so a push registration
            // result can reach Gow.
            Notifications.OnRegisteredForRemotePushes += HandleNotificationsOnRegisteredForRemotePushes;
            Notifications.RemoveLocalNotifications();

            GameObject nativeUIWrapperGameObject = new GameObject("NATIVEUI");

            NativeUI = nativeUIWrapperGameObject.AddComponent<NativeUICustomWrapper>();

            nativeUIWrapperGameObject.transform.parent = null;

            nativeUIWrapperGameObject.transform.localPosition = Vector3.zero;

            DontDestroyOnLoad(nativeUIWrapperGameObject);

            Debug.logger.logEnabled = false;

            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            Application.targetFrameRate = (int)NATIVE_FPS;

            // Uses the device's current screen resolution, not the window size, for the 1x/2x and
            // iPhone X checks.
            Vector2 nativeResolution = new Vector2(Screen.currentResolution.width, Screen.currentResolution.height);

            // A 640x1136 screen has height 1136, so it gets multiplier 2 and 1x graphics. A
            // 1080x1920 screen has height 1920, so it gets multiplier 4 and 2x graphics.
            if (nativeResolution.y <= 1136f)
            {
                systemFontMultiplier = 2;
                Graphics2XMode = false;
            }
            else
            {
                systemFontMultiplier = 4;
                Graphics2XMode = true;
            }

            // The camera sits under the manager at local z -400. ShakeCamera and StopCameraShake
            // restore this same position.
            globalCamera = Instantiate<tk2dCamera>(Resources.Load<tk2dCamera>("Prefabs/MobileCamera"));
            globalCamera.name = "GlobalCamera";
            globalCamera.transform.parent = transform;
            globalCamera.transform.localPosition = Vector3.forward * -400f;

            // Requires the iPhone player and a screen height that Utils.CompareFloatApprox, with
            // tolerance 0.001, reports as equal to 2436.
            isIPhoneX = Application.isMobilePlatform && Application.platform == RuntimePlatform.IPhonePlayer && Utils.CompareFloatApprox(nativeResolution.y, 2436f, 0.001f) == 0;
            IPhoneXVerticalOffset = isIPhoneX ? 1.2f : 0f;
            // Needs the instantiated camera's native and target resolutions, so it must come after
            // the Instantiate call above.
            CameraResolutionScale = Mathf.Max(globalCamera.NativeResolution.x / globalCamera.TargetResolution.x, globalCamera.NativeResolution.y / globalCamera.TargetResolution.y);

            // Set before the LoadResourceByName calls below so they resolve the matching 1x or 2x
            // collections.
            tk2dSystem.CurrentPlatform = Graphics2XMode ? "2x" : "1x";
            tk2dUIManager.Instance.useGUILayout = false;
            tk2dUIManager.Instance.areHoverEventsTracked = false;

            lastEventsList = new List<string>();

            // The pause counter starts at zero, so time runs until a SetTimeState(true) call.
            timeScalePauseCalls = 0;

            // Must exist before any FrameDelayedCall or StopAllDelayedCalls, including the one in
            // a reset.
            delayedCallsDictionary = new Dictionary<string, Container2<Coroutine, Action>>();

            GlobalSound = GetComponentInChildren<SoundManager>();
            GlobalSound.Init();

            GlobalLocalization = new LocalizationManager();

            GlobalFonts = new FontsManager();
            // Fonts are loaded for whatever language the localization manager starts with.
            // ChangeLanguage reloads them later.
            GlobalFonts.ReloadFonts(GlobalLocalization.CurrentLanguage);

            spritePrefab = Resources.Load<GameObject>("Prefabs/Sprite");
            tiledSpritePrefab = Resources.Load<GameObject>("Prefabs/TiledSprite");
            textPrefab = Resources.Load<GameObject>("Prefabs/Text");

            GameplayAtlas = tk2dSystem.LoadResourceByName<tk2dSpriteCollectionData>("GameplayAtlas");
            UIAtlas = tk2dSystem.LoadResourceByName<tk2dSpriteCollectionData>("UIAtlas");
            UIAtlas2 = tk2dSystem.LoadResourceByName<tk2dSpriteCollectionData>("UIAtlas2");
            UIAtlas4 = tk2dSystem.LoadResourceByName<tk2dSpriteCollectionData>("UIAtlas4");

            MegaBossesAtlas = tk2dSystem.LoadResourceByName<tk2dSpriteCollectionData>("MegaBossesAtlas");
            MegaBossesGhostsAtlas = tk2dSystem.LoadResourceByName<tk2dSpriteCollectionData>("MegaBossesGhostsAtlas");
            BossesAtlas = tk2dSystem.LoadResourceByName<tk2dSpriteCollectionData>("BossesAtlas");
            BossesAtlas2 = tk2dSystem.LoadResourceByName<tk2dSpriteCollectionData>("BossesAtlas2");
			PlayerBodyAtlas = tk2dSystem.LoadResourceByName<tk2dSpriteCollectionData>("Knight");
			TropheysAtlas = tk2dSystem.LoadResourceByName<tk2dSpriteCollectionData>("TropheysAtlas");

            // -1 paired with null marks that no background atlas is loaded yet.
            CurrentBackgroundAtlas = null;
            CurrentBackgroundAtlasID = -1;

            CurrentMegabossBackgroundAtlas = null;
            CurrentMegabossBackgroundAtlasID = -1;

            // Instantiating the material gives a separate copy, so changing its shader leaves
            // UIAtlas's own material as it was.
            UIAdditiveAtlasMaterial = Instantiate<Material>(UIAtlas.FirstValidDefinition.material);
            UIAdditiveAtlasMaterial.shader = Resources.Load<Shader>("Toolkit2dLoadable/AdditiveVertexColor");

            HSVMaterial = new Material(Resources.Load<Shader>("Toolkit2dLoadable/HSVShader"));
            HSVAdditiveMaterial = new Material(Resources.Load<Shader>("Toolkit2dLoadable/HSVAdditiveShader"));

            FireParticlesPrefab = Resources.Load<GameObject>("ForeignPrefabs/FireParticles");
            SnowParticlesPrefab = Resources.Load<GameObject>("ForeignPrefabs/SnowParticles");
            SnowEffectPrefab = Resources.Load<GameObject>("ForeignPrefabs/SnowEffect");
            CurrencyParticlesPrefab = Resources.Load<GameObject>("ForeignPrefabs/Sparkles");
            UpgradeButtonParticlesPrefab = Resources.Load<GameObject>("ForeignPrefabs/UpgradeButtonParticles");
            IngredientSwimAnimationPrefab = Resources.Load<GameObject>("ForeignPrefabs/swim");

            MonsterPrefab = Resources.Load<GameObject>("Prefabs/Monster");
            ProjectilePrefab = Resources.Load<GameObject>("Prefabs/Projectile");
            EquipmentItemPrefab = Resources.Load<GameObject>("Prefabs/EquipmentItem");
            PotionItemPrefab = Resources.Load<GameObject>("Prefabs/PotionItem");
            AchievementItemPrefab = Resources.Load<GameObject>("Prefabs/AchievementItem");
            ArtefactItemPrefab = Resources.Load<GameObject>("Prefabs/ArtefactItem");
            BossCarouselItemPrefab = Resources.Load<GameObject>("Prefabs/BossCarouselItem");
            DragonSpikesPrefab = Resources.Load<GameObject>("Prefabs/SpiderSpikes");
            ProjectileFuseParticlesPrefab = Resources.Load<GameObject>("Prefabs/ProjectileFuseParticles");
            ProjectileAsteroidParticlesPrefab = Resources.Load<GameObject>("Prefabs/ProjectileAsteroidParticles");
            ProjectileWindParticlesPrefab = Resources.Load<GameObject>("Prefabs/ProjectileWindParticles");
            InvisibleButtonPrefab = Resources.Load<GameObject>("Prefabs/InvisibleButton");

            // The pool is parented to the manager, so it survives scene loads with it.
            // LateInitCoroutine cleans it on each reset.
            GameObject dynamicPoolGameObject = new GameObject("DynamicPool");
            Pool = dynamicPoolGameObject.AddComponent<DynamicPool>();
            Pool.transform.SetParent(transform);
            Pool.transform.localPosition = Vector3.zero;
            Pool.Init();

            // The splash is the first tk2dSprite among the manager's children. The two loading
            // scrolls are found as its named children.
            splashSprite = GetComponentInChildren<tk2dSprite>();

            loadingTextScroll = splashSprite.transform.Find("LoadingTextScroll").GetComponent<ScrollWithText>();
            loadingInfoScroll = splashSprite.transform.Find("LoadingInfoScroll").GetComponent<ScrollWithText>();
        }
        else
        {
            // A duplicate manager, for example from reloading a scene that contains one, removes
            // its whole object.
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Runs once, after Awake. Later reloads go through ResetGame instead.
    /// </summary>
    private void Start()
    {
        #region Resize loading screen

        BoxCollider splashSpriteCollider = splashSprite.GetComponent<BoxCollider>();
        // Sizes the splash collider to the whole camera rect, keeping its depth.
        splashSpriteCollider.size = new Vector3(GlobalCameraRect.size.x, GlobalCameraRect.size.y, splashSpriteCollider.size.z);

        #endregion

        // The splash and its texts start hidden. LateInitCoroutine shows and positions them.
        splashSprite.gameObject.SetActive(false);

        loadingTextScroll.gameObject.SetActive(false);
        loadingInfoScroll.gameObject.SetActive(false);

        // Reserves room for 200 tweens and 50 sequences.
        DOTween.Init(false, true, LogBehaviour.Default).SetCapacity(200, 50);

        StartCoroutine(TimersCoroutine());

        // The handle is kept so ResetGame can stop a running init before starting a new one.
        lateInitCoroutine = StartCoroutine(LateInitCoroutine(true, false, false));
    }

    private Coroutine lateInitCoroutine;

    /// <summary>
    /// Runs in four phases. It shows the loading splash if hidden, builds the balance tables on the
    /// first pass, starts the plugins once, and on a reset clears the current scene. It then loads
    /// the save, picks a scene, marks init complete, and fades the splash out. Its tweens use
    /// SetUpdate(true), so they run on unscaled time even while Time.timeScale is 0.
    /// </summary>
    private IEnumerator LateInitCoroutine(bool initial, bool changeLanguage, bool playNextMainTheme)
    {
        loadingTextScroll.SetText(GlobalLocalization.GetEntry(LocalizationManager.Entries.Loading));
        // The info line is a random entry from the splash texts list, picked on every pass.
        loadingInfoScroll.SetText(GlobalLocalization.GetComplexEntryByIndex(LocalizationManager.ComplexEntries.SplashTexts, GlobalLocalization.GetRandomComplexEntryIndex(LocalizationManager.ComplexEntries.SplashTexts)));

        // Skipped when the splash is already visible, so a reset during an unfinished init doesn't
        // reposition or fade it in again.
        if (!splashSprite.isActiveAndEnabled)
        {
            splashSprite.gameObject.SetActive(true);

            // The first launch shows the opaque "splash" sprite aligned to the bottom edge, with
            // the loading text at 80% of the top edge. A reload shows "loading2" centred at y 0,
            // starting transparent so it can fade in.
            if (initial)
            {
                splashSprite.color = new Color(1f, 1f, 1f, 1f);
                splashSprite.SetSprite("splash");
                splashSprite.transform.position = new Vector3(splashSprite.transform.position.x, GlobalCameraRect.yMin + splashSprite.GetBounds().extents.y, splashSprite.transform.position.z);
                loadingTextScroll.transform.position = new Vector3(0f, GlobalCameraRect.yMax * 0.8f, loadingTextScroll.transform.position.z);
                // Places the info scroll under the text scroll: its y is the text scroll's y,
                // minus the text's total height, minus half the info scroll's main height.
                loadingInfoScroll.transform.localPosition = new Vector3(0f, loadingTextScroll.transform.localPosition.y - loadingTextScroll.GetTotalHeight() - loadingInfoScroll.GetMainScrollHeight() * 0.5f, loadingInfoScroll.transform.localPosition.z);
            }
            else
            {
                splashSprite.color = new Color(1f, 1f, 1f, 0f);
                splashSprite.SetSprite("loading2");
                splashSprite.transform.position = new Vector3(splashSprite.transform.position.x, 0f, splashSprite.transform.position.z);
                loadingTextScroll.transform.localPosition = new Vector3(0f, -180f / PIXELS_TO_METER, loadingTextScroll.transform.localPosition.z);
                loadingInfoScroll.transform.localPosition = new Vector3(0f, loadingTextScroll.transform.localPosition.y - loadingTextScroll.GetTotalHeight() - loadingInfoScroll.GetMainScrollHeight() * 0.5f, loadingInfoScroll.transform.localPosition.z);
            }

            loadingTextScroll.gameObject.SetActive(true);
            loadingTextScroll.SetAlpha(0f);
            loadingInfoScroll.gameObject.SetActive(true);
            loadingInfoScroll.SetAlpha(0f);

            // The first launch waits one frame because the splash is already opaque. A reload
            // fades the splash in over 0.25 s before the texts fade in.
            if (initial)
            {
                yield return null;
            }
            else
            {
                yield return DOTween.ToAlpha(() => splashSprite.color, newColor => splashSprite.color = newColor, 1f, 0.25f).SetUpdate(true).WaitForCompletion();
            }

            yield return DOTween.To(loadingTextScroll.SetAlpha, 0f, 1f, 0.1f).SetUpdate(true).WaitForCompletion();

            yield return DOTween.To(loadingInfoScroll.SetAlpha, 0f, 1f, 0.1f).SetUpdate(true).WaitForCompletion();
        }

        // Balance tables are built only once. A reset keeps the objects built on the first pass.
        if (DynamicBalanceData == null)
        {
            JSONObject balanceDataJSON = null;
            string balanceError = null;

            BalanceTypeUsed = Constants.Global.BalanceType.BuiltIn;

            string encryptedJSONString = Resources.Load<TextAsset>("Data/balEnc").text;
            string JSONSha1 = Resources.Load<TextAsset>("Data/balSha").text;
            // Decrypts the bundled balance text, checking it against the bundled hash, before it
            // is parsed as JSON.
            string JSONString = CryptoHelper.ExtractEncryptedData(encryptedJSONString, JSONSha1, "BALANCE_DATA_KEY_PLACEHOLDER");

            balanceDataJSON = JSONObject.Parse(JSONString);
            BalanceTypeUsed = Constants.Global.BalanceType.BuiltIn;

            // Both try blocks record their failure in balanceError instead of stopping. The check
            // after them reports the message and stack trace to Fabric and then calls Crash.
            try
            {
                DynamicBalanceData = new BalanceData(balanceDataJSON);
            }
            catch (Exception ex)
            {
                balanceError = ex.Message + ", " + ex.StackTrace;
            }

            try
            {
                RingsDataDictionary = new Dictionary<string, EquipmentData>();
                int counter = 1;
                foreach (var ringForGeneration in DynamicBalanceData.EquipmentGenerationDataObject.RingsJSONArray)
                {
                    string ringID = "RN_" + counter;

                    Constants.Gameplay.CurrencyTypes priceCurrencyType = Constants.Gameplay.CurrencyTypes.Coins;
                    BigInteger priceAmount = 0;
                    // The price defaults to zero coins. A positive diamond price switches the
                    // currency to diamonds, and a positive skull price overrides that. For
                    // example, priceInDiamonds 50 with priceInSkulls 0 gives 50 diamonds, and both
                    // positive gives skulls. ToString("0") rounds the number to an integer string
                    // for the BigInteger parse.
                    if (ringForGeneration.Obj.GetNumber("priceInDiamonds") > 0)
                    {
                        priceCurrencyType = Constants.Gameplay.CurrencyTypes.Diamonds;
                        priceAmount = new BigInteger(ringForGeneration.Obj.GetNumber("priceInDiamonds").ToString("0"));
                    }

                    if (ringForGeneration.Obj.GetNumber("priceInSkulls") > 0)
                    {
                        priceCurrencyType = Constants.Gameplay.CurrencyTypes.Skulls;
                        priceAmount = new BigInteger(ringForGeneration.Obj.GetNumber("priceInSkulls").ToString("0"));
                    }

                    // The third ring gets ID "RN_3", code "03" and the indexed name entry 3. Its
                    // critical-chance bonus is criticalAdd truncated to an int.
                    EquipmentData ringData = new EquipmentData(ringID,
                                                               counter.ToString("00"),
                                                               Constants.Gameplay.EquipmentTypes.Rings,
                                                               new IndexedEntryNameData(LocalizationManager.IndexedEntries.RingXXX, counter),
                                                               priceCurrencyType,
                                                               priceAmount,
                                                               new Dictionary<Constants.Gameplay.EquipmentAffectedPropertyTypes, BigInteger>() { { Constants.Gameplay.EquipmentAffectedPropertyTypes.CriticalChance, (int)ringForGeneration.Obj.GetNumber("criticalAdd") } });
                    RingsDataDictionary.Add(ringID, ringData);
                    counter++;
                }

                ArmorDataList = new List<ArmorData>();
                counter = 1;
                foreach (var armorForGeneration in DynamicBalanceData.EquipmentGenerationDataObject.ArmorJSON)
                {
                    // A key "gold" gives ID "AR_GOLD" and the name entry "ArmorGold". The first
                    // letter is upper-cased and the rest of the key is kept.
                    string armorID = "AR_" + armorForGeneration.Key.ToUpper();

                    ArmorData armorData = new ArmorData(armorID,
                                                        armorForGeneration.Key,
                                                        new StringNameData("Armor" + char.ToUpper(armorForGeneration.Key[0]) + armorForGeneration.Key.Substring(1)),
                                                        new Dictionary<Constants.Gameplay.EquipmentAffectedPropertyTypes, BigInteger>() { { Constants.Gameplay.EquipmentAffectedPropertyTypes.AllDamage, (int)armorForGeneration.Value.Obj.GetNumber("toAllDamage") } },
                                                        (int)armorForGeneration.Value.Obj.GetNumber("coinsMultiplier"),
                                                        counter);

                    ArmorDataList.Add(armorData);
                    counter++;
                }

                PotionsDataDictionary = new Dictionary<Constants.Gameplay.PotionTypes, PotionData>();
                foreach (var potionJSON in DynamicBalanceData.PotionsJSON)
                {
                    if (potionJSON.Key.Contains("item"))
                    {
                        PotionData potionData = new PotionData(potionJSON.Key, potionJSON.Value.Obj);
                        // A second potion with the same parsed Type makes Add throw, which the
                        // catch below turns into a balance error.
                        PotionsDataDictionary.Add(potionData.Type, potionData);
                    }
                }

                PotionsDataList = new List<PotionData>(PotionsDataDictionary.Values);

                List<ArtefactData> unsortedArtefactDatas = new List<ArtefactData>();
                foreach (var artefactJSON in DynamicBalanceData.ArtefactsJSON)
                {
                    // Every artefact starts with OrderID 0. The real order is assigned after
                    // sorting.
                    ArtefactData artefactData = new ArtefactData(0,
                                                                (int)artefactJSON.Value.Obj.GetNumber("spriteID"),
                                                                artefactJSON.Key,
                                                                artefactJSON.Value.Obj.GetArray("prices"));
                    unsortedArtefactDatas.Add(artefactData);
                }
                // AutoAttackHelperMultiplier goes first; the rest are sorted by their first
                // upgrade price, ascending. For example, artefacts whose first prices are 100 and
                // 50 come out as 50, then 100.
                unsortedArtefactDatas.Sort((x, y) =>
                    {
                        if (x.Type == Constants.Gameplay.ArtefactTypes.AutoAttackHelperMultiplier)
                        {
                            return -1;
                        }
                        if (y.Type == Constants.Gameplay.ArtefactTypes.AutoAttackHelperMultiplier)
                        {
                            return 1;
                        }
                        return x.UpgradePriceList[0].CompareTo(y.UpgradePriceList[0]);
                    });

                ArtefactsDataDictionary = new Dictionary<Constants.Gameplay.ArtefactTypes, ArtefactData>();
                // OrderIDs start at 1 and follow the sorted order.
                int artefactID = 1;
                foreach (var artefactData in unsortedArtefactDatas)
                {
                    artefactData.OrderID = artefactID++;
                    ArtefactsDataDictionary.Add(artefactData.Type, artefactData);
                }

                EnemyDataDictionary = new Dictionary<string, EnemyData>();

                // Group i=2 yields monsters m0201 to m0206 with sprites monster_02_01 to
                // monster_02_06, followed by the fatty f02 with sprite fat_02.
                for (int i = 0; i < 7; i++)
                {
                    for (int j = 0; j < 6; j++)
                    {
                        string monsterID = "m" + i.ToString("00") + (j + 1).ToString("00");
                        EnemyDataDictionary.Add(monsterID, new EnemyData(Constants.Enemy.EnemyTypes.Monster, monsterID, "Mob " + i.ToString(), "monster_" + i.ToString("00") + "_" + (j + 1).ToString("00"), Instance.GameplayAtlas));
                    }

                    string fattyID = "f" + i.ToString("00");
                    EnemyDataDictionary.Add(fattyID, new EnemyData(Constants.Enemy.EnemyTypes.StrongMonster, fattyID, "Fatty " + i.ToString(), "fat_" + i.ToString("00"), Instance.GameplayAtlas));
                }

                for (int i = 0; i < 60; i++)
                {
                    string bossID = "b" + (i + 1).ToString("00");
                    // Bosses b01 to b30 use BossesAtlas and b31 to b60 use BossesAtlas2. Their
                    // names come from the indexed BossXXXname entries.
                    EnemyDataDictionary.Add(bossID, new EnemyData(Constants.Enemy.EnemyTypes.Boss, bossID, Instance.GlobalLocalization.GetIndexedEntry(LocalizationManager.IndexedEntries.BossXXXname, i + 1), "boss_" + (i + 1).ToString("00"), i + 1 <= 30 ? BossesAtlas : BossesAtlas2));
                }

                for (int i = 0; i < 10; i++)
                {
                    string megaBossID = "mb" + (i + 1).ToString("00");
                    // Megabosses mb01 to mb10 all use MegaBossesAtlas.
                    EnemyDataDictionary.Add(megaBossID, new EnemyData(Constants.Enemy.EnemyTypes.MegaBoss, megaBossID, Instance.GlobalLocalization.GetIndexedEntry(LocalizationManager.IndexedEntries.MegaBossXXXname, i + 1), "megaboss_" + (i + 1).ToString("00"), MegaBossesAtlas));
                }
            }
            catch (Exception ex)
            {
                balanceError = ex.Message + ", " + ex.StackTrace;
            }

            if (balanceError != null)
            {
                Fabric.RecordCustomException("sensei_exc", "balance error! MM:731", balanceError);
                Fabric.Crash();
            }
        }

        // Runs only on the first pass. Each wrapper object is kept across scene loads, and a later
        // reset reuses the same services.
        if (!pluginsInitCompleted)
        {
            GameObject leanplumGameObject = new GameObject("LNPLM");
            Leanplum = leanplumGameObject.AddComponent<LeanplumCustomWrapper>();
            leanplumGameObject.transform.parent = null;
            leanplumGameObject.transform.localPosition = Vector3.zero;
            DontDestroyOnLoad(leanplumGameObject);

            // Polls every 0.05 s of real time for up to 3 s, about 60 polls, then continues
            // whether or not Leanplum has reported a start.
            bool waitForLeanplum = true;
            Action<bool> onLeanplumStarted = (success) => { waitForLeanplum = false; };

            Leanplum.OnStarted += onLeanplumStarted;
            Leanplum.Init();

            float timeout = 3.0f;
            do
            {
                timeout -= 0.05f;
                yield return new WaitForSecondsRealtime(0.05f);
            } while (waitForLeanplum && timeout > 0f);

            // The temporary start handler is removed once the wait ends, so a late start callback
            // changes nothing.
            Leanplum.OnStarted -= onLeanplumStarted;

            // Builds the in-app table from the monetization data as it stands after the wait.
            InitLeanplumDependentObjects();

            // Subscribed only after the table exists, because the handler looks up entries in
            // InAppsDictionary by key.
            Leanplum.OnVarsChanged += LeanplumVarsChanged;

            GameObject billingGameObject = new GameObject("Billing");
            Billing = billingGameObject.AddComponent<BillingCustomWrapper>();
            billingGameObject.transform.parent = null;
            billingGameObject.transform.localPosition = Vector3.zero;
            DontDestroyOnLoad(billingGameObject);

            // Product changes from billing are forwarded to OnInAppsChanged listeners.
            Billing.OnProductsChanged += DispatchOnInAppsChanged;
            Billing.Init();
            Billing.UpdateProductsIfNeeded();

            // The yields inside the plugin block spread the setup over several frames.
            yield return null;

            GameObject adsGameObject = new GameObject("Ads");
            Ads = adsGameObject.AddComponent<AdsCustomWrapper>();
            adsGameObject.transform.parent = null;
            adsGameObject.transform.localPosition = Vector3.zero;
            DontDestroyOnLoad(adsGameObject);

            Ads.Init();

            GameObject adjGameObject = new GameObject("ADJ");
            Adjust = adjGameObject.AddComponent<AdjustCustomWrapper>();
            adjGameObject.transform.parent = null;
            adjGameObject.transform.localPosition = Vector3.zero;
            DontDestroyOnLoad(adjGameObject);

            Adjust.Init();

            GameObject gowGameObject = new GameObject("GOW");
            Gow = gowGameObject.AddComponent<GOWCustomWrapper>();
            gowGameObject.transform.parent = null;
            gowGameObject.transform.localPosition = Vector3.zero;
            DontDestroyOnLoad(gowGameObject);

            Gow.OnSpecialOfferAppeared += HandleGOWOnSpecialOfferAppeared;
            Gow.OnSpecialOfferDisappeared += HandleGOWOnSpecialOfferDisappeared;
            Gow.Init();

            yield return null;

            GameObject fbGameObject = new GameObject("FB");
            Facebook = fbGameObject.AddComponent<FBCustomWrapper>();
            fbGameObject.transform.parent = null;
            fbGameObject.transform.localPosition = Vector3.zero;
            DontDestroyOnLoad(fbGameObject);

            // This wait has no timeout. It continues only after the Facebook wrapper raises
            // OnInitCompleted.
            var waitForInit = true;
            Action onInitCompleted = () => { waitForInit = false; };
            Facebook.OnInitCompleted += onInitCompleted;
            Facebook.Init();
            while (waitForInit)
            {
                yield return new WaitForSecondsRealtime(0.05f);
            }
            Facebook.OnInitCompleted -= onInitCompleted;

            // A full login runs only when the Facebook SDK reports both initialized and already
            // logged in.
            if (Facebook.IsInitialized && Facebook.IsLoggedIn)
            {
                yield return StartCoroutine(Facebook.FullLoginCoroutine());
            }

            Leaderboards = new LeaderboardsCustomWrapper();
            Leaderboards.LoginToLeaderboard(null);

            // Autosave to the cloud starts enabled. Init reports success through
            // CloudServicesInited, and external changes start conflict resolution.
            Cloud = new CloudCustomWrapper();
            cloudServicesAutosaveEnabled = true;
            Cloud.OnInitCompleted += CloudServicesInited;
            Cloud.OnValuesChangedExternally += CloudServiceChangedExternally;
            Cloud.Init();

            pluginsInitCompleted = true;
        }

        // On a reset, the current scene's root objects are deactivated. All tweens are killed
        // except those on the camera transform and the listed audio-volume IDs, which KillAll's
        // extra arguments exclude. Pending delayed calls are dropped without running their
        // callbacks, and the pool is cleaned one frame later.
        if (!initial)
        {
            GameObject[] objs = UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects();
            foreach (var obj in objs)
            {
                obj.SetActive(false);
            }

            DOTween.KillAll(false, globalCamera.transform, "audiovolume", "audiovolumeresume" + SoundManager.Sounds.MegabossDieFanfare, "audiovolumeresume" + SoundManager.Sounds.NewChapter, "audiovolumeresume" + SoundManager.Sounds.HardLandShake);

            StopAllDelayedCalls(DelayedCallStopMode.Kill);

            yield return null;

            Pool.CleanUp();

            // Loads build index 2 before the save is read. The scene shown after loading is chosen
            // further down.
            yield return UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(2);

            // Zeroes the pause counter, so pauses left over from the previous scene no longer stop
            // time.
            ResetTimeState();
        }

        yield return null;

        JSONObject localJSON = null;
        {
            string localSave = null;
            string localSha = null;
            // Both keys must be present: "sda" holds the encrypted save and "sdb" its hash. A
            // missing key or an empty decrypt result leaves localJSON null, which is treated as a
            // first launch.
            if (PlayerPrefs.HasKey("sda") && PlayerPrefs.HasKey("sdb"))
            {
                localSave = PlayerPrefs.GetString("sda");
                localSha = PlayerPrefs.GetString("sdb");
                string localJSONString = CryptoHelper.ExtractEncryptedData(localSave, localSha, "SAVE_DATA_KEY_PLACEHOLDER");
                if (!String.IsNullOrEmpty(localJSONString))
                {
                    localJSON = JSONObject.Parse(localJSONString);
                }
            }
        }
        SaveFile = new SaveContainer(localJSON);

        if (localJSON == null) // first launch
        {
            // A first launch writes the fresh save immediately and flushes it to disk, without
            // touching the cloud.
            WriteSaveFile(true, false);
        }
        else
        {
            float fileVersion;
            float nativeVersion;
            // Both versions are parsed as invariant-culture floats. A save from "1.2" opened by
            // app "1.3" counts as an update: it is reported to Leanplum and Adjust, then the save
            // is restamped and flushed. If either string fails to parse, nothing is reported.
            if (float.TryParse(SaveFile.appVersion, NumberStyles.Any, CultureInfo.InvariantCulture, out fileVersion) && float.TryParse(Application.version, NumberStyles.Any, CultureInfo.InvariantCulture, out nativeVersion) && Utils.CompareFloatApprox(nativeVersion, fileVersion, 0.001f) > 0) // app updated
            {
                Leanplum.Track("_gameUpdated", new Dictionary<string, object>()
                    {
                        { "originalVersion", Application.version },
                        { "updateFromVersion", SaveFile.appVersion },
                        { "updateToVersion", Application.version },
                        { "coinsAmount", Utils.ConvertBigIntegerToUlong(SaveFile.coins) },
                        { "diamondsAmount", Utils.ConvertBigIntegerToUlong(SaveFile.diamonds) },
                        { "playerLevel", SaveFile.upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] }
                    });
                Adjust.Track("ADJUST_EVENT_TOKEN_PLACEHOLDER");

                SaveFile.appVersion = Application.version;
                WriteSaveFile(true, false);
            }
        }

        PlayerID = SaveFile.playerID;
        FirstLaunchDate = SaveFile.firstLaunchDate;
        TotalPlayTime = SaveFile.totalPlayTime;
        LastSessionSuspendDate = SaveFile.lastSessionSuspendDate;
        CurrentSessionID = SaveFile.currentSessionID;
        CurrentSessionPlayTime = SaveFile.currentSessionPlayTime;

        // A 10-minute gap since the last suspend starts a new session, with the ID increased and
        // play time reset to 0. A 3-minute gap continues the stored session.
        if (DateTime.UtcNow.Subtract(LastSessionSuspendDate).TotalMinutes > 5d)
        {
            ++CurrentSessionID;
            CurrentSessionPlayTime = 0d;
        }

        // ORing with the in-memory flags keeps a purchase made earlier in this run even if the
        // save being reloaded doesn't have it yet.
        PermanentInAppPurchased = PermanentInAppPurchased || SaveFile.permanentInAppPurchased;
        StarterInAppPurchased = StarterInAppPurchased || SaveFile.starterInAppPurchased;
        RemoveAdsPurchased = RemoveAdsPurchased || SaveFile.removeAdsPurchased;
        // This assignment goes through the property setter, so it also toggles local and push
        // notifications.
        LocalNotificationsEnabled = SaveFile.notificationsEnabled;
        GlobalSound.SoundsEnabled = SaveFile.soundsEnabled;
        GlobalSound.MusicEnabled = SaveFile.musicEnabled;
        RateOfferAccepted = SaveFile.rateOfferAccepted;

		Fabric.Log("r: " + BUNDLE_RELEASE + ", gr: " + Leanplum.MonetizationData.Grisha);

		// A language change loads build index 4. Otherwise a save that has shown the demo loads
		// index 1. An unshown demo loads index 3 when the balance DemoMode is positive, or else is
		// marked shown and index 1 loads.
		if (!changeLanguage)
		{
			if (SaveFile.demoShown)
			{
				yield return UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(1);
			}
			else
			{
				if (Instance.DynamicBalanceData.DemoMode > 0)
				{
					yield return UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(3);
				}
				else
				{
					SaveFile.demoShown = true;
					yield return UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(1);
				}
			}
		}
		else
		{
			yield return UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(4);
		}

        // Set only after the target scene has loaded. From here on, the timers, pause handling and
        // any pending cloud resolution proceed.
        initCompleted = true;

        // Waits at least one 0.05 s step, then keeps waiting while a cloud conflict is being
        // resolved.
        do
        {
            yield return new WaitForSecondsRealtime(0.05f);
        } while (cloudServicesConflictResolutionInProgress);

        // Megaboss level 1 picks theme 0, level 2 picks theme 1, and level 3 picks theme 0 again.
        GlobalSound.PlayMusic((SoundManager.MusicThemes)((SaveFile.megaBossLevel - 1) % 2), null, 1f, true);

        // Frees assets that the previous scene no longer references, then forces a garbage
        // collection before the splash fades.
        yield return Resources.UnloadUnusedAssets();
        GC.Collect();

        // Fades out the info line, then the loading text, then the splash, each deactivated when
        // its fade ends.
        yield return DOTween.To(loadingInfoScroll.SetAlpha, 1f, 0f, 0.1f).SetUpdate(true).OnComplete(() => { loadingInfoScroll.gameObject.SetActive(false); }).WaitForCompletion();

        yield return DOTween.To(loadingTextScroll.SetAlpha, 1f, 0f, 0.1f).SetUpdate(true).OnComplete(() => { loadingTextScroll.gameObject.SetActive(false); }).WaitForCompletion();

        yield return DOTween.ToAlpha(() => splashSprite.color, newColor => splashSprite.color = newColor, 0f, 0.25f).SetUpdate(true).OnComplete(() => { splashSprite.gameObject.SetActive(false); }).WaitForCompletion();
    }

    /// <summary>
    /// Ticks once per real second via WaitForSecondsRealtime, so pausing Time.timeScale doesn't
    /// stop it. The counters advance only while initCompleted is true, and the interval counts
    /// carry over between resets.
    /// </summary>
    private IEnumerator TimersCoroutine()
    {
        int halfMinuteInterval = 0;
        int minuteInterval = 0;

        while (true)
        {
            if (initCompleted)
            {
                // Both play-time counters stop increasing once they reach double.MaxValue.
                if (TotalPlayTime < double.MaxValue)
                {
                    ++TotalPlayTime;
                }
                if (CurrentSessionPlayTime < double.MaxValue)
                {
                    ++CurrentSessionPlayTime;
                }

                ++halfMinuteInterval;
                if (halfMinuteInterval >= 30)
                {
                    halfMinuteInterval = 0;
                    // Every 30 ticks it saves without flushing PlayerPrefs. Cloud writes follow
                    // the usual conditions in Save.
                    Save(false);
                }

                ++minuteInterval;
                if (minuteInterval >= 60)
                {
                    minuteInterval = 0;
                    OnMinuteTick();
                }
            }

            yield return new WaitForSecondsRealtime(1.0f);
        }
    }

    private void HandleNotificationsOnRegisteredForRemotePushes(string deviceToken, string error)
    {
        // Only the device token is forwarded to Gow.
        Gow.UpdateNotificationsToken(deviceToken);
    }

    #endregion

    #region Leanplum

    /// <summary>
    /// Builds twelve in-app entries from the monetization data. Indexes 1 to 6 are diamond packs
    /// with fixed USD prices; each case sets the price, then falls through to the diamonds Add
    /// after the switch. Indexes 7 to 12 are special products added inside the switch, and their
    /// continue skips the diamonds Add. For example, i=3 gives the diamonds product with suffix
    /// "03", SKU name "iap_03" and price "$9.99".
    /// </summary>
    private void InitLeanplumDependentObjects()
    {
        MonetizationData data = Leanplum.MonetizationData;

        InAppsDictionary = new Dictionary<string, InAppBasePurchaseData>();

        double priceInServerCurrency = 0d;
        string currency = "USD";
        string price = "$" + priceInServerCurrency.ToString("0.00");

        for (int i = 1; i <= 12; i++)
        {
            switch (i)
            {
                case 1:
                    priceInServerCurrency = 1.99d;
                    price = "$" + priceInServerCurrency.ToString("0.00");
                    break;
                case 2:
                    priceInServerCurrency = 4.99d;
                    price = "$" + priceInServerCurrency.ToString("0.00");
                    break;
                case 3:
                    priceInServerCurrency = 9.99d;
                    price = "$" + priceInServerCurrency.ToString("0.00");
                    break;
                case 4:
                    priceInServerCurrency = 24.99d;
                    price = "$" + priceInServerCurrency.ToString("0.00");
                    break;
                case 5:
                    priceInServerCurrency = 49.99d;
                    price = "$" + priceInServerCurrency.ToString("0.00");
                    break;
                case 6:
                    priceInServerCurrency = 99.99d;
                    price = "$" + priceInServerCurrency.ToString("0.00");
                    break;
                case 7:
                    InAppsDictionary.Add("com.branelio.tapknight.3xpermanent", new InAppBasePurchaseData(i, "com.branelio.tapknight.3xpermanent", "iap_" + i.ToString("00"), 1.99d, currency, "$1.99"));
                    continue;
                case 8:
                    InAppsDictionary.Add("com.branelio.tapknight.starterpack", new InAppPackPurchaseData(i, "com.branelio.tapknight.starterpack", "iap_" + i.ToString("00"), 4.99d, currency, "$4.99", data.StarterPackData.Diamonds, data.StarterPackData.Skulls, data.StarterPackData.ChestsToCoinsMultiplier, data.StarterPackData.IngredientsDictionary));
                    continue;
                case 9:
                    InAppsDictionary.Add("com.branelio.tapknight.megapack", new InAppPackPurchaseData(i, "com.branelio.tapknight.megapack", "iap_" + i.ToString("00"), 2.99d, currency, "$2.99", data.MegaPackData.Diamonds, data.MegaPackData.Skulls, data.MegaPackData.ChestsToCoinsMultiplier, data.MegaPackData.IngredientsDictionary));
                    continue;
                case 10:
                    InAppsDictionary.Add("com.branelio.tapknight.25x1h", new InAppDamageMultiplierPurchaseData(i, "com.branelio.tapknight.25x1h", "iap_" + i.ToString("00"), 0.99d, currency, "$0.99", data.DamageData.CommonDamageMultiplier, data.DamageData.ShortDuration));
                    continue;
                case 11:
                    InAppsDictionary.Add("com.branelio.tapknight.25x1w", new InAppDamageMultiplierPurchaseData(i, "com.branelio.tapknight.25x1w", "iap_" + i.ToString("00"), 9.99d, currency, "$9.99", data.DamageData.CommonDamageMultiplier, data.DamageData.LongDuration));
                    continue;
                case 12:
                    InAppsDictionary.Add("com.branelio.tapknight.removeads", new InAppBasePurchaseData(i, "com.branelio.tapknight.removeads", "iap_" + i.ToString("00"), 0.99d, currency, "$0.99"));
                    continue;
            }

            // Pack i gets its diamond amount from InAppProfitsList[i - 1], so the list needs at
            // least six entries for the packs built here.
            InAppsDictionary.Add("com.branelio.tapknight.diamonds" + i.ToString("00"), new InAppDiamondsPurchaseData(i, "com.branelio.tapknight.diamonds" + i.ToString("00"), "iap_" + i.ToString("00"), priceInServerCurrency, currency, price, data.InAppProfitsList[i - 1]));
        }
    }

    /// <summary>
    /// Updates the existing entries in place instead of rebuilding the dictionary, so objects other
    /// code already holds see the new values. The casts depend on the concrete types
    /// InitLeanplumDependentObjects stored under each key.
    /// </summary>
    private void LeanplumVarsChanged()
    {
        MonetizationData data = Leanplum.MonetizationData;

        // Diamond entry i takes InAppProfitsList[i - 1]; for example, entry "02" takes element 1.
        for (int i = 1; i <= data.InAppProfitsList.Count; i++)
        {
            InAppDiamondsPurchaseData iap = (InAppDiamondsPurchaseData)InAppsDictionary["com.branelio.tapknight.diamonds" + i.ToString("00")];
            iap.SetCleanDiamonds(data.InAppProfitsList[i - 1]);
        }

        InAppPackPurchaseData starterPack = (InAppPackPurchaseData)InAppsDictionary["com.branelio.tapknight.starterpack"];
        starterPack.SetCleanDiamondsSkullsAndCoins(data.StarterPackData.Diamonds, data.StarterPackData.Skulls, data.StarterPackData.ChestsToCoinsMultiplier);
        starterPack.Ingredients = data.StarterPackData.IngredientsDictionary;

        InAppPackPurchaseData megaPack = (InAppPackPurchaseData)InAppsDictionary["com.branelio.tapknight.megapack"];
        megaPack.SetCleanDiamondsSkullsAndCoins(data.MegaPackData.Diamonds, data.MegaPackData.Skulls, data.MegaPackData.ChestsToCoinsMultiplier);
        megaPack.Ingredients = data.MegaPackData.IngredientsDictionary;

        InAppDamageMultiplierPurchaseData iap25x1h = (InAppDamageMultiplierPurchaseData)InAppsDictionary["com.branelio.tapknight.25x1h"];
        iap25x1h.Duration = data.DamageData.ShortDuration;
        iap25x1h.SetCleanMultiplier(data.DamageData.CommonDamageMultiplier);

        InAppDamageMultiplierPurchaseData iap25x1w = (InAppDamageMultiplierPurchaseData)InAppsDictionary["com.branelio.tapknight.25x1w"];
        iap25x1w.Duration = data.DamageData.LongDuration;
        iap25x1w.SetCleanMultiplier(data.DamageData.CommonDamageMultiplier);

        // Listeners are notified once, after every entry has been updated.
        DispatchOnInAppsChanged();
    }

    private void HandleGOWOnSpecialOfferAppeared(IAPSpecialOffer offer)
    {
        // The offer's Product must be a key in InAppsDictionary. Removing the offer later sets it
        // back to null.
        InAppsDictionary[offer.Product].SetSpecialOffer(offer);
        DispatchOnInAppsChanged();
    }

    private void HandleGOWOnSpecialOfferDisappeared(IAPSpecialOffer offer)
    {
        InAppsDictionary[offer.Product].SetSpecialOffer(null);
        DispatchOnInAppsChanged();
    }

    #endregion

    #region Billing

    /// <summary>
    /// These purchase methods only set the flag and notify listeners. The flag reaches storage on
    /// the next Save.
    /// </summary>
    public void PurchasePermanentInApp()
    {
        PermanentInAppPurchased = true;
        DispatchOnInAppsChanged();
    }

    public void PurchaseStarterInApp()
    {
        StarterInAppPurchased = true;
        DispatchOnInAppsChanged();
    }

    public void PurchaseRemoveAds()
    {
        RemoveAdsPurchased = true;
        DispatchOnInAppsChanged();
    }

    #endregion

    #region Cloud

    private void CloudServicesInited(bool success)
    {
        cloudServicesInited = success;
    }

    private void CloudServiceChangedExternally()
    {
        StartCoroutine(CloudSaveConfictResolutionCoroutine());
    }

    /// <summary>
    /// Runs one resolution at a time, and cloud autosave stays off while it runs. It waits until
    /// init is complete, cloud services are up and no ad video is showing. It then decrypts both
    /// the local and the cloud save, compares them, and asks the player when the cloud is ahead.
    /// </summary>
    private IEnumerator CloudSaveConfictResolutionCoroutine()
    {
        if (!cloudServicesConflictResolutionInProgress)
        {
            cloudServicesConflictResolutionInProgress = true;
            cloudServicesAutosaveEnabled = false;

            while (!initCompleted || !cloudServicesInited)
            {
                yield return new WaitForSecondsRealtime(0.05f);
            }

            while (Ads.AnyVideoIsShowing())
            {
                yield return new WaitForSecondsRealtime(0.05f);
            }

            JSONObject localJSON = null;
            string localSave = null;
            string localSha = null;
            if (PlayerPrefs.HasKey("sda") && PlayerPrefs.HasKey("sdb"))
            {
                localSave = PlayerPrefs.GetString("sda");
                localSha = PlayerPrefs.GetString("sdb");
                string localJSONString = CryptoHelper.ExtractEncryptedData(localSave, localSha, "SAVE_DATA_KEY_PLACEHOLDER");
                if (!String.IsNullOrEmpty(localJSONString))
                {
                    localJSON = JSONObject.Parse(localJSONString);
                }
            }

            JSONObject cloudJSON = null;
            string cloudSave = Cloud.GetString("sda");
            string cloudSha = Cloud.GetString("sdb");
            if (!String.IsNullOrEmpty(cloudSave) && !String.IsNullOrEmpty(cloudSha))
            {
                string cloudJSONString = CryptoHelper.ExtractEncryptedData(cloudSave, cloudSha, "SAVE_DATA_KEY_PLACEHOLDER");
                if (!String.IsNullOrEmpty(cloudJSONString))
                {
                    cloudJSON = JSONObject.Parse(cloudJSONString);
                }
            }

            SaveContainer localSaveFile = new SaveContainer(localJSON);
            // A missing or unreadable save on either side still gives a SaveContainer built from
            // null JSON.
            SaveContainer cloudSaveFile = new SaveContainer(cloudJSON);

            float localAppVersion = 0f;
            float cloudAppVersion = 0f;
            // A version that fails to parse stays 0, because TryParse writes 0 on failure.
            float.TryParse(localSaveFile.appVersion, NumberStyles.Any, CultureInfo.InvariantCulture, out localAppVersion);
            float.TryParse(cloudSaveFile.appVersion, NumberStyles.Any, CultureInfo.InvariantCulture, out cloudAppVersion);

            bool waitForInteraction = true;

            // A cloud save from a newer app version, such as cloud "1.4" against local "1.3", is
            // not loaded. After the player taps OK, autosave stays disabled.
            if (Utils.CompareFloatApprox(cloudAppVersion, localAppVersion, 0.001f) > 0)
            {
                SetTimeState(true);
                Instance.GlobalSound.MuteAllAudio(true);

                NativeUI.ShowNativeWindow(GlobalLocalization.GetEntry(LocalizationManager.Entries.CloudTitle), GlobalLocalization.GetEntry(LocalizationManager.Entries.CloudMessageIncompatibleSaveMsg),
                        new string[] { GlobalLocalization.GetEntry(LocalizationManager.Entries.OK) },
                        (string buttonPressed) =>
                {
                    SetTimeState(false);
                    Instance.GlobalSound.MuteAllAudio(false);

                    cloudServicesAutosaveEnabled = false;
                    waitForInteraction = false;
                });
            }
            else
            {
                // The cloud counts as ahead if its actual megaboss level is higher. On a tie, its
                // boss level decides; on a second tie, its total play time. For example, with
                // equal megaboss levels, a cloud boss level of 12 against a local 10 prompts the
                // player.
                int cloudActualMegabossLevel = Constants.Gameplay.GetActualMegabossLevel(cloudSaveFile.worldLevel, cloudSaveFile.megaBossLevel);
                int localActualMegabossLevel = Constants.Gameplay.GetActualMegabossLevel(localSaveFile.worldLevel, localSaveFile.megaBossLevel);

                if (cloudActualMegabossLevel > localActualMegabossLevel || (cloudActualMegabossLevel == localActualMegabossLevel && (cloudSaveFile.bossLevel > localSaveFile.bossLevel || (cloudSaveFile.bossLevel == localSaveFile.bossLevel && cloudSaveFile.totalPlayTime > localSaveFile.totalPlayTime))))
                {
                    // This pause is not undone in the callback. The ResetGame reload zeroes the
                    // pause counter through ResetTimeState instead.
                    SetTimeState(true);
                    Instance.GlobalSound.MuteAllAudio(true);

                    NativeUI.ShowNativeWindow(GlobalLocalization.GetEntry(LocalizationManager.Entries.CloudTitle), GlobalLocalization.GetEntry(LocalizationManager.Entries.CloudMessageUpdateSaveMsg),
                            new string[] { GlobalLocalization.GetEntry(LocalizationManager.Entries.CloudMessageUseCloud), GlobalLocalization.GetEntry(LocalizationManager.Entries.CloudMessageUseLocal) },
                            (string choice) =>
                    {
                        Instance.GlobalSound.MuteAllAudio(false);

                        // The choice is matched by comparing the pressed button's text with the
                        // localized label.
                        if (choice == GlobalLocalization.GetEntry(LocalizationManager.Entries.CloudMessageUseCloud))
                        {
                            // ResetGame runs the callback synchronously before restarting
                            // LateInitCoroutine. The cloud strings are therefore already in
                            // PlayerPrefs when the reload reads the save.
                            ResetGame(false, false, ()=>
                                {
                                    CloudResolutionWriteSaveToLocal(cloudSave, cloudSha);
                                    cloudServicesAutosaveEnabled = true;
                                });
                        }
                        else
                        {
                            // Keeping local pushes the local strings to the cloud, then reloads
                            // from the unchanged local save.
                            ResetGame(false, false, ()=>
                                {
                                    CloudResolutionWriteSaveToCloud(localSave, localSha);
                                    cloudServicesAutosaveEnabled = true;
                                });
                        }

                        waitForInteraction = false;
                    });
                }
                else
                {
                    // When the local save is ahead or equal, it replaces the cloud copy without
                    // asking the player.
                    CloudResolutionWriteSaveToCloud(localSave, localSha);
                    cloudServicesAutosaveEnabled = true;
                    waitForInteraction = false;
                }
            }

            // Holds the in-progress flag until the dialog is answered, so LateInitCoroutine and
            // Save keep waiting.
            while (waitForInteraction)
            {
                yield return new WaitForSecondsRealtime(0.05f);
            }

            cloudServicesConflictResolutionInProgress = false;
        }
    }

    /// <summary>
    /// Copies the already-encrypted strings as they are, then asks the cloud wrapper to sync now
    /// rather than later.
    /// </summary>
    private void CloudResolutionWriteSaveToCloud(string data, string sha)
    {
        Cloud.SetString("sda", data);
        Cloud.SetString("sdb", sha);

        Cloud.SynchronizeManually();
    }

    /// <summary>
    /// Flushes right away, so the chosen save is on disk before the reload reads it.
    /// </summary>
    private void CloudResolutionWriteSaveToLocal(string data, string sha)
    {
        PlayerPrefs.SetString("sda", data);
        PlayerPrefs.SetString("sdb", sha);

        PlayerPrefs.Save();
    }

    #endregion

    #region App

    /// <summary>
    /// Does nothing until initialization is complete. On pause it records the UTC suspend time,
    /// saves with a flush, and schedules local notifications from the save when enabled. On resume
    /// it reactivates Facebook, may start a new session, and clears pending local notifications.
    /// </summary>
    private void OnApplicationPause(bool paused)
    {
        if (initCompleted)
        {
            DispatchOnAppPaused(paused);

            Billing.UpdateProductsIfNeeded();

            if (paused)
            {
                LastSessionSuspendDate = DateTime.UtcNow;
                Save(true);

                if (LocalNotificationsEnabled)
                {
                    Notifications.ScheduleLocalNotifications(SaveFile);
                }
            }
            else
            {
                Facebook.CheckInitializationAndActivateApp();

                // The same five-minute rule as at load: resuming after 10 minutes starts a new
                // session with play time 0.
                if (DateTime.UtcNow.Subtract(LastSessionSuspendDate).TotalMinutes > 5d)
                {
                    ++CurrentSessionID;
                    CurrentSessionPlayTime = 0d;
                }

                Notifications.RemoveLocalNotifications();
            }
        }
    }

    #endregion

    #region Save/Load

    /// <summary>
    /// Copies the manager's fields into SaveFile, lets OnSave handlers add theirs, then writes.
    /// With critical set, PlayerPrefs is flushed. The cloud copy is written only when cloud
    /// services are up, autosave is on and no conflict resolution is running.
    /// </summary>
    public void Save(bool critical = false)
    {
        SaveFile.appVersion = Application.version;
        SaveFile.playerID = PlayerID;
        SaveFile.firstLaunchDate = FirstLaunchDate;
        SaveFile.totalPlayTime = TotalPlayTime;
        SaveFile.currentSessionID = CurrentSessionID;
        SaveFile.currentSessionPlayTime = CurrentSessionPlayTime;
        SaveFile.lastSessionSuspendDate = LastSessionSuspendDate;
        SaveFile.permanentInAppPurchased = PermanentInAppPurchased;
        SaveFile.starterInAppPurchased = StarterInAppPurchased;
        SaveFile.removeAdsPurchased = RemoveAdsPurchased;
        SaveFile.notificationsEnabled = LocalNotificationsEnabled;
        SaveFile.soundsEnabled = GlobalSound.SoundsEnabled;
        SaveFile.musicEnabled = GlobalSound.MusicEnabled;
        SaveFile.rateOfferAccepted = RateOfferAccepted;

        OnSave();

        WriteSaveFile(critical, cloudServicesInited && cloudServicesAutosaveEnabled && !cloudServicesConflictResolutionInProgress);
    }

    /// <summary>
    /// Serializes SaveFile, then encrypts it into a data string plus hash under "sda" and "sdb".
    /// These are the same keys and format that LateInitCoroutine and conflict resolution read back.
    /// </summary>
    private void WriteSaveFile(bool writeToDiskDirectly, bool saveToCloud)
    {
        JSONObject json = SaveFile.GetJSON();

        string data = null;
        string sha = null;
        CryptoHelper.PackEncryptedData(json.ToString(), "SAVE_DATA_KEY_PLACEHOLDER", out data, out sha);

        PlayerPrefs.SetString("sda", data);
        PlayerPrefs.SetString("sdb", sha);

        // Without PlayerPrefs.Save, the new values stay in memory until Unity next writes its
        // preferences.
        if (writeToDiskDirectly)
        {
            PlayerPrefs.Save();
        }

        // The cloud values are set here without a manual sync.
        if (saveToCloud)
        {
            Cloud.SetString("sda", data);
            Cloud.SetString("sdb", sha);
        }
    }

    #endregion

    #region Reset Game

    /// <summary>
    /// The order matters. Clearing initCompleted stops the timers and pause handling first; OnReset
    /// listeners run next; the special callback runs before the new LateInitCoroutine reads the
    /// save; any running init is stopped so two never run at once.
    /// </summary>
    public void ResetGame(bool playNextMainTheme, bool changeLanguage = false, Action specialCallback = null)
    {
        initCompleted = false;

        DispatchOnReset();

        if ( specialCallback != null )
        {
            specialCallback();
        }

        if (lateInitCoroutine != null)
        {
            StopCoroutine(lateInitCoroutine);
            lateInitCoroutine = null;
        }
        lateInitCoroutine = StartCoroutine(LateInitCoroutine(false, changeLanguage, playNextMainTheme));
    }

    /// <summary>
    /// Deletes both local save keys, so the next LateInitCoroutine finds no save and takes the
    /// first-launch path. The cloud copy is erased only when requested and the cloud is usable,
    /// under the same conditions as a cloud save write.
    /// </summary>
    public void SpecialCallbackNukeSaves(bool nukeCloud)
    {
        if (PlayerPrefs.HasKey("sda"))
        {
            PlayerPrefs.DeleteKey("sda");
        }
        if (PlayerPrefs.HasKey("sdb"))
        {
            PlayerPrefs.DeleteKey("sdb");
        }

        if (nukeCloud && cloudServicesInited && cloudServicesAutosaveEnabled && !cloudServicesConflictResolutionInProgress)
        {
            Cloud.Nuke();
        }
    }

    #endregion

    #region Beta Test

    public void SendBetaTestStats(int worldLevel, int megaBossLevel, Dictionary<Constants.Gameplay.UpgradeTypes, int> upgradeLevelsDictionary, Dictionary<Constants.Gameplay.UpgradeTypes, int> upgradeOffsetsDictionary, BigInteger minutesPlayed)
    {
        StartCoroutine(SendBetaTestStatsCoroutine(worldLevel, megaBossLevel, upgradeLevelsDictionary, upgradeOffsetsDictionary, minutesPlayed));
    }

    /// <summary>
    /// Records world, megaboss and minutes played. Each upgrade type that is missing from the
    /// levels dictionary is sent as 0. Basic upgrades are always sent with their level. A dragon is
    /// sent only when its level differs from 1 plus its offset: Dragon3 at level 6 with offset 5 is
    /// omitted, while level 8 is sent as 8.
    /// </summary>
    private IEnumerator SendBetaTestStatsCoroutine(int worldLevel, int megaBossLevel, Dictionary<Constants.Gameplay.UpgradeTypes, int> upgradeLevelsDictionary, Dictionary<Constants.Gameplay.UpgradeTypes, int> upgradeOffsetsDictionary, BigInteger minutesPlayed)
    {
        JSONObject betaStatsJSON = new JSONObject();
        betaStatsJSON.Add("world", (double)worldLevel);
        betaStatsJSON.Add("megaBoss", (double)megaBossLevel);
        betaStatsJSON.Add("time", minutesPlayed.ToString());

        foreach (var type in Constants.Gameplay.UPGRADE_TYPES)
        {
            if (upgradeLevelsDictionary.ContainsKey(type))
            {
                switch (type)
                {
                    case Constants.Gameplay.UpgradeTypes.Hero:
                    case Constants.Gameplay.UpgradeTypes.Cannon:
                    case Constants.Gameplay.UpgradeTypes.Snowball:
                    case Constants.Gameplay.UpgradeTypes.Lightning:
                    case Constants.Gameplay.UpgradeTypes.Poison:
                    case Constants.Gameplay.UpgradeTypes.Fire:
                        betaStatsJSON.Add(type.ToString(), (double)upgradeLevelsDictionary[type]);
                        break;
                    case Constants.Gameplay.UpgradeTypes.Dragon1:
                    case Constants.Gameplay.UpgradeTypes.Dragon2:
                    case Constants.Gameplay.UpgradeTypes.Dragon3:
                    case Constants.Gameplay.UpgradeTypes.Dragon4:
                    case Constants.Gameplay.UpgradeTypes.Dragon5:
                    case Constants.Gameplay.UpgradeTypes.Dragon6:
                    case Constants.Gameplay.UpgradeTypes.Dragon7:
                    case Constants.Gameplay.UpgradeTypes.Dragon8:
                    case Constants.Gameplay.UpgradeTypes.Dragon9:
                    case Constants.Gameplay.UpgradeTypes.Dragon10:
                    case Constants.Gameplay.UpgradeTypes.Dragon11:
                    case Constants.Gameplay.UpgradeTypes.Dragon12:
                    case Constants.Gameplay.UpgradeTypes.Dragon13:
                    case Constants.Gameplay.UpgradeTypes.Dragon14:
                    case Constants.Gameplay.UpgradeTypes.Dragon15:
                    case Constants.Gameplay.UpgradeTypes.Dragon16:
                    case Constants.Gameplay.UpgradeTypes.Dragon17:
                    case Constants.Gameplay.UpgradeTypes.Dragon18:
                    case Constants.Gameplay.UpgradeTypes.Dragon19:
                    case Constants.Gameplay.UpgradeTypes.Dragon20:
                        if (upgradeLevelsDictionary[type] != 1 + upgradeOffsetsDictionary[type])
                        {
                            betaStatsJSON.Add(type.ToString(), (double)upgradeLevelsDictionary[type]);
                        }
                        break;
                }
            }
            else
            {
                betaStatsJSON.Add(type.ToString(), 0d);
            }
        }

        // Sends the player ID, the actual megaboss level, the JSON state and the balance version
        // note as escaped GET parameters. The response is ignored, since no callback is passed.
        WWW statsWWW = new WWW("https://tap.branelio.example/addbetatestparam3.php?" +
                                                "userid=" + WWW.EscapeURL(PlayerID) +
                                                "&level=" + WWW.EscapeURL(Constants.Gameplay.GetActualMegabossLevel(worldLevel, megaBossLevel).ToString()) +
                                                "&state=" + WWW.EscapeURL(betaStatsJSON.ToString()) +
                                                "&balance=" + WWW.EscapeURL(DynamicBalanceData.BalanceVersionNote)
                              );

        yield return StartCoroutine(Instance.WWWRequest(statsWWW, null));
    }

    #endregion

    #region Events

    public void SendEventStats(string eventType, string eventParam = "n/a", bool includeLastEventsStackForPurchaseEvent = false)
    {
        
    }

    #endregion

    #region User Statistics

    public void SendUserStats()
    {

    }

    #endregion

    #region Global

    /// <summary>
    /// Shortens a number to at most two decimals plus a suffix from the balance list. 1234567 has
    /// seven digits, so ceil(7/3) = 3 gives one digit before the point and "1.23" with suffix index
    /// 1. 1500 gives "1.5" with suffix index 0. Numbers of three digits or fewer are returned
    /// unchanged.
    /// </summary>
    public string WrapBigInteger(BigInteger valueToWrap)
    {
        string valueToWrapAsString = valueToWrap.ToString();

        if (valueToWrapAsString.Length > 3)
        {
            // The upper clamp keeps the suffix index inside the list. With two suffixes, a
            // ten-digit number clamps to 3, which leaves four digits before the point with the
            // last suffix.
            int letterMultiplier = Mathf.Clamp(Mathf.CeilToInt((float)valueToWrapAsString.Length / (float)3), 2, DynamicBalanceData.LargeDoubleSuffixesList.Count - 1 + 2);
            string wrappedValueBeforePoint = valueToWrapAsString.Substring(0, valueToWrapAsString.Length - (letterMultiplier - 1) * 3);

            if (valueToWrapAsString.Length > wrappedValueBeforePoint.Length)
            {
                if (valueToWrapAsString.Length - wrappedValueBeforePoint.Length >= 2)
                {
                    // When both decimal digits are non-zero, both are shown. When only the second
                    // is zero, one is shown. Other cases fall through to the bare integer part
                    // plus the suffix.
                    if (valueToWrapAsString[wrappedValueBeforePoint.Length + 1] != '0' && valueToWrapAsString[wrappedValueBeforePoint.Length] != '0')
                    {
                        return wrappedValueBeforePoint + "." + valueToWrapAsString[wrappedValueBeforePoint.Length] + valueToWrapAsString[wrappedValueBeforePoint.Length + 1] + DynamicBalanceData.LargeDoubleSuffixesList[letterMultiplier - 2];
                    }
                    else if (valueToWrapAsString[wrappedValueBeforePoint.Length + 1] == '0')
                    {
                        return wrappedValueBeforePoint + "." + valueToWrapAsString[wrappedValueBeforePoint.Length] + DynamicBalanceData.LargeDoubleSuffixesList[letterMultiplier - 2];
                    }
                }
                else if (valueToWrapAsString.Length - wrappedValueBeforePoint.Length >= 1)
                {
                    if (valueToWrapAsString[wrappedValueBeforePoint.Length] != '0')
                    {
                        return wrappedValueBeforePoint + "." + valueToWrapAsString[wrappedValueBeforePoint.Length] + DynamicBalanceData.LargeDoubleSuffixesList[letterMultiplier - 2];
                    }
                }
            }

            return wrappedValueBeforePoint + DynamicBalanceData.LargeDoubleSuffixesList[letterMultiplier - 2];
        }
        else
        {
            return valueToWrapAsString;
        }
    }

    /// <summary>
    /// Pauses nest as a counter: two pause calls followed by one unpause still leave time stopped.
    /// Calls must be paired, because UpdateTimeState treats any non-zero count as paused.
    /// </summary>
    public void SetTimeState(bool pauseGame)
    {
        if (pauseGame)
        {
            ++timeScalePauseCalls;
        }
        else
        {
            --timeScalePauseCalls;
        }

        UpdateTimeState();
    }

    /// <summary>
    /// Drops every outstanding pause at once; LateInitCoroutine uses it after a reset's scene load.
    /// </summary>
    public void ResetTimeState()
    {
        timeScalePauseCalls = 0;

        UpdateTimeState();
    }

    public bool IsTimePaused()
    {
        return timeScalePauseCalls > 0;
    }

    public void UpdateTimeState()
    {
        if (timeScalePauseCalls == 0)
        {
            Time.timeScale = 1f;
        }
        else
        {
            Time.timeScale = 0f;
        }
    }

    private int timeScalePauseCalls;

    /// <summary>
    /// An existing call with the same ID is stopped first using the given mode, so Complete fires
    /// the old callback before the new call is registered. StartCoroutine runs up to the first
    /// yield before Add executes, so the entry exists when the coroutine resumes a frame later.
    /// </summary>
    public void FrameDelayedCall(String id, Action onComplete, DelayedCallStopMode oldTweenStopMode = DelayedCallStopMode.Kill)
    {
        StopDelayedCall(id, oldTweenStopMode);

        delayedCallsDictionary.Add(id, new Container2<Coroutine, Action>(StartCoroutine(FrameDelayedCallCoroutine(id)), onComplete));
    }

    private IEnumerator FrameDelayedCallCoroutine(String id)
    {
        yield return null;
        // Completing through StopDelayedCall removes the entry and runs the callback one frame
        // after the call was registered.
        StopDelayedCall(id, DelayedCallStopMode.Complete);
    }

    public enum DelayedCallStopMode
    {
        Kill,
        Complete
    }

    /// <summary>
    /// The entry is removed before the callback runs, so the callback can register a new call with
    /// the same ID. Kill stops the coroutine without running the callback. An unknown ID does
    /// nothing.
    /// </summary>
    public void StopDelayedCall(String id, DelayedCallStopMode stopMode)
    {
        if (delayedCallsDictionary.ContainsKey(id))
        {
            Container2<Coroutine, Action> coroutineTimerCallbackPair = delayedCallsDictionary[id];
            delayedCallsDictionary.Remove(id);
        
            switch (stopMode)
            {
                case DelayedCallStopMode.Kill:
                    if (coroutineTimerCallbackPair.ObjectA != null)
                    {
                        StopCoroutine(coroutineTimerCallbackPair.ObjectA);
                    }
                    break;
                case DelayedCallStopMode.Complete:
                    if (coroutineTimerCallbackPair.ObjectA != null)
                    {
                        StopCoroutine(coroutineTimerCallbackPair.ObjectA);
                    }
    
                    if (coroutineTimerCallbackPair.ObjectB != null)
                    {
                        coroutineTimerCallbackPair.ObjectB();
                    }
                    break;
            }
        }
    }

    private Dictionary<String, Container2<Coroutine, Action>> delayedCallsDictionary;

    public void StopAllDelayedCalls(DelayedCallStopMode stopMode)
    {
        // The keys are copied first, because each StopDelayedCall removes an entry from the
        // dictionary being walked.
        List<String> keysList = new List<String>(delayedCallsDictionary.Keys);
        foreach (var id in keysList)
        {
            StopDelayedCall(id, stopMode);
        }
    }

    /// <summary>
    /// Opens the app's store page in the platform's URL handler.
    /// </summary>
    public void OpenStoreLink()
    {
        Application.OpenURL("https://play.google.com/store/apps/details?id=com.branelio.tapknight");
    }

    /// <summary>
    /// Waits for the request to finish, passes its error text to the callback, or null when there
    /// is none, and then disposes the request.
    /// </summary>
    public IEnumerator WWWRequest(WWW request, Action<String> onComplete)
    {
        String requestError = null;
        yield return request;
        
        if (!String.IsNullOrEmpty(request.error))
        {
            requestError = request.error;
        }
        
        if (onComplete != null)
        {
            onComplete(requestError);
        }
        
        request.Dispose();
        request = null;
    }

    /// <summary>
    /// Each new shake replaces a running one. The offset is 2% of the camera rect per axis, times
    /// strength, with vibrato 30 and randomness 45 on unscaled time. During the shake, zoom becomes
    /// 1 plus twice the offset as a fraction of the rect. An x offset of 0.128 on a 6.4-wide rect
    /// gives 1 + 0.02 * 2 = 1.04.
    /// </summary>
    public void ShakeCamera(float length = 0.4f, float strength = 1.0f)
    {
        if (!disableCameraShaking)
        {
            StopCameraShake();
            globalCamera.transform.DOShakePosition(length, new Vector3(Instance.GlobalCameraRect.size.x * 0.02f, Instance.GlobalCameraRect.size.y * 0.02f, 0f) * strength, 30, 45f, false, true).SetUpdate(true).SetEase(Ease.OutCirc).OnUpdate(() => { globalCamera.ZoomFactor = Mathf.Max(1f + Mathf.Abs(globalCamera.transform.position.x) / GlobalCameraRect.size.x * 2f, 1f + Mathf.Abs(globalCamera.transform.position.y) / GlobalCameraRect.size.y * 2f); }).OnComplete(() =>
                {
                    globalCamera.transform.localPosition = Vector3.forward * -400f;
                    globalCamera.ZoomFactor = 1f;
                });
        }
    }

    /// <summary>
    /// Completes any camera tween with its callbacks, then also restores the z -400 position and
    /// zoom 1 directly.
    /// </summary>
    public void StopCameraShake()
    {
        globalCamera.transform.DOComplete(true);
        globalCamera.transform.localPosition = Vector3.forward * -400f;
        globalCamera.ZoomFactor = 1f;
    }

    public void DisableCameraShaking(bool disable)
    {
        disableCameraShaking = disable;
    }

    /// <summary>
    /// More than one day shows rounded days, more than one hour shows rounded hours, and anything
    /// else shows minutes rounded up. For example, 36 hours shows 2 days, exactly 24 hours shows 24
    /// hours, and 90 seconds shows 2 minutes.
    /// </summary>
    public string GetTimerString(TimeSpan span)
    {
        if (span.TotalDays > 1d)
        {
            return GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.TimerDays, Math.Round(span.TotalDays).ToString("0"));
        }
        else if (span.TotalHours > 1d)
        {
            return GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.TimerHours, Math.Round(span.TotalHours).ToString("0"));
        }
        else
        {
            return GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.TimerMinutes, Math.Ceiling(span.TotalMinutes).ToString("0"));
        }
    }

    /// <summary>
    /// For example, 3725 seconds shows 1, 2 and 5. A 26-hour span shows 26 hours, because the hours
    /// come from TotalHours rather than the Hours component.
    /// </summary>
    public string GetCompactTimerString(TimeSpan span)
    {
        // Hours round down; minutes and seconds are the span's own components.
        if (span.TotalHours > 1d)
        {
            return GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.TimerCompactHoursMinutesSeconds, Math.Floor(span.TotalHours).ToString("0"), span.Minutes.ToString("0"), span.Seconds.ToString("0"));
        }
        else if (span.TotalMinutes > 1d)
        {
            return GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.TimerCompactMinutesSeconds, span.Minutes.ToString("0"), span.Seconds.ToString("0"));
        }
        else
        {
            return GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.TimerCompactSeconds, span.Seconds.ToString("0"));
        }
    }

    /// <summary>
    /// Switches the text, reloads the fonts for the new language, and then reapplies the current
    /// font to every CustomTextMesh. This covers meshes under the manager and under each root of
    /// the active scene, inactive ones included, reusing one list for each search.
    /// </summary>
    public void ChangeLanguage(LocalizationManager.Languages language)
    {
        GlobalLocalization.ChangeLanguage(language);
        GlobalFonts.ReloadFonts(language);

        List<CustomTextMesh> customTextMeshes = new List<CustomTextMesh>();

        {
            GetComponentsInChildren(true, customTextMeshes);
            for (int i = 0; i < customTextMeshes.Count; i++)
            {
                customTextMeshes[i].ApplyCurrentFont();
            }
        }

        GameObject[] objs = UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects();
        for (int i = 0; i < objs.Length; i++)
        {
            objs[i].GetComponentsInChildren(true, customTextMeshes);
            for (int j = 0; j < customTextMeshes.Count; j++)
            {
                customTextMeshes[j].ApplyCurrentFont();
            }
        }
    }

    #endregion
}
