using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

/// <summary>
/// Implements IGameplayManager so that collaborators built from here (the mini pool,
/// PowerupManager, projectiles) can receive this object and call back into it.
/// </summary>
public class DemoGameplayManager : MonoBehaviour, IGameplayManager
{
	#region Variables
	/// <summary>
	/// The knight: it is placed in Start, its OnAttack and OnWorldTranslate events drive damage and
	/// scrolling, and its AutoAttackHelper is steered here toward a target monster.
	/// </summary>
	[SerializeField] private PlayerController player;
	/// <summary>
	/// Start gives these depths 2, 3 and 4, with the rage layer at 2.99, so the rage layer draws
	/// between the first two layers.
	/// </summary>
	[SerializeField] private Background background1, background2, background3, backgroundRage;
	/// <summary>
	/// Holds every spawned monster until DestroyMonster returns it to the pool; only its Count is
	/// used (spawn sizing, boss rush checks, active-enemy test), while iteration walks the linked
	/// chain.
	/// </summary>
	private List<MonsterController> monstersList;
	/// <summary>
	/// Both are set up once in Start and then reinitialised in place after each defeat, so the same
	/// two objects serve every boss level.
	/// </summary>
	[SerializeField] private BossController boss, megaBoss;
	[SerializeField] private UIGui gui;
	/// <summary>
	/// Supplies pooled monsters, projectiles, spikes and effects; every object taken from it is
	/// handed back through its Return methods.
	/// </summary>
	[SerializeField] private GameplayMiniPool miniPool;
	[SerializeField] private CannonController cannon;
	/// <summary>
	/// allProjectilesList holds every live projectile for the per-frame and infrequent updates,
	/// cannonProjectilesOnlyList is the cannonball subset used by the 20-ball cap, and
	/// projectilesToDestroyList collects projectiles that reported destruction so they are removed
	/// only after the update loops, since changing a List during a foreach over it throws.
	/// </summary>
	private List<ProjectileController> allProjectilesList, cannonProjectilesOnlyList, projectilesToDestroyList;
	/// <summary>
	/// The position in this list decides behaviour: index 0 is cast to PurpleDragonHelperController
	/// and fires fireballs, index 1 drives the spikes sweep, and index 2 also fires a pooled
	/// projectile.
	/// </summary>
	[SerializeField] private List<DragonHelperController> dragonHelpersList;
	[SerializeField] private tk2dTiledSprite horseCave;
	[SerializeField] private tk2dSprite horseCavePole, horseCaveHangar;
	[SerializeField] private tk2dTiledSprite ground;
	[SerializeField] private tk2dSprite bowSprite;
	[SerializeField] private DemoTutorial lightningTutorial, cannonTutorial;
	[SerializeField] private tk2dUIItem skipButton;
	/// <summary>
	/// Head and tail of the monster chain; both are null when no monster is alive, and SpawnMonster
	/// appends at the tail.
	/// </summary>
	private MonsterController activeMonsterNearestToPlayer, activeMonsterFarthestFromPlayer;
	/// <summary>
	/// Kept so that spawning is not started twice and the spikes sweep can be stopped before a new
	/// one starts.
	/// </summary>
	private Coroutine spawnMonsterCoroutine, secondDragonSpikesCoroutine;
	/// <summary>
	/// Upgrade type to level; the damage lookups index the balance lists at level minus one, so a
	/// key present with level 0 would read index -1.
	/// </summary>
	private Dictionary<Constants.Gameplay.UpgradeTypes, int> upgradeLevelsDictionary;
	private Dictionary<string, OwnedEquipmentData> ownedEquipmentDictionary;
	private Dictionary<Constants.Gameplay.EquipmentTypes, string> equippedEquipmentIDsDictionary;
	/// <summary>
	/// Potion type to seconds left; EverySecondCoroutine counts these down, and the keys always
	/// match activePotionsList.
	/// </summary>
	private Dictionary<Constants.Gameplay.PotionTypes, int> potionTimeoutsDictionary;
	/// <summary>
	/// Sixty boss types in shuffled order, read by GetBossTypeByLevel.
	/// </summary>
	private List<int> bossTypesOrderList;
	/// <summary>
	/// Every artefact type has an entry after Start, so lookups by artefact type never miss.
	/// </summary>
	private Dictionary<Constants.Gameplay.ArtefactTypes, int> artefactLevelsDictionary;
	private Dictionary<Constants.Gameplay.UpgradeTypes, int> upgradeOffsetsDictionary;
	private PowerupManager powerupManager;
	/// <summary>
	/// monstersLeftToSpawnBeforeStrongMonsterSpawn and
	/// strongMonstersLeftToSpawnDuringCurrentInterval are the two counters that SpawnMonster uses
	/// to schedule strong monsters; the two index fields cycle through the balance lists that
	/// refill them.
	/// </summary>
	private int environmentLevel, chapterLevel, bossLevel, megaBossLevel, worldLevel, monstersLevel, monstersLeftToSpawnBeforeStrongMonsterSpawn, strongMonstersLeftToSpawnDuringCurrentInterval,
		strongMonstersSpawnIntervalIndex, strongMonstersSpawnCountIndex, bossesKilledInCurrentEnvironment;
	/// <summary>
	/// Start sets this a year in the past, so the auto-attack helper stays inactive until something
	/// moves it forward.
	/// </summary>
	private System.DateTime autoTapHelperExpireDate;
	private string currentChapterName;
	/// <summary>
	/// Seconds left, counted down by EverySecondCoroutine while rageModeIsActive is true.
	/// </summary>
	private int rageModeTimeLeft;
	private bool rageModeIsActive;
	/// <summary>
	/// Its unit depends on demo mode: mode 1 decrements it by one each second, while mode 2
	/// subtracts frame time in Update; HandlePlayerOnAttack resets it after each knight attack.
	/// </summary>
	private float heroAutoAttackInterval;
	private bool singleLightningStrikesAreActive;
	/// <summary>
	/// The x the knight returns to when not trotting; it uses the same formula as the player
	/// placement in Start, so the two must change together.
	/// </summary>
	private float playerDefaultX;
	/// <summary>
	/// Kept in step with potionTimeoutsDictionary: ApplyPotion adds a type to both and
	/// EverySecondCoroutine removes it from both.
	/// </summary>
	private List<Constants.Gameplay.PotionTypes> activePotionsList;
	/// <summary>
	/// monsterSpeakInterval is in seconds; monsterSpeakLastSpeechIndex is passed to the speech
	/// lookup and written back through its out parameter.
	/// </summary>
	private int monsterSpeakInterval, monsterSpeakLastSpeechIndex;
	private float monstersHealthKingdomMultiplier, bossesHealthKingdomMultiplier, megaBossesHealthKingdomMultiplier;
	/// <summary>
	/// Set by FirePotion and the poison potion; the crowd flag, like rage mode, shortens monster
	/// spacing and drops the pause between spawn rows.
	/// </summary>
	private bool endlessCrowdModeIsActive, randomPoisonDropsAfterTapsIsActive;
	
	/// <summary>
	/// Taps left before the PoisonSupport artefact drops poison; it is refilled from the artefact
	/// level each time it reaches zero.
	/// </summary>
	private int poisonSupportTapCounter;
	
	/// <summary>
	/// periodicArrowsToShoot is a queue of owed arrows drained one per 0.05-second tick;
	/// periodicArrowsInterval is a countdown in seconds.
	/// </summary>
	private int periodicArrowsToShoot;
	private float periodicArrowsInterval;
	
	private bool superTapDamageAfterTapsIsActive;
	/// <summary>
	/// Counts down on player attacks; when the super-tap potion is active and this reaches 0, the
	/// next knight hit is boosted and the counter is reset to 25.
	/// </summary>
	private int superTapDamageCounter;
	
	private bool endlessAttackFromPotionIsActive;
	/// <summary>
	/// Cycles from -0.2 to 0.2 in steps of 0.01, giving neighbouring monsters distinct z depths.
	/// </summary>
	private float monsterZCounter;
	/// <summary>
	/// Hits left before the next boss bounce-back, one counter for the artefact and one for the
	/// potion.
	/// </summary>
	private int bounceBackHitCounterFromArtefact, bounceBackHitCounterFromPotion;
	private bool bounceBackFromPotionIsActive;
	/// <summary>
	/// Frames since the taps-per-second average was last recomputed; Update recomputes every 10
	/// frames.
	/// </summary>
	private int tapsPerSecondSkippedFrames;
	/// <summary>
	/// tapsPerLastSecond is raised by each tap and decayed on each recompute; tapsPerSecondAverage
	/// is the smoothed value that is displayed.
	/// </summary>
	private float tapsPerLastSecond, tapsPerSecondAverage;
	/// <summary>
	/// 1, 2 or 3, chosen from the smoothed tap rate and multiplied into knight damage in
	/// HandlePlayerOnAttack.
	/// </summary>
	private int tapsPerSecondDamageMultiplier;
	private float autoAttackHelperAttackInterval;
	/// <summary>
	/// The first date keeps fast-tap hit effects at most one per 0.1 s; the second keeps bow arrows
	/// at most one per 0.1 s.
	/// </summary>
	private System.DateTime nextTapsPerSecondEffectsMinimumDateToCreate, nextArrowAvailableDate;
	/// <summary>
	/// Stops the Escape key from queuing a second quit window while one is already showing.
	/// </summary>
	private bool quitConfirmIsShown;
	/// <summary>
	/// dragonCriticalFireballCounter and bossStunCounter count shots or hits until the next
	/// artefact-triggered critical fireball or stun.
	/// </summary>
	private int actualMegabossLevel, dragonCriticalFireballCounter, bossStunCounter;

	/// <summary>
	/// Monster kills counted in demo mode 1 only; it gates the lightning tip (more than 10) and the
	/// cannon tip (more than 30).
	/// </summary>
	private int tutorialMonstersCounter;
	private bool lightningTutorialIsShown, cannonTutorialIsShown;
	/// <summary>
	/// The tutorial step currently shown, or null; HideTutorial only acts when asked to hide this
	/// exact step.
	/// </summary>
	private Constants.Gameplay.TutorialTypes? activeTutorial;
	/// <summary>
	/// The current goal: either kill a number of monsters before a boss or mega boss appears, or
	/// kill that boss, whose health is mirrored in CurrentValue.
	/// </summary>
	private ObjectiveData activeObjective;
	#endregion

	/// <summary>
	/// Creates the containers before any Start runs and hooks the skip button, which jumps straight
	/// to TravelToNextKingdom; the button starts hidden.
	/// </summary>
	private void Awake()
	{
		//Initializing
		monstersList = new List<MonsterController>();
		// Created in Awake rather than Start, so the lists exist before any other component's
		// Start could add to them.
		allProjectilesList = new List<ProjectileController>();
		cannonProjectilesOnlyList = new List<ProjectileController>();
		projectilesToDestroyList = new List<ProjectileController>();
		activeMonsterNearestToPlayer = null;
		activeMonsterFarthestFromPlayer = null;
		
		//Subscribing to events
		skipButton.gameObject.SetActive(false);
		// The skip button shares the exit path used at the end of the mega boss sequence.
		skipButton.OnClick += TravelToNextKingdom;
	}
	
	/// <summary>
	/// Places this manager a fixed distance below the top of the camera, corrected for the device's
	/// vertical offset, and positions everything else from that: many later y values are measured
	/// as transform.position.y - 3.56, which is the same line the knight stands on. After that it
	/// builds the fixed progression state, initialises its collaborators, wires the GUI, and hands
	/// over to PostStartCoroutine.
	/// </summary>
	private void Start()
	{
		//Positioning objects
		transform.position = new Vector3(0, MainManager.Instance.GlobalCameraRect.yMax - 4.48f - MainManager.Instance.IPhoneXVerticalOffset, 0);
		// The knight's x is the camera's left edge plus two cannon widths plus half the knight's
		// collision width; playerDefaultX repeats this formula.
		player.transform.position = new Vector3(MainManager.Instance.GlobalCameraRect.xMin + (cannon.GetBounds().size.x * 2) + player.GetCollisionBounds().extents.x, transform.position.y - 3.56f, -2f);
		background1.transform.position = new Vector3(background1.transform.position.x, background1.transform.position.y, 2f);
		background2.transform.position = new Vector3(background2.transform.position.x, background2.transform.position.y, 3f);
		background3.transform.position = new Vector3(background3.transform.position.x, background3.transform.position.y, 4f);
		backgroundRage.transform.position = new Vector3(backgroundRage.transform.position.x, backgroundRage.transform.position.y, 2.99f);
		// The cannon sits one cannon width in from the left edge, at the knight's height, which
		// leaves room for it in front of the knight.
		cannon.transform.position = new Vector3(MainManager.Instance.GlobalCameraRect.xMin + cannon.GetBounds().size.x, player.transform.position.y, -2f);
		// The cave strip is anchored at the bottom of the action area, measured from this
		// manager's centre, plus a small 0.2 overlap.
		horseCave.transform.position = new Vector3(MainManager.Instance.GlobalCameraRect.xMin, (transform.position.y - GetActionAreaBounds().extents.y) + 0.2f, horseCave.transform.position.z);
		// Tiled sprite dimensions are given here as world units times 100, rounded up so that the
		// strip covers the full camera width.
		horseCave.dimensions = new Vector2(Mathf.CeilToInt(MainManager.Instance.GlobalCameraRect.size.x * 100), horseCave.dimensions.y);
		horseCavePole.transform.position = new Vector3(MainManager.Instance.GlobalCameraRect.xMin + (horseCavePole.GetBounds().extents.x * 0.75f), horseCavePole.transform.position.y, horseCavePole.transform.position.z);
		horseCaveHangar.transform.position = new Vector3(MainManager.Instance.GlobalCameraRect.xMax - horseCaveHangar.GetBounds().extents.x, horseCaveHangar.transform.position.y, horseCaveHangar.transform.position.z);
		// The ground starts just below the cave strip (0.2 overlap) and, on the next line, extends
		// down to the camera's bottom edge.
		ground.transform.position = new Vector3(MainManager.Instance.GlobalCameraRect.xMin, (horseCave.transform.position.y - horseCave.GetBounds().extents.y) + 0.2f, ground.transform.position.z);
		ground.dimensions = new Vector2(Mathf.CeilToInt(MainManager.Instance.GlobalCameraRect.size.x * 100), Mathf.CeilToInt(Mathf.Abs(ground.transform.position.y - MainManager.Instance.GlobalCameraRect.yMin) * 100));
		// The bow sits just off the left edge of the screen, with its bottom on the knight's
		// ground line; arrows are spawned relative to it.
		bowSprite.transform.position = new Vector3(MainManager.Instance.GlobalCameraRect.xMin - bowSprite.GetBounds().extents.x, transform.position.y - 3.56f + bowSprite.GetBounds().extents.y, bowSprite.transform.position.z);
		
		//Setting the gameplay system
		upgradeLevelsDictionary = new Dictionary<Constants.Gameplay.UpgradeTypes, int>();
		// Offsets are kept for every upgrade that is given a level; this file only adds them and
		// never reads them.
		upgradeOffsetsDictionary = new Dictionary<Constants.Gameplay.UpgradeTypes, int>();
		ownedEquipmentDictionary = new Dictionary<string, OwnedEquipmentData>();
		equippedEquipmentIDsDictionary = new Dictionary<Constants.Gameplay.EquipmentTypes, string>();
		potionTimeoutsDictionary = new Dictionary<Constants.Gameplay.PotionTypes, int>();
		// Created empty and passed to PostStartCoroutine, so ReapplyPotionsFromStartup finds
		// nothing to reapply here.
		Dictionary<Constants.Gameplay.PotionTypes, int> potionTimeoutsCopy = new Dictionary<Constants.Gameplay.PotionTypes, int>();
		artefactLevelsDictionary = new Dictionary<Constants.Gameplay.ArtefactTypes, int>();
		// Every artefact starts at level 0 except PeriodicArrow and AutoAttackHelperMultiplier,
		// which start at 1; so periodic arrows are active, and the helper has an attack interval
		// but stays switched off by its expired date.
		foreach (Constants.Gameplay.ArtefactTypes artefactType in Constants.Gameplay.ARTEFACT_TYPES)
		{
			switch (artefactType)
			{
				case Constants.Gameplay.ArtefactTypes.PeriodicArrow:
				case Constants.Gameplay.ArtefactTypes.AutoAttackHelperMultiplier:
					artefactLevelsDictionary.Add(artefactType, 1);
					break;
				default:
					artefactLevelsDictionary.Add(artefactType, 0);
					break;
			}
		}
		// Every powerup type gets a data entry; only Lightning, Cannon and, when DemoBosses is
		// above zero, Snowball are unlocked below.
		Dictionary<Constants.Gameplay.PowerupTypes, PowerupManager.PowerupData> initialPowerupDataDictionary = new Dictionary<Constants.Gameplay.PowerupTypes, PowerupManager.PowerupData>();
		foreach (Constants.Gameplay.PowerupTypes powerupType in Constants.Gameplay.POWERUP_TYPES)
		{
			initialPowerupDataDictionary.Add(powerupType, new PowerupManager.PowerupData(powerupType));
		}
		
		//Upgrade levels and offsets
		upgradeLevelsDictionary.Add(Constants.Gameplay.UpgradeTypes.Hero, 40);
		// Fixed levels: hero 40, lightning 40, snowball 50 (only with demo bosses), cannon 20 and
		// first dragon 15. Damage lookups read index level minus one, so hero damage comes from
		// KnightDamageList[39].
		upgradeOffsetsDictionary.Add(Constants.Gameplay.UpgradeTypes.Hero, 0);
		
		initialPowerupDataDictionary[Constants.Gameplay.PowerupTypes.Lightning].Unlocked = true;
		upgradeLevelsDictionary.Add(Constants.Gameplay.UpgradeTypes.Lightning, 40);
		upgradeOffsetsDictionary.Add(Constants.Gameplay.UpgradeTypes.Lightning, 0);
		
		// Snowball is only offered when the session includes regular bosses, which matches it
		// being usable only against bosses.
		if (MainManager.Instance.DynamicBalanceData.DemoBosses > 0)
		{
			initialPowerupDataDictionary[Constants.Gameplay.PowerupTypes.Snowball].Unlocked = true;
			upgradeLevelsDictionary.Add(Constants.Gameplay.UpgradeTypes.Snowball, 50);
			upgradeOffsetsDictionary.Add(Constants.Gameplay.UpgradeTypes.Snowball, 0);
		}
		
		initialPowerupDataDictionary[Constants.Gameplay.PowerupTypes.Cannon].Unlocked = true;
		upgradeLevelsDictionary.Add(Constants.Gameplay.UpgradeTypes.Cannon, 20);
		upgradeOffsetsDictionary.Add(Constants.Gameplay.UpgradeTypes.Cannon, 0);
		
		// No Dragon2, Fire or Poison level is added, so the matching damage lookups start from 0
		// before equipment effects, and the spikes coroutine skips its damage step.
		upgradeLevelsDictionary.Add(Constants.Gameplay.UpgradeTypes.Dragon1, 15);
		upgradeOffsetsDictionary.Add(Constants.Gameplay.UpgradeTypes.Dragon1, 0);
		
		// A sword is built in place under the ID "SW_DEMO" and stored under the same key, because
		// the equip loop below looks up owned equipment by the equipped ID.
		OwnedEquipmentData initialEquipment = new OwnedEquipmentData(System.DateTime.Today, new EquipmentData("SW_DEMO", "05", Constants.Gameplay.EquipmentTypes.Swords, new SwordsComplexNameData(true), Constants.Gameplay.CurrencyTypes.Coins, 0, new Dictionary<Constants.Gameplay.EquipmentAffectedPropertyTypes, ScottGarland.BigInteger>()));
		ownedEquipmentDictionary.Add("SW_DEMO", initialEquipment);
		equippedEquipmentIDsDictionary.Add(Constants.Gameplay.EquipmentTypes.Swords, initialEquipment.Data.ID);
		// The ring comes from the shared rings table; MainManager.Instance.RingsDataDictionary
		// must contain "RN_1" or this indexer throws.
		ownedEquipmentDictionary.Add("RN_1", new OwnedEquipmentData(System.DateTime.Today, MainManager.Instance.RingsDataDictionary["RN_1"]));
		equippedEquipmentIDsDictionary.Add(Constants.Gameplay.EquipmentTypes.Rings, "RN_1");
		
		// The powerup manager keeps a reference to this object for callbacks (lightning, snowball,
		// cannon coroutines); its state events keep the cooldown buttons in sync.
		powerupManager = new PowerupManager(this, initialPowerupDataDictionary);
		powerupManager.OnPowerupStateChanged += HandlePowerupManagerOnPowerupStateChanged;
		powerupManager.OnReloadingChanged += HandlePowerupManagerOnReloadingChanged;
		
		//Choosing an environment
		environmentLevel = 1;
		// Fixed starting position: boss level 4, mega boss 10, world 1, monster level 2;
		// monstersLevel is also the 1-based index into MonstersHealthList.
		chapterLevel = 0;
		bossLevel = 4;
		megaBossLevel = 10;
		worldLevel = 1;
		monstersLevel = 2;
		// The effective mega boss level combines world and mega boss level; it drives the kingdom
		// health multipliers, the environment formula and the speech lookup.
		actualMegabossLevel = Constants.Gameplay.GetActualMegabossLevel(worldLevel, megaBossLevel);
		

		strongMonstersSpawnIntervalIndex = 0;
		// The strong-monster schedule starts at the first entry of both balance lists;
		// SpawnMonster moves through them cyclically.
		monstersLeftToSpawnBeforeStrongMonsterSpawn = MainManager.Instance.DynamicBalanceData.StrongMonstersSpawnIntervalsList[0];
		strongMonstersSpawnCountIndex = 0;
		strongMonstersLeftToSpawnDuringCurrentInterval = MainManager.Instance.DynamicBalanceData.StrongMonstersSpawnCountList[0];
		bossesKilledInCurrentEnvironment = 0;
		// A date a year back means the helper's expiry has already passed, both for the SetActive
		// check below and for the auto-tap button.
		autoTapHelperExpireDate = System.DateTime.UtcNow.Subtract(System.TimeSpan.FromDays(365));
		// The opening chapter title is a localized string; it is reused for every chapter banner
		// in this session.
		currentChapterName = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.ALongTimeAgo);
		rageModeTimeLeft = 0;
		rageModeIsActive = false;
		
		//Preparing random bosses order
		bossTypesOrderList = new List<int>();
		// Must run before any boss is initialised, because GetBossTypeByLevel reads this list.
		RandomizeBossTypesOrderList();

