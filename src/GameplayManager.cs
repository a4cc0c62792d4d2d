/*
 * A Unity MonoBehaviour that holds the gameplay state: scene references, currencies, timers,
 * unlock flags and per-type dictionaries for upgrades, equipment, potions, dragons and tutorials.
 * Awake runs once when Unity loads the component and creates the monster and projectile lists and
 * the area caster, so code that runs afterwards finds them empty rather than null. The
 * EquipmentGenerationTimeLeft property reads the first-sword flag and the next generation date to
 * report how long is left until new equipment.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Xml.Serialization;
using Facebook.Unity;
using ScottGarland;
using DG.Tweening;

public partial class GameplayManager : MonoBehaviour, IGameplayManager
{
    #region VARIABLES
    /// <summary>
    /// These private fields are marked SerializeField, so Unity fills them from the scene's
    /// serialized data; Awake does not assign any of them.
    /// </summary>
    [SerializeField] PlayerController player;
    [SerializeField] Background background1, background2, background3, backgroundRage;
    /// <summary>
    /// Created empty in Awake; before Awake it is null.
    /// </summary>
    List<MonsterController> monstersList;   
    [SerializeField] BossController boss, megaBoss;
  
    [SerializeField] UIGui gui;
    [SerializeField] GameplayMiniPool miniPool;
    [SerializeField] CannonController cannon;
	/// <summary>
	/// This list and the two after it are created empty in Awake, and each is a separate list
	/// instance.
	/// </summary>
	List<ProjectileController> allProjectilesList;
	List<ProjectileController> cannonProjectilesOnlyList;
	List<ProjectileController> projectilesToDestroyList;
	[SerializeField] CoinGhostController coinGhost;
	[SerializeField] TreasureHorse treasureHorse;
	Dictionary<Constants.Gameplay.DragonHelperTypes, DragonHelperController> dragonHelpersDictionary;
	[SerializeField] tk2dTiledSprite horseCave;
	[SerializeField] tk2dSprite horseCavePole;
	[SerializeField] tk2dSprite horseCaveHangar;
	[SerializeField] tk2dTiledSprite ground;
	[SerializeField] tk2dSprite bowSprite;

	/// <summary>
	/// Awake sets this field and the next one to null, so play starts with no monster chosen as
	/// nearest or farthest.
	/// </summary>
	MonsterController activeMonsterNearestToPlayer;
	MonsterController activeMonsterFarthestFromPlayer;
	/// <summary>
	/// Unity's StopCoroutine accepts a Coroutine handle, so keeping the handles here allows a
	/// running routine to be stopped.
	/// </summary>
	Coroutine spawnMonsterCoroutine, setRatingSectionRatingCoroutine, spiderSpikesCoroutine, redDragonFireCoroutine;
	AreaCaster miscRaycaster;
	/// <summary>
	/// This set is created by a field initializer, which runs when the object is constructed,
	/// before Awake.
	/// </summary>
	HashSet<Constants.Gameplay.TutorialGroups> earlyTutorialsHashset = new HashSet<Constants.Gameplay.TutorialGroups>();
	Dictionary <Constants.Gameplay.UpgradeTypes, int> upgradeLevelsDictionary;
	bool equipmentIsAvailable;
	DateTime nextEquipmentGenerationDate;
	bool equipmentFirstSwordBought;

	Dictionary <string, EquipmentData> swordsPackInStockDictionary;
	Dictionary <string, OwnedEquipmentData> ownedEquipmentDictionary;
	Dictionary <Constants.Gameplay.EquipmentTypes, string> equippedEquipmentIDsDictionary;
	int unlockedSwordSlots;

	bool potionsAreAvailable;
	Dictionary <Constants.Gameplay.IngredientTypes, int> ingredientAmountsDictionary;
	Dictionary <Constants.Gameplay.PotionTypes, int> potionTimeoutsDictionary;
	List <Constants.Gameplay.PotionTypes> usedPotionsList;

	Dictionary <Constants.Gameplay.AchievementTypes, DynamicAchievementData> achievementsDictionary;
	List <int> bossTypesOrderList;
	Dictionary <Constants.Gameplay.ArtefactTypes, int> artefactLevelsDictionary;
	/// <summary>
	/// These dictionaries hold ScottGarland BigInteger values, which have arbitrary size, so large
	/// stat values do not wrap the way int or long would.
	/// </summary>
	Dictionary <Constants.Gameplay.StatTypes, BigInteger> actualStatsDictionary, displayedStatsDictionary;
	Dictionary <Constants.Gameplay.UpgradeTypes, int> upgradeOffsetsDictionary;
	PowerupManager powerupManager;
	Dictionary <Constants.Gameplay.TutorialGroups, int> tutorialIndexesDictionary;
	Dictionary <string, bool> enemiesEncounteredDictionary;
	int environmentLevel, chapterLevel, bossLevel, megaBossLevel;
	int worldLevel, monstersLevel, monstersLeftToSpawnBeforeStrongMonsterSpawn, strongMonstersLeftToSpawnDuringCurrentInterval;
	int bossIngredientGiveIndex, firstStrongMonstersSpawned;
	int strongMonstersSpawnIntervalIndex, strongMonstersSpawnCountIndex;

	/// <summary>
	/// Coins, diamonds and skulls are BigInteger, so they can grow past the range of long. The
	/// miniCoins field just below is a plain int and keeps int's limits.
	/// </summary>
	BigInteger coins;
	int miniCoins;
	BigInteger diamonds;
	BigInteger skulls;
	int treasures;
	DateTime lastTreasureIncomeDate;
	DateTime coinGhostNextAppearanceDate;
	int potionsUnlocked;
	bool potionResearchStarted;
	int potionsResearchAvailableCounter;
	DateTime potionResearchCompleteDate;
	int swordGenerationsInARow;
	DateTime lastMissionAssignDate;
	int currentMissionDay, sequentialMissionDays;
	int bossesKilledInCurrentEnvironment;
	bool equipmentRingsAvailable;
	bool equipmentAlreadyGenerated;
	bool showUpgrades, showDragons, showAchievements;
	BigInteger minutesPlayed;
	BigInteger totalRating;
	int totalRatingTargetIndex;
	int maxHeroLevelInAllKingdoms;
	BigInteger newKingdomSkullsReward;
	Constants.Gameplay.IngredientTypes newKingdomIngredientReward;
	int coinGhostContactsCounter;
	bool coinGhostFirstVideoAdOffered;
	bool chestExchangeAlreadyMade;
	bool enablePotionsRoulette;
	double totalDollarsSpent;
	int totalSharesMade;
	bool kingdomLandsCleared;
	bool timeRouletteUnlocked;
	int timeRouletteRewardType;
	DateTime timeRouletteEnemyRewardMultiplierExpireDate;
	bool timeRouletteFirstRewardTaken;
	bool cooldownsRefillDiamondsBonusRecieved;
	bool potionsRouletteDiamondsBonusRecieved;
	int chestsDoubleState;
	DateTime autoTapHelperExpireDate;
	bool introShown;
	int shortMegaRewardBoostState;
	DateTime shortMegaRewardBoostExpireDate;
	int shortMegaRewardBoostEnemyRewardMultiplier;
	bool horseUnlocked;
	ChapterComplexNameData currentChapterName;
	DateTime lastArmorBoughtDate;
	bool bossIllbebackShown;
	bool rageModeTreasuresAlreadyExchanged;
	int rageModeTimeLeft;
	bool rageModeIsActive;
	DateTime horseSpeedUpExpireDate;
	bool horseSpeedUpIsActive;
	int horseSpeedUpIndex;
	int upgradesMultiplier;
	int hardenOverTimeBossCounter;
	int bossesKilledSinceLastReborn;
	bool starterPackAdShownInGame;
	bool multitouchTutorialShown;
	int bossesLeftToShowOptionalRefillTutorial;
	bool optionalRefillTutorialWasShownOnCurrentBoss;
	DateTime iapDamageBoosterExpireDate;
	bool iapDamageBoosterIsActive;
	/// <summary>
	/// This is the only field in the declaration marked public. Every other field has no access
	/// modifier, so C# makes it private.
	/// </summary>
	public int iapDamageBoosterMultiplier;
	bool tapTutorialIsShown;
	int lastSkullForBossPotionReward;
	float distanceCounter;
	int megaStarterPackBoughtTimes;
	BigInteger skullsSpentOnArtifact;

	bool facebookLoginRewardCollected;
	Dictionary <string, FBFriendRewardData> facebookFriendRewardsDictionary;
	HashSet <string> availableFBFriendRewardsHashset;

	Dictionary <Constants.Gameplay.DragonHelperTypes, DragonHelperStateData> dragonHelperStatesDictionary;
	BigInteger monstersLeftForNextDragonUnlock;
	int mana;
	DateTime lastManaIncomeDate;
	DragonHelperPositioner dragonPositioner;
	int equippedArmorIndex;
	BigInteger miniCoinsReward;
	float heroAutoAttackInterval;
	BigInteger cooldownsRefillCost;
	float auraExplosionInterval;
	bool manaIsRestoringNow;
	bool singleLightningStrikesAreActive;
	bool currencyRewardForEveryHitIsActive;
	int potionEnemyRewardMultiplier;

	//notifications
	bool newEquipmentArrivedAndUnchecked;
	bool newPotionsArrivedAndUnchecked;
	bool recheckedArtefactsAfterSkullsChanged;
	bool openedPotionSectionAfterUnlock, openedEquipmentSectionAfterUnlock;
	bool potionSectionIsBusy;

	ObjectiveData activeObjective;
	MissionData activeMission;
	int maxTreasures;
	float playerDefaultX;
	List <Constants.Gameplay.PotionTypes> activePotionsList;
	DateTime coinsGUIUpdateDate, diamondsGUIUpdateDate, skullsGUIUpdateDate, treasuresGUIUpdateDate, manaGUIUpdateDate;

	int monsterSpeakInterval;
	int monsterSpeakLastSpeechIndex;

	float monstersHealthKingdomMultiplier;
	float bossesHealthKingdomMultiplier;
	float megaBossesHealthKingdomMultiplier;
	bool randomPoisonDropsAfterTapsIsActive;
	int poisonSupportTapCounter;
	int periodicArrowsToShoot;
	float periodicArrowsInterval;
	bool superTapDamageAfterTapsIsActive;
	int superTapDamageCounter;
	int secondsCounter;
	bool endlessAttackFromPotionIsActive;
	float monsterZCounter;
	List <Constants.Gameplay.TutorialGroups> activeTutorialGroupsList;
	Container2<Constants.Gameplay.TutorialGroups, int> activeTutorial;
	int bounceBackHitCounterFromArtefact, bounceBackHitCounterFromPotion;
	bool bounceBackFromPotionIsActive;
	string lastVideoAdZone;
	Transform refillCooldownsButtonCopy;
	int tapsPerSecondSkippedFrames;
	float tapsPerLastSecond;
	float tapsPerSecondAverage;
	int tapsPerSecondDamageMultiplier;
	bool timeAffectedPanelShowDailyMission;

	bool newPotionIsBeingCreated;
	bool goldenRainIsSummoned;
	int permanentInAppRewardMultiplier;

	float autoAttackHelperAttackInterval;
	DateTime nextTapsPerSecondEffectsMinimumDateToCreate;
	bool videoAdsAvailable;
	
	bool showArtefactsExclamation;
	bool atLeastOneArtefactIsAvailable;
	bool heroUpgradeIsAvailable;
	
	DateTime nextArrowAvailableDate;
	
	int totalRewardMultiplier;
	
	bool quitConfirmIsShown;
	bool genuineWarningIsShown;

	int actualMegabossLevel;
    int dragonCriticalFireballCounter;
    int bossStunCounter;
    int activeArtefacts;
    /// <summary>
    /// As a nullable int, this field can hold null, which is a separate state from 0.
    /// </summary>
    int? newMegaBossOrGhostBeaten;
    int armorIndexToUnlock;
    int armorIndexLastUnlocked;
    List<int> multitouchScreenSidesTapped;
    bool firePotionIsActive;
    bool enableTutorials;
    
    bool repositionUpgrades;
    bool repositionDragons;
    
    Dictionary <Constants.Gameplay.UpgradeTypes, UpgradePredictor> upgradePredictorsDictionary;
    Dictionary <Constants.Gameplay.UpgradeTypes, DragonUpgradePredictor> dragonUpgradePredictorsDictionary;

    HashSet<Constants.Gameplay.UpgradeTypes> availableUpgradesHashset;
    HashSet<Constants.Gameplay.UpgradeTypes> availableDragonUnlocksHashset;
    /// <summary>
    /// Null means no dragon upgrade type is selected. Any enum value, including the first one, is a
    /// real selection.
    /// </summary>
    Constants.Gameplay.UpgradeTypes? nextDragonUpgradeTypeToUnlock;

    /// <summary>
    /// This value is an int, so it holds at most 32 bits if it is used as a bit mask.
    /// </summary>
    int availableDragonSummonMask;

    #endregion //VARIABLES
    
    #region PROPERTIES
    /// <summary>
    /// Once the first sword is bought, the result is the stored next generation date minus the
    /// current UTC time. The date must therefore be stored in UTC, or the gap is off by the local
    /// offset. After that date has passed, the subtraction gives a negative TimeSpan, and no
    /// clamping is applied.
    /// </summary>
    TimeSpan EquipmentGenerationTimeLeft { get {
            // Before the first sword is bought, the stored date is not read at all, so its value
            // does not matter at that point.
            if (equipmentFirstSwordBought) {
                return this.nextEquipmentGenerationDate.Subtract(DateTime.UtcNow);
            }
            else {
                // The full configured interval is returned unchanged. For example, if
                // EquipmentGenerationInterval is 30, the result is a constant 00:30:00 until the
                // first sword is bought, rather than a countdown.
                return TimeSpan.FromMinutes(MainManager.Instance.DynamicBalanceData.EquipmentGenerationInterval);
            }
    }}
    #endregion //PROPERTIES

    #region MONOBEHAVIOUR_METHODS
    /// <summary>
    /// Unity calls Awake once per instance, before Start. Only runtime collections and helpers are
    /// created here. Fields marked SerializeField are left as Unity loaded them, and all the other
    /// state keeps its C# defaults.
    /// </summary>
    void Awake () {
    
        // Creating these lists here, and not lazily, means code that runs after Awake can add or
        // iterate without checking for null.
        monstersList = new List<MonsterController>();
        allProjectilesList = new List<ProjectileController>();
        cannonProjectilesOnlyList = new List<ProjectileController>();
        projectilesToDestroyList = new List<ProjectileController>();
        activeMonsterNearestToPlayer = null;
        activeMonsterFarthestFromPlayer = null;

        // A single AreaCaster is created and kept in a field. It takes the capacity-style argument
        // 32 and a one-element array naming the "LEnemies" layer, so its queries are limited to
        // that one name.
        miscRaycaster = new AreaCaster(32, new[] { "LEnemies" });
    }
    #endregion //MONOBEHAVIOUR_METHODS 
}