		//Initializing player
		player.Init();
		// Both the knight and its auto-attack helper report hits through the same handler; the
		// attackPerformedByKnight flag tells them apart there.
		player.OnAttack += HandlePlayerOnAttack;
		player.AutoAttackHelper.OnAttack += HandlePlayerOnAttack;
		player.OnWorldTranslate += HandlePlayerOnWorldTranslate;
		player.ChangeState(PlayerController.States.Run, null);
		// Equipment is applied after the level sync, once per equipped slot, using the
		// owned-equipment table.
		player.SyncLevel(upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero]);
		foreach (KeyValuePair<Constants.Gameplay.EquipmentTypes,string> kvp in equippedEquipmentIDsDictionary)
		{
			player.EquipNewItem(kvp.Key, ownedEquipmentDictionary[kvp.Value].Data);
		}
		// Evaluates to false here because the expiry date lies in the past, even though the
		// artefact level is 1.
		player.AutoAttackHelper.SetActive(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.AutoAttackHelperMultiplier] > 0 && System.DateTime.UtcNow < autoTapHelperExpireDate);
		
		//Initializing monsters and bosses
		monstersHealthKingdomMultiplier = 1;
		// Each multiplier is the per-kingdom coefficient raised to (actualMegabossLevel - 1); for
		// example, a level of 3 with a coefficient of 1.5 gives 1.5 × 1.5 = 2.25, and level 1
		// leaves it at 1.
		bossesHealthKingdomMultiplier = 1;
		megaBossesHealthKingdomMultiplier = 1;
		for (int i = 1; i < actualMegabossLevel; i++)
		{
			monstersHealthKingdomMultiplier *= MainManager.Instance.DynamicBalanceData.NextKingdomMonstersHealthCoefficient;
			bossesHealthKingdomMultiplier *= MainManager.Instance.DynamicBalanceData.NextKingdomBossesHealthCoefficient;
			megaBossesHealthKingdomMultiplier *= MainManager.Instance.DynamicBalanceData.NextKingdomMegaBossesHealthCoefficient;
		}
		// Boss health is base monster health × BossHealthMultiplier, then × kingdom multiplier ×
		// (1 + ((bossLevel - 1) mod MegaBossRushInterval) × BossHealthIncrementMultiplier). For
		// bossLevel 4, an interval of 10 and an increment of 0.1, the float factor is 1.3 before
		// the kingdom multiplier.
		ScottGarland.BigInteger bossHealth = Utils.MultiplyBigIntegerByFloat(MainManager.Instance.DynamicBalanceData.MonstersHealthList[monstersLevel - 1] * ((ScottGarland.BigInteger)MainManager.Instance.DynamicBalanceData.BossHealthMultiplier), bossesHealthKingdomMultiplier * (1 + (((bossLevel - 1) % MainManager.Instance.DynamicBalanceData.MegaBossRushInterval) * MainManager.Instance.DynamicBalanceData.BossHealthIncrementMultiplier)));
		// The boss starts hidden at full health (the same value is passed as current and initial)
		// and only appears through LaunchBoss.
		boss.InitBoss(GetBossTypeByLevel(bossLevel), bossHealth, false, bossHealth);
		boss.OnRushFinished += HandleBossOnRushFinished;
		boss.OnPoisonTick += HandleBossesOnPoisonTick;
		boss.Hide();
		// The mega boss reads MonstersHealthList[300] regardless of monstersLevel, so that list
		// needs at least 301 entries; it starts with one life.
		megaBoss.InitMegaBoss(megaBossLevel, 1, MainManager.Instance.DynamicBalanceData.MonstersHealthList[300] * ((ScottGarland.BigInteger)MainManager.Instance.DynamicBalanceData.MegaBossHealthMultiplier), false, MainManager.Instance.DynamicBalanceData.MonstersHealthList[300] * ((ScottGarland.BigInteger)MainManager.Instance.DynamicBalanceData.MegaBossHealthMultiplier));
		megaBoss.OnRushFinished += HandleMegaBossOnRushFinished;
		megaBoss.OnPoisonTick += HandleBossesOnPoisonTick;
		megaBoss.Hide();

		//Demo variables
		if (MainManager.Instance.DynamicBalanceData.DemoMode == 1)
		{
			// Mode 1 waits 3 seconds (counted per second) for an automatic attack; mode 2 attacks
			// almost continuously with a random 0-0.1 s interval counted per frame.
			heroAutoAttackInterval = 3.0f;
		}
		else if (MainManager.Instance.DynamicBalanceData.DemoMode == 2)
		{
			heroAutoAttackInterval = Random.Range(0.0f, 0.1f);
		}

		//Initializing additional gameplay variables
		singleLightningStrikesAreActive = false;
		// Must equal the knight's x set at the top of Start; trotting, poison placement and the
		// spikes sweep all measure from it.
		playerDefaultX = MainManager.Instance.GlobalCameraRect.xMin + (cannon.GetBounds().size.x * 2) + player.GetCollisionBounds().extents.x;
		activePotionsList = new List<Constants.Gameplay.PotionTypes>();
		// Unity's integer Random.Range excludes its upper bound, hence the + 1, so the maximum
		// interval can be drawn.
		monsterSpeakInterval = Random.Range(MainManager.Instance.DynamicBalanceData.MonsterSpeakIntervalMin, MainManager.Instance.DynamicBalanceData.MonsterSpeakIntervalMax + 1);
		monsterSpeakLastSpeechIndex = -1;
		endlessCrowdModeIsActive = false;
		randomPoisonDropsAfterTapsIsActive = false;
		
		// Read from the artefact level even at level 0; PlayerAttack only uses this counter when
		// the level is above zero.
		poisonSupportTapCounter = Constants.Gameplay.GetPoisonSupportTaps(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.PoisonSupport]);
		
		periodicArrowsToShoot = 0;
		// The first periodic arrow is owed after the countdown runs 3, 2, 1, 0 and then resets, so
		// one arrow per level arrives every four seconds.
		periodicArrowsInterval = 3.0f;
		
		superTapDamageAfterTapsIsActive = false;
		superTapDamageCounter = 0;
		
		endlessAttackFromPotionIsActive = false;
		monsterZCounter = -0.2f;
		bounceBackHitCounterFromArtefact = 0;
		bounceBackHitCounterFromPotion = 0;
		bounceBackFromPotionIsActive = false;
		tapsPerSecondSkippedFrames = 0;
		tapsPerLastSecond = 0;
		tapsPerSecondAverage = 0;
		tapsPerSecondDamageMultiplier = 1;
		// Starts from the level-1 ghost sword interval; Update refills it after each helper
		// attack.
		autoAttackHelperAttackInterval = Constants.Gameplay.GetGhostSwordAttackInterval(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.AutoAttackHelperMultiplier]);
		// A past date lets the first fast-tap hit effect appear at once; the arrow date set to now
		// does the same for the first bow shot.
		nextTapsPerSecondEffectsMinimumDateToCreate = System.DateTime.UtcNow.Subtract(System.TimeSpan.FromDays(365));
		nextArrowAvailableDate = System.DateTime.UtcNow;
		quitConfirmIsShown = false;
		dragonCriticalFireballCounter = 0;
		bossStunCounter = 0;
		
		tutorialMonstersCounter = 0;
		lightningTutorialIsShown = false;
		cannonTutorialIsShown = false;
		
		activeTutorial = null;

		//Set up objective data
		if (MainManager.Instance.DynamicBalanceData.DemoBosses > 0)
		{
			// With demo bosses, kills lead to a regular boss first; without them, they lead
			// straight to the mega boss. In both cases the target is DemoMonsters kills.
			activeObjective = new ObjectiveData(ObjectiveData.Types.KillMonstersToMakeBossAppear, 0, MainManager.Instance.DynamicBalanceData.DemoMonsters, 0);
		}
		else
		{
			activeObjective = new ObjectiveData(ObjectiveData.Types.KillMonstersToMakeMegaBossAppear, 0, MainManager.Instance.DynamicBalanceData.DemoMonsters, 0);
		}

		//Initializing pool
		miniPool.Init(this);

		//Initializing powerup manager and creating its UI
		powerupManager.PostInit(1 + Constants.Gameplay.GetRapidSlashBonusMultiplier(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.DoubleRapidSlash]), 1 + Constants.Gameplay.GetCannonCooldownBonusMultiplier(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.DoubleCannonCooldown]), 1 + Constants.Gameplay.GetFreezeBonusMultiplier(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.DoubleFreeze]));
		
		//Initializing backgrounds
		background1.Init();
		// The backgrounds are initialised after the pool and powerup manager; the rage layer also
		// gets its starting on/off state.
		background2.Init();
		background3.Init();
		backgroundRage.Init();
		backgroundRage.RagePostInit(rageModeIsActive);
		
		//Initializing remaining gameplay objects
		cannon.Init();
		// Each helper is placed relative to the knight's default x and height, and its shots are
		// routed to HandleDragonHelperOnShoot.
		foreach (DragonHelperController d in dragonHelpersList)
		{
			d.Init(playerDefaultX, player.transform.localPosition.y, true);
			d.OnShoot += HandleDragonHelperOnShoot;
		}
		// The cannon sprite is enabled only when its powerup is unlocked, which is the case in
		// this session.
		cannon.SetEnabled(powerupManager.GetIfPowerupIsUnlocked(Constants.Gameplay.PowerupTypes.Cannon));
		lightningTutorial.Hide();
		cannonTutorial.Hide();
		
		//Initializing GUI
		Dictionary<Constants.Gameplay.StatTypes, ScottGarland.BigInteger> statsLevelsDictionary = new Dictionary<Constants.Gameplay.StatTypes, ScottGarland.BigInteger>();
		foreach (Constants.Gameplay.StatTypes st in Constants.Gameplay.STAT_TYPES)
		{
			statsLevelsDictionary.Add(st, 0);
		}
		gui.Init(this, horseCave, statsLevelsDictionary, statsLevelsDictionary, true);
		gui.ChangeGameplayBarType(Constants.UI.GameplayBarTypes.Gameplay, true);
		gui.TopBar.SetCooldownsRefillButtonActive(false, false, true);
		gui.TopBar.SetActivePotionScrollActive(false, activePotionsList, potionTimeoutsDictionary, true);
		gui.TopBar.SetTapsPerSecond(Mathf.FloorToInt(tapsPerSecondAverage), tapsPerSecondDamageMultiplier);
		gui.TopBar.SetShortMegaRewardBoostMode(false, false, 1, System.DateTime.UtcNow);
		gui.TopBar.SetRageMode(false, false, rageModeIsActive, rageModeTimeLeft);
		gui.UpgradesBar.SetUpgradeItemsEnabledAndReposition(upgradeLevelsDictionary);
		gui.UpgradesBar.SetMultiplierActive(false);
		gui.GameplayBar.SetCannonToBossDamageMultiplier(1 + Constants.Gameplay.GetCannonBossDamageBonusMultiplier(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.CannonDealsMoreDamageToBoss]));
		gui.GameplayBar.SetAutoTapButtonData(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.AutoAttackHelperMultiplier], autoTapHelperExpireDate, false);
		// Mode 1 shows buttons for the unlocked powerups; mode 2 shows none, and taps are also
		// left unwired in mode 2, so its attacks come only from the per-frame timer.
		if (MainManager.Instance.DynamicBalanceData.DemoMode == 1)
		{
			gui.GameplayBar.InitPowerupButtons(powerupManager.GetUnlockedPowerupsList(), 1);
		}
		else if (MainManager.Instance.DynamicBalanceData.DemoMode == 2)
		{
			gui.GameplayBar.InitPowerupButtons(new List<Constants.Gameplay.PowerupTypes>(), 1);
		}
		// No upcoming powerup is shown at startup.
		Constants.Gameplay.PowerupTypes? nextPowerupType = null;
		int nextPowerupBossesDefeated = 0;
		gui.GameplayBar.SetNextPowerupData(nextPowerupType, nextPowerupBossesDefeated, true);
		if (MainManager.Instance.DynamicBalanceData.DemoMode == 1)
		{
			gui.OnAttackColliderDown += HandleGUIOnAttackColliderDown;
		}
		// The button handlers below are attached to whatever buttons InitPowerupButtons created,
		// so in mode 2 the loop may attach none.
		gui.TopBar.ActivePotionsButton.OnDown += HandleGUIActivePotionsButtonOnClick;
		foreach (KeyValuePair<Constants.Gameplay.PowerupTypes, CooldownButton> kvp in gui.GameplayBar.PowerupButtonsDictionary)
		{
			kvp.Value.OnMainButtonDown += HandleGUIGameplayBarOnPowerupButtonDown;
			kvp.Value.OnMainButtonRelease += HandleGUIGameplayBarOnPowerupButtonRelease;
			kvp.Value.OnLockedButtonDown += HandleGUIGameplayBarOnLockedPowerupButtonDown;
		}
		gui.TopGUIOverlay.MessageWindow.OnClose += HandleTheTopGUIOverlayMessageWindowOnClose;
		// Closing the potions list only dismisses the overlay's active entry.
		gui.TopGUIOverlay.ActivePotionsListWindow.OnClose += gui.TopGUIOverlay.RemoveActiveParams;
		gui.TopGUIOverlay.MiniMessageWindow.OnClose += HandleTheTopGUIOverlayMiniMessageWindowOnClose;
		gui.TopGUIOverlay.OnFadeTapped += HandleTheTopGUIOverlayOnFadeTapped;
		
		//Start
		StartCoroutine(PostStartCoroutine(potionTimeoutsCopy));
	}

	/// <summary>
	/// Unity runs a coroutine immediately up to its first yield, so all of this happens as the last
	/// step of Start; the final yield just ends it.
	/// </summary>
	private IEnumerator PostStartCoroutine(Dictionary<Constants.Gameplay.PotionTypes, int> potionTimeoutsCopy)
	{
		// Shows the gameplay section and clears the stack, so no other GUI section stays on top.
		ChangeGUISection(null, true, Constants.UI.GameplayBarTypes.Gameplay);
		gui.MapSection.CleanUpIntro();
		UpdateRageMode();
		ReapplyPotionsFromStartup(potionTimeoutsCopy);
		// Start only creates the two kill-monsters objectives, so one of those two cases runs
		// here: boss track with environment change mode 1, mega boss track with mode 2.
		switch (activeObjective.Type)
		{
			case ObjectiveData.Types.KillMonstersToMakeBossAppear:
				gui.TopBar.ShowChapterNameInYourFace(environmentLevel, currentChapterName, false);
				LaunchMonsters(null, 1, true);
				break;
			case ObjectiveData.Types.KillBoss:
				LaunchBoss(true, true);
				break;
			case ObjectiveData.Types.KillMonstersToMakeMegaBossAppear:
				gui.TopBar.ShowChapterNameInYourFace(0, currentChapterName, false);
				LaunchMonsters(null, 2, true);
				break;
			case ObjectiveData.Types.KillMegaBoss:
				LaunchMegaBoss(true, true);
				break;
		}
		// The repeating loops start only after the first objective and its monsters are set up.
		StartCoroutine(EverySecondCoroutine());
		StartCoroutine(InfrequentUpdate());
		yield return null;
	}

	/// <summary>
	/// Per-frame driver; everything except the Escape check is skipped while the GUI locks
	/// gameplay.
	/// </summary>
	private void Update()
	{
		if (!gui.GUILocksGameplay)
		{
			//Custom updating
			player.CustomUpdate(rageModeIsActive);
			// Walks the chain from the nearest to the farthest monster through the right-hand
			// links.
			for (MonsterController mc = activeMonsterNearestToPlayer; mc != null; mc = mc.ActiveMonsterToTheRight)
			{
				mc.CustomUpdate();
			}
			// Only the boss of the current objective is updated; the other stays idle.
			switch (activeObjective.Type)
			{
				case ObjectiveData.Types.KillBoss:
					boss.CustomUpdate();
					break;
				case ObjectiveData.Types.KillMegaBoss:
					megaBoss.CustomUpdate();
					break;
			}
			
			//Player trot animation
			if (activeObjective.Type == ObjectiveData.Types.KillBoss && boss.State == Constants.Enemy.BossStates.RushingNow && boss.IsStillAlive && boss.transform.localPosition.x - (boss.GetCollider().size.x * 0.5f) - player.GetCollisionBounds().extents.x > playerDefaultX)
			{
				// While the boss rushes and its left edge is still beyond the knight's front, the
				// knight trots toward a point 0.7 units short of the boss's collider edge, staying
				// between playerDefaultX and the right edge of the screen.
				player.LerpLocalPositionTo(boss.transform.localPosition.x - player.GetCollisionBounds().extents.x - boss.GetCollider().size.x * 0.5f - 0.7f, playerDefaultX, MainManager.Instance.GlobalCameraRect.xMax - player.GetVisualBounds().extents.x, boss.IsStillAlive, playerDefaultX);
			}
			else
			{
				// In every other case the knight is eased back to its default x.
				player.LerpLocalPositionTo(playerDefaultX, playerDefaultX, MainManager.Instance.GlobalCameraRect.xMax - player.GetVisualBounds().extents.x, false, playerDefaultX);
			}
			
			//Background rage animation
			if (rageModeIsActive)
			{
				// The rage layer scrolls at a constant 64 per frame, unlike the other layers,
				// which follow the knight's speed.
				backgroundRage.PlayerTranslate(64f);
			}
			
			//Update powerup manager
			powerupManager.CustomUpdate();
			
			//Projectiles
			foreach (ProjectileController p in allProjectilesList)
			{
				// Projectiles destroyed during this loop are only queued through
				// HandleProjectileOnDestroy, so the list is not changed while it is being
				// iterated.
				p.CustomUpdate();
			}
			
			// Autoattack
			if (player.State == PlayerController.States.Run && MainManager.Instance.DynamicBalanceData.DemoMode == 2)
			{
				// Mode 2 counts the auto-attack interval in frame time, unlike mode 1's per-second
				// count in EverySecondCoroutine.
				heroAutoAttackInterval -= Time.smoothDeltaTime;
				if (heroAutoAttackInterval <= 0)
				{
					PlayerAttack(false, true);
				}
			}
			
			//Fast tap
			if (MainManager.Instance.DynamicBalanceData.FastTapEnabled)
			{
				// Every 10 frames the average becomes the mean of the recent tap count and the old
				// average, and the recent count decays by 10/60. For example, 12 recent taps and
				// an average of 8 give a new average of 10 and a recent count of 10.
				tapsPerSecondSkippedFrames++;
				if (tapsPerSecondSkippedFrames >= 10)
				{
					tapsPerSecondAverage = (tapsPerLastSecond + tapsPerSecondAverage) * 0.5f;
					tapsPerLastSecond *= 1 - ((float)tapsPerSecondSkippedFrames / 60);
					tapsPerSecondSkippedFrames = 0;
					int visibleTapsPerSecond = Mathf.FloorToInt(tapsPerSecondAverage);
					// The floored average picks the multiplier: below TapsFor2xDamage it is 1,
					// below TapsFor3xDamage it is 2, otherwise 3.
					if (visibleTapsPerSecond < MainManager.Instance.DynamicBalanceData.TapsFor2xDamage)
					{
						tapsPerSecondDamageMultiplier = 1;
					}
					else if (visibleTapsPerSecond < MainManager.Instance.DynamicBalanceData.TapsFor3xDamage)
					{
						tapsPerSecondDamageMultiplier = 2;
					}
					else
					{
						tapsPerSecondDamageMultiplier = 3;
					}
					gui.TopBar.SetTapsPerSecond(visibleTapsPerSecond, tapsPerSecondDamageMultiplier);
				}
			}
			
			//Auto attack helper
			if (player.AutoAttackHelper.IsActive)
			{
				// Counts down the ghost sword interval in frame time while the helper is active.
				autoAttackHelperAttackInterval -= Time.smoothDeltaTime;

				//Takes a look if this monster has run away (because it doesn't call OnDied when it runs away) and launches the next hit
				if (autoAttackHelperAttackInterval <= 0)
				{
					// Moves the helper's target to the right past every monster whose distance is
					// more than half its collider width behind the helper.
					while (player.AutoAttackHelper.NearestMonster != null)
					{
						if (player.AutoAttackHelper.GetDistanceToMonster(player.AutoAttackHelper.NearestMonster) < -(player.AutoAttackHelper.NearestMonster.GetCollider().size.x * 0.5f))
						{
							player.AutoAttackHelper.NearestMonster = player.AutoAttackHelper.NearestMonster.ActiveMonsterToTheRight;
						}
						else
						{
							break;
						}
					}
					// While Rapid Slash, the endless-attack potion or rage with Adrenaline is
					// active, the interval is capped at 0.05 s; otherwise it returns to the
					// artefact value.
					if (powerupManager.GetIfPowerupIsInUse(Constants.Gameplay.PowerupTypes.RapidSlash) || endlessAttackFromPotionIsActive || (rageModeIsActive && artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.RageModeAdrenaline] > 0))
					{
						autoAttackHelperAttackInterval = Mathf.Min(Constants.Gameplay.GetGhostSwordAttackInterval(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.AutoAttackHelperMultiplier]), 0.05f);
					}
					else
					{
						autoAttackHelperAttackInterval = Constants.Gameplay.GetGhostSwordAttackInterval(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.AutoAttackHelperMultiplier]);
					}
					player.AutoAttackHelper.Attack(player, boss, megaBoss, false);
				}
			}
		}
		
		//Quit button
		if (Input.GetKeyDown(KeyCode.Escape) && !quitConfirmIsShown)
		{
			// The flag is cleared only when the quit window closes, in
			// HandleTheTopGUIOverlayMiniMessageWindowOnClose.
			quitConfirmIsShown = true;
			gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsWindow(gui.TopGUIOverlay.MiniMessageWindow, () => {
				gui.TopGUIOverlay.MiniMessageWindow.SetData(UIMiniMessageWindow.Types.Quit, MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.SureQuit), MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.Quit), MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.PlayOn));
			}, null, true));
		}
	}
	
	/// <summary>
	/// Restores potions from a type-to-seconds map by applying each remaining time as an override,
	/// then shows the potion scroll only if at least one was applied.
	/// </summary>
	private void ReapplyPotionsFromStartup(Dictionary<Constants.Gameplay.PotionTypes, int> potionTimeoutsCopy)
	{
		bool updateActivePotionsScroll = false;
		foreach (KeyValuePair<Constants.Gameplay.PotionTypes, int> kvp in potionTimeoutsCopy)
		{
			// Timeouts of zero or less are treated as already expired and skipped.
			if (kvp.Value <= 0) continue;
			// Passing the remaining seconds as overrideTimeout keeps ApplyPotion from resetting
			// the full potion duration.
			ApplyPotion(MainManager.Instance.PotionsDataDictionary[kvp.Key], false, false, kvp.Value);
			updateActivePotionsScroll = true;
		}
		
		gui.TopBar.SetActivePotionScrollActive(updateActivePotionsScroll, activePotionsList, potionTimeoutsDictionary, true);
		if (updateActivePotionsScroll)
		{
			gui.TopBar.UpdateActivePotionScroll(activePotionsList, potionTimeoutsDictionary);
		}
	}
	
	/// <summary>
	/// Runs every 0.05 s, or 20 times a second, for work that does not need to run every frame,
	/// including the deferred projectile cleanup and the held-attack mechanics.
	/// </summary>
	private IEnumerator InfrequentUpdate()
	{
		while (true)
		{
			// Infrequent custom updating
			if (!gui.GUILocksGameplay)
			{
				for (MonsterController mc = activeMonsterNearestToPlayer; mc != null; mc = mc.ActiveMonsterToTheRight)
				{
					mc.InfrequentUpdate();
				}
				switch (activeObjective.Type)
				{
					case ObjectiveData.Types.KillBoss:
						boss.InfrequentUpdate();
						break;
					case ObjectiveData.Types.KillMegaBoss:
						megaBoss.InfrequentUpdate();
						break;
				}
				// True when monsters exist or the current objective's boss is rushing and alive;
				// the dragon helpers receive this flag.
				bool gameplayHasActiveEnemies = (monstersList.Count > 0 || (activeObjective.Type == ObjectiveData.Types.KillBoss && boss.State == Constants.Enemy.BossStates.RushingNow && boss.IsStillAlive) || (activeObjective.Type == ObjectiveData.Types.KillMegaBoss && megaBoss.State == Constants.Enemy.BossStates.RushingNow && megaBoss.IsStillAlive));
				foreach (DragonHelperController d in dragonHelpersList)
				{
					d.InfrequentUpdate(gameplayHasActiveEnemies);
				}
				foreach (ProjectileController p in allProjectilesList)
				{
					p.InfrequentUpdate();
				}
				// Projectiles queued during both update passes are removed here and returned to
				// the pool; cannonballs are also taken out of the cannon subset so the 20-ball cap
				// stays accurate.
				foreach (ProjectileController p in projectilesToDestroyList)
				{
					allProjectilesList.Remove(p);
					if (p.Type == Constants.OtherObjects.ProjectileTypes.Cannonball)
					{
						cannonProjectilesOnlyList.Remove(p);
					}
					miniPool.ReturnProjectileToPool(p);
				}
				// Cleared after the loop, so each queued projectile is processed once.
				projectilesToDestroyList.Clear();
				powerupManager.InfrequentUpdate();
				cannon.InfrequentUpdate(player.State);
				
				// Infrequent mechanics
				if (powerupManager.GetIfPowerupIsInUse(Constants.Gameplay.PowerupTypes.RapidSlash) || endlessAttackFromPotionIsActive || (rageModeIsActive && artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.RageModeAdrenaline] > 0))
				{
					// Each tick makes a player-counted attack without the critical sound, so held
					// modes give 20 attacks a second and still advance the tap-based potion and
					// poison counters.
					PlayerAttack(true, false);
				}
				if (periodicArrowsToShoot > 0)
				{
					// Arrows owed by the periodic artefact go out one per tick; they bypass the
					// bow cooldown.
					periodicArrowsToShoot--;
					ShootArrow(false);
				}
			}
			yield return new WaitForSeconds(0.05f);
		}
	}
	#region Handles & Coroutines
	/// <summary>
	/// Scrolls each background layer and moves every monster in the chain by the knight's current x
	/// speed whenever the knight reports that the world has moved.
	/// </summary>
	private void HandlePlayerOnWorldTranslate()
	{
		//Moving all background elements
		background1.PlayerTranslate(player.Speed.x);
		background2.PlayerTranslate(player.Speed.x);
		background3.PlayerTranslate(player.Speed.x);
		
		//Moving all monsters
		for (MonsterController mc = activeMonsterNearestToPlayer; mc != null; mc = mc.ActiveMonsterToTheRight)
		{
			mc.PlayerTranslate(player.Speed.x);
		}
	}
	
	/// <summary>
	/// Spawns monsters in rows, forever: it waits while the GUI locks gameplay, decides a row size,
	/// spawns each monster once the last one has moved far enough left, and then pauses unless
	/// crowd or rage mode is on. LaunchBoss and LaunchMegaBoss stop it; LaunchMonsters restarts it.
	/// </summary>
	private IEnumerator SpawnMonsterCoroutine()
	{
		while (true)
		{
			while (gui.GUILocksGameplay)
			{
				yield return new WaitForSeconds(0.05f);
			}
			
			// Row size is drawn from MonsterSpawnRowMin to MonsterSpawnRowMax inclusive and
			// multiplied by 4 while fewer than 5 monsters are alive; with a range of 2-3 and four
			// monsters alive, 8 to 12 spawn.
			int monstersToSpawn = Random.Range(MainManager.Instance.DynamicBalanceData.MonsterSpawnRowMin, MainManager.Instance.DynamicBalanceData.MonsterSpawnRowMax + 1);
			if (monstersList.Count < 5)
			{
				monstersToSpawn *= 4;
			}
			while (monstersToSpawn > 0)
			{
				// Waits until the farthest monster lies left of XBorderNear by the spawn spacing,
				// using the shorter spacing during the crowd potion or rage mode, so new monsters
				// never overlap the last one.
				while (activeMonsterFarthestFromPlayer != null && activeMonsterFarthestFromPlayer.transform.position.x > (Constants.Gameplay.XBorderNear - (endlessCrowdModeIsActive || rageModeIsActive ? MainManager.Instance.DynamicBalanceData.MonstersSpawnFillXFrequent : MainManager.Instance.DynamicBalanceData.MonstersSpawnFillX)))
				{
					yield return new WaitForSeconds(0.05f);
				}
				
				SpawnMonster(Constants.Gameplay.XBorderNear);
				monstersToSpawn--;
			}
			
			// Converts the frame count to seconds at 60 frames per second.
			float timeTillNextSpawn = ((float)MainManager.Instance.DynamicBalanceData.FramesBetweenMonsterSpawn / 60);
			// In crowd or rage mode there is no pause between rows; the spacing wait above is then
			// the only throttle.
			if (!endlessCrowdModeIsActive && !rageModeIsActive)
			{
				yield return new WaitForSeconds(timeTillNextSpawn);
			}
		}
	}
	
	/// <summary>
	/// Spawns one monster at the given x: the strong-monster counters decide its type, the
	/// objective decides its environment, the pool supplies the instance, and the instance is
	/// appended to the tail of the chain.
	/// </summary>
	private void SpawnMonster(float xPosition)
	{
		//Defining monster type
		Constants.Enemy.MonsterTypes monsterType = Constants.Enemy.MonsterTypes.Normal;
		int strongMonsterHealthMultiplier = MainManager.Instance.DynamicBalanceData.StrongMonstersHealthMultiplier;
		
		//Spawning a strong monster
		if (monstersLeftToSpawnBeforeStrongMonsterSpawn > 0)
		{
			// The normal-monster countdown stops at 0; once it is there, each spawn is strong
			// until the strong count runs out. With an interval entry of 5 and a count entry of 2,
			// the pattern is 4 normal, then 2 strong, then repeat.
			monstersLeftToSpawnBeforeStrongMonsterSpawn--;
		}
		if (monstersLeftToSpawnBeforeStrongMonsterSpawn <= 0)
		{
			monsterType = Constants.Enemy.MonsterTypes.Strong;
			if (strongMonstersLeftToSpawnDuringCurrentInterval > 0)
			{
				strongMonstersLeftToSpawnDuringCurrentInterval--;
			}
			// When the strong count runs out, both lists advance one entry (wrapping to 0) and
			// refill the two counters; a count entry of 0 or 1 gives one strong monster.
			if (strongMonstersLeftToSpawnDuringCurrentInterval <= 0)
			{
				//Choosing new intervals
				strongMonstersSpawnIntervalIndex++;
				if (strongMonstersSpawnIntervalIndex >= MainManager.Instance.DynamicBalanceData.StrongMonstersSpawnIntervalsList.Count || strongMonstersSpawnIntervalIndex < 0)
				{
					strongMonstersSpawnIntervalIndex = 0;
				}
				monstersLeftToSpawnBeforeStrongMonsterSpawn = MainManager.Instance.DynamicBalanceData.StrongMonstersSpawnIntervalsList[strongMonstersSpawnIntervalIndex];
				
				//Choosing number of strong monsters that should spawn during that interval
				strongMonstersSpawnCountIndex++;
				if (strongMonstersSpawnCountIndex >= MainManager.Instance.DynamicBalanceData.StrongMonstersSpawnCountList.Count || strongMonstersSpawnCountIndex < 0)
				{
					strongMonstersSpawnCountIndex = 0;
				}
				strongMonstersLeftToSpawnDuringCurrentInterval = MainManager.Instance.DynamicBalanceData.StrongMonstersSpawnCountList[strongMonstersSpawnCountIndex];
			}
		}
		
		//Defining environment type
		int environmentType = 0;
		// The environment is only set on the boss track; during mega boss objectives it stays 0.
		// With actualMegabossLevel ≤ 1, environments cycle 1 to 5; otherwise ((env + 4) mod 6) + 1
		// maps level 1 to 6 and level 2 to 1.
		if (activeObjective.Type == ObjectiveData.Types.KillBoss || activeObjective.Type == ObjectiveData.Types.KillMonstersToMakeBossAppear)
		{
			if (actualMegabossLevel <= 1)
			{
				environmentType = (environmentLevel - 1) % 5 + 1;
			}
			else
			{
				environmentType = ((environmentLevel + 6 - 1) - 1) % 6 + 1;
			}
		}
		
		//Creating the monster
		MonsterController monster = miniPool.GetMonsterFromPool();
		// Parented under this manager so that monster positions share its coordinate space.
		monster.transform.parent = transform;
		// Passes whether the spawn-damaged potion is active, along with the strong multiplier,
		// monster level and kingdom multiplier, so health is set up inside Init.
		monster.Init(xPosition, monsterZCounter, player, monsterType, monstersLevel, environmentType, potionTimeoutsDictionary.ContainsKey(Constants.Gameplay.PotionTypes.EnemiesSpawnDamagedFor5Minutes), strongMonsterHealthMultiplier, monstersHealthKingdomMultiplier, bossLevel, 0);
		// These subscriptions are undone in DestroyMonster, so a pooled monster that is reused
		// does not collect duplicate handlers.
		monster.OnPoisonTick += HandleMonsterOnPoisonTick;
		monster.OnMonsterDied += HandleMonsterOnDied;
		monstersList.Add(monster);
		// The first monster alive becomes both the chain head and the knight's target.
		if (activeMonsterNearestToPlayer == null)
		{
			activeMonsterNearestToPlayer = monster;
			player.NearestMonster = activeMonsterNearestToPlayer;
		}
		// Appends at the tail: the old farthest monster links right to the new one, and the new
		// one links back.
		if (activeMonsterFarthestFromPlayer != null)
		{
			activeMonsterFarthestFromPlayer.ActiveMonsterToTheRight = monster;
			monster.ActiveMonsterToTheLeft = activeMonsterFarthestFromPlayer;
			monster.ActiveMonsterToTheRight = null;
		}
		else
		{
			monster.ActiveMonsterToTheLeft = null;
			monster.ActiveMonsterToTheRight = null;
		}
		activeMonsterFarthestFromPlayer = monster;
		// Gives an active helper a target when it has none.
		if (player.AutoAttackHelper.IsActive && player.AutoAttackHelper.NearestMonster == null)
		{
			player.AutoAttackHelper.NearestMonster = monster;
		}
		// After roughly 40 spawns the depth wraps back to -0.2.
		monsterZCounter += 0.01f;
		if (monsterZCounter > 0.2f)
		{
			monsterZCounter = -0.2f;
		}
	}
	
	/// <summary>
	/// Runs once a second. While gameplay is unlocked it handles the mode-1 auto-attack, potion
	/// timeouts, single lightning, freeze damage, periodic arrows, monster speech, the cannonball
	/// cap and rage time. The auto-tap expiry and pool upkeep run even while locked.
	/// </summary>
	private IEnumerator EverySecondCoroutine()
	{
		// Expired potions are collected here and removed after the loop, because activePotionsList
		// cannot be changed while foreach is iterating it.
		List<Constants.Gameplay.PotionTypes> potionTypesToRemove = new List<Constants.Gameplay.PotionTypes>();
		while (true)
		{
			if (!gui.GUILocksGameplay)
			{
				//Player autoattack if weapon type is bow
				if (player.State == PlayerController.States.Run && MainManager.Instance.DynamicBalanceData.DemoMode == 1)
				{
					// With an interval of 3, a mode-1 auto-attack fires after three seconds
					// without a knight attack, since HandlePlayerOnAttack resets the count.
					heroAutoAttackInterval--;
					if (heroAutoAttackInterval <= 0)
					{
						PlayerAttack(false, true);
					}
				}
				
				if (potionTimeoutsDictionary.Count > 0)
				{
					foreach (Constants.Gameplay.PotionTypes p in activePotionsList)
					{
						// Only potions in activePotionsList are counted down; reaching 0 or less
						// marks one for removal.
						potionTimeoutsDictionary[p]--;
						if (potionTimeoutsDictionary[p] > 0) continue;
						//Time's up!
						potionTypesToRemove.Add(p);
					}
					
					if (potionTypesToRemove.Count > 0)
					{
						foreach (Constants.Gameplay.PotionTypes p in potionTypesToRemove)
						{
							// Each case undoes what ApplyPotion switched on for that potion; the
							// cases that break without any action had no lasting effect to undo.
							switch (p)
							{
								case Constants.Gameplay.PotionTypes.EnemiesSpawnDamagedFor5Minutes:
									break;
								case Constants.Gameplay.PotionTypes.SpearDeals4xDamageFor3Minutes:
									player.SuperSpearPotionApplied = false;
									break;
								case Constants.Gameplay.PotionTypes.CooldownsAre2XFasterFor3Minutes:
									powerupManager.AllPowerupsOneThirdCooldownsTempBooster = false;
									break;
								case Constants.Gameplay.PotionTypes.SpearIsEquippedFor5Minutes:
									powerupManager.SetPowerupBlocked(Constants.Gameplay.PowerupTypes.Spear, false);
									SetSpearMode(false);
									break;
								case Constants.Gameplay.PotionTypes.CooldownsReloadImmediately:
									break;
								case Constants.Gameplay.PotionTypes.SingleLightningStrikesFor3Minutes:
									powerupManager.SetPowerupBlocked(Constants.Gameplay.PowerupTypes.Lightning, false);
									singleLightningStrikesAreActive = false;
									break;
								case Constants.Gameplay.PotionTypes.AllDamage10XFor1Minute:
									player.Damage10XPotionApplied = false;
									break;
								case Constants.Gameplay.PotionTypes.CriticalChance50For30Sec:
									player.Critical50PotionApplied = false;
									break;
								
								case Constants.Gameplay.PotionTypes.FirePotion:
									endlessCrowdModeIsActive = false;
									break;
								case Constants.Gameplay.PotionTypes.RandomPoisonDropsAfterTapsFor3Minutes:
									randomPoisonDropsAfterTapsIsActive = false;
									break;
								case Constants.Gameplay.PotionTypes.SuperTapDamageAfterTapsFor1Minute:
									superTapDamageAfterTapsIsActive = false;
									break;
								case Constants.Gameplay.PotionTypes.EndlessAttackFor1Minute:
									endlessAttackFromPotionIsActive = false;
									// Rapid Slash stays blocked if rage with Adrenaline still
									// applies; this is the same expression UpdateRageMode and
									// ApplyPotion use.
									powerupManager.SetPowerupBlocked(Constants.Gameplay.PowerupTypes.RapidSlash, (endlessAttackFromPotionIsActive || (rageModeIsActive && artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.RageModeAdrenaline] > 0)));
									break;
								case Constants.Gameplay.PotionTypes.BounceBackBossFor1Minute:
									bounceBackFromPotionIsActive = false;
									break;
								case Constants.Gameplay.PotionTypes.DragonHelperUpgrade:
									// Relies on index 0 of the helpers list being a
									// PurpleDragonHelperController; any other type there makes
									// this cast throw.
									PurpleDragonHelperController pdhc = (PurpleDragonHelperController)dragonHelpersList[0]; //We know for sure that DragonHelper1 will be always up to this moment
									pdhc.SetFuryMode(false);
									break;
								case Constants.Gameplay.PotionTypes.SkullForBoss1:
								case Constants.Gameplay.PotionTypes.SkullForBoss2:
								case Constants.Gameplay.PotionTypes.SkullForBoss3:
									break;
							}
							// Removed from both collections, so the timeout keys and
							// activePotionsList stay matched.
							potionTimeoutsDictionary.Remove(p);
							activePotionsList.Remove(p);
						}
						potionTypesToRemove.Clear();
					}
					// The scroll is refreshed every second while any timeout exists, and hidden
					// once the active list is empty.
					gui.TopBar.UpdateActivePotionScroll(activePotionsList, potionTimeoutsDictionary);
					if (activePotionsList.Count <= 0)
					{
						gui.TopBar.SetActivePotionScrollActive(false, activePotionsList, potionTimeoutsDictionary, false);
					}
				}
				
				//Lightning
				if (singleLightningStrikesAreActive)
				{
					// The single-strike potion picks one random on-screen monster (or the boss
					// when there are none) each second.
					List<IHittable> hittables = GetLightningTargets(false);
					if (hittables.Count > 0)
					{
						StartCoroutine(LightningCoroutine(false, hittables));
					}
				}
				
				//Freeze
				if (artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.FreezeDealsDamage] > 0)
				{
					// With the FreezeDealsDamage artefact, a frozen, rushing, living boss takes
					// hero damage × ArtefactFreezeDealsDamageMultiplier every second.
					if (activeObjective.Type == ObjectiveData.Types.KillBoss && boss.State == Constants.Enemy.BossStates.RushingNow && boss.IsStillAlive && boss.Frozen)
					{
						ScottGarland.BigInteger freezeDamage = GetActualPlayerDamage(Constants.Gameplay.EquipmentAffectedPropertyTypes.HeroDamage);
						freezeDamage *= (ScottGarland.BigInteger)MainManager.Instance.DynamicBalanceData.ArtefactFreezeDealsDamageMultiplier;
						HitEnemy(boss.gameObject, freezeDamage, Constants.Gameplay.DamageTypes.Freeze, false);
					}
					else if (activeObjective.Type == ObjectiveData.Types.KillMegaBoss && megaBoss.State == Constants.Enemy.BossStates.RushingNow && megaBoss.IsStillAlive && megaBoss.Frozen)
					{
						ScottGarland.BigInteger freezeDamage = GetActualPlayerDamage(Constants.Gameplay.EquipmentAffectedPropertyTypes.HeroDamage);
						freezeDamage *= (ScottGarland.BigInteger)MainManager.Instance.DynamicBalanceData.ArtefactFreezeDealsDamageMultiplier;
						HitEnemy(megaBoss.gameObject, freezeDamage, Constants.Gameplay.DamageTypes.Freeze, false);
					}
				}

				//Periodic arrow
				if (artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.PeriodicArrow] > 0)
				{
					// The countdown runs 3, 2, 1, 0, and on the following second it resets and
					// adds the artefact level to the arrows owed, so a level-1 artefact owes one
					// arrow every four seconds.
					if (periodicArrowsInterval > 0)
					{
						periodicArrowsInterval--;
					}
					else
					{
						periodicArrowsInterval = 3.0f;
						periodicArrowsToShoot += artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.PeriodicArrow];
					}
				}

				//Monster speak
				monsterSpeakInterval--;
				// When the interval runs out, a new random interval is drawn and one random
				// monster whose x is below 0.66 × the camera's right edge speaks; if none
				// qualifies, nobody speaks.
				if (monsterSpeakInterval <= 0)
				{
					monsterSpeakInterval = Random.Range(MainManager.Instance.DynamicBalanceData.MonsterSpeakIntervalMin, MainManager.Instance.DynamicBalanceData.MonsterSpeakIntervalMax + 1);
					List<MonsterController> monsterControllersSpeakList = new List<MonsterController>();
					for (MonsterController mc = activeMonsterNearestToPlayer; mc != null && mc.transform.position.x < (MainManager.Instance.GlobalCameraRect.xMax * 0.66f); mc = mc.ActiveMonsterToTheRight)
					{
						monsterControllersSpeakList.Add(mc);
					}
					if (monsterControllersSpeakList.Count > 0)
					{
						// The last speech index goes in and is replaced through the out parameter,
						// so successive lookups can see what was said before.
						monsterControllersSpeakList[Random.Range(0, monsterControllersSpeakList.Count)].Speak(MainManager.Instance.GlobalLocalization.GetMonsterSpeechComplexEntry(actualMegabossLevel, monsterSpeakLastSpeechIndex, out monsterSpeakLastSpeechIndex));
					}
				}
				
				//Perfomance shortening just in case
				if (cannonProjectilesOnlyList.Count > 20)
				{
					// With more than 20 cannonballs alive, the oldest is queued for destruction
					// and the second oldest gains +1 to its damage multiplier; the queue is
					// cleared in InfrequentUpdate, so at most one is trimmed per second.
					ProjectileController cannonball1 = cannonProjectilesOnlyList[0];
					ProjectileController cannonball2 = cannonProjectilesOnlyList[1];
					HandleProjectileOnDestroy(cannonball1);
					cannonball2.DamageMultiplier++;
				}
				
				//Rage mode
				if (rageModeIsActive)
				{
					// When rage time runs out, the flag is cleared and UpdateRageMode pushes the
					// change to the player, background and Rapid Slash blocking.
					rageModeTimeLeft--;
					if (rageModeTimeLeft <= 0)
					{
						rageModeTimeLeft = 0;
						rageModeIsActive = false;
						UpdateRageMode();
					}
					gui.TopBar.SetRageMode(false, false, rageModeIsActive, rageModeTimeLeft);
				}
			}
			
			//Autotapping time
			if (player.AutoAttackHelper.IsActive)
			{
				// Refreshes the helper's countdown display each second and switches the helper off
				// once its expiry passes, using the same condition as Start.
				gui.GameplayBar.SetAutoTapButtonData(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.AutoAttackHelperMultiplier], autoTapHelperExpireDate, false);
				if (System.DateTime.UtcNow >= autoTapHelperExpireDate)
				{
					player.AutoAttackHelper.SetActive(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.AutoAttackHelperMultiplier] > 0 && System.DateTime.UtcNow < autoTapHelperExpireDate);
				}
			}
			
			// Pool upkeep runs every second even while the GUI locks gameplay.
			miniPool.EverySecondUpdate();
			yield return new WaitForSeconds(1.0f);
		}
	}
	
	/// <summary>
	/// Wired only in demo mode 1: each tap feeds the fast-tap rate and makes a player-caused attack
	/// with the critical sound.
	/// </summary>
	private void HandleGUIOnAttackColliderDown(int touchedSide)
	{
		tapsPerLastSecond++;
		PlayerAttack(true, true);
	}
	
	/// <summary>
	/// Runs one knight attack plus the side effects tied to player-caused attacks: the super-tap
	/// countdown, bow arrows, the 5% random poison from the potion, and the PoisonSupport
	/// countdown. Timed auto-attacks pass causedByPlayer as false and skip all of these.
	/// </summary>
	private void PlayerAttack(bool causedByPlayer, bool playCriticalHitSound)
	{
		// The countdown stops at 0; HandlePlayerOnAttack turns a zero count into a boosted hit and
		// resets it to 25.
		if (causedByPlayer && superTapDamageAfterTapsIsActive && superTapDamageCounter > 0)
		{
			superTapDamageCounter--;
		}
		// Both bosses are passed; the player decides which of them, if any, is in range.
		player.Attack(boss, megaBoss, playCriticalHitSound);
		if (causedByPlayer && powerupManager.GetIfPowerupIsInUse(Constants.Gameplay.PowerupTypes.Bow))
		{
			// While the Bow powerup is active, every player-caused attack also tries a bow arrow,
			// subject to the 0.1 s arrow cooldown.
			ShootArrow(true);
		}
		if (causedByPlayer && randomPoisonDropsAfterTapsIsActive)
		{
			// Random.value lies in [0, 1], so this drops poison on about one attack in twenty.
			if (Random.value <= 0.05f)
			{
				DropPoison(false);
			}
		}
		if (causedByPlayer && artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.PoisonSupport] > 0)
		{
			// Counts down player attacks; at zero it refills from the artefact level and drops a
			// support poison.
			poisonSupportTapCounter--;
			if (poisonSupportTapCounter <= 0)
			{
				poisonSupportTapCounter = Constants.Gameplay.GetPoisonSupportTaps(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.PoisonSupport]);
				DropPoison(false);
			}
		}
	}
	
	/// <summary>
	/// Receives the targets and damage of a knight or helper attack. Knight hits first reset the
	/// auto-attack timer, may become super hits, and are multiplied by the fast-tap multiplier. A
	/// critical hit shakes the camera and flares each target, and then every target is hit with
	/// sword or spear damage.
	/// </summary>
	private void HandlePlayerOnAttack(List<GameObject> enemiesInAttackRangeList, ScottGarland.BigInteger damage, bool critical, bool attackPerformedByKnight)
	{
		if (attackPerformedByKnight)
		{
			//Autoattack setup
			if (MainManager.Instance.DynamicBalanceData.DemoMode == 1)
			{
				// Resetting here means the timed auto-attack only fires after a stretch with no
				// knight attack.
				heroAutoAttackInterval = 3.0f;
			}
			else if (MainManager.Instance.DynamicBalanceData.DemoMode == 2)
			{
				heroAutoAttackInterval = Random.Range(0.0f, 0.1f);
			}
			
			//Super tap
			if (superTapDamageAfterTapsIsActive && superTapDamageCounter <= 0)
			{
				// A super hit marks the hit as critical and multiplies damage by 100 before the
				// fast-tap factor; for example, base 50 at a 2x tap rate gives 50 × 100 × 2 =
				// 10000.
				superTapDamageCounter = 25;
				critical = true;
				damage *= 100;
			}
			
			//Setting up the fast tap bonus
			damage *= tapsPerSecondDamageMultiplier;
		}
		
		//Starting a cool critical effect at half-screen
		if (critical)
		{
			// One camera shake per critical attack, however many targets there are.
			MainManager.Instance.ShakeCamera(0.4f, 0.5f);
			for (int i = 0; i < enemiesInAttackRangeList.Count; i++)
			{
				// Monsters and bosses are told apart by tag so that the flare can use each one's
				// centre position.
				if (enemiesInAttackRangeList[i].tag == "Monster")
				{
					MonsterController mc = enemiesInAttackRangeList[i].GetComponent<MonsterController>();
					StartCoroutine(CreateCriticalFlareCoroutine(new Vector3(mc.GetCenterPosition().x, mc.GetCenterPosition().y, -7)));
				}
				else if (enemiesInAttackRangeList[i].tag == "Boss")
				{
					BossController bc = enemiesInAttackRangeList[i].GetComponent<BossController>();
					StartCoroutine(CreateCriticalFlareCoroutine(new Vector3(bc.GetCenterPosition().x, bc.GetCenterPosition().y, -7)));
				}
			}
		}
		
		//Hitting enemies
		foreach (GameObject e in enemiesInAttackRangeList)
		{
			// Helper hits pass attackPerformedByKnight as false, so HitEnemy skips the boss
			// bounce, stun and fast-tap effects for them.
			HitEnemy(e, damage, player.SpearModeIsActive ? Constants.Gameplay.DamageTypes.Spear : Constants.Gameplay.DamageTypes.Sword, critical, true, attackPerformedByKnight);
		}
	}
	
	/// <summary>
	/// Gives the current damage for a property: hero damage comes from the player; each other type
	/// reads its balance list at upgrade level minus one (0 if the upgrade is absent) and then
	/// applies equipment effects. CriticalChance returns the player's chance directly, and types
	/// without a case return 0.
	/// </summary>
	public ScottGarland.BigInteger GetActualPlayerDamage(Constants.Gameplay.EquipmentAffectedPropertyTypes type)
	{
		ScottGarland.BigInteger finalResult = 0;
		switch (type)
		{
			case Constants.Gameplay.EquipmentAffectedPropertyTypes.HeroDamage:
				// The hero's damage already includes equipment inside player.GetActualDamage, so
				// no separate effect is applied here.
				finalResult = player.GetActualDamage(1, true);
				break;
			case Constants.Gameplay.EquipmentAffectedPropertyTypes.SnowDamage:
				if (upgradeLevelsDictionary.ContainsKey(Constants.Gameplay.UpgradeTypes.Snowball))
				{
					// Snowball level 50 reads SnowballDamageList[49].
					finalResult = MainManager.Instance.DynamicBalanceData.SnowballDamageList[upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Snowball] - 1];
				}
				finalResult = player.ApplyEquipmentEffect(Constants.Gameplay.EquipmentAffectedPropertyTypes.SnowDamage, finalResult, null, false);
				break;
			case Constants.Gameplay.EquipmentAffectedPropertyTypes.FireDamage:
				if (upgradeLevelsDictionary.ContainsKey(Constants.Gameplay.UpgradeTypes.Fire))
				{
					finalResult = MainManager.Instance.DynamicBalanceData.FireDamageList[upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Fire] - 1];
				}
				finalResult = player.ApplyEquipmentEffect(Constants.Gameplay.EquipmentAffectedPropertyTypes.FireDamage, finalResult, null, false);
				break;
			case Constants.Gameplay.EquipmentAffectedPropertyTypes.PoisonDamage:
				if (upgradeLevelsDictionary.ContainsKey(Constants.Gameplay.UpgradeTypes.Poison))
				{
					finalResult = MainManager.Instance.DynamicBalanceData.PoisonDamageList[upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Poison] - 1];
				}
				finalResult = player.ApplyEquipmentEffect(Constants.Gameplay.EquipmentAffectedPropertyTypes.PoisonDamage, finalResult, null, false);
				break;
			case Constants.Gameplay.EquipmentAffectedPropertyTypes.LightningDamage:
				if (upgradeLevelsDictionary.ContainsKey(Constants.Gameplay.UpgradeTypes.Lightning))
				{
					finalResult = MainManager.Instance.DynamicBalanceData.LightningDamageList[upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Lightning] - 1];
				}
				finalResult = player.ApplyEquipmentEffect(Constants.Gameplay.EquipmentAffectedPropertyTypes.LightningDamage, finalResult, null, false);
				break;
			case Constants.Gameplay.EquipmentAffectedPropertyTypes.CriticalChance:
				// Returns early, so no equipment effect is applied on top of the player's critical
				// chance.
				return player.GetCriticalHitChance();
			case Constants.Gameplay.EquipmentAffectedPropertyTypes.CannonDamage:
				if (upgradeLevelsDictionary.ContainsKey(Constants.Gameplay.UpgradeTypes.Cannon))
				{
					finalResult = MainManager.Instance.DynamicBalanceData.CannonDamageList[upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Cannon] - 1];
				}
				finalResult = player.ApplyEquipmentEffect(Constants.Gameplay.EquipmentAffectedPropertyTypes.CannonDamage, finalResult, null, false);
				break;
		}
		return finalResult;
	}
	
	/// <summary>
	/// Returns only the part that equipment adds: the effect applied to the base value, minus the
	/// base. A base of 100 that equipment raises to 130 gives 30. Types without a case give 0.
	/// </summary>
	public ScottGarland.BigInteger GetPlayerDamageBonus(Constants.Gameplay.UpgradeTypes type)
	{
		ScottGarland.BigInteger currentResult = 0, finalResult = 0;
		switch (type)
		{
			case Constants.Gameplay.UpgradeTypes.Hero:
				currentResult = player.GetActualDamage(1, true);
				// Starts from the knight's actual damage, like the HeroDamage case of
				// GetActualPlayerDamage.
				finalResult = player.ApplyEquipmentEffect(Constants.Gameplay.EquipmentAffectedPropertyTypes.HeroDamage, currentResult, null, true) - currentResult;
				break;
			case Constants.Gameplay.UpgradeTypes.Snowball:
				if (upgradeLevelsDictionary.ContainsKey(Constants.Gameplay.UpgradeTypes.Snowball))
				{
					currentResult = MainManager.Instance.DynamicBalanceData.SnowballDamageList[upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Snowball] - 1];
				}
				finalResult = player.ApplyEquipmentEffect(Constants.Gameplay.EquipmentAffectedPropertyTypes.SnowDamage, currentResult, null, true) - currentResult;
				break;
			case Constants.Gameplay.UpgradeTypes.Fire:
				if (upgradeLevelsDictionary.ContainsKey(Constants.Gameplay.UpgradeTypes.Fire))
				{
					currentResult = MainManager.Instance.DynamicBalanceData.FireDamageList[upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Fire] - 1];
				}
				finalResult = player.ApplyEquipmentEffect(Constants.Gameplay.EquipmentAffectedPropertyTypes.FireDamage, currentResult, null, true) - currentResult;
				break;
			case Constants.Gameplay.UpgradeTypes.Poison:
				if (upgradeLevelsDictionary.ContainsKey(Constants.Gameplay.UpgradeTypes.Poison))
				{
					currentResult = MainManager.Instance.DynamicBalanceData.PoisonDamageList[upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Poison] - 1];
				}
				finalResult = player.ApplyEquipmentEffect(Constants.Gameplay.EquipmentAffectedPropertyTypes.PoisonDamage, currentResult, null, true) - currentResult;
				break;
			case Constants.Gameplay.UpgradeTypes.Lightning:
				if (upgradeLevelsDictionary.ContainsKey(Constants.Gameplay.UpgradeTypes.Lightning))
				{
					currentResult = MainManager.Instance.DynamicBalanceData.LightningDamageList[upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Lightning] - 1];
				}
				finalResult = player.ApplyEquipmentEffect(Constants.Gameplay.EquipmentAffectedPropertyTypes.LightningDamage, currentResult, null, true) - currentResult;
				break;
			case Constants.Gameplay.UpgradeTypes.Cannon:
				if (upgradeLevelsDictionary.ContainsKey(Constants.Gameplay.UpgradeTypes.Cannon))
				{
					currentResult = MainManager.Instance.DynamicBalanceData.CannonDamageList[upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Cannon] - 1];
				}
				finalResult = player.ApplyEquipmentEffect(Constants.Gameplay.EquipmentAffectedPropertyTypes.CannonDamage, currentResult, null, true) - currentResult;
				break;
		}
		return finalResult;
	}
	
	/// <summary>
	/// Switches to a kill-monsters objective (or keeps the current one when newObjective is null),
	/// refreshes the top bar, and optionally changes the environment (0 keeps it, 1 uses the
	/// chapter environment, 2 uses the mega boss environment 0). If the field is empty and instant
	/// spawning is asked for, it places a starting group of monsters, then makes sure the spawn
	/// coroutine is running.
	/// </summary>
	private void LaunchMonsters(ObjectiveData.Types? newObjective, int environmentChangeMode, bool spawnMonstersInstantly)
	{
		//Set up objective data
		if (newObjective != null)
		{
			// Both objectives reset progress to 0 and target DemoMonsters kills.
			switch (newObjective)
			{
				case ObjectiveData.Types.KillMonstersToMakeBossAppear:
					activeObjective = new ObjectiveData((ObjectiveData.Types)newObjective, 0, MainManager.Instance.DynamicBalanceData.DemoMonsters, 0);
					break;
				case ObjectiveData.Types.KillMonstersToMakeMegaBossAppear:
					activeObjective = new ObjectiveData((ObjectiveData.Types)newObjective, 0, MainManager.Instance.DynamicBalanceData.DemoMonsters, 0);
					break;
			}
		}
		
		switch (activeObjective.Type)
		{
			case ObjectiveData.Types.KillMonstersToMakeBossAppear:
				gui.TopBar.SwitchObjectiveElementsLayout(true, false, 1);
				gui.TopBar.SetObjectiveCooldownValue(activeObjective.GetProgressPercentage());
				// Shows the boss name once past the very first boss stage, or once the boss has
				// already rushed; before that it shows the kill counter, current against target.
				gui.TopBar.SetObjectiveString((actualMegabossLevel > 1 || bossLevel > 1 || boss.AlreadyRushed) ? MainManager.Instance.GlobalLocalization.GetIndexedEntry(LocalizationManager.IndexedEntries.BossXXXname, GetBossTypeByLevel(bossLevel)) : MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.KillMonsters, new string[]{activeObjective.CurrentValue.ToString(), activeObjective.TargetValue.ToString()}));
				gui.TopBar.SetBossHealthBarValue(Utils.GetBigIntegerPercentage(boss.InitialHealth, boss.Health), MainManager.Instance.WrapBigInteger(boss.Health) + " / " + MainManager.Instance.WrapBigInteger(boss.InitialHealth));
				// The carousel animates only when a new objective arrives together with an instant
				// spawn, that is, right after a boss defeat.
				gui.TopBar.SetBossCarousel(bossLevel, 0, GetBossTypeByLevel, newObjective != null && spawnMonstersInstantly);
				break;
			case ObjectiveData.Types.KillMonstersToMakeMegaBossAppear:
				gui.TopBar.SwitchObjectiveElementsLayout(true, false, 1);
				gui.TopBar.SetObjectiveCooldownValue(activeObjective.GetProgressPercentage());
				// While the mega boss has more than one life, the label shows its ghost number;
				// for example, with 3 initial lives and 3 left it reads 1.
				gui.TopBar.SetObjectiveString(megaBoss.Lives > 1 ? MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.MegaBossGhost, new string[]{MainManager.Instance.GlobalLocalization.GetIndexedEntry(LocalizationManager.IndexedEntries.MegaBossXXXname, megaBossLevel), (Constants.Gameplay.GetInitialMegaBossLives(megaBossLevel) - megaBoss.Lives + 1).ToString()}) : MainManager.Instance.GlobalLocalization.GetIndexedEntry(LocalizationManager.IndexedEntries.MegaBossXXXname, megaBossLevel));
				gui.TopBar.SetBossHealthBarValue(Utils.GetBigIntegerPercentage(megaBoss.InitialHealth, megaBoss.Health), MainManager.Instance.WrapBigInteger(megaBoss.Health) + " / " + MainManager.Instance.WrapBigInteger(megaBoss.InitialHealth));
				gui.TopBar.SetMegaBossCarousel(megaBossLevel, megaBoss.Lives);
				break;
		}
		// Any environment change or instant spawn is masked by a flash.
		if (environmentChangeMode > 0 || spawnMonstersInstantly)
		{
			miniPool.CreateFlashEffect();
		}
		if (environmentChangeMode == 1)
		{
			int environmentType = 0;
			// Same environment formula as SpawnMonster, so the new background and existing
			// monsters agree.
			if (actualMegabossLevel <= 1)
			{
				environmentType = (environmentLevel - 1) % 5 + 1;
			}
			else
			{
				environmentType = ((environmentLevel + 6 - 1) - 1) % 6 + 1;
			}
			background1.SetEnvironment(environmentType);
			background2.SetEnvironment(environmentType);
			background3.SetEnvironment(environmentType);
			gui.TopBar.ShowChapterName(environmentLevel, currentChapterName, false);
			for (MonsterController mc = activeMonsterNearestToPlayer; mc != null; mc = mc.ActiveMonsterToTheRight)
			{
				mc.SetEnvironmentType(environmentType);
			}
		}
		else if (environmentChangeMode == 2)
		{
			background1.SetEnvironment(0);
			background2.SetEnvironment(0);
			background3.SetEnvironment(0);
			gui.TopBar.ShowChapterName(0, null, false);
			for (MonsterController mc = activeMonsterNearestToPlayer; mc != null; mc = mc.ActiveMonsterToTheRight)
			{
				mc.SetEnvironmentType(0);
			}
		}
		// Only fills an empty field: MonstersToSpawnDuringEnvironmentChange monsters, the first
		// three spacings in front of the knight and each later one a spacing further.
		if (spawnMonstersInstantly && monstersList.Count == 0)
		{
			int monstersCurrentlyToAdd = MainManager.Instance.DynamicBalanceData.MonstersToSpawnDuringEnvironmentChange;
			float currentXPosition = player.GetFirstCollidingPoint(false).x + MainManager.Instance.DynamicBalanceData.MonstersSpawnFillX * 3;
			while (monstersCurrentlyToAdd > 0)
			{
				SpawnMonster(currentXPosition);
				currentXPosition += (endlessCrowdModeIsActive || rageModeIsActive ? MainManager.Instance.DynamicBalanceData.MonstersSpawnFillXFrequent : MainManager.Instance.DynamicBalanceData.MonstersSpawnFillX);
				monstersCurrentlyToAdd--;
			}
		}
		
		//Start spawning
		if (spawnMonsterCoroutine == null)
		{
			// The stored handle prevents a second spawner; the boss launches clear it when they
			// stop spawning.
			spawnMonsterCoroutine = StartCoroutine(SpawnMonsterCoroutine());
		}
	}
	
	/// <summary>
	/// Turns the objective into killing the regular boss, with start value = initial health and
	/// current value = health, updates the top bar, and stops spawning. Monsters already on the
	/// field stay, and the boss rushes at once only when asked to; otherwise
	/// MonsterHitFinishedCallback starts the rush when the last monster dies. A boss already dead
	/// at game start is treated as just defeated.
	/// </summary>
	private void LaunchBoss(bool startGameCall, bool setEnvironmentAndRushInstantly)
	{
		activeObjective = new ObjectiveData(ObjectiveData.Types.KillBoss, boss.InitialHealth, 0, boss.Health);
		gui.TopBar.SwitchObjectiveElementsLayout(true, false, 1);
		// The objective cooldown bar is filled completely for a boss fight.
		gui.TopBar.SetObjectiveCooldownValue(1.0f);
		gui.TopBar.SetObjectiveString(MainManager.Instance.GlobalLocalization.GetIndexedEntry(LocalizationManager.IndexedEntries.BossXXXname, GetBossTypeByLevel(bossLevel)));
		gui.TopBar.SetBossHealthBarValue(activeObjective.GetProgressPercentage(), MainManager.Instance.WrapBigInteger(activeObjective.CurrentValue) + " / " + MainManager.Instance.WrapBigInteger(activeObjective.StartValue));
		gui.TopBar.SetBossCarousel(bossLevel, 0, GetBossTypeByLevel, false);
		
		//Set environment instantly if needed
		if (setEnvironmentAndRushInstantly)
		{
			miniPool.CreateFlashEffect();
			int environmentType = 0;
			if (actualMegabossLevel <= 1)
			{
				environmentType = (environmentLevel - 1) % 5 + 1;
			}
			else
			{
				environmentType = ((environmentLevel + 6 - 1) - 1) % 6 + 1;
			}
			background1.SetEnvironment(environmentType);
			background2.SetEnvironment(environmentType);
			background3.SetEnvironment(environmentType);
			gui.TopBar.ShowChapterName(environmentLevel, currentChapterName, false);
			for (MonsterController mc = activeMonsterNearestToPlayer; mc != null; mc = mc.ActiveMonsterToTheRight)
			{
				mc.SetEnvironmentType(environmentType);
			}
		}
		
		//Stop spawning if needed
		if (spawnMonsterCoroutine != null)
		{
			// Spawning stops before the boss prepares; existing monsters remain and must be killed
			// first.
			StopCoroutine(spawnMonsterCoroutine);
			spawnMonsterCoroutine = null;
		}
		
		//Starting boss rush sequence
		if (boss.IsStillAlive)
		{
			// The boss prepares even when it does not rush yet, which leaves it in ReadyToRush for
			// the last-monster check.
			boss.PrepareToRush(startGameCall);
			if (setEnvironmentAndRushInstantly)
			{
				boss.Rush();
			}
			
			// A flare flies from the objective bar to the boss's centre, 5 units nearer on z than
			// the bar.
			CollectSomethingWithDynamicUI("topBarBossEnterFlare", gui.TopBar.ObjectiveBar.transform.position, new Vector3(boss.GetCenterPosition().x, boss.GetCenterPosition().y, gui.TopBar.ObjectiveBar.transform.position.z) - Vector3.forward * 5.0f, false, null, false, 10.0f, MainManager.Instance.UIAtlas, "flareNoRetina");
			gui.ShowNotification(MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.BossIsComing));
		}
		else if (startGameCall) //boss not alive and it's the first send = skipping the boss which was killed a long time ago
		{
			// Passing forceCompleteAnimations runs the full defeat path immediately, which
			// advances levels and relaunches monsters.
			BossHitFinishedCallback(boss, Constants.Enemy.HitResults.Defeated, true);
		}
	}
	
	/// <summary>
	/// Same flow as LaunchBoss for the mega boss, except that an instant rush also queues the
	/// ending sequence, which fades to white and leaves the session.
	/// </summary>
	private void LaunchMegaBoss(bool startGameCall, bool setEnvironmentAndRushInstantly)
	{
		activeObjective = new ObjectiveData(ObjectiveData.Types.KillMegaBoss, megaBoss.InitialHealth, 0, megaBoss.Health);
		gui.TopBar.SwitchObjectiveElementsLayout(true, false, 1);
		// Unlike the regular boss, the objective cooldown bar is emptied here.
		gui.TopBar.SetObjectiveCooldownValue(0.0f);
		// Same ghost-number label as in LaunchMonsters.
		gui.TopBar.SetObjectiveString(megaBoss.Lives > 1 ? MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.MegaBossGhost, new string[]{MainManager.Instance.GlobalLocalization.GetIndexedEntry(LocalizationManager.IndexedEntries.MegaBossXXXname, megaBossLevel), (Constants.Gameplay.GetInitialMegaBossLives(megaBossLevel) - megaBoss.Lives + 1).ToString()}) : MainManager.Instance.GlobalLocalization.GetIndexedEntry(LocalizationManager.IndexedEntries.MegaBossXXXname, megaBossLevel));
		gui.TopBar.SetBossHealthBarValue(activeObjective.GetProgressPercentage(), MainManager.Instance.WrapBigInteger(activeObjective.CurrentValue) + " / " + MainManager.Instance.WrapBigInteger(activeObjective.StartValue));
		gui.TopBar.SetMegaBossCarousel(megaBossLevel, megaBoss.Lives);
		
		//Set environment instantly if needed
		if (setEnvironmentAndRushInstantly)
		{
			// The mega boss always uses environment 0 for the backgrounds and monsters.
			miniPool.CreateFlashEffect();
			background1.SetEnvironment(0);
			background2.SetEnvironment(0);
			background3.SetEnvironment(0);
			gui.TopBar.ShowChapterName(0, null, false);
			for (MonsterController mc = activeMonsterNearestToPlayer; mc != null; mc = mc.ActiveMonsterToTheRight)
			{
				mc.SetEnvironmentType(0);
			}
		}
		
		//Stop spawning if needed
		if (spawnMonsterCoroutine != null)
		{
			StopCoroutine(spawnMonsterCoroutine);
			spawnMonsterCoroutine = null;
		}
		
		//Starting boss rush sequence
		if (megaBoss.IsStillAlive)
		{
			megaBoss.PrepareToRush(startGameCall);
			if (setEnvironmentAndRushInstantly)
			{
				// Once the mega boss rushes, the fireball and fade sequence is queued; it calls
				// TravelToNextKingdom when the fade finishes.
				megaBoss.Rush();
				QueueDemoSequence();
			}
			
			CollectSomethingWithDynamicUI("topBarBossEnterFlare", gui.TopBar.ObjectiveBar.transform.position, new Vector3(megaBoss.GetCenterPosition().x, megaBoss.GetCenterPosition().y, gui.TopBar.ObjectiveBar.transform.position.z) - Vector3.forward * 5.0f, false, null, false, 10.0f, MainManager.Instance.UIAtlas, "flareNoRetina");
			gui.ShowNotification(MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.BossIsComing));
		}
		else if (startGameCall) //megaboss not alive and it's the first send = skipping the megaboss which was killed a long time ago
		{
			BossHitFinishedCallback(megaBoss, Constants.Enemy.HitResults.Defeated, true);
		}
	}
	
	/// <summary>
	/// Builds the boss type order: types 1-30 shuffled, followed by types 31-60 shuffled, so the
	/// first 30 boss levels draw only from the first half.
	/// </summary>
	private void RandomizeBossTypesOrderList()
	{
		List<int> firstHalf = new List<int>(), secondHalf = new List<int>();
		for (int i = 0; i < 60; i++)
		{
			if (i < 30)
			{
				firstHalf.Add(i + 1);
			}
			else
			{
				secondHalf.Add(i + 1);
			}
		}
		Utils.ShuffleList(firstHalf);
		Utils.ShuffleList(secondHalf);
		if (firstHalf[firstHalf.Count - 1] % 30 == secondHalf[0])
		{
			int randomIndex = Random.Range(0, secondHalf.Count), randomIndexValue = secondHalf[randomIndex];
			secondHalf[randomIndex] = secondHalf[0];
			secondHalf[0] = randomIndexValue;
		}
		
		// The list is cleared first, so calling this again replaces the order instead of extending
		// it.
		bossTypesOrderList.Clear();
		bossTypesOrderList.AddRange(firstHalf);
		bossTypesOrderList.AddRange(secondHalf);
	}
	
	/// <summary>
	/// Maps a boss level to a type from the shuffled order: levels below 1 count as 1, and the
	/// order repeats every 60 levels, so level 61 gives the same type as level 1.
	/// </summary>
	private int GetBossTypeByLevel(int level)
	{
		if (level < 1)
		{
			level = 1;
		}
		return bossTypesOrderList[(level - 1) % 60];
	}
	
	/// <summary>
	/// The single damage path. Monsters and bosses are told apart by tag; the hit is applied, sword
	/// and spear hits make the knight rebound and may show the fast-tap effect, and the damage text
	/// and blood are shown. A monster defeat moves a kill objective forward and may launch a boss;
	/// boss hits also drive the artefact and potion bounce and stun counters and keep the objective
	/// health in sync.
	/// </summary>
	private void HitEnemy(GameObject enemyToHit, ScottGarland.BigInteger damage, Constants.Gameplay.DamageTypes damageType, bool critical, bool showHitDamage = true, bool attackPerformedByKnight = false)
	{
		//Attacking the monster
		if (enemyToHit.tag == "Monster")
		{
			MonsterController mc = enemyToHit.GetComponent<MonsterController>();
			// The finished callback returns the monster to the pool once its hit resolves; the
			// result returned here only drives the objective.
			Constants.Enemy.HitResults hitResult = mc.Hit(damage, 1.0f, damageType, critical, MonsterHitFinishedCallback);
			if (damageType == Constants.Gameplay.DamageTypes.Sword || damageType == Constants.Gameplay.DamageTypes.Spear)
			{
				player.EnemyHitRebound(critical, attackPerformedByKnight);
				// The fast-tap burst only appears for knight hits at a 2x or 3x rate, and
				// CreateFastTapHitEffectCoroutine throttles it to one per 0.1 s.
				if (attackPerformedByKnight && tapsPerSecondDamageMultiplier > 1)
				{
					//Fast tap hit effect
					if (System.DateTime.UtcNow >= nextTapsPerSecondEffectsMinimumDateToCreate)
					{
						CreateFastTapHitEffectCoroutine(new Vector3((player.GetFirstCollidingPoint(false).x + mc.GetCenterPosition().x) / 2, mc.GetCenterPosition().y, -7));
					}
				}
			}
			if (showHitDamage)
			{
				gui.CreateHitText("-" + MainManager.Instance.WrapBigInteger(damage), critical, damageType, new Vector3(mc.GetCenterPosition().x, mc.GetCenterPosition().y, -15));
			}
			// Blood is shown for every hit, including the zero-damage poison registration hits.
			miniPool.CreateGreenBlood(new Vector3(mc.GetCenterPosition().x, mc.GetCenterPosition().y, -7));
			switch (hitResult)
			{
				case Constants.Enemy.HitResults.NoResult:
					break;
				case Constants.Enemy.HitResults.Injured:
					break;
				case Constants.Enemy.HitResults.Defeated:
					if (activeObjective.Type == ObjectiveData.Types.KillMonstersToMakeBossAppear || activeObjective.Type == ObjectiveData.Types.KillMonstersToMakeMegaBossAppear)
					{
						// Kills only count while the objective is incomplete, so extra kills after
						// the boss is launched change nothing.
						if (!activeObjective.IsCompleted())
						{
							activeObjective.CurrentValue++;
							gui.TopBar.SetObjectiveCooldownValue(activeObjective.GetProgressPercentage());
							// The kill counter text is only rewritten during the very first boss
							// stage, matching when LaunchMonsters shows it.
							if (actualMegabossLevel == 1 && bossLevel == 1 && !boss.AlreadyRushed)
							{
								gui.TopBar.SetObjectiveString(MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.KillMonsters, new string[]{activeObjective.CurrentValue.ToString(), activeObjective.TargetValue.ToString()}));
							}
							// Completing the boss track launches the boss without an instant rush,
							// leaving remaining monsters to be cleared first.
							if (activeObjective.Type == ObjectiveData.Types.KillMonstersToMakeBossAppear && activeObjective.IsCompleted())
							{
								LaunchBoss(false, false);
							}
							else if (activeObjective.Type == ObjectiveData.Types.KillMonstersToMakeMegaBossAppear && activeObjective.IsCompleted())
							{
								LaunchMegaBoss(false, false);
								// Mode 2 shows its tutorial screens when the mega boss is
								// launched.
								if (MainManager.Instance.DynamicBalanceData.DemoMode == 2)
								{
									ShowTutorials();
								}
							}
						}
					}
					break;
			}
		}
		//Attacking the boss
		else if (enemyToHit.tag == "Boss")
		{
			BossController bc = enemyToHit.GetComponent<BossController>();
			bool needBounceBack = false, needPotionBounceBack = false;
			if (attackPerformedByKnight)
			{
				// The artefact bounce-back fires when its counter is at 0; the counter then
				// refills to the level's minimum interval plus round(range × random 0-1). A
				// minimum of 5 with a range of 4 gives 5 to 9 hits before the next bounce.
				if (artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.BossBounceBackFromHit] > 0)
				{
					if (bounceBackHitCounterFromArtefact > 0)
					{
						bounceBackHitCounterFromArtefact--;
					}
					else
					{
						needBounceBack = true;
						bounceBackHitCounterFromArtefact = MainManager.Instance.DynamicBalanceData.BossBounceBackFromHitArtefactMinIntervals[artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.BossBounceBackFromHit] - 1] + Mathf.RoundToInt(MainManager.Instance.DynamicBalanceData.BossBounceBackFromHitArtefactRange * Random.Range(0f, 1f));
					}
				}
				// The potion bounce uses its own counter, refilled from
				// BossBounceBackFromHitPotionMin to Max inclusive; while the potion is off the
				// counter stays 0, so the first knight hit after it starts bounces.
				if (bounceBackFromPotionIsActive)
				{
					if (bounceBackHitCounterFromPotion > 0)
					{
						bounceBackHitCounterFromPotion--;
					}
					else
					{
						needPotionBounceBack = true;
						bounceBackHitCounterFromPotion = Random.Range(MainManager.Instance.DynamicBalanceData.BossBounceBackFromHitPotionMin, MainManager.Instance.DynamicBalanceData.BossBounceBackFromHitPotionMax + 1);
					}
				}
				else
				{
					bounceBackHitCounterFromPotion = 0;
				}
				// A stun adds the level's duration to StunTimeout, and the counter refills to
				// round(100 / chance ± 1); a chance of 20 gives 4 to 6 hits between stuns.
				if (artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.StunBoss] > 0)
				{
					if (bossStunCounter > 0)
					{
						bossStunCounter--;
					}
					else
					{
						bc.StunTimeout += MainManager.Instance.DynamicBalanceData.BossStunDuration[artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.StunBoss] - 1];
						bossStunCounter = Mathf.RoundToInt(100 / MainManager.Instance.DynamicBalanceData.BossStunChances[artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.StunBoss] - 1] + Random.Range(-1f, 1f));
					}
				}
			}
			// Either bounce source requests a bounce-back, and only the regular boss gets the
			// skulls container for the next-powerup display.
			Constants.Enemy.HitResults hitResult = bc.Hit(damage, 1.0f, damageType, critical, needBounceBack || needPotionBounceBack, (!bc.IsMega ? gui.GameplayBar.NextPowerupButtonSkullsContainer : null), BossHitFinishedCallback, true);
			if (damageType == Constants.Gameplay.DamageTypes.Sword || damageType == Constants.Gameplay.DamageTypes.Spear)
			{
				player.EnemyHitRebound(critical, attackPerformedByKnight);
				if (attackPerformedByKnight && tapsPerSecondDamageMultiplier > 1)
				{
					//Fast tap hit effect
					if (System.DateTime.UtcNow >= nextTapsPerSecondEffectsMinimumDateToCreate)
					{
						CreateFastTapHitEffectCoroutine(new Vector3((player.GetFirstCollidingPoint(false).x + bc.GetCenterPosition().x) / 2, bc.GetCenterPosition().y, -7));
					}
				}
			}
			string hitDamageText = "-" + MainManager.Instance.WrapBigInteger(damage);
			if (damageType == Constants.Gameplay.DamageTypes.Cannon && artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.CannonDealsMoreDamageToBoss] > 0)
			{
				// Cannon hits on a boss with the CannonDealsMoreDamageToBoss artefact show the
				// bonus multiplier, formatted "#.#", above the damage text.
				hitDamageText = "^C00FE00FF" + (1 + Constants.Gameplay.GetCannonBossDamageBonusMultiplier(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.CannonDealsMoreDamageToBoss])).ToString("#.#") + "x\n^CFFFFFFFF" + hitDamageText;
			}
			gui.CreateHitText(hitDamageText, critical, damageType, new Vector3(bc.GetCenterPosition().x, bc.GetCenterPosition().y, -15));
			miniPool.CreateGreenBlood(new Vector3(bc.GetCenterPosition().x, bc.GetCenterPosition().y, -7));
			switch (hitResult)
			{
				case Constants.Enemy.HitResults.NoResult:
					break;
				case Constants.Enemy.HitResults.Injured:
					break;
				case Constants.Enemy.HitResults.Defeated:
					// On the very first boss kill, the next-powerup display is refreshed; the
					// inner condition then holds only when the boss reports it is no longer alive.
					bc.Defeat();
					if (!bc.IsMega && actualMegabossLevel == 1 && bossLevel == 1) //first boss defeated, setting the next powerup
					{
						Constants.Gameplay.PowerupTypes? nextPowerupType = null;
						int nextPowerupBossesDefeated = 0;
						if (actualMegabossLevel > 1 || bossLevel > 1 || !boss.IsStillAlive)
						{
							MainManager.Instance.DynamicBalanceData.GetNextPowerupData(actualMegabossLevel, megaBossLevel, bossLevel, boss.IsStillAlive || activeObjective.Type == ObjectiveData.Types.KillBoss, powerupManager.GetIfPowerupIsUnlocked, ref nextPowerupType, ref nextPowerupBossesDefeated);
						}
						gui.GameplayBar.SetNextPowerupData(nextPowerupType, nextPowerupBossesDefeated, false);
					}
					break;
			}
			if (!bc.IsMega)
			{
				// After every boss hit, the objective's current value and the top-bar health bar
				// are taken from the boss's health.
				activeObjective.CurrentValue = bc.Health;
				gui.TopBar.SetBossHealthBarValue(activeObjective.GetProgressPercentage(), MainManager.Instance.WrapBigInteger(activeObjective.CurrentValue) + " / " + MainManager.Instance.WrapBigInteger(activeObjective.StartValue));
			}
			else if (bc.IsMega)
			{
				activeObjective.CurrentValue = megaBoss.Health;
				gui.TopBar.SetBossHealthBarValue(activeObjective.GetProgressPercentage(), MainManager.Instance.WrapBigInteger(activeObjective.CurrentValue) + " / " + MainManager.Instance.WrapBigInteger(activeObjective.StartValue));
			}
		}
	}
	
	/// <summary>
	/// Called when a monster's hit has finished. On a defeat it returns the monster to the pool,
	/// starts a waiting boss's rush once no monsters remain, and in mode 1 counts kills to show the
	/// lightning and cannon tips once each when those powerups are ready.
	/// </summary>
	private void MonsterHitFinishedCallback(MonsterController monsterTarget, Constants.Enemy.HitResults hitResult)
	{
		switch (hitResult)
		{
			case Constants.Enemy.HitResults.NoResult:
				break;
			case Constants.Enemy.HitResults.Injured:
				break;
			case Constants.Enemy.HitResults.Defeated:
				DestroyMonster(monsterTarget);
				
				//Checking if the remaining monsters are required to rush
				if (activeObjective.Type == ObjectiveData.Types.KillBoss && boss.State == Constants.Enemy.BossStates.ReadyToRush && monstersList.Count == 0)
				{
					// The boss prepared in ReadyToRush only charges after the last monster is
					// gone.
					boss.Rush();
				}
				else if (activeObjective.Type == ObjectiveData.Types.KillMegaBoss && megaBoss.State == Constants.Enemy.BossStates.ReadyToRush && monstersList.Count == 0)
				{
					megaBoss.Rush();
					// As in LaunchMegaBoss, the ending sequence starts with the mega boss rush.
					QueueDemoSequence();
				}
				
				//Brief tutorial
				if (MainManager.Instance.DynamicBalanceData.DemoMode == 1)
				{
					tutorialMonstersCounter++;
				}
				// The lightning tip needs more than 10 kills and the cannon tip more than 30; each
				// appears once, points at its powerup button, and is also marked shown when that
				// powerup is used.
				if (!lightningTutorialIsShown && tutorialMonstersCounter > 10 && powerupManager.GetIfPowerupIsReadyToBeUsed(Constants.Gameplay.PowerupTypes.Lightning))
				{
					lightningTutorialIsShown = true;
					lightningTutorial.Show(gui.GameplayBar.PowerupButtonsDictionary[Constants.Gameplay.PowerupTypes.Lightning].transform.position - Vector3.forward * 5.0f + Vector3.right * 0.75f + Vector3.down * 0.75f, 45);
				}
				if (!cannonTutorialIsShown && tutorialMonstersCounter > 30 && powerupManager.GetIfPowerupIsReadyToBeUsed(Constants.Gameplay.PowerupTypes.Cannon))
				{
					cannonTutorialIsShown = true;
					cannonTutorial.Show(gui.GameplayBar.PowerupButtonsDictionary[Constants.Gameplay.PowerupTypes.Cannon].transform.position - Vector3.forward * 5.0f + Vector3.right * 0.75f + Vector3.down * 0.75f, 45);
				}
				break;
		}
	}
	
	/// <summary>
	/// Removes a monster from the count list, detaches this manager's handlers and returns it to
	/// the pool; the chain links are not touched here, because HandleMonsterOnDied unlinks them.
	/// </summary>
	private void DestroyMonster(MonsterController monsterToDestroy)
	{
		monstersList.Remove(monsterToDestroy);
		monsterToDestroy.OnPoisonTick -= HandleMonsterOnPoisonTick;
		monsterToDestroy.OnMonsterDied -= HandleMonsterOnDied;
		miniPool.ReturnMonsterToPool(monsterToDestroy);
	}
	
	/// <summary>
	/// On a defeat it raises the monster level (clamped to the list size) and the boss level, sets
	/// up the next hidden boss, counts toward an environment change, and then either starts the
	/// mega boss track once bossLevel reaches 4 + DemoBosses or relaunches monsters with or without
	/// a new environment.
	/// </summary>
	private void BossHitFinishedCallback(BossController bossTarget, Constants.Enemy.HitResults hitResult, bool forceCompleteAnimations)
	{
		switch (hitResult)
		{
			case Constants.Enemy.HitResults.NoResult:
				break;
			case Constants.Enemy.HitResults.Injured:
				break;
			case Constants.Enemy.HitResults.Defeated:
				// Clamping keeps monstersLevel - 1 a valid index into MonstersHealthList.
				monstersLevel = Mathf.Clamp(monstersLevel + 1, 1, MainManager.Instance.DynamicBalanceData.MonstersHealthList.Count);
				bossLevel++;

				//Appointing a new boss
				ScottGarland.BigInteger bossHealth = Utils.MultiplyBigIntegerByFloat(MainManager.Instance.DynamicBalanceData.MonstersHealthList[monstersLevel - 1] * ((ScottGarland.BigInteger)MainManager.Instance.DynamicBalanceData.BossHealthMultiplier), bossesHealthKingdomMultiplier * (1 + (((bossLevel - 1) % MainManager.Instance.DynamicBalanceData.MegaBossRushInterval) * MainManager.Instance.DynamicBalanceData.BossHealthIncrementMultiplier)));
				// Same health formula as in Start, now with the raised levels; for example, going
				// from boss level 4 to 5 moves the level factor from 1 + 3 × increment to 1 + 4 ×
				// increment, within one mega boss interval.
				boss.InitBoss(GetBossTypeByLevel(bossLevel), bossHealth, false, null);
				boss.Hide();
				
				//Launch next sequentional event
				int prevEnvironmentLevel = environmentLevel;
				bossesKilledInCurrentEnvironment++;
				// After KillBossesForEnvironmentChange defeats, the counter resets and both
				// environment and chapter advance.
				if (bossesKilledInCurrentEnvironment >= MainManager.Instance.DynamicBalanceData.KillBossesForEnvironmentChange)
				{
					bossesKilledInCurrentEnvironment = 0;
					environmentLevel++;
					chapterLevel++;
				}
				
				// Starting at boss level 4, DemoBosses = 2 means bosses 4 and 5 are fought, and
				// the defeat that raises the level to 6 switches to the mega boss track.
				if (bossLevel >= 4 + MainManager.Instance.DynamicBalanceData.DemoBosses)
				{
					// While the mega boss has more than one life, its ghost multiplier is used
					// instead of the final one, scaled from the current monster level and then by
					// the mega boss kingdom multiplier.
					ScottGarland.BigInteger megaBossHealth = MainManager.Instance.DynamicBalanceData.MonstersHealthList[monstersLevel - 1] * ((ScottGarland.BigInteger)(megaBoss.Lives > 1 ? MainManager.Instance.DynamicBalanceData.MegaBossGhostHealthMultiplier : MainManager.Instance.DynamicBalanceData.MegaBossHealthMultiplier));
					megaBossHealth = Utils.MultiplyBigIntegerByFloat(megaBossHealth, megaBossesHealthKingdomMultiplier);
					megaBoss.InitMegaBoss(megaBossLevel, megaBoss.Lives, megaBossHealth, false, null);
					gui.TopBar.ShowChapterNameInYourFace(0, null, true);
					LaunchMonsters(ObjectiveData.Types.KillMonstersToMakeMegaBossAppear, 2, true);
				}
				else if (environmentLevel != prevEnvironmentLevel)
				{
					// A changed environment gets a chapter banner and environment change mode 1;
					// otherwise mode 0 keeps the current scenery.
					gui.TopBar.ShowChapterNameInYourFace(environmentLevel, currentChapterName, true);
					LaunchMonsters(ObjectiveData.Types.KillMonstersToMakeBossAppear, 1, true);
				}
				else
				{
					LaunchMonsters(ObjectiveData.Types.KillMonstersToMakeBossAppear, 0, true);
				}
				break;
		}
	}
	
	/// <summary>
	/// A regular boss that finishes a rush without being killed immediately prepares and rushes
	/// again, so it keeps coming until defeated.
	/// </summary>
	private void HandleBossOnRushFinished(BossController target, bool thisWasFirstRush)
	{
		target.PrepareToRush(false);
		target.Rush();
	}
	
	/// <summary>
	/// A mega boss that finishes its rush gets full health back, hides, and the kill-monsters
	/// objective returns without an environment change or instant spawn.
	/// </summary>
	private void HandleMegaBossOnRushFinished(BossController target, bool thisWasFirstRush)
	{
		target.RestoreHealth();
		target.Hide();
		LaunchMonsters(ObjectiveData.Types.KillMonstersToMakeMegaBossAppear, 0, false);
	}
	
	private void HandleBossesOnPoisonTick(IHittable target, ScottGarland.BigInteger damage)
	{
		// Poison ticks are routed through HitEnemy as non-critical poison damage, so objectives
		// and health bars update as for any other hit.
		HitEnemy(target.GetGameObject(), damage, Constants.Gameplay.DamageTypes.Poison, false);
	}
	
	private void HandleMonsterOnPoisonTick(IHittable target, ScottGarland.BigInteger damage)
	{
		HitEnemy(target.GetGameObject(), damage, Constants.Gameplay.DamageTypes.Poison, false);
	}
	
	/// <summary>
	/// Unlinks a dying monster from the chain by joining its neighbours, moves the head or tail
	/// reference when the dying monster was at an end, keeps the knight's target on the head, and
	/// moves the helper's target past it and past any monster already behind the helper.
	/// </summary>
	private void HandleMonsterOnDied(MonsterController target)
	{
		//Linking the left and the right monster to each other after the target
		if (target.ActiveMonsterToTheLeft != null)
		{
			target.ActiveMonsterToTheLeft.ActiveMonsterToTheRight = target.ActiveMonsterToTheRight;
		}
		if (target.ActiveMonsterToTheRight != null)
		{
			target.ActiveMonsterToTheRight.ActiveMonsterToTheLeft = target.ActiveMonsterToTheLeft;
		}
		
		//If target requires new activeNearest
		if (target == activeMonsterNearestToPlayer)
		{
			// When the head dies, its right neighbour (or null) becomes the knight's new target.
			activeMonsterNearestToPlayer = target.ActiveMonsterToTheRight;
			player.NearestMonster = activeMonsterNearestToPlayer;
		}
		
		//If target requires new activeFarthest
		if (target == activeMonsterFarthestFromPlayer)
		{
			activeMonsterFarthestFromPlayer = target.ActiveMonsterToTheLeft;
		}
		
		//If target requires new auto attack helper target
		if (player.AutoAttackHelper.IsActive && target == player.AutoAttackHelper.NearestMonster)
		{
			// Uses the same skip-behind rule as the helper block in Update.
			player.AutoAttackHelper.NearestMonster = target.ActiveMonsterToTheRight;
			while (player.AutoAttackHelper.NearestMonster != null)
			{
				if (player.AutoAttackHelper.GetDistanceToMonster(player.AutoAttackHelper.NearestMonster) < -(player.AutoAttackHelper.NearestMonster.GetCollider().size.x * 0.5f))
				{
					player.AutoAttackHelper.NearestMonster = player.AutoAttackHelper.NearestMonster.ActiveMonsterToTheRight;
				}
				else
				{
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// Drops a snowball from above the screen at the target's position plus a lead for the target's
	/// motion during the fall, kept within the screen edges, and shakes the camera. It is called
	/// for the powerup with a boss from GetSnowballOrFreezeTarget.
	/// </summary>
	public void LaunchSnowball(BossController target)
	{
		ProjectileController newSnowball = miniPool.GetProjectileFromPool();
		newSnowball.SetType(Constants.OtherObjects.ProjectileTypes.Snowball);
		newSnowball.transform.parent = transform;
		// The target's x speed is scaled by 60/100 before it is used as a speed, as in DropPoison,
		// and a gravity of 15 sets the fall time.
		float xPosOffset = GetFallingProjectileXOffset(target.GetCollider().size.y, target.Speed.x / 100f * 60, newSnowball.GetBounds().extents.y, 15);
		float xNewPos = Mathf.Clamp(target.transform.position.x + xPosOffset, MainManager.Instance.GlobalCameraRect.xMin + newSnowball.GetBounds().extents.x, MainManager.Instance.GlobalCameraRect.xMax - newSnowball.GetBounds().extents.x);
		newSnowball.transform.position = new Vector3(xNewPos, MainManager.Instance.GlobalCameraRect.yMax + newSnowball.GetBounds().extents.y, -6);
		newSnowball.OnEnemyContacted += HandleProjectileOnEnemyContacted;
		newSnowball.OnDestroy += HandleProjectileOnDestroy;
		allProjectilesList.Add(newSnowball);
		// Init runs after the events are attached and the projectile is listed, so any early
		// contact or destruction is already handled.
		newSnowball.Init(this, player, 0);
		MainManager.Instance.ShakeCamera(0.75f, 1.0f);
		StartCoroutine(CreateSnowballExplosionCoroutine(new Vector3(newSnowball.transform.position.x, MainManager.Instance.GlobalCameraRect.yMax, newSnowball.transform.position.z), true));
	}
	
	/// <summary>
	/// Fires 1 + CannonMultiShot cannonballs from the cannon's muzzle, 0.01 s apart; each ball
	/// receives its index in Init and is tracked in both projectile lists, and one shot sound plays
	/// after the last ball.
	/// </summary>
	public IEnumerator ShootCannonCoroutine()
	{
		int cannonBallsToShoot = 1 + artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.CannonMultiShot];
		for (int i = 0; i < cannonBallsToShoot; i++)
		{
			ProjectileController newCannonball = miniPool.GetProjectileFromPool();
			newCannonball.SetType(Constants.OtherObjects.ProjectileTypes.Cannonball);
			newCannonball.transform.parent = transform;
			newCannonball.transform.position = new Vector3(cannon.transform.position.x + cannon.GetBounds().extents.x * 0.65f, cannon.transform.position.y + cannon.GetBounds().size.y, -6);
			newCannonball.OnEnemyContacted += HandleProjectileOnEnemyContacted;
			newCannonball.OnDestroy += HandleProjectileOnDestroy;
			allProjectilesList.Add(newCannonball);
			cannonProjectilesOnlyList.Add(newCannonball);
			newCannonball.Init(this, player, i);
			// No wait follows the last ball, so a single shot finishes within the same frame.
			if (cannonBallsToShoot > 1 && i < cannonBallsToShoot - 1)
			{
				yield return new WaitForSeconds(0.01f);
			}
		}
		MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.CannonShoot, 1.0f, 0.0f, Random.Range(0.8f , 1.2f), 0.1f);
	}
	
	/// <summary>
	/// Fires one arrow. Bow arrows are limited to one per 0.1 s and start at the bow's tip;
	/// periodic arrows ignore the limit, start just off the left edge at bow height, but still push
	/// back the next bow arrow time.
	/// </summary>
	private void ShootArrow(bool fromBow)
	{
		if (fromBow && System.DateTime.UtcNow < nextArrowAvailableDate) return;
		nextArrowAvailableDate = System.DateTime.UtcNow.AddSeconds(0.1f);
		
		ProjectileController newArrow = miniPool.GetProjectileFromPool();
		newArrow.SetType(Constants.OtherObjects.ProjectileTypes.Arrow);
		newArrow.transform.parent = transform;
		if (fromBow)
		{
			newArrow.transform.position = new Vector3(bowSprite.transform.position.x + bowSprite.GetBounds().extents.x + newArrow.GetBounds().extents.x * 0.5f * Mathf.Cos(45), bowSprite.transform.position.y + bowSprite.GetBounds().extents.y + newArrow.GetBounds().extents.x * 0.5f * Mathf.Sin(45), -6);
		}
		else
		{
			newArrow.transform.position = new Vector3(MainManager.Instance.GlobalCameraRect.xMin - newArrow.GetBounds().extents.x * 0.5f * Mathf.Cos(45), bowSprite.transform.position.y + bowSprite.GetBounds().extents.y + newArrow.GetBounds().extents.x * 0.5f * Mathf.Sin(45), -6);
		}
		newArrow.OnEnemyContacted += HandleProjectileOnEnemyContacted;
		newArrow.OnDestroy += HandleProjectileOnDestroy;
		allProjectilesList.Add(newArrow);
		// The third Init argument is 0 for bow arrows and 1 for periodic arrows.
		newArrow.Init(this, player, fromBow ? 0 : 1);
		MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.ArrowShoot, 1.0f, 0.0f, Random.Range(0.8f , 1.2f), 0.1f);
	}
	
	/// <summary>
	/// Drops a poison or support poison from above the screen. The x defaults to a random point
	/// between just in front of the knight and 0.98 × the right edge, is aimed at a random
	/// on-screen monster when there is one, and has a 10% chance of being aimed at an on-screen
	/// rushing boss instead; leads are clamped to the same range.
	/// </summary>
	public void DropPoison(bool normalDrop)
	{
		ProjectileController newPoison = miniPool.GetProjectileFromPool();
		newPoison.SetType(normalDrop ? Constants.OtherObjects.ProjectileTypes.PoisonDrop : Constants.OtherObjects.ProjectileTypes.PoisonSupportDrop);
		newPoison.transform.parent = transform;
		float xNewPos = Random.Range(playerDefaultX + player.GetCollisionBounds().extents.x + 0.7f, MainManager.Instance.GlobalCameraRect.xMax * 0.98f);
		List<MonsterController> activeMonstersList = new List<MonsterController>();
		// Only monsters left of the camera's right edge are candidates; the walk stops at the
		// first one beyond it.
		for (MonsterController mc = activeMonsterNearestToPlayer; mc != null && mc.transform.position.x < (MainManager.Instance.GlobalCameraRect.xMax); mc = mc.ActiveMonsterToTheRight)
		{
			activeMonstersList.Add(mc);
		}
		if (activeMonstersList.Count > 0)
		{
			int randomIndex = Random.Range(0, activeMonstersList.Count);
			// The lead uses the monster's speed relative to the knight's scrolling speed, with a
			// gravity of 30.
			float xPosOffset = GetFallingProjectileXOffset(activeMonstersList[randomIndex].GetCollider().size.y, ((activeMonstersList[randomIndex].Speed.x - player.Speed.x) / 100f) * 60, newPoison.GetBounds().extents.y, 30);
			xNewPos = Mathf.Clamp(activeMonstersList[randomIndex].transform.position.x + xPosOffset, playerDefaultX + player.GetCollisionBounds().extents.x + 0.7f, MainManager.Instance.GlobalCameraRect.xMax * 0.98f);
		}
		
		if (activeObjective.Type == ObjectiveData.Types.KillBoss && boss.State == Constants.Enemy.BossStates.RushingNow && boss.IsStillAlive && boss.transform.position.x > MainManager.Instance.GlobalCameraRect.xMin && boss.transform.position.x < MainManager.Instance.GlobalCameraRect.xMax && Random.value <= 0.1f)
		{
			float xPosOffset = GetFallingProjectileXOffset(boss.GetCollider().size.y, (boss.Speed.x / 100f) * 60, newPoison.GetBounds().extents.y, 30);
			xNewPos = Mathf.Clamp(boss.transform.position.x + xPosOffset, playerDefaultX + player.GetCollisionBounds().extents.x + 0.7f, MainManager.Instance.GlobalCameraRect.xMax * 0.98f);
		}
		else if (activeObjective.Type == ObjectiveData.Types.KillMegaBoss && megaBoss.State == Constants.Enemy.BossStates.RushingNow && megaBoss.IsStillAlive && megaBoss.transform.position.x > MainManager.Instance.GlobalCameraRect.xMin && megaBoss.transform.position.x < MainManager.Instance.GlobalCameraRect.xMax && Random.value <= 0.1f)
		{
			float xPosOffset = GetFallingProjectileXOffset(megaBoss.GetCollider().size.y, (megaBoss.Speed.x / 100f) * 60, newPoison.GetBounds().extents.y, 30);
			xNewPos = Mathf.Clamp(megaBoss.transform.position.x + xPosOffset, playerDefaultX + player.GetCollisionBounds().extents.x + 0.7f, MainManager.Instance.GlobalCameraRect.xMax * 0.98f);
		}
		
		newPoison.transform.position = new Vector3(xNewPos, MainManager.Instance.GlobalCameraRect.yMax + newPoison.GetBounds().extents.y, -6);
		newPoison.OnEnemyContacted += HandleProjectileOnEnemyContacted;
		newPoison.OnDestroy += HandleProjectileOnDestroy;
		newPoison.Init(this, player, 0);
		allProjectilesList.Add(newPoison);
		MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.PoisonDrop, 1.0f, 0.0f, 1.0f, 0.1f);
	}
	
	/// <summary>
	/// Estimates how far a target moves while a projectile falls from the top of the camera to the
	/// top of the target, assuming it starts at rest and falls with constant acceleration. The
	/// final speed is √(2·g·d) and the fall time is d / (v/2); for example, d = 7.5 and g = 15 give
	/// a speed of 15 and 1 s, so the offset equals the target's speed.
	/// </summary>
	private float GetFallingProjectileXOffset(float targetHeight, float targetSpeed, float projectileHalfHeight, float gravity)
	{
		// The fall distance runs to the ground line plus the target height plus the projectile's
		// half height, so the contact happens at the projectile's bottom edge.
		float totalDistanceToGo = Mathf.Abs(MainManager.Instance.GlobalCameraRect.yMax - (transform.position.y - 3.56f + targetHeight + projectileHalfHeight));
		float Vo = 0;
		float Vf = Mathf.Sqrt(2f * totalDistanceToGo * gravity);
		float time = totalDistanceToGo / ((Vo + Vf) / 2f);
		return targetSpeed * time;
	}
	
	/// <summary>
	/// Applies a projectile's contact by its type: snowball, cannonball with boss bonus and
	/// optional splash, arrow, two kinds of poison that load damage onto the target, and dragon
	/// fireballs that are either a single hit with optional splash or a critical hit on every
	/// enemy. Damage always goes through HitEnemy.
	/// </summary>
	private void HandleProjectileOnEnemyContacted(ProjectileController target, GameObject contactingEnemyGameObject)
	{
		
		ScottGarland.BigInteger damage = 0;
		switch (target.Type)
		{
			case Constants.OtherObjects.ProjectileTypes.Snowball:
				damage = GetActualPlayerDamage(Constants.Gameplay.EquipmentAffectedPropertyTypes.SnowDamage);
				StartCoroutine(CreateSnowballExplosionCoroutine(target.transform.position, false));
				MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.SnowHit, 1.0f, 0.0f, 1.0f, 0.1f);
				HitEnemy(contactingEnemyGameObject, damage, Constants.Gameplay.DamageTypes.Snowball, false);
				break;
			case Constants.OtherObjects.ProjectileTypes.Cannonball:
				// The cannonball's own multiplier (raised by the 20-ball cap) scales the cannon
				// damage, and bosses get the artefact bonus on top.
				damage = GetActualPlayerDamage(Constants.Gameplay.EquipmentAffectedPropertyTypes.CannonDamage) * target.DamageMultiplier;
				if (contactingEnemyGameObject.tag == "Boss")
				{
					damage = Utils.MultiplyBigIntegerByFloat(damage, 1 + Constants.Gameplay.GetCannonBossDamageBonusMultiplier(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.CannonDealsMoreDamageToBoss]));
				}
				CreateCannonBallExplosion(target.transform.position, (artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.CannonSplash] > 0));
				MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.CriticalHit, 1.0f, 0.0f, Random.Range(0.8f , 1.2f), 0.1f);
				HitEnemy(contactingEnemyGameObject, damage, Constants.Gameplay.DamageTypes.Cannon, false);
				if (artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.CannonSplash] > 0)
				{
					// The projectile's collider is disabled during the overlap query so it does
					// not appear in the results, and re-enabled afterwards.
					CircleCollider2D currentProjectileCollider2D = target.GetComponent<CircleCollider2D>();
					currentProjectileCollider2D.enabled = false;
					Vector2 origin = new Vector2(target.transform.position.x, target.transform.position.y);
					Collider2D[] collidersArray = Physics2D.OverlapCircleAll(origin, 2.0f);
					foreach (Collider2D c2d in collidersArray)
					{
						if (c2d.gameObject == contactingEnemyGameObject) continue;
						if (c2d.tag == "Monster" || c2d.tag == "Boss")
						{
							float distance = Mathf.Abs(c2d.transform.position.x - origin.x);
							// Splash falloff uses horizontal distance only: 1 - distance/2, kept
							// between 0 and 0.75, so 0.5 units away gives 0.75, 1 unit gives 0.5
							// and 1.8 units gives about 0.1. The struck enemy is skipped.
							float distanceMultiplier = Mathf.Clamp(1 - distance / 2, 0, 0.75f);
							damage = GetActualPlayerDamage(Constants.Gameplay.EquipmentAffectedPropertyTypes.CannonDamage) * target.DamageMultiplier;
							damage = Utils.MultiplyBigIntegerByFloat(damage, distanceMultiplier);
							// Hits whose scaled damage comes to zero are skipped.
							if (damage > 0)
							{
								HitEnemy(c2d.gameObject, damage, Constants.Gameplay.DamageTypes.Cannon, false);
							}
						}
					}
					currentProjectileCollider2D.enabled = true;
				}
				break;
			case Constants.OtherObjects.ProjectileTypes.Arrow:
				// Arrows deal the player's base damage (argument 0) times ArrowDamageMultiplier.
				damage = player.GetActualDamage(0, true) * MainManager.Instance.DynamicBalanceData.ArrowDamageMultiplier;
				HitEnemy(contactingEnemyGameObject, damage, Constants.Gameplay.DamageTypes.Bow, false);
				break;
			case Constants.OtherObjects.ProjectileTypes.PoisonDrop:
				damage = GetActualPlayerDamage(Constants.Gameplay.EquipmentAffectedPropertyTypes.PoisonDamage);
				// Poison adds its damage to the target's absorbed pool and registers a zero-damage
				// hit with no text; the damage is then applied by the enemy's poison ticks.
				if (contactingEnemyGameObject.tag == "Monster")
				{
					contactingEnemyGameObject.GetComponent<MonsterController>().PoisonDamageAbsorbed += damage;
				}
				else if (contactingEnemyGameObject.tag == "Boss")
				{
					contactingEnemyGameObject.GetComponent<BossController>().PoisonDamageAbsorbed += damage;
				}
				HitEnemy(contactingEnemyGameObject, 0, Constants.Gameplay.DamageTypes.Poison, false, false);
				break;
			case Constants.OtherObjects.ProjectileTypes.PoisonSupportDrop:
				// Support poison loads 20% of the player's base damage instead of the poison
				// upgrade value.
				damage = Utils.MultiplyBigIntegerByFloat(player.GetActualDamage(0, true), 0.2f);
				if (contactingEnemyGameObject.tag == "Monster")
				{
					contactingEnemyGameObject.GetComponent<MonsterController>().PoisonDamageAbsorbed += damage;
				}
				else if (contactingEnemyGameObject.tag == "Boss")
				{
					contactingEnemyGameObject.GetComponent<BossController>().PoisonDamageAbsorbed += damage;
				}
				HitEnemy(contactingEnemyGameObject, 0, Constants.Gameplay.DamageTypes.Poison, false, false);
				break;
			case Constants.OtherObjects.ProjectileTypes.DragonFireball:
				// Fireball damage is the knight's balance value at the current hero level,
				// multiplied by 10 while the damage potion is active.
				damage = MainManager.Instance.DynamicBalanceData.KnightDamageList[upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] - 1];
				if (player.Damage10XPotionApplied)
				{
					damage *= 10;
				}
				// A fireball whose multiplier equals DragonCriticalDamageMultiplier counts as
				// critical: the multiplied damage hits every monster in the chain and the current
				// objective's rushing boss, with an aura blast and a camera shake.
				if (target.DamageMultiplier == MainManager.Instance.DynamicBalanceData.DragonCriticalDamageMultiplier)
				{
					damage *= target.DamageMultiplier;
					miniPool.CreatePlayerAuraExplosion(new Vector3(target.transform.position.x, target.transform.position.y, -7));
					MainManager.Instance.ShakeCamera(0.4f, 0.75f);
					for (MonsterController mc = activeMonsterNearestToPlayer; mc != null; mc = mc.ActiveMonsterToTheRight)
					{
						HitEnemy(mc.gameObject, damage, Constants.Gameplay.DamageTypes.OtherDamage, false);
					}
					if (activeObjective.Type == ObjectiveData.Types.KillBoss && boss.State == Constants.Enemy.BossStates.RushingNow && boss.IsStillAlive)
					{
						HitEnemy(boss.gameObject, damage, Constants.Gameplay.DamageTypes.OtherDamage, false);
					}
					else if (activeObjective.Type == ObjectiveData.Types.KillMegaBoss && megaBoss.State == Constants.Enemy.BossStates.RushingNow && megaBoss.IsStillAlive)
					{
						HitEnemy(megaBoss.gameObject, damage, Constants.Gameplay.DamageTypes.OtherDamage, false);
					}
				}
				else
				{
					HitEnemy(contactingEnemyGameObject, damage, Constants.Gameplay.DamageTypes.OtherDamage, false);
					// With DragonSplash on, a normal fireball splashes like a cannonball, using
					// the same falloff over 2 units.
					if (MainManager.Instance.DynamicBalanceData.DragonSplash)
					{
						CircleCollider2D currentProjectileCollider2D = target.GetComponent<CircleCollider2D>();
						currentProjectileCollider2D.enabled = false;
						Vector2 origin = new Vector2(target.transform.position.x, target.transform.position.y);
						Collider2D[] collidersArray = Physics2D.OverlapCircleAll(origin, 2.0f);
						foreach (Collider2D c2d in collidersArray)
						{
							if (c2d.gameObject == contactingEnemyGameObject) continue;
							if (c2d.tag == "Monster" || c2d.tag == "Boss")
							{
								float distance = Mathf.Abs(c2d.transform.position.x - origin.x);
								float distanceMultiplier = Mathf.Clamp(1 - distance / 2, 0, 0.75f);
								damage = MainManager.Instance.DynamicBalanceData.KnightDamageList[upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] - 1];
								if (player.Damage10XPotionApplied)
								{
									damage *= 10;
								}
								damage = Utils.MultiplyBigIntegerByFloat(damage, distanceMultiplier);
								if (damage > 0)
								{
									HitEnemy(c2d.gameObject, damage, Constants.Gameplay.DamageTypes.OtherDamage, false);
								}
							}
						}
						currentProjectileCollider2D.enabled = true;
					}
				}
				CreateDragonFireballExplosion(new Vector3(target.transform.position.x, target.transform.position.y, -7));
				MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.CriticalHit, 1.0f, 0.0f, Random.Range(0.8f , 1.2f), 0.1f);
				break;
		}
	}
	
	/// <summary>
	/// Detaches this manager's handlers and queues the projectile; InfrequentUpdate removes it from
	/// the lists and returns it to the pool after its update loops.
	/// </summary>
	private void HandleProjectileOnDestroy(ProjectileController target)
	{
		target.OnEnemyContacted -= HandleProjectileOnEnemyContacted;
		target.OnDestroy -= HandleProjectileOnDestroy;
		projectilesToDestroyList.Add(target);
	}
	
	/// <summary>
	/// Mirrors a powerup's state on its cooldown button; the button for target.Type must exist in
	/// PowerupButtonsDictionary, since the indexer throws otherwise.
	/// </summary>
	private void HandlePowerupManagerOnPowerupStateChanged(PowerupManager.PowerupData target)
	{
		CooldownButton cooldownButton = gui.GameplayBar.PowerupButtonsDictionary[target.Type];
		
		// Refreshing button data if needed
		switch (target.State)
		{
			case PowerupManager.PowerupStates.Available:
				if (target.Type == Constants.Gameplay.PowerupTypes.RapidSlash)
				{
					// A Rapid Slash that is available but partly used shows its use fraction; for
					// example, 2 of 5 seconds left gives 0.6 and the Using state, while a fresh
					// one shows Available.
					float cooldown = 1.0f - target.UseTimeLeft / target.InitialUseTime;
					if (Utils.CompareFloatApprox(cooldown, 0.0f) > 0)
					{
						cooldownButton.SetStateAndCooldown(CooldownButton.States.Using, cooldown);
					}
					else
					{
						cooldownButton.SetStateAndCooldown(CooldownButton.States.Available, cooldown);
					}
				}
				else
				{
					cooldownButton.SetStateAndCooldown(CooldownButton.States.Available, 0.0f);
				}
				break;
			case PowerupManager.PowerupStates.Using:
				cooldownButton.SetStateAndCooldown(CooldownButton.States.Using, 1.0f - target.UseTimeLeft / target.InitialUseTime);
				break;
			case PowerupManager.PowerupStates.Reloading:
				if (target.IsRefillingNow && cooldownButton.CooldownValue.HasValue)
				{
					// While a refill is running, the button eases from its current value toward
					// full, using a factor that rises as the time to AvailableDate shrinks over
					// 0.2 s; 0.1 s left gives 0.75 - 0.375 = 0.375.
					cooldownButton.SetStateAndCooldown(CooldownButton.States.Reloading, Mathf.Lerp(cooldownButton.CooldownValue.Value, 1.0f, 0.75f - (float)((target.AvailableDate - System.DateTime.UtcNow).TotalSeconds / 0.2f) * 0.75f));
				}
				else
				{
					// Normal reloading shows the elapsed fraction; 30 s left of a 60 s cooldown
					// gives 0.5.
					cooldownButton.SetStateAndCooldown(CooldownButton.States.Reloading, 1.0f - (float)((target.AvailableDate - System.DateTime.UtcNow).TotalSeconds / target.InitialCooldownTime));
				}
				break;
			case PowerupManager.PowerupStates.Blocked:
				cooldownButton.SetStateAndCooldown(CooldownButton.States.Unavailable, 0.0f);
				break;
		}
	}
	
	private void HandlePowerupManagerOnReloadingChanged()
	{
	}
	
	/// <summary>
	/// Tries to use the pressed powerup, showing a use effect on success and playing an error sound
	/// on failure, then gives feedback for that type: a notice when there is no target, a use sound
	/// on success, and hiding the lightning or cannon tip once that powerup has been used.
	/// </summary>
	private void HandleGUIGameplayBarOnPowerupButtonDown(CooldownButton target)
	{
		bool result = powerupManager.UsePowerup(target.AssociatedType);
		if (result)
		{
			miniPool.CreatePowerupUseEffect(gui.GameplayBar.PowerupButtonsDictionary[target.AssociatedType].transform.position - Vector3.forward * 5.0f);
		}
		else
		{
			MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.Error, 1.0f, 0.0f, 1.0f, 0.1f);
		}
		switch (target.AssociatedType)
		{
			case Constants.Gameplay.PowerupTypes.Spear:
				break;
			case Constants.Gameplay.PowerupTypes.Lightning:
				if (!result)
				{
					gui.ShowNotification(MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.LightningNoOneToStrike));
				}
				else
				{
					// Using lightning also marks its tip as shown, so MonsterHitFinishedCallback
					// will not show it later.
					lightningTutorialIsShown = true;
					lightningTutorial.Hide();
				}
				break;
			case Constants.Gameplay.PowerupTypes.Snowball:
				if (!result)
				{
					gui.ShowNotification(MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.SnowballOnlyForBosses));
				}
				break;
			case Constants.Gameplay.PowerupTypes.Cannon:
				if (result)
				{
					MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.CannonUse, 1.0f, 0.0f, 1.0f, 0.1f);
					cannonTutorialIsShown = true;
					cannonTutorial.Hide();
				}
				break;
			case Constants.Gameplay.PowerupTypes.Bow:
				if (result)
				{
					MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.BowUse, 1.0f, 0.0f, 1.0f, 0.1f);
				}
				break;
			case Constants.Gameplay.PowerupTypes.Poison:
				break;
			case Constants.Gameplay.PowerupTypes.Fire:
				if (result)
				{
					MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.FireUse, 1.0f, 0.0f, 1.0f, 0.1f);
				}
				break;
			case Constants.Gameplay.PowerupTypes.Freeze:
				if (result)
				{
					MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.FreezeUse, 1.0f, 0.0f, 1.0f, 0.1f);
				}
				else
				{
					gui.ShowNotification(MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.FreezeOnlyForBosses));
				}
				break;
			case Constants.Gameplay.PowerupTypes.RapidSlash:
				if (result)
				{
					MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.RapidSlashUse, 1.0f, 0.0f, 1.0f, 0.1f);
				}
				else
				{
					gui.ShowNotification(MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.Unavailable));
				}
				break;
		}
	}
	
	private void HandleGUIGameplayBarOnPowerupButtonRelease(CooldownButton target)
	{
		if (target.AssociatedType == Constants.Gameplay.PowerupTypes.RapidSlash)
		{
			// Rapid Slash is a hold action; releasing the button ends it in the powerup manager.
			powerupManager.ReleaseRapidSlash();
		}
	}
	
	/// <summary>
	/// Explains a locked powerup: asks the balance data how many more bosses unlock the next
	/// powerup and reports that count plus one, or, when the count is 0, names the current boss to
	/// slay.
	/// </summary>
	private void HandleGUIGameplayBarOnLockedPowerupButtonDown(CooldownButton target)
	{
		//Notification a powerup is unavailable
		Constants.Gameplay.PowerupTypes? newPossiblePowerupType = null;
		int newPossibleBossesDefeated = 0;
		// Before any progress (first mega boss level, boss level 1, boss alive) the lookup is
		// skipped and the message falls back to the current boss.
		if (actualMegabossLevel > 1 || bossLevel > 1 || !boss.IsStillAlive)
		{
			MainManager.Instance.DynamicBalanceData.GetNextPowerupData(actualMegabossLevel, megaBossLevel, bossLevel, boss.IsStillAlive || activeObjective.Type == ObjectiveData.Types.KillBoss, powerupManager.GetIfPowerupIsUnlocked, ref newPossiblePowerupType, ref newPossibleBossesDefeated);
		}
		if (newPossibleBossesDefeated > 0)
		{
			gui.ShowNotification(MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.SlayXBosses, new string[]{(newPossibleBossesDefeated + 1).ToString()}));
		}
		else
		{
			gui.ShowNotification(MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.SlayCurrentBoss, new string[]{MainManager.Instance.GlobalLocalization.GetIndexedEntry(LocalizationManager.IndexedEntries.BossXXXname, GetBossTypeByLevel(bossLevel))}));
		}
		MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.Error, 1.0f, 0.0f, 1.0f, 0.1f);
	}
	
	public void SetSpearMode(bool active)
	{
		player.SetSpearModeActive(active);
	}
	
	/// <summary>
	/// Collects lightning targets: every monster left of the camera's right edge for the powerup,
	/// or one random such monster otherwise; the current rushing, on-screen boss is added for the
	/// powerup, or when no monster qualified.
	/// </summary>
	public List<IHittable> GetLightningTargets(bool fromPowerup)
	{
		//Determining targets
		List<IHittable> lightningTargets = new List<IHittable>();
		for (MonsterController mc = activeMonsterNearestToPlayer; mc != null && mc.transform.position.x < MainManager.Instance.GlobalCameraRect.xMax; mc = mc.ActiveMonsterToTheRight)
		{
			lightningTargets.Add(mc);
		}
		if (!fromPowerup && lightningTargets.Count > 0)
		{
			IHittable temp = lightningTargets[Random.Range(0, lightningTargets.Count)];
			lightningTargets = new List<IHittable>(){temp};
		}
		// The boss is only a target while its x lies strictly inside the camera's horizontal
		// range.
		if (activeObjective.Type == ObjectiveData.Types.KillBoss && boss.State == Constants.Enemy.BossStates.RushingNow && boss.IsStillAlive && boss.transform.position.x > MainManager.Instance.GlobalCameraRect.xMin && boss.transform.position.x < MainManager.Instance.GlobalCameraRect.xMax && (fromPowerup || lightningTargets.Count < 1))
		{
			lightningTargets.Add(boss);
		}
		else if (activeObjective.Type == ObjectiveData.Types.KillMegaBoss && megaBoss.State == Constants.Enemy.BossStates.RushingNow && megaBoss.IsStillAlive && megaBoss.transform.position.x > MainManager.Instance.GlobalCameraRect.xMin && megaBoss.transform.position.x < MainManager.Instance.GlobalCameraRect.xMax && (fromPowerup || lightningTargets.Count < 1))
		{
			lightningTargets.Add(megaBoss);
		}
		return lightningTargets;
	}
	
	/// <summary>
	/// Strikes each target once, with upgrade-based damage for the powerup or health-based damage
	/// for single strikes, then animates the bolts for 0.3 s, following the targets, before
	/// returning the sprites to the pool.
	/// </summary>
	public IEnumerator LightningCoroutine(bool fromPowerup, List<IHittable> lightningTargets)
	{
		//Determining the lightning damage
		ScottGarland.BigInteger damage = null;
		if (fromPowerup)
		{
			damage = GetActualPlayerDamage(Constants.Gameplay.EquipmentAffectedPropertyTypes.LightningDamage);
		}
		else
		{
			// Single-strike damage depends on the first target: a normal monster's whole current
			// health, half a strong monster's initial health, 6% of a boss's initial health, or 2%
			// (1% on its last life) of a mega boss's initial health, with a minimum of 1.
			switch (lightningTargets[0].GetEnemyType())
			{
				case Constants.Enemy.EnemyTypes.Monster:
					damage = ((MonsterController)lightningTargets[0]).Health;
					break;
				case Constants.Enemy.EnemyTypes.StrongMonster:
					damage = Utils.MultiplyBigIntegerByFloat(((MonsterController)lightningTargets[0]).InitialHealth, 0.5f);
					break;
				case Constants.Enemy.EnemyTypes.Boss:
					damage = Utils.MultiplyBigIntegerByFloat(((BossController)lightningTargets[0]).InitialHealth , 0.06f);
					break;
				case Constants.Enemy.EnemyTypes.MegaBoss:
					BossController bc = (BossController)lightningTargets[0];
					if (bc.Lives > 1)
					{
						damage = Utils.MultiplyBigIntegerByFloat(bc.InitialHealth, 0.02f);
					}
					else
					{
						damage = Utils.MultiplyBigIntegerByFloat(bc.InitialHealth, 0.01f);
					}
					break;
			}
			if (damage <= 0)
			{
				damage = 1;
			}
		}
		
		//Shake the camera
		MainManager.Instance.ShakeCamera(0.4f, fromPowerup ? 1.0f : 0.75f);
		
		//Lightning sound!
		MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.LightningUse, 1.0f, 0.0f, 1.0f, 0.1f);
		
		//Spawning visual
		List<tk2dTiledSprite> lightningTiledSpritesList = new List<tk2dTiledSprite>();
		List<tk2dSprite> lightningHitSpritesList = new List<tk2dSprite>();
		// All targets are hit in the same frame; the bolt sprites are only visual.
		for (int i = 0; i < lightningTargets.Count; i++)
		{
			//Spawning tiled sprites
			tk2dTiledSprite newLightningTiled = MainManager.Instance.Pool.GetNextDynamicTiledSprite();
			newLightningTiled.transform.parent = transform;
			newLightningTiled.transform.position = new Vector3(lightningTargets[i].GetCenterPosition().x, MainManager.Instance.GlobalCameraRect.yMax, lightningTargets[i].GetCenterPosition().z - 2.1f);
			newLightningTiled.SetSprite(MainManager.Instance.GameplayAtlas, "sp_02_b");
			newLightningTiled.scale = new Vector2(1.0f, 2.0f);
			newLightningTiled.anchor = tk2dBaseSprite.Anchor.UpperCenter;
			// The bolt length runs from the top edge to the target's centre, converted at 100 per
			// unit and divided by the vertical tile scale, minus up to 32 at random so the tip
			// flickers.
			newLightningTiled.dimensions = new Vector2(32, (newLightningTiled.transform.position.y - lightningTargets[i].GetCenterPosition().y) * 100 / newLightningTiled.scale.y - Random.Range(0, 32));
			newLightningTiled.transform.localScale = new Vector3(newLightningTiled.transform.localScale.x * (Random.value >= 0.5f ? -1 : 1), newLightningTiled.transform.localScale.y, newLightningTiled.transform.localScale.z);
			lightningTiledSpritesList.Add(newLightningTiled);
			
			//Spawning hit sprites
			tk2dSprite newLightningHit = MainManager.Instance.Pool.GetNextDynamicSprite();
			newLightningHit.transform.parent = transform;
			newLightningHit.transform.position = new Vector3(lightningTargets[i].GetCenterPosition().x, lightningTargets[i].GetCenterPosition().y, lightningTargets[i].GetCenterPosition().z - 2.0f);
			newLightningHit.SetSprite(MainManager.Instance.GameplayAtlas, Random.value >= 0.5f ? "sp_02_c" : "sp_02_d");
			newLightningHit.transform.transform.rotation = Quaternion.AngleAxis(Random.Range(-20, 20), Vector3.forward);
			// The impact sprite grows with the enemy type: 1.5 for strong monsters, 2.5 for
			// bosses, 3.5 for the mega boss, 1 otherwise.
			if (lightningTargets[i].GetEnemyType() == Constants.Enemy.EnemyTypes.StrongMonster)
			{
				newLightningHit.scale = new Vector3(1.5f, 1.5f, 1.0f);
			}
			else if (lightningTargets[i].GetEnemyType() == Constants.Enemy.EnemyTypes.Boss)
			{
				newLightningHit.scale = new Vector3(2.5f, 2.5f, 1.0f);
			}
			else if (lightningTargets[i].GetEnemyType() == Constants.Enemy.EnemyTypes.MegaBoss)
			{
				newLightningHit.scale = new Vector3(3.5f, 3.5f, 1.0f);
			}
			else
			{
				newLightningHit.scale = new Vector3(1.0f, 1.0f, 1.0f);
			}
			lightningHitSpritesList.Add(newLightningHit);
			
			//Damage!
			HitEnemy(lightningTargets[i].GetGameObject(), damage, Constants.Gameplay.DamageTypes.Lightning, false);
		}
		
		// Wait till the lightning disappears
		float useTimeLeft = 0.3f;
		// Steps of 0.05 s re-aim each bolt at its moving target and swap the impact frame, about
		// six steps in all, with no wait after the last.
		while (useTimeLeft > 0)
		{
			for (int j = 0; j < lightningTiledSpritesList.Count; j++)
			{
				lightningTiledSpritesList[j].transform.position = new Vector3(lightningTargets[j].GetCenterPosition().x, lightningTiledSpritesList[j].transform.position.y, lightningTiledSpritesList[j].transform.position.z);
				lightningTiledSpritesList[j].dimensions = new Vector2(32, (lightningTiledSpritesList[j].transform.position.y - lightningTargets[j].GetCenterPosition().y) * 100 / lightningTiledSpritesList[j].scale.y - Random.Range(0, 32));
				lightningTiledSpritesList[j].transform.localScale = new Vector3(lightningTiledSpritesList[j].transform.localScale.x * (Random.value >= 0.5f ? -1 : 1), lightningTiledSpritesList[j].transform.localScale.y, lightningTiledSpritesList[j].transform.localScale.z);
				lightningHitSpritesList[j].SetSprite(lightningHitSpritesList[j].CurrentSprite.name == "sp_02_c" ? "sp_02_d" : "sp_02_c");
				lightningHitSpritesList[j].transform.position = new Vector3(lightningTargets[j].GetCenterPosition().x, lightningTargets[j].GetCenterPosition().y, lightningHitSpritesList[j].transform.position.z);
			}
			useTimeLeft -= 0.05f;
			if (useTimeLeft > 0)
			{
				yield return new WaitForSeconds(0.05f);
			}
		}
		//Removing the lightning
		for (int j = 0; j < lightningTiledSpritesList.Count && j < lightningHitSpritesList.Count; j++)
		{
			// Every sprite taken from the pool is returned here, in pairs.
			MainManager.Instance.Pool.FinishUsingTiledSprite(lightningTiledSpritesList[j]);
			MainManager.Instance.Pool.FinishUsingSprite(lightningHitSpritesList[j]);
		}
		lightningTiledSpritesList.Clear();
		lightningHitSpritesList.Clear();
	}
	
	/// <summary>
	/// Returns the current objective's boss only while it rushes and is alive, otherwise null; the
	/// snowball and freeze powerups use null to mean there is no target.
	/// </summary>
	public BossController GetSnowballOrFreezeTarget()
	{
		if (activeObjective.Type == ObjectiveData.Types.KillBoss && boss.State == Constants.Enemy.BossStates.RushingNow && boss.IsStillAlive)
		{
			return boss;
		}
		else if (activeObjective.Type == ObjectiveData.Types.KillMegaBoss && megaBoss.State == Constants.Enemy.BossStates.RushingNow && megaBoss.IsStillAlive)
		{
			return megaBoss;
		}
		return null;
	}
	
	public void UpdateFireImmunityIntervals()
	{
	}
	
	public void FreezeTarget(BossController target)
	{
		target.Freeze(true);
	}
	
	public void UnfreezeAllTargets()
	{
		// Both bosses are unfrozen, whichever one was frozen.
		boss.Freeze(false);
		megaBoss.Freeze(false);
	}
	
	/// <summary>
	/// Applies a potion or extends it. An active potion gains the full duration, or overrideTimeout
	/// when given (60 s left plus 180 gives 240), without re-running its effect. A new potion
	/// switches on its effect and is added to both the timeout map and the active list.
	/// </summary>
	private void ApplyPotion(PotionData craftedPotion, bool originalPotionUse, bool subtractIngredients, int? overrideTimeout = null)
	{
		//Applying the potion
		if (potionTimeoutsDictionary.ContainsKey(craftedPotion.Type))
		{
			potionTimeoutsDictionary[craftedPotion.Type] += (overrideTimeout != null ? (int)overrideTimeout : craftedPotion.Duration);
			gui.ShowNotification(MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.PotionExtended, new string[]{craftedPotion.NameData.GetName()}));
		}
		else
		{
			switch (craftedPotion.Type)
			{
				case Constants.Gameplay.PotionTypes.EnemiesSpawnDamagedFor5Minutes:
					BurstPlayerAura();
					break;
				case Constants.Gameplay.PotionTypes.SpearDeals4xDamageFor3Minutes:
					player.SuperSpearPotionApplied = true;
					break;
				case Constants.Gameplay.PotionTypes.CooldownsAre2XFasterFor3Minutes:
					powerupManager.AllPowerupsOneThirdCooldownsTempBooster = true;
					break;
				case Constants.Gameplay.PotionTypes.SpearIsEquippedFor5Minutes:
					powerupManager.SetPowerupBlocked(Constants.Gameplay.PowerupTypes.Spear, true);
					SetSpearMode(true);
					break;
				case Constants.Gameplay.PotionTypes.SingleLightningStrikesFor3Minutes:
					powerupManager.SetPowerupBlocked(Constants.Gameplay.PowerupTypes.Lightning, true);
					singleLightningStrikesAreActive = true;
					break;
				case Constants.Gameplay.PotionTypes.AllDamage10XFor1Minute:
					player.Damage10XPotionApplied = true;
					break;
				case Constants.Gameplay.PotionTypes.CriticalChance50For30Sec:
					player.Critical50PotionApplied = true;
					break;
				case Constants.Gameplay.PotionTypes.FirePotion:
					endlessCrowdModeIsActive = true;
					break;
				case Constants.Gameplay.PotionTypes.RandomPoisonDropsAfterTapsFor3Minutes:
					randomPoisonDropsAfterTapsIsActive = true;
					break;
				case Constants.Gameplay.PotionTypes.SuperTapDamageAfterTapsFor1Minute:
					superTapDamageAfterTapsIsActive = true;
					break;
				case Constants.Gameplay.PotionTypes.EndlessAttackFor1Minute:
					endlessAttackFromPotionIsActive = true;
					powerupManager.SetPowerupBlocked(Constants.Gameplay.PowerupTypes.RapidSlash, (endlessAttackFromPotionIsActive || (rageModeIsActive && artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.RageModeAdrenaline] > 0)));
					break;
				case Constants.Gameplay.PotionTypes.BounceBackBossFor1Minute:
					bounceBackFromPotionIsActive = true;
					bounceBackHitCounterFromPotion = 0;
					break;
				case Constants.Gameplay.PotionTypes.DragonHelperUpgrade:
					PurpleDragonHelperController pdhc = (PurpleDragonHelperController)dragonHelpersList[0]; //We know for sure that DragonHelper1 will be always up to this moment
					pdhc.SetFuryMode(true);
					break;
				case Constants.Gameplay.PotionTypes.SkullForBoss1:
				case Constants.Gameplay.PotionTypes.SkullForBoss2:
				case Constants.Gameplay.PotionTypes.SkullForBoss3:
					break;
			}
			// An override replaces the potion's normal duration; ReapplyPotionsFromStartup uses
			// this to restore remaining time.
			potionTimeoutsDictionary.Add(craftedPotion.Type, overrideTimeout != null ? (int)overrideTimeout : craftedPotion.Duration);
			activePotionsList.Add(craftedPotion.Type);
			gui.ShowNotification(MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.PotionActivated, new string[]{craftedPotion.NameData.GetName()}));
		}
	}
	
	private void HandleGUIActivePotionsButtonOnClick()
	{
		gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsWindow(gui.TopGUIOverlay.ActivePotionsListWindow, () => {
			// The window reads the live timeout map and list when it is shown, not when it is
			// queued.
			gui.TopGUIOverlay.ActivePotionsListWindow.SetData(potionTimeoutsDictionary, activePotionsList);
		}, null, true));
	}
	
	/// <summary>
	/// Handles a dragon helper's shot by its index in the list: index 0 fires a fireball that the
	/// FirstDragonCriticalFireball artefact may upgrade, index 2 fires a pooled projectile, and
	/// index 1 restarts the spikes sweep. A helper not in the list gives index -1 and does nothing.
	/// </summary>
	private void HandleDragonHelperOnShoot(DragonHelperController target)
	{
		int id = dragonHelpersList.IndexOf(target);
		
		if (id == 0 || id == 2)
		{
			ProjectileController newProjectile = miniPool.GetProjectileFromPool();
			if (id == 0)
			{
				PurpleDragonHelperController pdhc = (PurpleDragonHelperController)dragonHelpersList[0]; //We know for sure that DragonHelper1 will be always up to this moment
				newProjectile.SetType(Constants.OtherObjects.ProjectileTypes.DragonFireball);
			}
			newProjectile.transform.parent = transform;
			newProjectile.transform.position = new Vector3(target.transform.position.x + (target.GetBounds().extents.x * 0.5f), target.transform.position.y + (target.GetBounds().extents.y * 0.5f), -6);
			newProjectile.OnEnemyContacted += HandleProjectileOnEnemyContacted;
			newProjectile.OnDestroy += HandleProjectileOnDestroy;
			allProjectilesList.Add(newProjectile);
			newProjectile.Init(this, player, 0);
			// Critical fireballs follow the stun pattern: at counter 0 the shot is upgraded and
			// the counter refills to round(100 / chance ± 1).
			if (id == 0 && artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.FirstDragonCriticalFireball] > 0)
			{
				if (dragonCriticalFireballCounter > 0)
				{
					dragonCriticalFireballCounter--;
				}
				else
				{
					newProjectile.UpgradeToCritical();
					dragonCriticalFireballCounter = Mathf.RoundToInt(100 / MainManager.Instance.DynamicBalanceData.DragonCriticalChances[artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.FirstDragonCriticalFireball] - 1] + Random.Range(-1f, 1f));
				}
			}
		}
		else if (id == 1)
		{
			// Any running sweep is stopped first, so only one sweep moves the second dragon at a
			// time.
			if (secondDragonSpikesCoroutine != null)
			{
				StopCoroutine(secondDragonSpikesCoroutine);
				secondDragonSpikesCoroutine = null;
			}
			secondDragonSpikesCoroutine = StartCoroutine(SecondDragonSpikesCoroutine(true));
		}
	}
	
	/// <summary>
	/// Moves the second dragon across the screen and back. Going forward it starts at 5 units/s,
	/// speeds up by 15 per second to at most 15, and drops spikes every half spawn spacing from two
	/// spacings in front of the knight. Coming back it starts at 10 and drops spikes only with the
	/// reverse artefact. The forward pass starts the return pass itself.
	/// </summary>
	private IEnumerator SecondDragonSpikesCoroutine(bool forwardThrust)
	{
		dragonHelpersList[1].Sprite.FlipX = !forwardThrust;
		float targetX = MainManager.Instance.GlobalCameraRect.xMax + dragonHelpersList[1].GetBounds().extents.x;
		Vector2 currentColliderPosition = new Vector2(playerDefaultX + player.GetCollisionBounds().extents.x + MainManager.Instance.DynamicBalanceData.MonstersSpawnFillX * 2, transform.position.y - 3.56f);
		float acceleration = 5;
		if (!forwardThrust)
		{
			targetX = playerDefaultX;
			currentColliderPosition = new Vector2(MainManager.Instance.GlobalCameraRect.xMax - dragonHelpersList[1].GetBounds().extents.x, transform.position.y - 3.56f);
			acceleration = 10;
		}
		bool spawnSpikes = true;
		// && binds tighter than ||, so this reads as (forward and still left of the target) or
		// (returning and still right of it).
		while (forwardThrust && Utils.CompareFloatApprox(dragonHelpersList[1].transform.position.x, targetX, 0.001f) < 0 || !forwardThrust && Utils.CompareFloatApprox(dragonHelpersList[1].transform.position.x, targetX, 0.001f) > 0)
		{
			// The x is clamped between the knight's default x and just past the right edge, so the
			// loop always reaches its target.
			dragonHelpersList[1].transform.position = new Vector3(Mathf.Clamp(dragonHelpersList[1].transform.position.x + (acceleration * Time.smoothDeltaTime) * (forwardThrust ? 1 : -1), playerDefaultX, MainManager.Instance.GlobalCameraRect.xMax + dragonHelpersList[1].GetBounds().extents.x), dragonHelpersList[1].transform.position.y, dragonHelpersList[1].transform.position.z);
			acceleration = Mathf.Clamp(acceleration + 15 * Time.smoothDeltaTime, 0, 15);
			
			// Cooly spawn Dead Spikes
			if (spawnSpikes)
			{
				if (forwardThrust && dragonHelpersList[1].transform.position.x >= currentColliderPosition.x || !forwardThrust && artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.SecondDragonReverseSpikes] > 0 && dragonHelpersList[1].transform.position.x <= currentColliderPosition.x)
				{
					StartCoroutine(CreateDragonSpikesCoroutine(new Vector3(currentColliderPosition.x, transform.position.y - 3.56f - 0.2f, -6)));
					if (forwardThrust)
					{
						currentColliderPosition.x += MainManager.Instance.DynamicBalanceData.MonstersSpawnFillX * 0.5f;
					}
					else
					{
						currentColliderPosition.x -= MainManager.Instance.DynamicBalanceData.MonstersSpawnFillX * 0.5f;
					}
					// Spike placement stops once the next spike point would pass the right limit
					// or fall short of the first spike point.
					if (Utils.CompareFloatApprox(currentColliderPosition.x, MainManager.Instance.GlobalCameraRect.xMax - dragonHelpersList[1].GetBounds().extents.x, 0.001f) > 0 || Utils.CompareFloatApprox(currentColliderPosition.x, playerDefaultX + player.GetCollisionBounds().extents.x + MainManager.Instance.DynamicBalanceData.MonstersSpawnFillX * 2, 0.001f) < 0)
					{
						spawnSpikes = false;
					}
				}
			}
			yield return null;
		}
		// The return pass replaces the stored handle, so StopCoroutine in
		// HandleDragonHelperOnShoot can stop either leg.
		if (forwardThrust)
		{
			secondDragonSpikesCoroutine = StartCoroutine(SecondDragonSpikesCoroutine(false));
		}
		else
		{
			dragonHelpersList[1].Sprite.FlipX = false;
			secondDragonSpikesCoroutine = null;
		}
	}
	
	/// <summary>
	/// Leaves the session: records that the demo was shown, saves, and resets the game. It is used
	/// by the skip button and at the end of QueueDemoSequence.
	/// </summary>
	private void TravelToNextKingdom()
	{
		MainManager.Instance.SaveFile.demoShown = true;
		MainManager.Instance.Save(true);
		MainManager.Instance.ResetGame(false, false, null);
	}
	
	//Gameplay to Guild
	private void ChangeGUISection(Constants.UI.SectionTypes? section, bool clearStackForNullSection = false, Constants.UI.GameplayBarTypes? gameplayBarType = null)
	{
		// The section change receives the hero level and the mega boss's localized name; the bar
		// type is only changed when a different one is asked for.
		gui.ChangeSection(section, clearStackForNullSection, upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero], MainManager.Instance.GlobalLocalization.GetIndexedEntry(LocalizationManager.IndexedEntries.MegaBossXXXname, megaBossLevel));
		if (gameplayBarType != null && gui.CurrentGameplayBarType != (Constants.UI.GameplayBarTypes)gameplayBarType)
		{
			gui.ChangeGameplayBarType((Constants.UI.GameplayBarTypes)gameplayBarType);
		}
	}
	
	private void HandleTheTopGUIOverlayMessageWindowOnClose(UIMessageWindow.Types type, bool accepted)
	{
	}
	
	/// <summary>
	/// The quit window clears the quit flag on every close and exits the application only when it
	/// was accepted.
	/// </summary>
	private void HandleTheTopGUIOverlayMiniMessageWindowOnClose(UIMiniMessageWindow.Types type, bool accepted)
	{
		switch (type)
		{
			case UIMiniMessageWindow.Types.VariousWarnings:
				gui.TopGUIOverlay.RemoveActiveParams();
				break;
			case UIMiniMessageWindow.Types.Quit:
				gui.TopGUIOverlay.RemoveActiveParams();
				quitConfirmIsShown = false;
				if (accepted)
				{
					Application.Quit();
				}
				break;
		}
	}
	
	/// <summary>
	/// Bursts an aura at the knight and halves every monster's current health (BigInteger division,
	/// rounding down) as non-critical damage; applying the spawn-damaged potion triggers it.
	/// </summary>
	private void BurstPlayerAura()
	{
		miniPool.CreatePlayerAuraExplosion(new Vector3(player.GetCollisionBounds().center.x, player.GetCollisionBounds().center.y, -7));
		MainManager.Instance.ShakeCamera(0.4f, 1.0f);
		for (MonsterController mc = activeMonsterNearestToPlayer; mc != null; mc = mc.ActiveMonsterToTheRight)
		{
			HitEnemy(mc.gameObject, mc.Health / 2, Constants.Gameplay.DamageTypes.OtherDamage, false);
		}
	}
	
	/// <summary>
	/// Shows pooled spikes at a point, waits 0.03 s, then gathers living monsters and rushing,
	/// living bosses in a 0.4 by 1.2 area above the point. They only take damage when a Dragon2
	/// level exists; the sprite returns to the pool 0.5 s after it appeared.
	/// </summary>
	private IEnumerator CreateDragonSpikesCoroutine(Vector3 position)
	{
		AnimatorWrapper spikesInstance = miniPool.GetSkullSpikesFromPool();
		spikesInstance.transform.parent = transform;
		spikesInstance.transform.position = position;
		yield return new WaitForSeconds(0.03f);
		Collider2D[] collidingColliders = Physics2D.OverlapAreaAll(new Vector2(position.x - 0.2f, position.y + 1.2f), new Vector2(position.x + 0.2f, position.y));
		List<GameObject> enemiesToDamage = new List<GameObject>();
		foreach (Collider2D c2d in collidingColliders)
		{
			if (c2d.tag == "Monster")
			{
				MonsterController mc = c2d.GetComponent<MonsterController>();
				if (mc.IsStillAlive)
				{
					enemiesToDamage.Add(mc.GetGameObject());
				}
			}
			else if (c2d.tag == "Boss")
			{
				BossController bc = c2d.GetComponent<BossController>();
				if (bc.State == Constants.Enemy.BossStates.RushingNow && bc.IsStillAlive)
				{
					enemiesToDamage.Add(bc.GetGameObject());
				}
			}
		}
		if (upgradeLevelsDictionary.ContainsKey(Constants.Gameplay.UpgradeTypes.Dragon2))
		{
			foreach (GameObject e in enemiesToDamage)
			{
				// Spike damage is the player's base damage, multiplied by 10 while the damage
				// potion is active.
				ScottGarland.BigInteger damage = player.GetActualDamage(0, true);
				if (player.Damage10XPotionApplied)
				{
					damage *= 10;
				}
				HitEnemy(e, damage, Constants.Gameplay.DamageTypes.OtherDamage, false);
			}
		}
		yield return new WaitForSeconds(0.47f);
		miniPool.ReturnSkullSpikesToPool(spikesInstance);
	}
	
	/// <summary>
	/// A pooled explosion sprite at a random rotation, doubled in size when splash is active, fades
	/// out over 0.75 s and then returns to the pool.
	/// </summary>
	private void CreateCannonBallExplosion(Vector3 position, bool splashIsActive)
	{
		tk2dSprite newExplosionSprite = MainManager.Instance.Pool.GetNextDynamicSprite();
		newExplosionSprite.transform.parent = transform;
		newExplosionSprite.transform.position = position;
		newExplosionSprite.transform.rotation = Quaternion.AngleAxis(Random.Range(0, 360), Vector3.forward);
		newExplosionSprite.SetSprite(MainManager.Instance.GameplayAtlas, "sp_04_c");
		newExplosionSprite.scale = new Vector3(splashIsActive ? 2 : 1, splashIsActive ? 2 : 1, 1);
		DOTween.ToAlpha(() => newExplosionSprite.color, newColor => newExplosionSprite.color = newColor, 0.0f, 0.75f).SetEase(Ease.OutSine).OnComplete(() => {
			MainManager.Instance.Pool.FinishUsingSprite(newExplosionSprite);
		});
	}
	
	private IEnumerator CreateSnowballExplosionCoroutine(Vector3 position, bool launch)
	{
		// Snow effects are instantiated rather than pooled and destroyed once emission has ended.
		GameObject newSnowParticlesGameObject = Instantiate(launch ? MainManager.Instance.SnowEffectPrefab : MainManager.Instance.SnowParticlesPrefab) as GameObject;
		newSnowParticlesGameObject.transform.parent = transform;
		newSnowParticlesGameObject.transform.position = position;
		EllipsoidParticleEmitter newSnowParticlesEmitter = newSnowParticlesGameObject.GetComponent<EllipsoidParticleEmitter>();
		// The do-while always yields at least one frame before it checks the particle count.
		do
		{
			yield return null;
		}
		while (newSnowParticlesEmitter.particleCount > 0);
		Destroy(newSnowParticlesGameObject);
	}
	
	/// <summary>
	/// Keeps a fire effect alive for as long as the Fire powerup is in use, then stops emission and
	/// waits 2 s so the remaining particles can fade before it is destroyed.
	/// </summary>
	public IEnumerator CreateFireParticlesCoroutine(bool fromPowerup)
	{
		GameObject newFireParticlesGameObject = Instantiate(MainManager.Instance.FireParticlesPrefab) as GameObject;
		newFireParticlesGameObject.transform.parent = transform;
		// Placed half a camera width to the right of the knight's default x, on the ground line in
		// local space.
		newFireParticlesGameObject.transform.localPosition = new Vector3(playerDefaultX + MainManager.Instance.GlobalCameraRect.size.x / 2, -3.56f, -7);
		EllipsoidParticleEmitter newFireParticlesEmitter = newFireParticlesGameObject.GetComponent<EllipsoidParticleEmitter>();
		do
		{
			yield return null;
		}
		while (powerupManager.GetIfPowerupIsInUse(Constants.Gameplay.PowerupTypes.Fire));
		newFireParticlesEmitter.emit = false;
		yield return new WaitForSeconds(2.0f);
		Destroy(newFireParticlesGameObject);
	}
	
	/// <summary>
	/// A pooled aura sprite in additive blending grows from 0.1 to full scale over 0.3 s and fades
	/// after 0.1 s over 0.25 s, then returns to the pool; fireball particles are added at the same
	/// point.
	/// </summary>
	private void CreateDragonFireballExplosion(Vector3 position)
	{
		tk2dSprite auraExplosion = MainManager.Instance.Pool.GetNextDynamicSprite();
		auraExplosion.SetSprite(MainManager.Instance.UIAtlas, "auraBW");
		auraExplosion.color = new Color(255 / 255f, 100 / 255f, 255 / 255f);
		auraExplosion.scale = new Vector3((2 / (auraExplosion.GetBounds().extents.x - 0.1f)) + 0.25f, (2 / (auraExplosion.GetBounds().extents.x - 0.1f)) + 0.25f, auraExplosion.scale.z);
		Renderer currentAuraRenderer = auraExplosion.GetComponent<Renderer>();
		// The material is only reassigned when it differs, so sprites that are already additive
		// keep their shared material.
		if (currentAuraRenderer.sharedMaterial.name != MainManager.Instance.UIAdditiveAtlasMaterial.name)
		{
			currentAuraRenderer.sharedMaterial = MainManager.Instance.UIAdditiveAtlasMaterial;
		}
		auraExplosion.transform.parent = transform;
		auraExplosion.transform.position = position;
		auraExplosion.transform.localScale = new Vector3(0.1f, 0.1f, 1.0f);
		auraExplosion.transform.DOScale(new Vector3(1.0f, 1.0f, auraExplosion.transform.localScale.z), 0.3f).SetEase(Ease.OutCubic);
		DOTween.ToAlpha(() => auraExplosion.color, newColor => auraExplosion.color = newColor, 0, 0.25f).SetDelay(0.1f).SetEase(Ease.OutSine).OnComplete(() => {
			MainManager.Instance.Pool.FinishUsingSprite(auraExplosion);
		});
		miniPool.CreateDragonFireballParticles(Constants.Gameplay.DragonHelperTypes.PurpleInitial1, position);
	}
	
	/// <summary>
	/// Same effect as the dragon fireball explosion with a different colour; it marks each demo
	/// fireball hit on the knight.
	/// </summary>
	private void CreateBossFireballExplosion(Vector3 position)
	{
		tk2dSprite auraExplosion = MainManager.Instance.Pool.GetNextDynamicSprite();
		auraExplosion.SetSprite(MainManager.Instance.UIAtlas, "auraBW");
		auraExplosion.color = new Color(0 / 255f, 127 / 255f, 0 / 255f);
		auraExplosion.scale = new Vector3((2 / (auraExplosion.GetBounds().extents.x - 0.1f)) + 0.25f, (2 / (auraExplosion.GetBounds().extents.x - 0.1f)) + 0.25f, auraExplosion.scale.z);
		Renderer currentAuraRenderer = auraExplosion.GetComponent<Renderer>();
		if (currentAuraRenderer.sharedMaterial.name != MainManager.Instance.UIAdditiveAtlasMaterial.name)
		{
			currentAuraRenderer.sharedMaterial = MainManager.Instance.UIAdditiveAtlasMaterial;
		}
		auraExplosion.transform.parent = transform;
		auraExplosion.transform.position = position;
		auraExplosion.transform.localScale = new Vector3(0.1f, 0.1f, 1.0f);
		auraExplosion.transform.DOScale(new Vector3(1.0f, 1.0f, auraExplosion.transform.localScale.z), 0.3f).SetEase(Ease.OutCubic);
		DOTween.ToAlpha(() => auraExplosion.color, newColor => auraExplosion.color = newColor, 0, 0.25f).SetDelay(0.1f).SetEase(Ease.OutSine).OnComplete(() => {
			MainManager.Instance.Pool.FinishUsingSprite(auraExplosion);
		});
		miniPool.CreateDragonFireballParticles(Constants.Gameplay.DragonHelperTypes.PurpleInitial1, position);
	}
	
	/// <summary>
	/// Despite its name this is a plain method: it sets the 0.1 s throttle for the next effect,
	/// then plays an aura burst coloured by the current tap multiplier and grown to twice the size
	/// of the fireball bursts.
	/// </summary>
	private void CreateFastTapHitEffectCoroutine(Vector3 position)
	{
		nextTapsPerSecondEffectsMinimumDateToCreate = System.DateTime.UtcNow.AddSeconds(0.1f);
		tk2dSprite auraExplosion = MainManager.Instance.Pool.GetNextDynamicSprite();
		auraExplosion.SetSprite(MainManager.Instance.UIAtlas, "auraBW");
		switch (tapsPerSecondDamageMultiplier)
		{
			case 2:
				auraExplosion.color = new Color(0.99f, 0.9f, 0.32f);
				break;
			case 3:
				auraExplosion.color = new Color(0.99f, 0f, 0f);
				break;
			default:
				auraExplosion.color = new Color(0f, 0.69f, 1f);
				break;
		}
		auraExplosion.scale = new Vector3(4, 4, auraExplosion.scale.z);
		Renderer currentAuraRenderer = auraExplosion.GetComponent<Renderer>();
		if (currentAuraRenderer.sharedMaterial.name != MainManager.Instance.UIAdditiveAtlasMaterial.name)
		{
			currentAuraRenderer.sharedMaterial = MainManager.Instance.UIAdditiveAtlasMaterial;
		}
		auraExplosion.transform.parent = transform;
		auraExplosion.transform.position = position;
		auraExplosion.transform.localScale = new Vector3(0.1f, 0.1f, 1.0f);
		auraExplosion.transform.DOScale(new Vector3(2.0f, 2.0f, auraExplosion.transform.localScale.z), 0.3f).SetEase(Ease.OutCubic);
		DOTween.ToAlpha(() => auraExplosion.color, newColor => auraExplosion.color = newColor, 0, 0.25f).SetDelay(0.1f).SetEase(Ease.OutSine).OnComplete(() => {
			MainManager.Instance.Pool.FinishUsingSprite(auraExplosion);
		});
	}
	
	/// <summary>
	/// A pooled critical flare at a random rotation shrinks to zero over 0.5 s; the coroutine waits
	/// for the tween to finish before returning the sprite.
	/// </summary>
	private IEnumerator CreateCriticalFlareCoroutine(Vector3 position)
	{
		tk2dSprite newExplosionSprite = MainManager.Instance.Pool.GetNextDynamicSprite();
		newExplosionSprite.transform.parent = transform;
		newExplosionSprite.transform.position = position;
		newExplosionSprite.transform.rotation = Quaternion.AngleAxis(Random.Range(0, 360), Vector3.forward);
		newExplosionSprite.SetSprite(MainManager.Instance.UIAtlas, "crit");
		yield return newExplosionSprite.transform.DOScale(new Vector3(0, 0, newExplosionSprite.transform.localScale.z), 0.5f).WaitForCompletion();
		MainManager.Instance.Pool.FinishUsingSprite(newExplosionSprite);
	}
	#endregion
	
	/// <summary>
	/// The action area is centred on this manager, as wide as the camera and 8.96 units tall; Start
	/// uses its half height to place the cave strip.
	/// </summary>
	public Bounds GetActionAreaBounds()
	{
		return new Bounds(Vector3.zero, new Vector3(MainManager.Instance.GlobalCameraRect.size.x, 8.96f, transform.localScale.z));
	}
	
	/// <summary>
	/// Pushes the rage flag to the knight and the rage background, and blocks Rapid Slash while the
	/// endless-attack potion or rage with Adrenaline applies, since those modes already attack
	/// continuously.
	/// </summary>
	private void UpdateRageMode()
	{
		player.RageModeApplied = rageModeIsActive;
		backgroundRage.SetRageMode(rageModeIsActive);
		powerupManager.SetPowerupBlocked(Constants.Gameplay.PowerupTypes.RapidSlash, (endlessAttackFromPotionIsActive || (rageModeIsActive && artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.RageModeAdrenaline] > 0)));
	}
	
	/// <summary>
	/// Flies a pooled sprite along an arc from startPosition to targetPosition (using the target's
	/// z) and then runs onComplete, if given, after the sprite is returned.
	/// </summary>
	private void CollectSomethingWithDynamicUI(string tweenID, Vector3 startPosition, Vector3 targetPosition, bool useUnscaledTime, System.Action onComplete, bool scaleDownNearDestination, float speedMultiplier, tk2dSpriteCollectionData collection, string sprite)
	{
		//Spawning sprite
		tk2dSprite dynamicSprite = MainManager.Instance.Pool.GetNextDynamicSprite();
		dynamicSprite.transform.parent = transform;
		dynamicSprite.transform.position = new Vector3(startPosition.x, startPosition.y, targetPosition.z);
		dynamicSprite.SetSprite(collection, sprite);
		
		//Collecting it using DOTween
		Sequence sequence = MainManager.Instance.Pool.GetArcSequence(dynamicSprite, targetPosition, useUnscaledTime, scaleDownNearDestination, speedMultiplier);
		// The ID tags the sequence so DOTween can find it by that ID.
		sequence.SetId(tweenID);
		sequence.OnComplete(() => {
			MainManager.Instance.Pool.FinishUsingSprite(dynamicSprite);
			if (onComplete != null)
			{
				onComplete();
			}
		});
	}
	
	/// <summary>
	/// Ends the session once the mega boss rushes: a white sprite covers the camera 100 units in
	/// front of this manager, 20 fireballs fly at the knight, and a fade to full white from 1.5 s
	/// to 3.5 s ends in TravelToNextKingdom.
	/// </summary>
	private void QueueDemoSequence()
	{
		//FadeToWhite sprite
		tk2dSprite fullScreenFlashSprite = MainManager.Instance.Pool.GetNextDynamicSprite();
		fullScreenFlashSprite.gameObject.SetActive(true);
		fullScreenFlashSprite.transform.parent = transform;
		fullScreenFlashSprite.transform.position = new Vector3(0.0f, 0.0f, transform.position.z - 100.0f);
		fullScreenFlashSprite.SetSprite(MainManager.Instance.UIAtlas, "whiteSquare");
		fullScreenFlashSprite.scale = new Vector2(MainManager.Instance.GlobalCameraRect.size.x / fullScreenFlashSprite.GetBounds().size.x, MainManager.Instance.GlobalCameraRect.size.y / fullScreenFlashSprite.GetBounds().size.y);
		fullScreenFlashSprite.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
		
		//Fireballs
		for (int i = 0; i < 20; i++)
		{
			// Each delay is 0.25 + i × (0.25 - 0.005 i), so the gaps shrink: 0.25 s for the first,
			// 0.495 s for the second, 3.195 s for the twentieth.
			DemoFireballSequence(i, 0.25f + i * (0.25f - i * 0.005f));
		}
		
		//FadeToWhiteTween
		DOTween.ToAlpha(() => fullScreenFlashSprite.color, newColor => fullScreenFlashSprite.color = newColor, 1.0f, 2.0f).SetEase(Ease.InQuad).SetDelay(1.5f).OnComplete(() => {
			TravelToNextKingdom();
		});
	}
	
	/// <summary>
	/// Launches one green fireball from just above and left of the mega boss toward a jittered
	/// point above the knight; it scales up over 0.25 s while flying for 0.75 s after the delay,
	/// then plays a hit sound and explosion and makes the knight rebound with its index.
	/// </summary>
	private void DemoFireballSequence(int index, float delay)
	{
		// The z steps back by 0.01 per index, so the fireballs and their explosions get distinct
		// depths.
		Vector3 targetPosition = new Vector3(player.transform.position.x + Random.Range(-0.1f, 0.1f), player.transform.position.y + 1.0f + Random.Range(-0.2f, 0.2f), player.transform.position.z - 10.0f - index * 0.01f);
		tk2dSprite newFireball = MainManager.Instance.Pool.GetNextDynamicSprite();
		newFireball.SetSprite(MainManager.Instance.GameplayAtlas, "dragon01_attack");
		newFireball.color = new Color(0.25f, 1.0f, 0.25f);
		newFireball.scale = new Vector3(1.5f, 1.5f, 1.0f);
		// Parented to the mega boss, so the fireballs are part of its hierarchy.
		newFireball.transform.parent = megaBoss.transform;
		newFireball.transform.position = new Vector3(megaBoss.transform.position.x + Random.Range(-0.7f, -0.5f), megaBoss.transform.position.y + 2.5f + Random.Range(-0.1f, 0.1f), targetPosition.z - index * 0.01f);
		// Atan2 of the vector to the target gives the angle that points the fireball at it.
		newFireball.transform.rotation = Quaternion.AngleAxis(Mathf.Atan2(targetPosition.y - newFireball.transform.position.y, targetPosition.x - newFireball.transform.position.x) * Mathf.Rad2Deg, Vector3.forward);
		newFireball.transform.localScale = new Vector3(0f, 0f, 1.0f);
		
		//Flying there
		Sequence flightSequence = DOTween.Sequence();
		flightSequence.Insert(delay, newFireball.transform.DOScale(new Vector3(1.0f, 1.0f, 1.0f), 0.25f).SetEase(Ease.InQuart));
		flightSequence.Insert(delay, newFireball.transform.DOMove(targetPosition, 0.75f, false).SetEase(Ease.InQuart));
		flightSequence.OnComplete(() => {
			MainManager.Instance.Pool.FinishUsingSprite(newFireball);
			MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.CriticalHit, 1.0f, 0.0f, 1.0f, 0.1f);
			CreateBossFireballExplosion(targetPosition - Vector3.forward);
			player.DemoRebound(index);
		});
	}
	
	#region Tutorial
	/// <summary>
	/// Queues the mode-2 tutorial chain: a 1.5 s screen block, then Demo1 (closed by tapping the
	/// fade), then Wait, which hides itself after 0.1 s of unscaled time and hands over to Demo2
	/// (closed by tapping). activeTutorial tracks which step is current.
	/// </summary>
	private void ShowTutorials()
	{
		activeTutorial = Constants.Gameplay.TutorialTypes.Demo1;
		gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsBlockScreen(1.5f, null, null, null, "tut"));
		gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TutorialTypes.Demo1, () => {
			gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TutorialTypes.Demo1, null, default(Vector3), default(Vector3?), 0.0f, false, default(Vector3), TextAnchor.UpperLeft, default(Vector3), new string[0]);
		}, "tut"));
		gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TutorialTypes.Wait, () => {
			gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TutorialTypes.Wait, null, default(Vector3), default(Vector3?), 0.0f, false, default(Vector3), TextAnchor.UpperLeft, default(Vector3), new string[0]);
			DOVirtual.DelayedCall(0.1f, () => {
				HideTutorial(Constants.Gameplay.TutorialTypes.Wait, Constants.Gameplay.TutorialTypes.Demo2);
			}, true);
		}, "tut"));
		gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsTutorial(Constants.Gameplay.TutorialTypes.Demo2, () => {
			gui.TopGUIOverlay.Tutorial.SetData(Constants.Gameplay.TutorialTypes.Demo2, null, default(Vector3), default(Vector3?), 0.0f, false, default(Vector3), TextAnchor.UpperLeft, default(Vector3), new string[0]);
		}, "tut"));
	}
	
	/// <summary>
	/// Only closes the given step if it is the current one, then makes nextTutorial current; late
	/// or repeated calls for an older step do nothing.
	/// </summary>
	private void HideTutorial(Constants.Gameplay.TutorialTypes tutorial, Constants.Gameplay.TutorialTypes? nextTutorial = null)
	{
		if (activeTutorial != null && activeTutorial == tutorial)
		{
			activeTutorial = nextTutorial;
			gui.TopGUIOverlay.RemoveActiveParams();
		}
	}
	
	/// <summary>
	/// Tapping the fade closes Demo1 (making Wait current) or Demo2; taps during other steps are
	/// ignored.
	/// </summary>
	private void HandleTheTopGUIOverlayOnFadeTapped(tk2dUITouch touch)
	{
		switch (activeTutorial)
		{
			case Constants.Gameplay.TutorialTypes.Demo1:
				HideTutorial(Constants.Gameplay.TutorialTypes.Demo1, Constants.Gameplay.TutorialTypes.Wait);
				break;
			case Constants.Gameplay.TutorialTypes.Demo2:
				HideTutorial(Constants.Gameplay.TutorialTypes.Demo2);
				break;
		}
	}
	#endregion
	
	#region IGameplayManager
	/// <summary>
	/// Exposes this MonoBehaviour's transform through the interface.
	/// </summary>
	Transform IGameplayManager.transform
	{
		get
		{
			return transform;
		}
	}
	
	/// <summary>
	/// Lets collaborators created with new, such as PowerupManager, run coroutines on this
	/// component.
	/// </summary>
	Coroutine IGameplayManager.StartCoroutine(IEnumerator coroutine)
	{
		return StartCoroutine(coroutine);
	}
	#endregion
}
