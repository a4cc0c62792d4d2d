/*
 * Holds the whole saved player state as public fields and converts it to and from one flat JSON
 * object whose property names are short codes. The constructor walks
 * SaveStructureData.SAVE_STRUCTURE in order. For each code it takes the stored value only when the
 * value has the expected JSON type, and otherwise uses a default, several of which come from
 * MainManager.Instance and its balance data. Collections are parsed all-or-nothing and then padded
 * with defaults for known types still missing. A chain of version-gated migrations then patches
 * saves from older builds. GetJSON walks the same key list to write the fields back, so the array
 * and both switches must change together.
 */
using Boomlagoon.JSON;
using System;
using System.Collections.Generic;
using System.Globalization;
using static Constants.Gameplay;

/// <summary>
/// Passing null to the constructor builds a new-player state; passing a JSONObject reads every key
/// listed in SAVE_STRUCTURE from it. Callers then read or change the public fields directly and
/// call GetJSON to get a fresh object. The class does no encryption or storage itself. Feeding
/// GetJSON's output back into the constructor reads the same keys again, and the migration pass
/// runs once more against the stored version string.
/// </summary>
public class SaveContainer
{
    #region Save structure

    /// <summary>
    /// Each constant here is also a case label in the constructor's switch, so the compiler rejects
    /// two constants with the same text. Each value is the property name written into the saved
    /// JSON object. Renaming a value leaves data already stored under the old name unread, and that
    /// field then loads with its default.
    /// </summary>
    private static class SaveStructureData
    {
        /// <summary>
        /// Besides filling appVersion, this key is read a second time after the load loop, where
        /// its string is parsed as a float to choose which migration blocks run.
        /// </summary>
        public const string APP_VERSION = "V#";                                                      // STRING
        public const string ORIGINAL_APP_VERSION = "VO#";                                                      // STRING
        /// <summary>
        /// The stored value must be a non-empty string, or the constructor generates a new
        /// identifier.
        /// </summary>
        public const string PLAYER_ID = "PID#";                                                     // STRING
        /// <summary>
        /// Saved as a number that DateTime.FromOADate turns back into a date, like every key marked
        /// DATE here.
        /// </summary>
        public const string FIRST_LAUNCH_DATE = "FLD#";                                                      // DATE
        public const string TOTAL_PLAY_TIME = "TPT#";                                                      // NUMB
        public const string CURRENT_SESSION_ID = "SID#";                                                      // NUMB
        public const string CURRENT_SESSION_PLAYTIME = "SPT#";                                                      // NUMB
        public const string LAST_SESSION_SUSPEND_DATE = "SSD#";                                                      // DATE
        public const string PERMANENT_INAPP_PURCHASED = "PIP#";                                                      // BOOL
        public const string STARTER_INAPP_PURCHASED = "SIP#";                                                      // BOOL
        public const string NOTIFICATIONS_ENABLED = "N?";                                                          // BOOL

        public const string SOUNDS_ENABLED = "S?";                                                          // BOOL

        public const string MUSIC_ENABLED = "M?";                                                          // BOOL

        public const string RATE_OFFER_ACCEPTED = "RO?";                                                          // BOOL

        /// <summary>
        /// Despite the NUMB tag, the stored value is a nested object whose property names are
        /// integer upgrade types and whose values are levels.
        /// </summary>
        public const string UPGRADE_LEVELS = "UPGa";                                                    // NUMB

        public const string EQUIPMENT_IS_AVAILABLE = "EQAa";                                                      // BOOL

        public const string NEXT_EQUIPMENT_GENERATION_DATE = "EGDa";                                                    // DATE

        public const string EQUIPMENT_FIRST_SWORD_BOUGHT = "EFSBa";                                                      // BOOL

        /// <summary>
        /// Maps an item ID to a full EquipmentData, and each entry is saved as the nested object
        /// returned by EquipmentData.GetSerializedJSON.
        /// </summary>
        public const string SWORDS_PACK_IN_STOCK = "SISa";                                                    // EQUIPMENTDATA

        /// <summary>
        /// Comes before EQUIPPED_EQUIPMENT_IDS in SAVE_STRUCTURE, and the equipped-slot fallback
        /// picks from the owned entries loaded under this key.
        /// </summary>
        public const string OWNED_EQUIPMENT = "OEa";                                                    // OWNEDEQUIPMENTDATA

        /// <summary>
        /// Saved as a nested object from integer equipment type to item ID string, not as a single
        /// string.
        /// </summary>
        public const string EQUIPPED_EQUIPMENT_IDS = "EEIa";                                                        // STRING

        public const string UNLOCKED_SWORD_SLOTS = "USSa";                                                      // NUMB

        public const string POTIONS_ARE_AVAILABLE = "POAa";                                                      // BOOL

        public const string INGREDIENT_AMOUNTS = "INAa";                                                    // NUMB

        public const string POTION_TIMEOUTS = "POTa";                                                    // NUMB

        /// <summary>
        /// Saved as a JSON array of integers rather than an object, unlike the other collection
        /// keys.
        /// </summary>
        public const string USED_POTIONS = "UPOa";                                                      // NUMB

        /// <summary>
        /// Each entry is a nested object that is combined with the matching static achievement
        /// definition when loaded.
        /// </summary>
        public const string ACHIEVEMENTS = "ACHa";                                                    // ACHIEVEMENTDATA

        /// <summary>
        /// Saved as a JSON array of plain integers.
        /// </summary>
        public const string BOSS_TYPES_ORDER = "BTOa";                                                    // NUMB

        public const string ARTEFACT_LEVELS = "ARLa";                                                    // NUMB

        /// <summary>
        /// Stat values are saved as decimal strings inside a nested object keyed by integer stat
        /// type.
        /// </summary>
        public const string ACTUAL_STATS = "ACSa";                                                    // STRING

        public const string DISPLAYED_STATS = "DISa";                                                    // STRING

        public const string UPGRADE_OFFSETS = "UOFa";                                                      // NUMB

        public const string TUTORIAL_INDEXES = "TUIa";                                                    // NUMB

        public const string ENEMIES_ENCOUNTERED = "EEa";                                                    // BOOL

        /// <summary>
        /// The nested objects are parsed by DragonHelperStateData together with the helper type
        /// taken from the property name.
        /// </summary>
        public const string DRAGON_HELPER_STATES = "DHSa";                                                    // DRAGONHELPERSTATE

        /// <summary>
        /// Entries are written with PowerupData.GetDescriptor and read back through the PowerupData
        /// constructor that takes a JSONObject.
        /// </summary>
        public const string POWERUP_MANAGER_DATA = "PMDp";                                                    // POWERUPMANAGERDATA

        public const string USE_DEFAULT_BOSS_AND_MEGABOSS_DATA = "UDVe";                                                      // BOOL

        public const string BOSS_ALREADY_RUSHED = "BARe";                                                      // BOOL

        public const string BOSS_INITIAL_HEALTH = "BIHe";                                                    // STRING

        public const string BOSS_HEALTH = "BHe";                                                    // STRING

        public const string MEGABOSS_ALREADY_RUSHED = "MARe";                                                      // BOOL

        public const string MEGABOSS_INITIAL_HEALTH = "MIHe";                                                    // STRING

        public const string MEGABOSS_HEALTH = "MHe";                                                    // STRING

        public const string MEGABOSS_LIVES = "MLe";                                                    // NUMB

        public const string ACTIVE_OBJECTIVE_TYPE = "To";                                                    // NUMB

        public const string ACTIVE_OBJECTIVE_START_VALUE = "TSo";                                                    // STRING

        public const string ACTIVE_OBJECTIVE_TARGET_VALUE = "TTo";                                                    // STRING

        public const string ACTIVE_OBJECTIVE_CURRENT_VALUE = "TCo";                                                    // STRING

        public const string ACTIVE_MISSION_TARGET_TYPE = "Tm";                                                    // NUMB

        public const string ACTIVE_MISSION_TARGET_WEAPON_TYPE = "WTm";                                                    // NUMB

        public const string ACTIVE_MISSION_TARGET_VALUE = "TVm";                                                    // STRING

        public const string ACTIVE_MISSION_CURRENT_VALUE = "CVm";                                                    // STRING

        public const string ACTIVE_MISSION_REWARD_DIAMONDS = "RDm";                                                    // STRING

        public const string ACTIVE_MISSION_REWARD_SKULLS = "RSm";                                                    // STRING

        public const string ACTIVE_MISSION_REWARD_INGREDIENTS = "RIm";                                                      // BOOL

        public const string ACTIVE_MISSION_REWARD_TAKEN = "RTm";                                                      // BOOL

        public const string ENVIRONMENT_LEVEL = "ENLb";                                                    // NUMB

        public const string CHAPTER_LEVEL = "CHLb";                                                    // NUMB

        public const string BOSS_LEVEL = "BLb";                                                    // NUMB

        public const string MEGABOSS_LEVEL = "MBLb";                                                    // NUMB

        public const string WORLD_LEVEL = "WLb";                                                    // NUMB

        public const string MONSTERS_LEVEL = "MOLb";                                                    // NUMB

        public const string MONSTERS_LEFT_TO_SPAWN_BEFORE_STRONG_MONSTERS_SPAWN = "MTSSSc";                                                    // NUMB

        public const string STRONG_MONSTERS_LEFT_TO_SPAWN_DURING_CURRENT_INTERVAL = "SMTSCc";                                                    // NUMB

        public const string BOSS_INGREDIENT_GIVE_INDEX = "BIGIc";                                                    // NUMB

        public const string FIRST_STRONG_MONSTERS_SPAWNED = "FSMSc";                                                    // NUMB

        public const string STRONG_MONSTERS_SPAWN_INTERVAL_INDEX = "SMSIIc";                                                    // NUMB

        public const string STRONG_MONSTERS_SPAWN_COUNT_INDEX = "SMSCIc";                                                    // NUMB

        /// <summary>
        /// Currency saved as a decimal string, so amounts larger than a double can hold survive a
        /// round trip.
        /// </summary>
        public const string COINS = "Cd";                                                    // STRING

        public const string MINI_COINS = "MCd";                                                    // NUMB

        public const string DIAMONDS = "Dd";                                                    // STRING

        public const string SKULLS = "Sd";                                                    // STRING

        public const string TREASURES = "Td";                                                    // NUMB

        public const string LAST_TREASURE_INCOME_DATE = "LTId";                                                    // DATE

        public const string COIN_GHOST_NEXT_APPEARANCE_DATE = "CGNDd";                                                    // DATE

        public const string POTIONS_UNLOCKED = "POUd";                                                    // NUMB

        public const string POTION_RESEARCH_STARTED = "PORSd";                                                      // BOOL

        public const string POTIONS_RESEARCH_AVAILABLE_COUNTER = "PORACd";                                                    // NUMB

        public const string POTION_RESEARCH_COMPLETE_DATE = "PORCDd";                                                    // DATE

        public const string SWORD_GENERATIONS_IN_A_ROW = "SGIRd";                                                    // NUMB

        public const string LAST_MISSION_ASSIGN_DATE = "LMADd";                                                    // DATE

        public const string CURRENT_MISSION_DAY = "CMDd";                                                    // NUMB

        public const string SEQUENTIAL_MISSION_DAYS = "SMDd";                                                    // NUMB

        public const string BOSSES_KILLED_IN_CURRENT_ENVIRONMENT = "BKCEd";                                                    // NUMB

        public const string EQUIPMENT_RINGS_AVAILABLE = "ERAd";                                                      // BOOL

        public const string EQUIPMENT_ALREADY_GENERATED = "EAGd";                                                      // BOOL

        public const string SHOW_UPGRADES = "SHUd";                                                      // BOOL

        /// <summary>
        /// Listed near the end of SAVE_STRUCTURE rather than beside SHOW_UPGRADES; its position
        /// only decides when it is read and written, and the 1.35 migration copies showUpgrades
        /// into it.
        /// </summary>
        public const string SHOW_DRAGONS = "SHDd";                                                      // BOOL

        public const string SHOW_ACHIEVEMENTS = "SHAd";                                                      // BOOL

        public const string MINUTES_PLAYED = "MPd";                                                    // STRING

        public const string TOTAL_RATING = "TRd";                                                    // STRING

        public const string TOTAL_RATING_TARGET_INDEX = "TRTId";                                                    // NUMB

        public const string MAX_HERO_LEVEL_IN_ALL_KINGDOMS = "MAHLd";                                                    // NUMB

        /// <summary>
        /// The one key whose field may be null; GetJSON leaves the key out in that case.
        /// </summary>
        public const string NEW_KINGDOM_SKULLS_REWARD = "NKSRd";                                                    // STRING

        public const string NEW_KINGDOM_INGREDIENT_REWARD = "NKIRd";                                                    // NUMB

        public const string COIN_GHOST_CONTACTS_COUNTER = "CGCCd";                                                    // NUMB

        public const string COIN_GHOST_FIRST_VIDEO_AD_OFFERED = "CGFAOd";                                                      // BOOL

        public const string CHEST_EXCHANGE_ALREADY_MADE = "CEAMd";                                                      // BOOL

        public const string ENABLE_POTIONS_ROULETTE = "EPORd";                                                      // BOOL

        public const string TOTAL_DOLLARS_SPENT = "TDSd";                                                    // NUMB

        public const string TOTAL_SHARES_MADE = "TSMd";                                                    // NUMB

        public const string KINGDOM_LANDS_CLEARED = "KLCd";                                                      // BOOL

        public const string TIME_ROULETTE_UNLOCKED = "TRUNd";                                                      // BOOL

        public const string TIME_ROULETTE_REWARD_TYPE = "TRRTd";                                                    // NUMB

        public const string TIME_ROULETTE_ENEMY_REWARD_MULTIPLIER_EXPIRE_DATE = "TREMEDd";                                                    // DATE

        public const string TIME_ROULETTE_FIRST_REWARD_TAKEN = "TRFTd";                                                      // BOOL

        public const string COOLDOWNS_REFILL_DIAMONDS_BONUS_RECIEVED = "TUTCBd";                                                      // BOOL

        public const string POTIONS_ROULETTE_DIAMONDS_BONUS_RECIEVED = "TUTPBd";                                                      // BOOL

        public const string CHESTS_DOUBLE_STATE = "CDSd";                                                    // NUMB

        public const string AUTO_TAP_HELPER_EXPIRE_DATE = "ATHEd";                                                    // DATE

        public const string INTRO_SHOWN = "INSd";                                                      // BOOL

        public const string DEMO_SHOWN = "DMSd";                                                      // BOOL

        public const string SHORT_MEGA_REWARD_BOOST_STATE = "SMBSd";                                                    // NUMB

        public const string SHORT_MEGA_REWARD_BOOST_EXPIRE_DATE = "SMBEDd";                                                    // DATE

        public const string SHORT_MEGA_REWARD_BOOST_ENEMY_REWARD_MULTIPLIER = "SMBRMd";                                                    // NUMB

        public const string HORSE_UNLOCKED = "HOUd";                                                      // BOOL

        /// <summary>
        /// Saved as a nested object produced by ChapterComplexNameData.GetJSON, not as a plain
        /// string.
        /// </summary>
        public const string CURRENT_CHAPTER_NAME = "CCHNd";                                                    // CHAPTERNAME

        public const string LAST_ARMOR_BOUGHT_DATE = "LABDd";                                                    // DATE

        public const string BOSS_ILLBEBACK_SHOWN = "BISd";                                                      // BOOL

        public const string RAGE_MODE_TIME_LEFT = "RMTLd";                                                    // NUMB

        public const string RAGE_MODE_IS_ACTIVE = "RMAd";                                                      // BOOL

        public const string RAGE_MODE_TREASURES_ALREADY_EXCHANGED = "RMTAEd";                                                      // BOOL

        public const string HORSE_SPEED_UP_EXPIRE_DATE = "HASEDd";                                                    // DATE

        public const string HORSE_SPEED_UP_IS_ACTIVE = "HASAd";                                                      // BOOL

        public const string HORSE_SPEED_UP_INDEX = "HASId";                                                    // NUMB

        public const string UPGRADES_MULTIPLIER = "UPGMd";                                                    // NUMB

        public const string HARDEN_OVER_TIME_BOSS_COUNTER = "HOTBCd";                                                    // NUMB

        public const string BOSSES_KILLED_SINCE_LAST_REBORN = "BKSLRd";                                                    // NUMB

        public const string STARTER_PACK_AD_SHOWN_IN_GAME = "SPASId";                                                      // BOOL

        public const string MULTITOUCH_TUTORIAL_SHOWN = "MTTSd";                                                      // BOOL

        public const string BOSSES_LEFT_TO_SHOW_OPTIONAL_REFILL_TUTORIAL = "BLORTd";                                                    // NUMB

        public const string OPTIONAL_REFILL_TUTORIAL_WAS_SHOWN_ON_CURRENT_BOSS = "ORTWSd";                                                      // BOOL

        public const string IAP_DAMAGE_BOOSTER_EXPIRE_DATE = "IDBEDd";                                                    // DATE

        public const string IAP_DAMAGE_BOOSTER_IS_ACTIVE = "IDBIAd";                                                      // BOOL

        public const string IAP_DAMAGE_BOOSTER_MULTIPLIER = "IDBMd";                                                    // NUMB

        public const string TAP_TUTORIAL_IS_SHOWN = "TTISd";                                                      // BOOL

        public const string LAST_SKULL_FOR_BOSS_POTION_REWARD = "LSBPRd";                                                    // NUMB

        public const string DISTANCE_COUNTER = "DISCd";                                                    // NUMB

        public const string MEGA_STARTER_PACK_BOUGHT = "MSPBd";                                                    // NUMB

        public const string REMOVE_ADS_PURCHASED = "RAAPd";                                                      // BOOL

        public const string SKULLS_SPENT_ON_ARTIFACT = "SSOAd";                                                    // STRING

        public const string FACEBOOK_LOGIN_REWARD_COLLECTED = "FLRCd";                                                      // BOOL

        /// <summary>
        /// Maps a string ID to an FBFriendRewardData saved as a nested object.
        /// </summary>
        public const string FACEBOOK_FRIEND_REWARDS = "FFRd";                                                    // FBFRIENDREWARD

        public const string MONSTERS_LEFT_FOR_NEXT_DRAGON_UNLOCK = "MLNDUe";                                                    // STRING

        public const string MANA = "MMUNe";                                                    // NUMB

        public const string LAST_MANA_INCOME_DATE = "LMIDe";                                                    // DATE

        /// <summary>
        /// The 1.36 migration derives this index from worldLevel for older saves.
        /// </summary>
        public const string EQUIPPED_ARMOR_INDEX = "EAINe";                                                    // NUMB

        /// <summary>
        /// The constructor and GetJSON both iterate this array, so a key left out of it is neither
        /// loaded nor saved, even with a constant, a field and switch cases. Order matters on load:
        /// ORIGINAL_APP_VERSION's default copies appVersion, UPGRADE_OFFSETS is padded from the
        /// already loaded upgrade levels, and EQUIPPED_EQUIPMENT_IDS fills empty slots from the
        /// owned equipment read just before it. A new key needs a constant, an entry here, a field
        /// and a case in both switches.
        /// </summary>
        public static readonly string[] SAVE_STRUCTURE = new string[] { SaveStructureData.APP_VERSION,
                                                                       SaveStructureData.ORIGINAL_APP_VERSION,
                                                                       SaveStructureData.PLAYER_ID,
                                                                       SaveStructureData.FIRST_LAUNCH_DATE,
                                                                       SaveStructureData.TOTAL_PLAY_TIME,
                                                                       SaveStructureData.CURRENT_SESSION_ID,
                                                                       SaveStructureData.CURRENT_SESSION_PLAYTIME,
                                                                       SaveStructureData.LAST_SESSION_SUSPEND_DATE,
                                                                       SaveStructureData.PERMANENT_INAPP_PURCHASED,
                                                                       SaveStructureData.STARTER_INAPP_PURCHASED,
                                                                       SaveStructureData.NOTIFICATIONS_ENABLED,
                                                                       SaveStructureData.SOUNDS_ENABLED,
                                                                       SaveStructureData.MUSIC_ENABLED,
                                                                       SaveStructureData.RATE_OFFER_ACCEPTED,
                                                                       SaveStructureData.UPGRADE_LEVELS,
                                                                       SaveStructureData.EQUIPMENT_IS_AVAILABLE,
                                                                       SaveStructureData.NEXT_EQUIPMENT_GENERATION_DATE,
                                                                       SaveStructureData.EQUIPMENT_FIRST_SWORD_BOUGHT,
                                                                       SaveStructureData.SWORDS_PACK_IN_STOCK,
                                                                       SaveStructureData.OWNED_EQUIPMENT,
                                                                       SaveStructureData.EQUIPPED_EQUIPMENT_IDS,
                                                                       SaveStructureData.UNLOCKED_SWORD_SLOTS,
                                                                       SaveStructureData.POTIONS_ARE_AVAILABLE,
                                                                       SaveStructureData.INGREDIENT_AMOUNTS,
                                                                       SaveStructureData.POTION_TIMEOUTS,
                                                                       SaveStructureData.USED_POTIONS,
                                                                       SaveStructureData.ACHIEVEMENTS,
                                                                       SaveStructureData.BOSS_TYPES_ORDER,
                                                                       SaveStructureData.ARTEFACT_LEVELS,
                                                                       SaveStructureData.ACTUAL_STATS,
                                                                       SaveStructureData.DISPLAYED_STATS,
                                                                       SaveStructureData.UPGRADE_OFFSETS,
                                                                       SaveStructureData.TUTORIAL_INDEXES,
                                                                       SaveStructureData.ENEMIES_ENCOUNTERED,
                                                                       SaveStructureData.DRAGON_HELPER_STATES,
                                                                       SaveStructureData.POWERUP_MANAGER_DATA,
                                                                       SaveStructureData.USE_DEFAULT_BOSS_AND_MEGABOSS_DATA,
                                                                       SaveStructureData.BOSS_ALREADY_RUSHED,
                                                                       SaveStructureData.BOSS_INITIAL_HEALTH,
                                                                       SaveStructureData.BOSS_HEALTH,
                                                                       SaveStructureData.MEGABOSS_ALREADY_RUSHED,
                                                                       SaveStructureData.MEGABOSS_INITIAL_HEALTH,
                                                                       SaveStructureData.MEGABOSS_HEALTH,
                                                                       SaveStructureData.MEGABOSS_LIVES,
                                                                       SaveStructureData.ACTIVE_OBJECTIVE_TYPE,
                                                                       SaveStructureData.ACTIVE_OBJECTIVE_START_VALUE,
                                                                       SaveStructureData.ACTIVE_OBJECTIVE_TARGET_VALUE,
                                                                       SaveStructureData.ACTIVE_OBJECTIVE_CURRENT_VALUE,
                                                                       SaveStructureData.ACTIVE_MISSION_TARGET_TYPE,
                                                                       SaveStructureData.ACTIVE_MISSION_TARGET_WEAPON_TYPE,
                                                                       SaveStructureData.ACTIVE_MISSION_TARGET_VALUE,
                                                                       SaveStructureData.ACTIVE_MISSION_CURRENT_VALUE,
                                                                       SaveStructureData.ACTIVE_MISSION_REWARD_DIAMONDS,
                                                                       SaveStructureData.ACTIVE_MISSION_REWARD_SKULLS,
                                                                       SaveStructureData.ACTIVE_MISSION_REWARD_INGREDIENTS,
                                                                       SaveStructureData.ACTIVE_MISSION_REWARD_TAKEN,
                                                                       SaveStructureData.ENVIRONMENT_LEVEL,
                                                                       SaveStructureData.CHAPTER_LEVEL,
                                                                       SaveStructureData.BOSS_LEVEL,
                                                                       SaveStructureData.MEGABOSS_LEVEL,
                                                                       SaveStructureData.WORLD_LEVEL,
                                                                       SaveStructureData.MONSTERS_LEVEL,
                                                                       SaveStructureData.MONSTERS_LEFT_TO_SPAWN_BEFORE_STRONG_MONSTERS_SPAWN,
                                                                       SaveStructureData.STRONG_MONSTERS_LEFT_TO_SPAWN_DURING_CURRENT_INTERVAL,
                                                                       SaveStructureData.BOSS_INGREDIENT_GIVE_INDEX,
                                                                       SaveStructureData.FIRST_STRONG_MONSTERS_SPAWNED,
                                                                       SaveStructureData.STRONG_MONSTERS_SPAWN_INTERVAL_INDEX,
                                                                       SaveStructureData.STRONG_MONSTERS_SPAWN_COUNT_INDEX,
                                                                       SaveStructureData.COINS,
                                                                       SaveStructureData.MINI_COINS,
                                                                       SaveStructureData.DIAMONDS,
                                                                       SaveStructureData.SKULLS,
                                                                       SaveStructureData.TREASURES,
                                                                       SaveStructureData.LAST_TREASURE_INCOME_DATE,
                                                                       SaveStructureData.COIN_GHOST_NEXT_APPEARANCE_DATE,
                                                                       SaveStructureData.POTIONS_UNLOCKED,
                                                                       SaveStructureData.POTION_RESEARCH_STARTED,
                                                                       SaveStructureData.POTIONS_RESEARCH_AVAILABLE_COUNTER,
                                                                       SaveStructureData.POTION_RESEARCH_COMPLETE_DATE,
                                                                       SaveStructureData.SWORD_GENERATIONS_IN_A_ROW,
                                                                       SaveStructureData.LAST_MISSION_ASSIGN_DATE,
                                                                       SaveStructureData.CURRENT_MISSION_DAY,
                                                                       SaveStructureData.SEQUENTIAL_MISSION_DAYS,
                                                                       SaveStructureData.BOSSES_KILLED_IN_CURRENT_ENVIRONMENT,
                                                                       SaveStructureData.EQUIPMENT_RINGS_AVAILABLE,
                                                                       SaveStructureData.EQUIPMENT_ALREADY_GENERATED,
                                                                       SaveStructureData.SHOW_UPGRADES,
                                                                       SaveStructureData.SHOW_ACHIEVEMENTS,
                                                                       SaveStructureData.MINUTES_PLAYED,
                                                                       SaveStructureData.TOTAL_RATING,
                                                                       SaveStructureData.TOTAL_RATING_TARGET_INDEX,
                                                                       SaveStructureData.MAX_HERO_LEVEL_IN_ALL_KINGDOMS,
                                                                       SaveStructureData.NEW_KINGDOM_SKULLS_REWARD,
                                                                       SaveStructureData.NEW_KINGDOM_INGREDIENT_REWARD,
                                                                       SaveStructureData.COIN_GHOST_CONTACTS_COUNTER,
                                                                       SaveStructureData.COIN_GHOST_FIRST_VIDEO_AD_OFFERED,
                                                                       SaveStructureData.CHEST_EXCHANGE_ALREADY_MADE,
                                                                       SaveStructureData.ENABLE_POTIONS_ROULETTE,
                                                                       SaveStructureData.TOTAL_DOLLARS_SPENT,
                                                                       SaveStructureData.TOTAL_SHARES_MADE,
                                                                       SaveStructureData.KINGDOM_LANDS_CLEARED,
                                                                       SaveStructureData.TIME_ROULETTE_UNLOCKED,
                                                                       SaveStructureData.TIME_ROULETTE_REWARD_TYPE,
                                                                       SaveStructureData.TIME_ROULETTE_ENEMY_REWARD_MULTIPLIER_EXPIRE_DATE,
                                                                       SaveStructureData.TIME_ROULETTE_FIRST_REWARD_TAKEN,
                                                                       SaveStructureData.COOLDOWNS_REFILL_DIAMONDS_BONUS_RECIEVED,
                                                                       SaveStructureData.POTIONS_ROULETTE_DIAMONDS_BONUS_RECIEVED,
                                                                       SaveStructureData.CHESTS_DOUBLE_STATE,
                                                                       SaveStructureData.AUTO_TAP_HELPER_EXPIRE_DATE,
                                                                       SaveStructureData.INTRO_SHOWN,
                                                                       SaveStructureData.DEMO_SHOWN,
                                                                       SaveStructureData.SHORT_MEGA_REWARD_BOOST_STATE,
                                                                       SaveStructureData.SHORT_MEGA_REWARD_BOOST_EXPIRE_DATE,
                                                                       SaveStructureData.SHORT_MEGA_REWARD_BOOST_ENEMY_REWARD_MULTIPLIER,
                                                                       SaveStructureData.HORSE_UNLOCKED,
                                                                       SaveStructureData.CURRENT_CHAPTER_NAME,
                                                                       SaveStructureData.LAST_ARMOR_BOUGHT_DATE,
                                                                       SaveStructureData.BOSS_ILLBEBACK_SHOWN,
                                                                       SaveStructureData.RAGE_MODE_TIME_LEFT,
                                                                       SaveStructureData.RAGE_MODE_IS_ACTIVE,
                                                                       SaveStructureData.RAGE_MODE_TREASURES_ALREADY_EXCHANGED,
                                                                       SaveStructureData.HORSE_SPEED_UP_EXPIRE_DATE,
                                                                       SaveStructureData.HORSE_SPEED_UP_IS_ACTIVE,
                                                                       SaveStructureData.HORSE_SPEED_UP_INDEX,
                                                                       SaveStructureData.UPGRADES_MULTIPLIER,
                                                                       SaveStructureData.HARDEN_OVER_TIME_BOSS_COUNTER,
                                                                       SaveStructureData.BOSSES_KILLED_SINCE_LAST_REBORN,
                                                                       SaveStructureData.STARTER_PACK_AD_SHOWN_IN_GAME,
                                                                       SaveStructureData.MULTITOUCH_TUTORIAL_SHOWN,
                                                                       SaveStructureData.BOSSES_LEFT_TO_SHOW_OPTIONAL_REFILL_TUTORIAL,
                                                                       SaveStructureData.OPTIONAL_REFILL_TUTORIAL_WAS_SHOWN_ON_CURRENT_BOSS,
                                                                       SaveStructureData.IAP_DAMAGE_BOOSTER_EXPIRE_DATE,
                                                                       SaveStructureData.IAP_DAMAGE_BOOSTER_IS_ACTIVE,
                                                                       SaveStructureData.IAP_DAMAGE_BOOSTER_MULTIPLIER,
                                                                       SaveStructureData.TAP_TUTORIAL_IS_SHOWN,
                                                                       SaveStructureData.LAST_SKULL_FOR_BOSS_POTION_REWARD,
                                                                       SaveStructureData.DISTANCE_COUNTER,
                                                                       SaveStructureData.MEGA_STARTER_PACK_BOUGHT,
                                                                       SaveStructureData.REMOVE_ADS_PURCHASED,
                                                                       SaveStructureData.SKULLS_SPENT_ON_ARTIFACT,
                                                                       SaveStructureData.FACEBOOK_LOGIN_REWARD_COLLECTED,
                                                                       SaveStructureData.SHOW_DRAGONS,
                                                                       SaveStructureData.FACEBOOK_FRIEND_REWARDS,
                                                                       SaveStructureData.MONSTERS_LEFT_FOR_NEXT_DRAGON_UNLOCK,
                                                                       SaveStructureData.MANA,
                                                                       SaveStructureData.LAST_MANA_INCOME_DATE,
                                                                       SaveStructureData.EQUIPPED_ARMOR_INDEX
                                                                     };
    }

    #endregion
    #region Constructor

    /// <summary>
    /// Each case below follows one pattern: the value is taken from decryptedJSON only if the
    /// object is non-null, contains the key and the stored JSONValueType matches. Any other
    /// combination, including a value of the wrong type, quietly falls back to that case's default,
    /// so a null argument yields a complete new-player state. Defaults, padding and migrations read
    /// MainManager.Instance, its DynamicBalanceData and the Constants.Gameplay tables, so those
    /// need to be set up before a save is loaded.
    /// </summary>
    public SaveContainer(JSONObject decryptedJSON)
    {
        // Cases run in array order, and some read fields that earlier cases assigned, so
        // reordering SAVE_STRUCTURE can change what gets loaded.
        for (int i = 0; i < SaveStructureData.SAVE_STRUCTURE.Length; i++)
        {
            // Switching on the key string ties each array entry to one case; an entry with no
            // matching case would simply be skipped.
            switch (SaveStructureData.SAVE_STRUCTURE[i])
            {
                //"APP VERSION" serialization
                case SaveStructureData.APP_VERSION:
                    // A stored version string is kept as it is, so a loaded save reports the build
                    // that wrote it. Only a save without the key, or with a non-string value,
                    // takes UnityEngine.Application.version from the running build.
                    appVersion = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.APP_VERSION) && decryptedJSON[SaveStructureData.APP_VERSION].Type == JSONValueType.String ? decryptedJSON.GetString(SaveStructureData.APP_VERSION) : UnityEngine.Application.version;
                    break;
                
                //"ORIGINAL APP VERSION" serialization
                case SaveStructureData.ORIGINAL_APP_VERSION:
                    // The fallback is appVersion, which the previous array entry has just set. A
                    // save without this key therefore records either its own stored version or the
                    // running build's version as the original.
                    originalAppVersion = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.ORIGINAL_APP_VERSION) && decryptedJSON[SaveStructureData.ORIGINAL_APP_VERSION].Type == JSONValueType.String ? decryptedJSON.GetString(SaveStructureData.ORIGINAL_APP_VERSION) : appVersion;
                    break;

                //"PLAYER ID" serialization
                case SaveStructureData.PLAYER_ID:
                    // A stored ID is accepted only as a JSON string; a number or a missing key
                    // leaves playerID at its field default of null.
                    if (decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.PLAYER_ID) && decryptedJSON[SaveStructureData.PLAYER_ID].Type == JSONValueType.String)
                    {
                        playerID = decryptedJSON.GetString(SaveStructureData.PLAYER_ID);
                    }

                    // An empty string counts as missing too, so both a fresh save and a blank
                    // stored ID get a newly built identifier.
                    if (String.IsNullOrEmpty(playerID)) //assign the new one
                    {
                        // The three word arrays are static and shared by all instances, so the
                        // text asset is parsed only on the first generation, or again if any of
                        // the three is still null.
                        if (playerIDNamesJSONArray == null || playerIDNicksJSONArray == null || playerIDOriginJSONArray == null)
                        {
                            // Resources.Load takes a path relative to a Resources folder with no
                            // file extension, and the asset's text is parsed as a single JSON
                            // object.
                            JSONObject uniqueNamesJSON = JSONObject.Parse(UnityEngine.Resources.Load<UnityEngine.TextAsset>("Data/UniqueNames").text);

                            // The property names "Name", "The" and "From" select three arrays
                            // inside the asset and must match its keys exactly.
                            playerIDNamesJSONArray = uniqueNamesJSON.GetArray("Name");
                            playerIDNicksJSONArray = uniqueNamesJSON.GetArray("The");
                            playerIDOriginJSONArray = uniqueNamesJSON.GetArray("From");
                        }
                        // Joins three random picks from the first list with fixed joining text,
                        // then one pick from each other list, the device identifier and the
                        // current UTC time to the millisecond. UnityEngine.Random.Range with
                        // integer bounds excludes the upper bound, so each index stays within
                        // 0..Length-1. For example, picks A, B, C, nick N and origin O give
                        // ABovichCovTheNFromO_, then the device ID, another underscore and a
                        // timestamp in yyyy-MM-dd HH:mm:ss.fff form.
                        playerID = playerIDNamesJSONArray[UnityEngine.Random.Range(0, playerIDNamesJSONArray.Length)].Str + playerIDNamesJSONArray[UnityEngine.Random.Range(0, playerIDNamesJSONArray.Length)].Str + "ovich" + playerIDNamesJSONArray[UnityEngine.Random.Range(0, playerIDNamesJSONArray.Length)].Str + "ovThe" + playerIDNicksJSONArray[UnityEngine.Random.Range(0, playerIDNicksJSONArray.Length)].Str + "From" + playerIDOriginJSONArray[UnityEngine.Random.Range(0, playerIDOriginJSONArray.Length)].Str + "_" + UnityEngine.SystemInfo.deviceUniqueIdentifier + "_" + DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    }
                    
                    break;

                //"FIRST LAUNCH DATE" serialization
                case SaveStructureData.FIRST_LAUNCH_DATE:
                    // Dates are saved as OLE Automation doubles (ToOADate on save, FromOADate on
                    // load), and the DateTimeKind is not part of that number, so a value taken
                    // from DateTime.UtcNow comes back with Kind Unspecified. A missing launch date
                    // becomes the current UTC time.
                    firstLaunchDate = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.FIRST_LAUNCH_DATE) && decryptedJSON[SaveStructureData.FIRST_LAUNCH_DATE].Type == JSONValueType.Number ? DateTime.FromOADate(decryptedJSON.GetNumber(SaveStructureData.FIRST_LAUNCH_DATE)) : DateTime.UtcNow;
                    break;

                //"TOTAL PLAYTIME" serialization
                case SaveStructureData.TOTAL_PLAY_TIME:
                    // Kept as a raw double, and a save without it starts at 0.
                    totalPlayTime = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.TOTAL_PLAY_TIME) && decryptedJSON[SaveStructureData.TOTAL_PLAY_TIME].Type == JSONValueType.Number ? decryptedJSON.GetNumber(SaveStructureData.TOTAL_PLAY_TIME) : 0d;
                    break;

                //"CURRENT SESSION ID" serialization
                case SaveStructureData.CURRENT_SESSION_ID:
                    // Defaults to 1 rather than 0, so a new save begins as session 1; like the
                    // play time fields it is a double.
                    currentSessionID = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.CURRENT_SESSION_ID) && decryptedJSON[SaveStructureData.CURRENT_SESSION_ID].Type == JSONValueType.Number ? decryptedJSON.GetNumber(SaveStructureData.CURRENT_SESSION_ID) : 1d;
                    break;

                //"CURRENT SESSION PLAYTIME" serialization
                case SaveStructureData.CURRENT_SESSION_PLAYTIME:
                    // Also defaults to 1 rather than 0 when the key is absent or not a number.
                    currentSessionPlayTime = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.CURRENT_SESSION_PLAYTIME) && decryptedJSON[SaveStructureData.CURRENT_SESSION_PLAYTIME].Type == JSONValueType.Number ? decryptedJSON.GetNumber(SaveStructureData.CURRENT_SESSION_PLAYTIME) : 1d;
                    break;

                //"LAST SESSION SUSPEND DATE" serialization
                case SaveStructureData.LAST_SESSION_SUSPEND_DATE:
                    // A missing suspend date falls back to the current UTC time.
                    lastSessionSuspendDate = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.LAST_SESSION_SUSPEND_DATE) && decryptedJSON[SaveStructureData.LAST_SESSION_SUSPEND_DATE].Type == JSONValueType.Number ? DateTime.FromOADate(decryptedJSON.GetNumber(SaveStructureData.LAST_SESSION_SUSPEND_DATE)) : DateTime.UtcNow;
                    break;

                //"PERMANENT INAPP PURCHASED" serialization
                case SaveStructureData.PERMANENT_INAPP_PURCHASED:
                    // Booleans must be stored as JSONValueType.Boolean; a stored 0 or 1 number, or
                    // a "true" string, counts as absent and reads as false.
                    permanentInAppPurchased = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.PERMANENT_INAPP_PURCHASED) && decryptedJSON[SaveStructureData.PERMANENT_INAPP_PURCHASED].Type == JSONValueType.Boolean ? decryptedJSON.GetBoolean(SaveStructureData.PERMANENT_INAPP_PURCHASED) : false;
                    break;

                //"STARTER INAPP PURCHASED" serialization
                case SaveStructureData.STARTER_INAPP_PURCHASED:
                    // A missing or non-boolean value reads as false, as for the other purchase
                    // flags.
                    starterInAppPurchased = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.STARTER_INAPP_PURCHASED) && decryptedJSON[SaveStructureData.STARTER_INAPP_PURCHASED].Type == JSONValueType.Boolean ? decryptedJSON.GetBoolean(SaveStructureData.STARTER_INAPP_PURCHASED) : false;
                    break;

                //"NOTIFICATIONS ENABLED" serialization
                case SaveStructureData.NOTIFICATIONS_ENABLED:
                    // One of the few flags that default to true, so new players start with
                    // notifications on; the 1.17 migration also forces it back on for older saves.
                    notificationsEnabled = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.NOTIFICATIONS_ENABLED) && decryptedJSON[SaveStructureData.NOTIFICATIONS_ENABLED].Type == JSONValueType.Boolean ? decryptedJSON.GetBoolean(SaveStructureData.NOTIFICATIONS_ENABLED) : true;
                    break;

                //"SOUNDS ENABLED" serialization
                case SaveStructureData.SOUNDS_ENABLED:
                    // Sound defaults to on for a save without the key.
                    soundsEnabled = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.SOUNDS_ENABLED) && decryptedJSON[SaveStructureData.SOUNDS_ENABLED].Type == JSONValueType.Boolean ? decryptedJSON.GetBoolean(SaveStructureData.SOUNDS_ENABLED) : true;
                    break;

                //"MUSIC ENABLED" serialization
                case SaveStructureData.MUSIC_ENABLED:
                    // Music likewise defaults to on.
                    musicEnabled = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.MUSIC_ENABLED) && decryptedJSON[SaveStructureData.MUSIC_ENABLED].Type == JSONValueType.Boolean ? decryptedJSON.GetBoolean(SaveStructureData.MUSIC_ENABLED) : true;
                    break;

                //"RATE OFFER ACCEPTED" serialization
                case SaveStructureData.RATE_OFFER_ACCEPTED:
                    // A missing or non-boolean value reads as false.
                    rateOfferAccepted = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.RATE_OFFER_ACCEPTED) && decryptedJSON[SaveStructureData.RATE_OFFER_ACCEPTED].Type == JSONValueType.Boolean ? decryptedJSON.GetBoolean(SaveStructureData.RATE_OFFER_ACCEPTED) : false;
                    break;

                //"UPGRADE LEVEL" serialization
                case SaveStructureData.UPGRADE_LEVELS:
                    // The dictionary is created before parsing, so the Count check below works
                    // even when the key is missing.
                    upgradeLevelsDictionary = new Dictionary<UpgradeTypes, Int32>();
                    // Enum-keyed dictionaries are stored as JSON objects whose property names are
                    // the enum's integer value as decimal text; a member with value 3 is stored
                    // under "3".
                    if (decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.UPGRADE_LEVELS) && decryptedJSON[SaveStructureData.UPGRADE_LEVELS].Type == JSONValueType.Object)
                    {
                        // The try covers the whole loop, so one failing entry discards every entry
                        // read so far. Examples are a property name that Int32.Parse rejects, or
                        // both "1" and "01" appearing, which parse to the same key and make Add
                        // throw.
                        try
                        {
                            JSONObject upgradeLevelsObject = decryptedJSON.GetObject(SaveStructureData.UPGRADE_LEVELS);
                            foreach (KeyValuePair<String, JSONValue> item in upgradeLevelsObject)
                            {
                                // The Int32 cast truncates toward zero, so a stored level of 2.9
                                // loads as 2.
                                upgradeLevelsDictionary.Add((UpgradeTypes)Int32.Parse(item.Key), (Int32)item.Value.Number);
                            }
                        }
                        catch
                        {
                            // Clearing leaves an empty dictionary, which the Count check below
                            // replaces with the starting defaults.
                            upgradeLevelsDictionary.Clear();
                        }
                    }
                    // Defaults are applied only when nothing usable was read. A save that lists
                    // some upgrade types but not others is kept as it is and not padded.
                    if (upgradeLevelsDictionary.Count == 0)
                    {
                        // A new save starts with the hero upgrade at level 1.
                        upgradeLevelsDictionary.Add(UpgradeTypes.Hero, 1);
                        // The second starting upgrade is the type
                        // Constants.Gameplay.GetUpgradeTypeForHelper returns for the first entry
                        // of DragonHelpersUnlockList, also at level 1; that list must hold at
                        // least one entry.
                        upgradeLevelsDictionary.Add(GetUpgradeTypeForHelper(MainManager.Instance.DynamicBalanceData.DragonHelpersUnlockList[0]), 1);
                    }
                    break;

                //"EQUIPMENT IS AVAILABLE" serialization
                case SaveStructureData.EQUIPMENT_IS_AVAILABLE:
                    // Equipment starts unavailable when the flag is missing.
                    equipmentIsAvailable = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.EQUIPMENT_IS_AVAILABLE) && decryptedJSON[SaveStructureData.EQUIPMENT_IS_AVAILABLE].Type == JSONValueType.Boolean ? decryptedJSON.GetBoolean(SaveStructureData.EQUIPMENT_IS_AVAILABLE) : false;
                    break;

                //"NEXT EQUIPMENT GENERATION DATE" serialization
                case SaveStructureData.NEXT_EQUIPMENT_GENERATION_DATE:
                    // A missing generation date becomes the current UTC time rather than a future
                    // date.
                    nextEquipmentGenerationDate = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.NEXT_EQUIPMENT_GENERATION_DATE) && decryptedJSON[SaveStructureData.NEXT_EQUIPMENT_GENERATION_DATE].Type == JSONValueType.Number ? DateTime.FromOADate(decryptedJSON.GetNumber(SaveStructureData.NEXT_EQUIPMENT_GENERATION_DATE)) : DateTime.UtcNow;
                    break;

                //"EQUIPMENT FIRST SWORD BOUGHT" serialization
                case SaveStructureData.EQUIPMENT_FIRST_SWORD_BOUGHT:
                    // A missing or non-boolean value reads as false.
                    equipmentFirstSwordBought = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.EQUIPMENT_FIRST_SWORD_BOUGHT) && decryptedJSON[SaveStructureData.EQUIPMENT_FIRST_SWORD_BOUGHT].Type == JSONValueType.Boolean ? decryptedJSON.GetBoolean(SaveStructureData.EQUIPMENT_FIRST_SWORD_BOUGHT) : false;
                    break;

                //"SWORDS PACK IN STOCK" serialization
                case SaveStructureData.SWORDS_PACK_IN_STOCK:
                    // Unlike most collections here, this one gets no padding, so a missing or
                    // unreadable key simply leaves it empty.
                    swordsPackInStockDictionary = new Dictionary<String, EquipmentData>();
                    if (decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.SWORDS_PACK_IN_STOCK) && decryptedJSON[SaveStructureData.SWORDS_PACK_IN_STOCK].Type == JSONValueType.Object)
                    {
                        try
                        {
                            JSONObject swordsPackInStockObject = decryptedJSON.GetObject(SaveStructureData.SWORDS_PACK_IN_STOCK);
                            foreach (KeyValuePair<String, JSONValue> item in swordsPackInStockObject)
                            {
                                // Each property name becomes the dictionary key, and the nested
                                // object is parsed by EquipmentData's own constructor. An
                                // exception from any entry empties the whole dictionary through
                                // the catch below.
                                swordsPackInStockDictionary.Add(item.Key, new EquipmentData(item.Value.Obj));
                            }
                        }
                        catch
                        {
                            swordsPackInStockDictionary.Clear();
                        }
                    }
                    break;

                //"OWNED EQUIPMENT" serialization
                case SaveStructureData.OWNED_EQUIPMENT:
                    // Owned items keyed by item ID; after loading, the code below adds a starting
                    // sword and ring when the save has none.
                    ownedEquipmentDictionary = new Dictionary<String, OwnedEquipmentData>();
                    if (decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.OWNED_EQUIPMENT) && decryptedJSON[SaveStructureData.OWNED_EQUIPMENT].Type == JSONValueType.Object)
                    {
                        try
                        {
                            JSONObject ownedEquipmentObject = decryptedJSON.GetObject(SaveStructureData.OWNED_EQUIPMENT);
                            foreach (KeyValuePair<String, JSONValue> item in ownedEquipmentObject)
                            {
                                // The property name is kept as the key and the nested object goes
                                // to OwnedEquipmentData's JSON constructor.
                                ownedEquipmentDictionary.Add(item.Key, new OwnedEquipmentData(item.Value.Obj));
                            }
                        }
                        catch
                        {
                            ownedEquipmentDictionary.Clear();
                        }
                    }

                    // These two flags record whether any owned item is a sword or a ring, and the
                    // scan stops as soon as both are found.
                    bool swordOwned = false;
                    bool ringOwned = false;
                    foreach(var eqData in ownedEquipmentDictionary)
                    {
                        // A sword entry fails the ring test in the else branch anyway, so once the
                        // first sword is found later swords fall through harmlessly and rings are
                        // still detected.
                        if (!swordOwned && eqData.Value.Data.Type == EquipmentTypes.Swords)
                        {
                            swordOwned = true;
                        }
                        else if (!ringOwned && eqData.Value.Data.Type == EquipmentTypes.Rings)
                        {
                            ringOwned = true;
                        }
                        // Leaving early matters only for large inventories; the result is the same
                        // either way.
                        if (swordOwned && ringOwned)
                        {
                            break;
                        }
                    }

                    // With no sword owned, an entry keyed "SW_1" is built inline. It is dated
                    // DateTime.Today (local midnight) and uses CurrencyTypes.Coins, a zero amount
                    // and an empty affected-property dictionary.
                    if (!swordOwned)
                    {
                        // The key and the EquipmentData ID are both "SW_1", keeping the dictionary
                        // key and the item's own ID in line.
                        ownedEquipmentDictionary.Add("SW_1", new OwnedEquipmentData(DateTime.Today, new EquipmentData("SW_1", "01", EquipmentTypes.Swords, new SwordsComplexNameData(true), CurrencyTypes.Coins, 0, new Dictionary<EquipmentAffectedPropertyTypes, ScottGarland.BigInteger>())));
                    }

                    // With no ring owned, the entry for "RN_1" is taken from
                    // MainManager.Instance.RingsDataDictionary, which must contain that key
                    // whenever such a save is loaded.
                    if (!ringOwned)
                    {
                        ownedEquipmentDictionary.Add("RN_1", new OwnedEquipmentData(DateTime.Today, MainManager.Instance.RingsDataDictionary["RN_1"]));
                    }

                break;

                //"EQUIPPED EQUIPMENT IDS" serialization
                case SaveStructureData.EQUIPPED_EQUIPMENT_IDS:
                    // Maps an equipment type to the ID of the item worn in that slot.
                    equippedEquipmentIDsDictionary = new Dictionary<EquipmentTypes, String>();
                    if (decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.EQUIPPED_EQUIPMENT_IDS) && decryptedJSON[SaveStructureData.EQUIPPED_EQUIPMENT_IDS].Type == JSONValueType.Object)
                    {
                        try
                        {
                            JSONObject equippedEquipmentIDsObject = decryptedJSON.GetObject(SaveStructureData.EQUIPPED_EQUIPMENT_IDS);
                            foreach (KeyValuePair<String, JSONValue> item in equippedEquipmentIDsObject)
                            {
                                // Values are read with .Str, so IDs are expected as JSON strings
                                // inside the object.
                                equippedEquipmentIDsDictionary.Add((EquipmentTypes)Int32.Parse(item.Key), item.Value.Str);
                            }
                        }
                        catch
                        {
                            equippedEquipmentIDsDictionary.Clear();
                        }
                    }
                    // Only empty sword and ring slots are filled. An ID already stored for a slot
                    // is kept without being checked against the owned items.
                    bool isSwordEquipped = equippedEquipmentIDsDictionary.ContainsKey(EquipmentTypes.Swords);
                    bool isRingEquipped = equippedEquipmentIDsDictionary.ContainsKey(EquipmentTypes.Rings);
                    // Takes the first owned sword and the first owned ring in the dictionary's
                    // enumeration order. Because OWNED_EQUIPMENT ran earlier and added a sword
                    // when none existed, the sword slot ends up filled here.
                    foreach (var eqData in ownedEquipmentDictionary)
                    {
                        if (!isSwordEquipped && eqData.Value.Data.Type == EquipmentTypes.Swords)
                        {
                            equippedEquipmentIDsDictionary.Add(EquipmentTypes.Swords, eqData.Value.Data.ID);
                            isSwordEquipped = true;
                        }
                        else if (!isRingEquipped && eqData.Value.Data.Type == EquipmentTypes.Rings)
                        {
                            equippedEquipmentIDsDictionary.Add(EquipmentTypes.Rings, eqData.Value.Data.ID);
                            isRingEquipped = true;
                        }
                        // Stops once both slots are set, so later owned items cannot replace the
                        // first match.
                        if (isSwordEquipped && isRingEquipped)
                        {
                            break;
                        }
                    }

                    break;

                //"UNLOCKED SWORD SLOTS" serialization
                case SaveStructureData.UNLOCKED_SWORD_SLOTS:
                    // A save without slot data gets EquipmentGenerationDataObject.MinFreeSlots
                    // from the balance data as its unlocked slot count.
                    unlockedSwordSlots = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.UNLOCKED_SWORD_SLOTS) && decryptedJSON[SaveStructureData.UNLOCKED_SWORD_SLOTS].Type == JSONValueType.Number ? (Int32)decryptedJSON.GetNumber(SaveStructureData.UNLOCKED_SWORD_SLOTS) : MainManager.Instance.DynamicBalanceData.EquipmentGenerationDataObject.MinFreeSlots;
                    break;

                //"POTIONS ARE AVAILABLE" serialization
                case SaveStructureData.POTIONS_ARE_AVAILABLE:
                    // Potions start unavailable when the flag is missing.
                    potionsAreAvailable = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.POTIONS_ARE_AVAILABLE) && decryptedJSON[SaveStructureData.POTIONS_ARE_AVAILABLE].Type == JSONValueType.Boolean ? decryptedJSON.GetBoolean(SaveStructureData.POTIONS_ARE_AVAILABLE) : false;
                    break;

                //"INGREDIENT AMOUNTS" serialization
                case SaveStructureData.INGREDIENT_AMOUNTS:
                    // Ingredient amounts keyed by type, with the same all-or-nothing parse as the
                    // upgrade levels.
                    ingredientAmountsDictionary = new Dictionary<IngredientTypes, Int32>();
                    if (decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.INGREDIENT_AMOUNTS) && decryptedJSON[SaveStructureData.INGREDIENT_AMOUNTS].Type == JSONValueType.Object)
                    {
                        try
                        {
                            JSONObject upgradeLevelsObject = decryptedJSON.GetObject(SaveStructureData.INGREDIENT_AMOUNTS);
                            foreach (KeyValuePair<String, JSONValue> item in upgradeLevelsObject)
                            {
                                ingredientAmountsDictionary.Add((IngredientTypes)Int32.Parse(item.Key), (Int32)item.Value.Number);
                            }
                        }
                        catch
                        {
                            ingredientAmountsDictionary.Clear();
                        }
                    }
                    // Padding runs only when fewer entries than INGREDIENT_TYPES were read, and
                    // each type not present gets amount 1. For example, with four ingredient types
                    // and a save holding two, the other two are added with 1 each and the stored
                    // amounts stay unchanged.
                    if (ingredientAmountsDictionary.Count < INGREDIENT_TYPES.Length)
                    {
                        for (Int32 i1 = 0; i1 < INGREDIENT_TYPES.Length; i1++)
                        {
                            if (!ingredientAmountsDictionary.ContainsKey(INGREDIENT_TYPES[i1]))
                            {
                                ingredientAmountsDictionary.Add(INGREDIENT_TYPES[i1], 1);
                            }
                        }
                    }
                    break;

                //"POTION TIMEOUTS" serialization
                case SaveStructureData.POTION_TIMEOUTS:
                    // Potion timeouts are not padded, so a potion type absent from the save has no
                    // entry at all.
                    potionTimeoutsDictionary = new Dictionary<PotionTypes, Int32>();
                    if (decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.POTION_TIMEOUTS) && decryptedJSON[SaveStructureData.POTION_TIMEOUTS].Type == JSONValueType.Object)
                    {
                        try
                        {
                            JSONObject upgradeLevelsObject = decryptedJSON.GetObject(SaveStructureData.POTION_TIMEOUTS);
                            foreach (KeyValuePair<String, JSONValue> item in upgradeLevelsObject)
                            {
                                potionTimeoutsDictionary.Add((PotionTypes)Int32.Parse(item.Key), (Int32)item.Value.Number);
                            }
                        }
                        catch
                        {
                            potionTimeoutsDictionary.Clear();
                        }
                    }
                    break;

                //"USED POTIONS" serialization
                case SaveStructureData.USED_POTIONS:
                    // Used potions are stored as a JSON array of integer enum values, not as an
                    // object. The list keeps the array's order and may hold repeats.
                    usedPotionsList = new List<PotionTypes>();
                    if (decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.USED_POTIONS) && decryptedJSON[SaveStructureData.USED_POTIONS].Type == JSONValueType.Array)
                    {
                        try
                        {
                            JSONArray usedPotionTypesObject = decryptedJSON.GetArray(SaveStructureData.USED_POTIONS);
                            foreach (JSONValue item in usedPotionTypesObject)
                            {
                                // Each number is truncated to Int32 and cast to PotionTypes. A C#
                                // enum cast accepts integers with no named member, so such values
                                // load without error.
                                usedPotionsList.Add((PotionTypes)(Int32)item.Number);
                            }
                        }
                        catch
                        {
                            usedPotionsList.Clear();
                        }
                    }
                    break;

                //"ACHIEVEMENTS" serialization
                case SaveStructureData.ACHIEVEMENTS:
                    // Progress per achievement, each paired with its static definition from
                    // DynamicBalanceData.
                    achievementsDictionary = new Dictionary<AchievementTypes, DynamicAchievementData>();
                    if (decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.ACHIEVEMENTS) && decryptedJSON[SaveStructureData.ACHIEVEMENTS].Type == JSONValueType.Object)
                    {
                        try
                        {
                            JSONObject achievementsObject = decryptedJSON.GetObject(SaveStructureData.ACHIEVEMENTS);
                            foreach (KeyValuePair<String, JSONValue> item in achievementsObject)
                            {
                                AchievementTypes achievementTypeToCheck = (AchievementTypes)Int32.Parse(item.Key);
                                // Each stored ID must exist in StaticAchievementsDataDictionary.
                                // An unknown ID throws KeyNotFoundException inside the try, which
                                // empties the dictionary, so every achievement is rebuilt from the
                                // defaults below.
                                achievementsDictionary.Add(achievementTypeToCheck, new DynamicAchievementData(MainManager.Instance.DynamicBalanceData.StaticAchievementsDataDictionary[achievementTypeToCheck], item.Value.Obj));
                            }
                        }
                        catch
                        {
                            achievementsDictionary.Clear();
                        }
                    }
                    // Padding walks the static table and creates each missing achievement with the
                    // arguments 0, -1, false and a timestamp one year before now. After a parse
                    // failure this recreates the whole set from scratch.
                    if (achievementsDictionary.Count < MainManager.Instance.DynamicBalanceData.StaticAchievementsDataDictionary.Count)
                    {
                        foreach (KeyValuePair<AchievementTypes, StaticAchievementData> item in MainManager.Instance.DynamicBalanceData.StaticAchievementsDataDictionary)
                        {
                            if (!achievementsDictionary.ContainsKey(item.Key))
                            {
                                achievementsDictionary.Add(item.Key, new DynamicAchievementData(item.Value, 0, -1, false, DateTime.UtcNow.Subtract(TimeSpan.FromDays(365))));
                            }
                        }
                    }
                    break;

                //"BOSS TYPES ORDER" serialization
                case SaveStructureData.BOSS_TYPES_ORDER:
                    // The boss type order is a plain integer list, left empty when the key is
                    // absent.
                    bossTypesOrderList = new List<Int32>();
                    if (decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.BOSS_TYPES_ORDER) && decryptedJSON[SaveStructureData.BOSS_TYPES_ORDER].Type == JSONValueType.Array)
                    {
                        try
                        {
                            JSONArray bossTypesOrderListObject = decryptedJSON.GetArray(SaveStructureData.BOSS_TYPES_ORDER);
                            foreach (JSONValue item in bossTypesOrderListObject)
                            {
                                bossTypesOrderList.Add((Int32)item.Number);
                            }
                        }
                        catch
                        {
                            bossTypesOrderList.Clear();
                        }
                    }
                    break;

                //"ARTEFACT LEVEL" serialization
                case SaveStructureData.ARTEFACT_LEVELS:
                    // Artefact levels keyed by type, with the same parse as the other enum-keyed
                    // dictionaries.
                    artefactLevelsDictionary = new Dictionary<ArtefactTypes, Int32>();
                    if (decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.ARTEFACT_LEVELS) && decryptedJSON[SaveStructureData.ARTEFACT_LEVELS].Type == JSONValueType.Object)
                    {
                        try
                        {
                            JSONObject upgradeLevelsObject = decryptedJSON.GetObject(SaveStructureData.ARTEFACT_LEVELS);
                            foreach (KeyValuePair<String, JSONValue> item in upgradeLevelsObject)
                            {
                                artefactLevelsDictionary.Add((ArtefactTypes)Int32.Parse(item.Key), (Int32)item.Value.Number);
                            }
                        }
                        catch
                        {
                            artefactLevelsDictionary.Clear();
                        }
                    }
                    // Each ARTEFACT_TYPES entry missing from the save is added at level 0, unlike
                    // ingredients, which pad to 1.
                    if (artefactLevelsDictionary.Count < ARTEFACT_TYPES.Length)
                    {
                        for (Int32 i1 = 0; i1 < ARTEFACT_TYPES.Length; i1++)
                        {
                            if (!artefactLevelsDictionary.ContainsKey(ARTEFACT_TYPES[i1]))
                            {
                                artefactLevelsDictionary.Add(ARTEFACT_TYPES[i1], 0);
                            }
                        }
                    }
                    break;

                //"ACTUAL STATS" serialization
                case SaveStructureData.ACTUAL_STATS:
                    // Stat values are read as decimal strings and converted through the BigInteger
                    // string constructor.
                    actualStatsDictionary = new Dictionary<StatTypes, ScottGarland.BigInteger>();
                    if (decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.ACTUAL_STATS) && decryptedJSON[SaveStructureData.ACTUAL_STATS].Type == JSONValueType.Object)
                    {
                        try
                        {
                            JSONObject actualStatsObject = decryptedJSON.GetObject(SaveStructureData.ACTUAL_STATS);
                            foreach (KeyValuePair<String, JSONValue> item in actualStatsObject)
                            {
                                // Any exception while parsing a key or a value clears the whole
                                // dictionary before the padding below.
                                actualStatsDictionary.Add((StatTypes)Int32.Parse(item.Key), new ScottGarland.BigInteger(item.Value.Str));
                            }
                        }
                        catch
                        {
                            actualStatsDictionary.Clear();
                        }
                    }
                    // Each STAT_TYPES entry that is missing gets 0, through the int-to-BigInteger
                    // conversion the assignment relies on.
                    if (actualStatsDictionary.Count < STAT_TYPES.Length)
                    {
                        for (Int32 i1 = 0; i1 < STAT_TYPES.Length; i1++)
                        {
                            if (!actualStatsDictionary.ContainsKey(STAT_TYPES[i1]))
                            {
                                actualStatsDictionary.Add(STAT_TYPES[i1], 0);
                            }
                        }
                    }
                    break;

                //"DISPLAYED STATS" serialization
                case SaveStructureData.DISPLAYED_STATS:
                    // Displayed stats are loaded and padded the same way as the actual stats but
                    // into a separate dictionary; the 1.15 migration resets the fairies entry in
                    // both.
                    displayedStatsDictionary = new Dictionary<StatTypes, ScottGarland.BigInteger>();
                    if (decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.DISPLAYED_STATS) && decryptedJSON[SaveStructureData.DISPLAYED_STATS].Type == JSONValueType.Object)
                    {
                        try
                        {
                            JSONObject displayedStatsObject = decryptedJSON.GetObject(SaveStructureData.DISPLAYED_STATS);
                            foreach (KeyValuePair<String, JSONValue> item in displayedStatsObject)
                            {
                                displayedStatsDictionary.Add((StatTypes)Int32.Parse(item.Key), new ScottGarland.BigInteger(item.Value.Str));
                            }
                        }
                        catch
                        {
                            displayedStatsDictionary.Clear();
                        }
                    }
                    if (displayedStatsDictionary.Count < STAT_TYPES.Length)
                    {
                        for (Int32 i1 = 0; i1 < STAT_TYPES.Length; i1++)
                        {
                            if (!displayedStatsDictionary.ContainsKey(STAT_TYPES[i1]))
                            {
                                displayedStatsDictionary.Add(STAT_TYPES[i1], 0);
                            }
                        }
                    }
                    break;

                //"UPGRADE OFFSETS" serialization
                case SaveStructureData.UPGRADE_OFFSETS:
                    // Upgrade offsets share their keys with upgradeLevelsDictionary.
                    upgradeOffsetsDictionary = new Dictionary<UpgradeTypes, Int32>();
                    if (decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.UPGRADE_OFFSETS) && decryptedJSON[SaveStructureData.UPGRADE_OFFSETS].Type == JSONValueType.Object)
                    {
                        try
                        {
                            JSONObject upgradeOffsetsObject = decryptedJSON.GetObject(SaveStructureData.UPGRADE_OFFSETS);
                            foreach (KeyValuePair<String, JSONValue> item in upgradeOffsetsObject)
                            {
                                upgradeOffsetsDictionary.Add((UpgradeTypes)Int32.Parse(item.Key), (Int32)item.Value.Number);
                            }
                        }
                        catch
                        {
                            upgradeOffsetsDictionary.Clear();
                        }
                    }
                    // Padding uses upgradeLevelsDictionary, which the UPGRADE_LEVELS case filled
                    // earlier in the same loop, and each level key missing here gets offset 0. The
                    // 1.35 migration reads an offset for every surviving level key, so it depends
                    // on this step.
                    if (upgradeOffsetsDictionary.Count < upgradeLevelsDictionary.Count)
                    {
                        foreach (KeyValuePair<UpgradeTypes, Int32> item in upgradeLevelsDictionary)
                        {
                            if (!upgradeOffsetsDictionary.ContainsKey(item.Key))
                            {
                                upgradeOffsetsDictionary.Add(item.Key, 0);
                            }
                        }
                    }
                    break;

                //"TUTORIAL INDEXES" serialization
                case SaveStructureData.TUTORIAL_INDEXES:
                    // Tutorial progress per group; the migrations treat an index equal to the
                    // group's tutorial count as the whole group finished.
                    tutorialIndexesDictionary = new Dictionary<TutorialGroups, Int32>();
                    if (decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.TUTORIAL_INDEXES) && decryptedJSON[SaveStructureData.TUTORIAL_INDEXES].Type == JSONValueType.Object)
                    {
                        try
                        {
                            JSONObject tutorialIndexesObject = decryptedJSON.GetObject(SaveStructureData.TUTORIAL_INDEXES);
                            foreach (KeyValuePair<String, JSONValue> item in tutorialIndexesObject)
                            {
                                tutorialIndexesDictionary.Add((TutorialGroups)Int32.Parse(item.Key), (Int32)item.Value.Number);
                            }
                        }
                        catch
                        {
                            tutorialIndexesDictionary.Clear();
                        }
                    }
                    // Every group in TUTORIALS_BY_GROUP that is missing from the save starts at
                    // index 0.
                    if (tutorialIndexesDictionary.Count < TUTORIALS_BY_GROUP.Count)
                    {
                        foreach (KeyValuePair<TutorialGroups, List<TutorialTypes>> item in TUTORIALS_BY_GROUP)
                        {
                            if (!tutorialIndexesDictionary.ContainsKey(item.Key))
                            {
                                tutorialIndexesDictionary.Add(item.Key, 0);
                            }
                        }
                    }
                    break;

                //"ENEMIES ENCOUNTERED" serialization
                case SaveStructureData.ENEMIES_ENCOUNTERED:
                    // Keyed by enemy ID string rather than by an enum.
                    enemiesEncounteredDictionary = new Dictionary<String, Boolean>();
                    if (decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.ENEMIES_ENCOUNTERED) && decryptedJSON[SaveStructureData.ENEMIES_ENCOUNTERED].Type == JSONValueType.Object)
                    {
                        try
                        {
                            JSONObject enemiesEncounteredObject = decryptedJSON.GetObject(SaveStructureData.ENEMIES_ENCOUNTERED);
                            foreach (KeyValuePair<String, JSONValue> item in enemiesEncounteredObject)
                            {
                                enemiesEncounteredDictionary.Add(item.Key, item.Value.Boolean);
                            }
                        }
                        catch
                        {
                            enemiesEncounteredDictionary.Clear();
                        }
                    }
                    // Every enemy in MainManager.Instance.EnemyDataDictionary not yet listed is
                    // added as not encountered, so the dictionary can also hold IDs no longer in
                    // that table.
                    if (enemiesEncounteredDictionary.Count < MainManager.Instance.EnemyDataDictionary.Count)
                    {
                        foreach (KeyValuePair<String, EnemyData> item in MainManager.Instance.EnemyDataDictionary)
                        {
                            if (!enemiesEncounteredDictionary.ContainsKey(item.Key))
                            {
                                enemiesEncounteredDictionary.Add(item.Key, false);
                            }
                        }
                    }
                    break;

                //"DRAGON HELPER STATES" serialization
                case SaveStructureData.DRAGON_HELPER_STATES:
                    // Dragon helper state per helper type, padded only for the types in
                    // DRAGON_HELPER_TYPES_UPGRADABLE_ONLY.
                    dragonHelperStatesDictionary = new Dictionary<DragonHelperTypes, DragonHelperStateData>();
                    if (decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.DRAGON_HELPER_STATES) && decryptedJSON[SaveStructureData.DRAGON_HELPER_STATES].Type == JSONValueType.Object)
                    {
                        try
                        {
                            JSONObject dragonHelperStatesObject = decryptedJSON.GetObject(SaveStructureData.DRAGON_HELPER_STATES);
                            foreach (KeyValuePair<String, JSONValue> item in dragonHelperStatesObject)
                            {
                                DragonHelperTypes dragonHelperTypeToCheck = (DragonHelperTypes)Int32.Parse(item.Key);
                                // The parsed type is handed to DragonHelperStateData together with
                                // the nested object.
                                dragonHelperStatesDictionary.Add(dragonHelperTypeToCheck, new DragonHelperStateData(dragonHelperTypeToCheck, item.Value.Obj));
                            }
                        }
                        catch
                        {
                            dragonHelperStatesDictionary.Clear();
                        }
                    }
                    if (dragonHelperStatesDictionary.Count < DRAGON_HELPER_TYPES_UPGRADABLE_ONLY.Length)
                    {
                        for (Int32 i1 = 0; i1 < DRAGON_HELPER_TYPES_UPGRADABLE_ONLY.Length; i1++)
                        {
                            if (!dragonHelperStatesDictionary.ContainsKey(DRAGON_HELPER_TYPES_UPGRADABLE_ONLY[i1]))
                            {
                                // Each missing upgradable helper starts in state Null with the
                                // current UTC time and 0 as its last argument.
                                dragonHelperStatesDictionary.Add(DRAGON_HELPER_TYPES_UPGRADABLE_ONLY[i1], new DragonHelperStateData(DRAGON_HELPER_TYPES_UPGRADABLE_ONLY[i1], DragonHelperStateData.States.Null, DateTime.UtcNow, 0));
                            }
                        }
                    }
                    break;

                //"POWERUP MANAGER DATA" serialization
                case SaveStructureData.POWERUP_MANAGER_DATA:
                    // Powerup data keyed by type.
                    powerupManagerDataDictionary = new Dictionary<PowerupTypes, PowerupManager.PowerupData>();
                    if (decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.POWERUP_MANAGER_DATA) && decryptedJSON[SaveStructureData.POWERUP_MANAGER_DATA].Type == JSONValueType.Object)
                    {
                        try
                        {
                            JSONObject powerupManagerDataObject = decryptedJSON.GetObject(SaveStructureData.POWERUP_MANAGER_DATA);
                            foreach (KeyValuePair<String, JSONValue> item in powerupManagerDataObject)
                            {
                                powerupManagerDataDictionary.Add((PowerupTypes)Int32.Parse(item.Key), new PowerupManager.PowerupData(item.Value.Obj));
                            }
                        }
                        catch
                        {
                            powerupManagerDataDictionary.Clear();
                        }
                    }
                    // Every POWERUP_TYPES entry missing from the save gets the PowerupData
                    // constructor that takes only a type.
                    if (powerupManagerDataDictionary.Count < POWERUP_TYPES.Length)
                    {
                        for (Int32 i1 = 0; i1 < POWERUP_TYPES.Length; i1++)
                        {
                            if (!powerupManagerDataDictionary.ContainsKey(POWERUP_TYPES[i1]))
                            {
                                powerupManagerDataDictionary.Add(POWERUP_TYPES[i1], new PowerupManager.PowerupData(POWERUP_TYPES[i1]));
                            }
                        }
                    }
                    break;

                //"USE DEFAULT BOSS AND MEGABOSS DATA" serialization
                case SaveStructureData.USE_DEFAULT_BOSS_AND_MEGABOSS_DATA:
                    // Defaults to true, unlike the boss and megaboss flags that follow, which
                    // default to false.
                    useDefaultBossAndMegabossData = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.USE_DEFAULT_BOSS_AND_MEGABOSS_DATA) && decryptedJSON[SaveStructureData.USE_DEFAULT_BOSS_AND_MEGABOSS_DATA].Type == JSONValueType.Boolean ? decryptedJSON.GetBoolean(SaveStructureData.USE_DEFAULT_BOSS_AND_MEGABOSS_DATA) : true;
                    break;

                //"BOSS ALREADY RUSHED" serialization
                case SaveStructureData.BOSS_ALREADY_RUSHED:
                    // A missing or non-boolean value reads as false.
                    bossAlreadyRushed = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.BOSS_ALREADY_RUSHED) && decryptedJSON[SaveStructureData.BOSS_ALREADY_RUSHED].Type == JSONValueType.Boolean ? decryptedJSON.GetBoolean(SaveStructureData.BOSS_ALREADY_RUSHED) : false;
                    break;

                //"BOSS INITIAL HEALTH" serialization
                case SaveStructureData.BOSS_INITIAL_HEALTH:
                    // Boss health values are BigInteger decimal strings; when absent they start at
                    // 0.
                    bossInitialHealth = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.BOSS_INITIAL_HEALTH) && decryptedJSON[SaveStructureData.BOSS_INITIAL_HEALTH].Type == JSONValueType.String ? new ScottGarland.BigInteger(decryptedJSON.GetString(SaveStructureData.BOSS_INITIAL_HEALTH)) : 0;
                    break;

                //"BOSS HEALTH" serialization
                case SaveStructureData.BOSS_HEALTH:
                    // Same string-or-zero rule as the initial health.
                    bossHealth = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.BOSS_HEALTH) && decryptedJSON[SaveStructureData.BOSS_HEALTH].Type == JSONValueType.String ? new ScottGarland.BigInteger(decryptedJSON.GetString(SaveStructureData.BOSS_HEALTH)) : 0;
                    break;

                //"MEGABOSS ALREADY RUSHED" serialization
                case SaveStructureData.MEGABOSS_ALREADY_RUSHED:
                    // A missing or non-boolean value reads as false.
                    megaBossAlreadyRushed = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.MEGABOSS_ALREADY_RUSHED) && decryptedJSON[SaveStructureData.MEGABOSS_ALREADY_RUSHED].Type == JSONValueType.Boolean ? decryptedJSON.GetBoolean(SaveStructureData.MEGABOSS_ALREADY_RUSHED) : false;
                    break;

                //"MEGABOSS INITIAL HEALTH" serialization
                case SaveStructureData.MEGABOSS_INITIAL_HEALTH:
                    // The megaboss health pair follows the same string-or-zero rule as the boss
                    // pair.
                    megaBossInitialHealth = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.MEGABOSS_INITIAL_HEALTH) && decryptedJSON[SaveStructureData.MEGABOSS_INITIAL_HEALTH].Type == JSONValueType.String ? new ScottGarland.BigInteger(decryptedJSON.GetString(SaveStructureData.MEGABOSS_INITIAL_HEALTH)) : 0;
                    break;

                //"MEGABOSS HEALTH" serialization
                case SaveStructureData.MEGABOSS_HEALTH:
                    megaBossHealth = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.MEGABOSS_HEALTH) && decryptedJSON[SaveStructureData.MEGABOSS_HEALTH].Type == JSONValueType.String ? new ScottGarland.BigInteger(decryptedJSON.GetString(SaveStructureData.MEGABOSS_HEALTH)) : 0;
                    break;

                //"MEGABOSS LIVES" serialization
                case SaveStructureData.MEGABOSS_LIVES:
                    // Megaboss lives default to 0, and the 1.24 migration recomputes them for
                    // older saves.
                    megaBossLives = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.MEGABOSS_LIVES) && decryptedJSON[SaveStructureData.MEGABOSS_LIVES].Type == JSONValueType.Number ? (Int32)decryptedJSON.GetNumber(SaveStructureData.MEGABOSS_LIVES) : 0;
                    break;

                //"ACTIVE OBJECTIVE TYPE" serialization
                case SaveStructureData.ACTIVE_OBJECTIVE_TYPE:
                    // The stored integer is cast to ObjectiveData.Types, and a missing key gives
                    // the member whose value is 0.
                    try { activeObjectiveType = (ObjectiveData.Types)(decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.ACTIVE_OBJECTIVE_TYPE) && decryptedJSON[SaveStructureData.ACTIVE_OBJECTIVE_TYPE].Type == JSONValueType.Number ? (Int32)decryptedJSON.GetNumber(SaveStructureData.ACTIVE_OBJECTIVE_TYPE) : 0); }
                    catch { activeObjectiveType = ObjectiveData.Types.KillMonstersToMakeBossAppear; }
                    break;

                //"ACTIVE OBJECTIVE START VALUE" serialization
                case SaveStructureData.ACTIVE_OBJECTIVE_START_VALUE:
                    // A missing start value is 0.
                    activeObjectiveStartValue = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.ACTIVE_OBJECTIVE_START_VALUE) && decryptedJSON[SaveStructureData.ACTIVE_OBJECTIVE_START_VALUE].Type == JSONValueType.String ? new ScottGarland.BigInteger(decryptedJSON.GetString(SaveStructureData.ACTIVE_OBJECTIVE_START_VALUE)) : 0;
                    break;

                //"ACTIVE OBJECTIVE TARGET VALUE" serialization
                case SaveStructureData.ACTIVE_OBJECTIVE_TARGET_VALUE:
                    // Without a stored target, the target becomes the entry of
                    // MonstersToKillToMakeBossAppearList picked by bossesKilledSinceLastReborn
                    // clamped to the list's index range. For example, with three entries a counter
                    // of 5 picks index 2 and a negative counter picks index 0.
                    activeObjectiveTargetValue = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.ACTIVE_OBJECTIVE_TARGET_VALUE) && decryptedJSON[SaveStructureData.ACTIVE_OBJECTIVE_TARGET_VALUE].Type == JSONValueType.String ? new ScottGarland.BigInteger(decryptedJSON.GetString(SaveStructureData.ACTIVE_OBJECTIVE_TARGET_VALUE)) : MainManager.Instance.DynamicBalanceData.MonstersToKillToMakeBossAppearList[UnityEngine.Mathf.Clamp(bossesKilledSinceLastReborn, 0, MainManager.Instance.DynamicBalanceData.MonstersToKillToMakeBossAppearList.Count - 1)];
                    break;

                //"ACTIVE OBJECTIVE CURRENT VALUE" serialization
                case SaveStructureData.ACTIVE_OBJECTIVE_CURRENT_VALUE:
                    // Objective progress starts at 0 when absent.
                    activeObjectiveCurrentValue = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.ACTIVE_OBJECTIVE_CURRENT_VALUE) && decryptedJSON[SaveStructureData.ACTIVE_OBJECTIVE_CURRENT_VALUE].Type == JSONValueType.String ? new ScottGarland.BigInteger(decryptedJSON.GetString(SaveStructureData.ACTIVE_OBJECTIVE_CURRENT_VALUE)) : 0;
                    break;

                //"ACTIVE MISSION TARGET TYPE" serialization
                case SaveStructureData.ACTIVE_MISSION_TARGET_TYPE:
                    // A missing key gives the MissionData.TargetTypes member whose value is 0.
                    try { activeMissionTargetType = (MissionData.TargetTypes)(decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.ACTIVE_MISSION_TARGET_TYPE) && decryptedJSON[SaveStructureData.ACTIVE_MISSION_TARGET_TYPE].Type == JSONValueType.Number ? (Int32)decryptedJSON.GetNumber(SaveStructureData.ACTIVE_MISSION_TARGET_TYPE) : 0); }
                    catch { activeMissionTargetType = MissionData.TargetTypes.NoType; }
                    break;

                //"ACTIVE MISSION TARGET WEAPON TYPE" serialization
                case SaveStructureData.ACTIVE_MISSION_TARGET_WEAPON_TYPE:
                    // A missing key gives the MissionData.TargetWeaponTypes member whose value is
                    // 0.
                    try { activeMissionTargetWeaponType = (MissionData.TargetWeaponTypes)(decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.ACTIVE_MISSION_TARGET_WEAPON_TYPE) && decryptedJSON[SaveStructureData.ACTIVE_MISSION_TARGET_WEAPON_TYPE].Type == JSONValueType.Number ? (Int32)decryptedJSON.GetNumber(SaveStructureData.ACTIVE_MISSION_TARGET_WEAPON_TYPE) : 0); }
                    catch { activeMissionTargetWeaponType = MissionData.TargetWeaponTypes.AnyWeapon; }
                    break;

                //"ACTIVE MISSION TARGET VALUE" serialization
                case SaveStructureData.ACTIVE_MISSION_TARGET_VALUE:
                    // Mission values and rewards below are BigInteger decimal strings that default
                    // to 0.
                    activeMissionTargetValue = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.ACTIVE_MISSION_TARGET_VALUE) && decryptedJSON[SaveStructureData.ACTIVE_MISSION_TARGET_VALUE].Type == JSONValueType.String ? new ScottGarland.BigInteger(decryptedJSON.GetString(SaveStructureData.ACTIVE_MISSION_TARGET_VALUE)) : 0;
                    break;

                //"ACTIVE MISSION CURRENT VALUE" serialization
                case SaveStructureData.ACTIVE_MISSION_CURRENT_VALUE:
                    activeMissionCurrentValue = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.ACTIVE_MISSION_CURRENT_VALUE) && decryptedJSON[SaveStructureData.ACTIVE_MISSION_CURRENT_VALUE].Type == JSONValueType.String ? new ScottGarland.BigInteger(decryptedJSON.GetString(SaveStructureData.ACTIVE_MISSION_CURRENT_VALUE)) : 0;
                    break;

                //"ACTIVE MISSION REWARD DIAMONDS" serialization
                case SaveStructureData.ACTIVE_MISSION_REWARD_DIAMONDS:
                    activeMissionRewardDiamonds = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.ACTIVE_MISSION_REWARD_DIAMONDS) && decryptedJSON[SaveStructureData.ACTIVE_MISSION_REWARD_DIAMONDS].Type == JSONValueType.String ? new ScottGarland.BigInteger(decryptedJSON.GetString(SaveStructureData.ACTIVE_MISSION_REWARD_DIAMONDS)) : 0;
                    break;

                //"ACTIVE MISSION REWARD SKULLS" serialization
                case SaveStructureData.ACTIVE_MISSION_REWARD_SKULLS:
                    activeMissionRewardSkulls = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.ACTIVE_MISSION_REWARD_SKULLS) && decryptedJSON[SaveStructureData.ACTIVE_MISSION_REWARD_SKULLS].Type == JSONValueType.String ? new ScottGarland.BigInteger(decryptedJSON.GetString(SaveStructureData.ACTIVE_MISSION_REWARD_SKULLS)) : 0;
                    break;

                //"ACTIVE MISSION REWARD INGREDIENTS" serialization
                case SaveStructureData.ACTIVE_MISSION_REWARD_INGREDIENTS:
                    // A missing or non-boolean value reads as false.
                    activeMissionRewardIngredients = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.ACTIVE_MISSION_REWARD_INGREDIENTS) && decryptedJSON[SaveStructureData.ACTIVE_MISSION_REWARD_INGREDIENTS].Type == JSONValueType.Boolean ? decryptedJSON.GetBoolean(SaveStructureData.ACTIVE_MISSION_REWARD_INGREDIENTS) : false;
                    break;

                //"ACTIVE MISSION REWARD TAKEN" serialization
                case SaveStructureData.ACTIVE_MISSION_REWARD_TAKEN:
                    // Defaults to true, so a save without this key reads as having its mission
                    // reward already taken.
                    activeMissionRewardTaken = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.ACTIVE_MISSION_REWARD_TAKEN) && decryptedJSON[SaveStructureData.ACTIVE_MISSION_REWARD_TAKEN].Type == JSONValueType.Boolean ? decryptedJSON.GetBoolean(SaveStructureData.ACTIVE_MISSION_REWARD_TAKEN) : true;
                    break;

                //"ENVIRONMENT LEVEL" serialization
                case SaveStructureData.ENVIRONMENT_LEVEL:
                    // The progress levels in this group all start at 1 and are stored as JSON
                    // numbers truncated to Int32.
                    environmentLevel = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.ENVIRONMENT_LEVEL) && decryptedJSON[SaveStructureData.ENVIRONMENT_LEVEL].Type == JSONValueType.Number ? (Int32)decryptedJSON.GetNumber(SaveStructureData.ENVIRONMENT_LEVEL) : 1;
                    break;

                //"CHAPTER LEVEL" serialization
                case SaveStructureData.CHAPTER_LEVEL:
                    // The 1.15 migration raises chapterLevel to at least environmentLevel.
                    chapterLevel = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.CHAPTER_LEVEL) && decryptedJSON[SaveStructureData.CHAPTER_LEVEL].Type == JSONValueType.Number ? (Int32)decryptedJSON.GetNumber(SaveStructureData.CHAPTER_LEVEL) : 1;
                    break;

                //"BOSS LEVEL" serialization
                case SaveStructureData.BOSS_LEVEL:
                    // bossLevel feeds several migrations: 1.23 copies it into
                    // bossesKilledSinceLastReborn, 1.24 uses it to recompute megaboss lives, and
                    // 1.33 and 1.34 test it against thresholds.
                    bossLevel = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.BOSS_LEVEL) && decryptedJSON[SaveStructureData.BOSS_LEVEL].Type == JSONValueType.Number ? (Int32)decryptedJSON.GetNumber(SaveStructureData.BOSS_LEVEL) : 1;
                    break;

                //"MEGABOSS LEVEL" serialization
                case SaveStructureData.MEGABOSS_LEVEL:
                    // The raw field is used in the 1.24 and 1.28 blocks, while the 1.34 block uses
                    // the value returned by GetActualMegabossLevel.
                    megaBossLevel = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.MEGABOSS_LEVEL) && decryptedJSON[SaveStructureData.MEGABOSS_LEVEL].Type == JSONValueType.Number ? (Int32)decryptedJSON.GetNumber(SaveStructureData.MEGABOSS_LEVEL) : 1;
                    break;

                //"WORLD LEVEL" serialization
                case SaveStructureData.WORLD_LEVEL:
                    // worldLevel also decides the armour index set by the 1.36 migration.
                    worldLevel = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.WORLD_LEVEL) && decryptedJSON[SaveStructureData.WORLD_LEVEL].Type == JSONValueType.Number ? (Int32)decryptedJSON.GetNumber(SaveStructureData.WORLD_LEVEL) : 1;
                    break;

                //"MONSTERS LEVEL" serialization
                case SaveStructureData.MONSTERS_LEVEL:
                    // Several migrations clamp this level against the length of
                    // MonstersHealthList.
                    monstersLevel = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.MONSTERS_LEVEL) && decryptedJSON[SaveStructureData.MONSTERS_LEVEL].Type == JSONValueType.Number ? (Int32)decryptedJSON.GetNumber(SaveStructureData.MONSTERS_LEVEL) : 1;
                    break;

                //"MONSTERS LEFT TO SPAWN BEFORE STRONG MONSTERS SPAWN" serialization
                case SaveStructureData.MONSTERS_LEFT_TO_SPAWN_BEFORE_STRONG_MONSTERS_SPAWN:
                    // A new save starts from the first entry of StrongMonstersSpawnIntervalsList,
                    // which matches the interval index default of 0 loaded a few keys later.
                    monstersLeftToSpawnBeforeStrongMonsterSpawn = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.MONSTERS_LEFT_TO_SPAWN_BEFORE_STRONG_MONSTERS_SPAWN) && decryptedJSON[SaveStructureData.MONSTERS_LEFT_TO_SPAWN_BEFORE_STRONG_MONSTERS_SPAWN].Type == JSONValueType.Number ? (Int32)decryptedJSON.GetNumber(SaveStructureData.MONSTERS_LEFT_TO_SPAWN_BEFORE_STRONG_MONSTERS_SPAWN) : MainManager.Instance.DynamicBalanceData.StrongMonstersSpawnIntervalsList[0];
                    break;

                //"STRONG MONSTERS LEFT TO SPAWN DURING CURRENT INTERVAL" serialization
                case SaveStructureData.STRONG_MONSTERS_LEFT_TO_SPAWN_DURING_CURRENT_INTERVAL:
                    // Likewise starts from StrongMonstersSpawnCountList[0], matching the count
                    // index default of 0.
                    strongMonstersLeftToSpawnDuringCurrentInterval = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.STRONG_MONSTERS_LEFT_TO_SPAWN_DURING_CURRENT_INTERVAL) && decryptedJSON[SaveStructureData.STRONG_MONSTERS_LEFT_TO_SPAWN_DURING_CURRENT_INTERVAL].Type == JSONValueType.Number ? (Int32)decryptedJSON.GetNumber(SaveStructureData.STRONG_MONSTERS_LEFT_TO_SPAWN_DURING_CURRENT_INTERVAL) : MainManager.Instance.DynamicBalanceData.StrongMonstersSpawnCountList[0];
                    break;

                //"BOSS INGREDIENT GIVE INDEX" serialization
                case SaveStructureData.BOSS_INGREDIENT_GIVE_INDEX:
                    // A missing index starts at 0.
                    bossIngredientGiveIndex = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.BOSS_INGREDIENT_GIVE_INDEX) && decryptedJSON[SaveStructureData.BOSS_INGREDIENT_GIVE_INDEX].Type == JSONValueType.Number ? (Int32)decryptedJSON.GetNumber(SaveStructureData.BOSS_INGREDIENT_GIVE_INDEX) : 0;
                    break;

                //"FIRST STRONG MONSTERS SPAWNED" serialization
                case SaveStructureData.FIRST_STRONG_MONSTERS_SPAWNED:
                    // Read as an integer, not a boolean, despite its name; 0 is the default.
                    firstStrongMonstersSpawned = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.FIRST_STRONG_MONSTERS_SPAWNED) && decryptedJSON[SaveStructureData.FIRST_STRONG_MONSTERS_SPAWNED].Type == JSONValueType.Number ? (Int32)decryptedJSON.GetNumber(SaveStructureData.FIRST_STRONG_MONSTERS_SPAWNED) : 0;
                    break;

                //"STRONG MONSTERS SPAWN INTERVAL INDEX" serialization
                case SaveStructureData.STRONG_MONSTERS_SPAWN_INTERVAL_INDEX:
                    // The two spawn indexes default to 0, the positions used by the defaults
                    // above.
                    strongMonstersSpawnIntervalIndex = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.STRONG_MONSTERS_SPAWN_INTERVAL_INDEX) && decryptedJSON[SaveStructureData.STRONG_MONSTERS_SPAWN_INTERVAL_INDEX].Type == JSONValueType.Number ? (Int32)decryptedJSON.GetNumber(SaveStructureData.STRONG_MONSTERS_SPAWN_INTERVAL_INDEX) : 0;
                    break;

                //"STRONG MONSTERS SPAWN COUNT INDEX" serialization
                case SaveStructureData.STRONG_MONSTERS_SPAWN_COUNT_INDEX:
                    strongMonstersSpawnCountIndex = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.STRONG_MONSTERS_SPAWN_COUNT_INDEX) && decryptedJSON[SaveStructureData.STRONG_MONSTERS_SPAWN_COUNT_INDEX].Type == JSONValueType.Number ? (Int32)decryptedJSON.GetNumber(SaveStructureData.STRONG_MONSTERS_SPAWN_COUNT_INDEX) : 0;
                    break;

                //"COINS" serialization
                case SaveStructureData.COINS:
                    // A fresh save starts with coins equal to KnightUpgradeCostList[0], the first
                    // entry of that cost list.
                    coins = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.COINS) && decryptedJSON[SaveStructureData.COINS].Type == JSONValueType.String ? new ScottGarland.BigInteger(decryptedJSON.GetString(SaveStructureData.COINS)) : MainManager.Instance.DynamicBalanceData.KnightUpgradeCostList[0];
                    break;

                //"MINI COINS" serialization
                case SaveStructureData.MINI_COINS:
                    // Mini coins are a plain Int32, and the 1.21 migration clamps them to 0..10.
                    miniCoins = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.MINI_COINS) && decryptedJSON[SaveStructureData.MINI_COINS].Type == JSONValueType.Number ? (Int32)decryptedJSON.GetNumber(SaveStructureData.MINI_COINS) : 0;
                    break;

                //"DIAMONDS" serialization
                case SaveStructureData.DIAMONDS:
                    // A fresh save starts with 20 diamonds.
                    diamonds = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.DIAMONDS) && decryptedJSON[SaveStructureData.DIAMONDS].Type == JSONValueType.String ? new ScottGarland.BigInteger(decryptedJSON.GetString(SaveStructureData.DIAMONDS)) : 20;
                    break;

                //"SKULLS" serialization
                case SaveStructureData.SKULLS:
                    // Skulls start at 0.
                    skulls = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.SKULLS) && decryptedJSON[SaveStructureData.SKULLS].Type == JSONValueType.String ? new ScottGarland.BigInteger(decryptedJSON.GetString(SaveStructureData.SKULLS)) : 0;
                    break;

                //"TREASURES" serialization
                case SaveStructureData.TREASURES:
                    // A new save takes TreasuresStart from the balance data.
                    treasures = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.TREASURES) && decryptedJSON[SaveStructureData.TREASURES].Type == JSONValueType.Number ? (Int32)decryptedJSON.GetNumber(SaveStructureData.TREASURES) : MainManager.Instance.DynamicBalanceData.TreasuresStart;
                    break;

                //"LAST TREASURE INCOME DATE" serialization
                case SaveStructureData.LAST_TREASURE_INCOME_DATE:
                    // A missing treasure income date becomes the current UTC time.
                    lastTreasureIncomeDate = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.LAST_TREASURE_INCOME_DATE) && decryptedJSON[SaveStructureData.LAST_TREASURE_INCOME_DATE].Type == JSONValueType.Number ? DateTime.FromOADate(decryptedJSON.GetNumber(SaveStructureData.LAST_TREASURE_INCOME_DATE)) : DateTime.UtcNow;
                    break;

                //"COIN GHOST NEXT APPEARANCE DATE" serialization
                case SaveStructureData.COIN_GHOST_NEXT_APPEARANCE_DATE:
                    // A missing date is set to now plus a random number of seconds between
                    // CoinGhostMinAppearInterval and CoinGhostMaxAppearInterval. For example,
                    // bounds of 60 and 120 put the first appearance one to two minutes after the
                    // save is created.
                    coinGhostNextAppearanceDate = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.COIN_GHOST_NEXT_APPEARANCE_DATE) && decryptedJSON[SaveStructureData.COIN_GHOST_NEXT_APPEARANCE_DATE].Type == JSONValueType.Number ? DateTime.FromOADate(decryptedJSON.GetNumber(SaveStructureData.COIN_GHOST_NEXT_APPEARANCE_DATE)) : DateTime.UtcNow.AddSeconds(UnityEngine.Random.Range(MainManager.Instance.DynamicBalanceData.CoinGhostMinAppearInterval, MainManager.Instance.DynamicBalanceData.CoinGhostMaxAppearInterval));
                    break;

                //"POTIONS UNLOCKED" serialization
                case SaveStructureData.POTIONS_UNLOCKED:
                    // A new save takes StartPotionsUnlocked from the balance data.
                    potionsUnlocked = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.POTIONS_UNLOCKED) && decryptedJSON[SaveStructureData.POTIONS_UNLOCKED].Type == JSONValueType.Number ? (Int32)decryptedJSON.GetNumber(SaveStructureData.POTIONS_UNLOCKED) : MainManager.Instance.DynamicBalanceData.StartPotionsUnlocked;
                    break;

                //"POTION RESEARCH STARTED" serialization
                case SaveStructureData.POTION_RESEARCH_STARTED:
                    // A missing or non-boolean value reads as false.
                    potionResearchStarted = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.POTION_RESEARCH_STARTED) && decryptedJSON[SaveStructureData.POTION_RESEARCH_STARTED].Type == JSONValueType.Boolean ? decryptedJSON.GetBoolean(SaveStructureData.POTION_RESEARCH_STARTED) : false;
                    break;

                //"POTIONS RESEARCH AVAILABLE COUNTER" serialization
                case SaveStructureData.POTIONS_RESEARCH_AVAILABLE_COUNTER:
                    // A new save takes FirstPotionResearchAvailableAfterMonstersKill from the
                    // balance data.
                    potionsResearchAvailableCounter = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.POTIONS_RESEARCH_AVAILABLE_COUNTER) && decryptedJSON[SaveStructureData.POTIONS_RESEARCH_AVAILABLE_COUNTER].Type == JSONValueType.Number ? (Int32)decryptedJSON.GetNumber(SaveStructureData.POTIONS_RESEARCH_AVAILABLE_COUNTER) : MainManager.Instance.DynamicBalanceData.FirstPotionResearchAvailableAfterMonstersKill;
                    break;

                //"POTION RESEARCH COMPLETE DATE" serialization
                case SaveStructureData.POTION_RESEARCH_COMPLETE_DATE:
                    // A missing completion date becomes the current UTC time.
                    potionResearchCompleteDate = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.POTION_RESEARCH_COMPLETE_DATE) && decryptedJSON[SaveStructureData.POTION_RESEARCH_COMPLETE_DATE].Type == JSONValueType.Number ? DateTime.FromOADate(decryptedJSON.GetNumber(SaveStructureData.POTION_RESEARCH_COMPLETE_DATE)) : DateTime.UtcNow;
                    break;

                //"SWORD GENERATIONS IN A ROW" serialization
                case SaveStructureData.SWORD_GENERATIONS_IN_A_ROW:
                    // Defaults to -1, not the 0 used by most counters here.
                    swordGenerationsInARow = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.SWORD_GENERATIONS_IN_A_ROW) && decryptedJSON[SaveStructureData.SWORD_GENERATIONS_IN_A_ROW].Type == JSONValueType.Number ? (Int32)decryptedJSON.GetNumber(SaveStructureData.SWORD_GENERATIONS_IN_A_ROW) : -1;
                    break;

                //"LAST MISSION ASSIGN DATE" serialization
                case SaveStructureData.LAST_MISSION_ASSIGN_DATE:
                    // Defaults to DateTime.Today, which is local midnight, unlike the UtcNow-based
                    // defaults around it.
                    lastMissionAssignDate = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.LAST_MISSION_ASSIGN_DATE) && decryptedJSON[SaveStructureData.LAST_MISSION_ASSIGN_DATE].Type == JSONValueType.Number ? DateTime.FromOADate(decryptedJSON.GetNumber(SaveStructureData.LAST_MISSION_ASSIGN_DATE)) : DateTime.Today;
                    break;

                //"CURRENT MISSION DAY" serialization
                case SaveStructureData.CURRENT_MISSION_DAY:
                    // The mission day and sequential day counters both start at 1.
                    currentMissionDay = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.CURRENT_MISSION_DAY) && decryptedJSON[SaveStructureData.CURRENT_MISSION_DAY].Type == JSONValueType.Number ? (Int32)decryptedJSON.GetNumber(SaveStructureData.CURRENT_MISSION_DAY) : 1;
                    break;

                //"SEQUENTIAL MISSION DAYS" serialization
                case SaveStructureData.SEQUENTIAL_MISSION_DAYS:
                    sequentialMissionDays = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.SEQUENTIAL_MISSION_DAYS) && decryptedJSON[SaveStructureData.SEQUENTIAL_MISSION_DAYS].Type == JSONValueType.Number ? (Int32)decryptedJSON.GetNumber(SaveStructureData.SEQUENTIAL_MISSION_DAYS) : 1;
                    break;

                //"BOSSES KILLED IN CURRENT ENVIRONMENT" serialization
                case SaveStructureData.BOSSES_KILLED_IN_CURRENT_ENVIRONMENT:
                    // Starts at 0 when absent.
                    bossesKilledInCurrentEnvironment = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.BOSSES_KILLED_IN_CURRENT_ENVIRONMENT) && decryptedJSON[SaveStructureData.BOSSES_KILLED_IN_CURRENT_ENVIRONMENT].Type == JSONValueType.Number ? (Int32)decryptedJSON.GetNumber(SaveStructureData.BOSSES_KILLED_IN_CURRENT_ENVIRONMENT) : 0;
                    break;

                //"EQUIPMENT RINGS AVAILABLE" serialization
                case SaveStructureData.EQUIPMENT_RINGS_AVAILABLE:
                    // A missing or non-boolean value reads as false.
                    equipmentRingsAvailable = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.EQUIPMENT_RINGS_AVAILABLE) && decryptedJSON[SaveStructureData.EQUIPMENT_RINGS_AVAILABLE].Type == JSONValueType.Boolean ? decryptedJSON.GetBoolean(SaveStructureData.EQUIPMENT_RINGS_AVAILABLE) : false;
                    break;

                //"EQUIPMENT ALREADY GENERATED" serialization
                case SaveStructureData.EQUIPMENT_ALREADY_GENERATED:
                    equipmentAlreadyGenerated = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.EQUIPMENT_ALREADY_GENERATED) && decryptedJSON[SaveStructureData.EQUIPMENT_ALREADY_GENERATED].Type == JSONValueType.Boolean ? decryptedJSON.GetBoolean(SaveStructureData.EQUIPMENT_ALREADY_GENERATED) : false;
                    break;

                //"SHOW UPGRADES" serialization
                case SaveStructureData.SHOW_UPGRADES:
                    // The three show flags default to false; SHOW_DRAGONS sits further along the
                    // array but is read by the same rule.
                    showUpgrades = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.SHOW_UPGRADES) && decryptedJSON[SaveStructureData.SHOW_UPGRADES].Type == JSONValueType.Boolean ? decryptedJSON.GetBoolean(SaveStructureData.SHOW_UPGRADES) : false;
                    break;

                //"SHOW DRAGONS" serialization
                case SaveStructureData.SHOW_DRAGONS:
                    showDragons = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.SHOW_DRAGONS) && decryptedJSON[SaveStructureData.SHOW_DRAGONS].Type == JSONValueType.Boolean ? decryptedJSON.GetBoolean(SaveStructureData.SHOW_DRAGONS) : false;
                    break;

                //"SHOW ACHIEVEMENTS" serialization
                case SaveStructureData.SHOW_ACHIEVEMENTS:
                    showAchievements = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.SHOW_ACHIEVEMENTS) && decryptedJSON[SaveStructureData.SHOW_ACHIEVEMENTS].Type == JSONValueType.Boolean ? decryptedJSON.GetBoolean(SaveStructureData.SHOW_ACHIEVEMENTS) : false;
                    break;

                //"MINUTES PLAYED" serialization
                case SaveStructureData.MINUTES_PLAYED:
                    // Played minutes are kept as a BigInteger decimal string.
                    minutesPlayed = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.MINUTES_PLAYED) && decryptedJSON[SaveStructureData.MINUTES_PLAYED].Type == JSONValueType.String ? new ScottGarland.BigInteger(decryptedJSON.GetString(SaveStructureData.MINUTES_PLAYED)) : 0;
                    break;

                //"TOTAL RATING" serialization
                case SaveStructureData.TOTAL_RATING:
                    // Rating is a BigInteger decimal string that defaults to 0.
                    totalRating = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.TOTAL_RATING) && decryptedJSON[SaveStructureData.TOTAL_RATING].Type == JSONValueType.String ? new ScottGarland.BigInteger(decryptedJSON.GetString(SaveStructureData.TOTAL_RATING)) : 0;
                    break;

                //"TOTAL RATING TARGET INDEX" serialization
                case SaveStructureData.TOTAL_RATING_TARGET_INDEX:
                    // Starts at 0 when absent.
                    totalRatingTargetIndex = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.TOTAL_RATING_TARGET_INDEX) && decryptedJSON[SaveStructureData.TOTAL_RATING_TARGET_INDEX].Type == JSONValueType.Number ? (Int32)decryptedJSON.GetNumber(SaveStructureData.TOTAL_RATING_TARGET_INDEX) : 0;
                    break;

                //"MAX HERO LEVEL IN ALL KINGDOMS" serialization
                case SaveStructureData.MAX_HERO_LEVEL_IN_ALL_KINGDOMS:
                    // Starts at 1, like the progress levels.
                    maxHeroLevelInAllKingdoms = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.MAX_HERO_LEVEL_IN_ALL_KINGDOMS) && decryptedJSON[SaveStructureData.MAX_HERO_LEVEL_IN_ALL_KINGDOMS].Type == JSONValueType.Number ? (Int32)decryptedJSON.GetNumber(SaveStructureData.MAX_HERO_LEVEL_IN_ALL_KINGDOMS) : 1;
                    break;

                //"NEW KINGDOM SKULLS REWARD" serialization
                case SaveStructureData.NEW_KINGDOM_SKULLS_REWARD:
                    // Defaults to null rather than 0. GetJSON writes this key only for a non-null
                    // value, so null survives a save and reload as an absent key.
                    newKingdomSkullsReward = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.NEW_KINGDOM_SKULLS_REWARD) && decryptedJSON[SaveStructureData.NEW_KINGDOM_SKULLS_REWARD].Type == JSONValueType.String ? new ScottGarland.BigInteger(decryptedJSON.GetString(SaveStructureData.NEW_KINGDOM_SKULLS_REWARD)) : null;
                    break;

                //"NEW KINGDOM INGREDIENT REWARD" serialization
                case SaveStructureData.NEW_KINGDOM_INGREDIENT_REWARD:
                    // A missing value casts the integer 12 to IngredientTypes.
                    try { newKingdomIngredientReward = (IngredientTypes)(decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.NEW_KINGDOM_INGREDIENT_REWARD) && decryptedJSON[SaveStructureData.NEW_KINGDOM_INGREDIENT_REWARD].Type == JSONValueType.Number ? (Int32)decryptedJSON.GetNumber(SaveStructureData.NEW_KINGDOM_INGREDIENT_REWARD) : 12); }
                    catch { newKingdomIngredientReward = IngredientTypes.Bat; }
                    break;

                //"COIN GHOST CONTACTS COUNTER" serialization
                case SaveStructureData.COIN_GHOST_CONTACTS_COUNTER:
                    // Starts at 0 when absent.
                    coinGhostContactsCounter = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.COIN_GHOST_CONTACTS_COUNTER) && decryptedJSON[SaveStructureData.COIN_GHOST_CONTACTS_COUNTER].Type == JSONValueType.Number ? (Int32)decryptedJSON.GetNumber(SaveStructureData.COIN_GHOST_CONTACTS_COUNTER) : 0;
                    break;

                //"COIN GHOST FIRST VIDEO AD OFFERED" serialization
                case SaveStructureData.COIN_GHOST_FIRST_VIDEO_AD_OFFERED:
                    coinGhostFirstVideoAdOffered = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.COIN_GHOST_FIRST_VIDEO_AD_OFFERED) && decryptedJSON[SaveStructureData.COIN_GHOST_FIRST_VIDEO_AD_OFFERED].Type == JSONValueType.Boolean ? decryptedJSON.GetBoolean(SaveStructureData.COIN_GHOST_FIRST_VIDEO_AD_OFFERED) : false;
                    break;

                //"CHEST EXCHANGE ALREADY MADE" serialization
                case SaveStructureData.CHEST_EXCHANGE_ALREADY_MADE:
                    chestExchangeAlreadyMade = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.CHEST_EXCHANGE_ALREADY_MADE) && decryptedJSON[SaveStructureData.CHEST_EXCHANGE_ALREADY_MADE].Type == JSONValueType.Boolean ? decryptedJSON.GetBoolean(SaveStructureData.CHEST_EXCHANGE_ALREADY_MADE) : false;
                    break;

                //"ENABLE POTIONS ROULETTE" serialization
                case SaveStructureData.ENABLE_POTIONS_ROULETTE:
                    enablePotionsRoulette = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.ENABLE_POTIONS_ROULETTE) && decryptedJSON[SaveStructureData.ENABLE_POTIONS_ROULETTE].Type == JSONValueType.Boolean ? decryptedJSON.GetBoolean(SaveStructureData.ENABLE_POTIONS_ROULETTE) : false;
                    break;

                //"TOTAL DOLLARS SPENT" serialization
                case SaveStructureData.TOTAL_DOLLARS_SPENT:
                    // Stored as a double, and absence means 0.
                    totalDollarsSpent = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.TOTAL_DOLLARS_SPENT) && decryptedJSON[SaveStructureData.TOTAL_DOLLARS_SPENT].Type == JSONValueType.Number ? decryptedJSON.GetNumber(SaveStructureData.TOTAL_DOLLARS_SPENT) : 0d;
                    break;

                //"TOTAL SHARES MADE" serialization
                case SaveStructureData.TOTAL_SHARES_MADE:
                    // Truncated to an int on load, with 0 when absent.
                    totalSharesMade = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.TOTAL_SHARES_MADE) && decryptedJSON[SaveStructureData.TOTAL_SHARES_MADE].Type == JSONValueType.Number ? (int)decryptedJSON.GetNumber(SaveStructureData.TOTAL_SHARES_MADE) : 0;
                    break;

                //"KINGDOM LANDS CLEARED" serialization
                case SaveStructureData.KINGDOM_LANDS_CLEARED:
                    // Defaults to false, and the 1.17 and 1.28 migrations force it back to false
                    // in certain states.
                    kingdomLandsCleared = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.KINGDOM_LANDS_CLEARED) && decryptedJSON[SaveStructureData.KINGDOM_LANDS_CLEARED].Type == JSONValueType.Boolean ? decryptedJSON.GetBoolean(SaveStructureData.KINGDOM_LANDS_CLEARED) : false;
                    break;

                //"TIME ROULETTE UNLOCKED" serialization
                case SaveStructureData.TIME_ROULETTE_UNLOCKED:
                    // Defaults to false, and the 1.34 migration can switch it on for saves that
                    // have progressed far enough.
                    timeRouletteUnlocked = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.TIME_ROULETTE_UNLOCKED) && decryptedJSON[SaveStructureData.TIME_ROULETTE_UNLOCKED].Type == JSONValueType.Boolean ? decryptedJSON.GetBoolean(SaveStructureData.TIME_ROULETTE_UNLOCKED) : false;
                    break;

                //"TIME ROULETTE REWARD TYPE" serialization
                case SaveStructureData.TIME_ROULETTE_REWARD_TYPE:
                    // Kept as a plain integer, not an enum.
                    timeRouletteRewardType = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.TIME_ROULETTE_REWARD_TYPE) && decryptedJSON[SaveStructureData.TIME_ROULETTE_REWARD_TYPE].Type == JSONValueType.Number ? (Int32)decryptedJSON.GetNumber(SaveStructureData.TIME_ROULETTE_REWARD_TYPE) : 0;
                    break;

                //"TIME ROULETTE ENEMY REWARD MULTIPLIER EXPIRE DATE" serialization
                case SaveStructureData.TIME_ROULETTE_ENEMY_REWARD_MULTIPLIER_EXPIRE_DATE:
                    // Expire dates missing from the save default to one year before now, so they
                    // are already in the past.
                    timeRouletteEnemyRewardMultiplierExpireDate = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.TIME_ROULETTE_ENEMY_REWARD_MULTIPLIER_EXPIRE_DATE) && decryptedJSON[SaveStructureData.TIME_ROULETTE_ENEMY_REWARD_MULTIPLIER_EXPIRE_DATE].Type == JSONValueType.Number ? DateTime.FromOADate(decryptedJSON.GetNumber(SaveStructureData.TIME_ROULETTE_ENEMY_REWARD_MULTIPLIER_EXPIRE_DATE)) : DateTime.UtcNow.Subtract(TimeSpan.FromDays(365));
                    break;

                //"TIME ROULETTE FIRST REWARD TAKEN" serialization
                case SaveStructureData.TIME_ROULETTE_FIRST_REWARD_TAKEN:
                    // Used together with timeRouletteUnlocked in the 1.34 tutorial check.
                    timeRouletteFirstRewardTaken = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.TIME_ROULETTE_FIRST_REWARD_TAKEN) && decryptedJSON[SaveStructureData.TIME_ROULETTE_FIRST_REWARD_TAKEN].Type == JSONValueType.Boolean ? decryptedJSON.GetBoolean(SaveStructureData.TIME_ROULETTE_FIRST_REWARD_TAKEN) : false;
                    break;

                //"COOLDOWNS REFILL DIAMONDS BONUS RECIEVED" serialization
                case SaveStructureData.COOLDOWNS_REFILL_DIAMONDS_BONUS_RECIEVED:
                    cooldownsRefillDiamondsBonusRecieved = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.COOLDOWNS_REFILL_DIAMONDS_BONUS_RECIEVED) && decryptedJSON[SaveStructureData.COOLDOWNS_REFILL_DIAMONDS_BONUS_RECIEVED].Type == JSONValueType.Boolean ? decryptedJSON.GetBoolean(SaveStructureData.COOLDOWNS_REFILL_DIAMONDS_BONUS_RECIEVED) : false;
                    break;

                //"POTIONS ROULETTE DIAMONDS BONUS RECIEVED" serialization
                case SaveStructureData.POTIONS_ROULETTE_DIAMONDS_BONUS_RECIEVED:
                    potionsRouletteDiamondsBonusRecieved = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.POTIONS_ROULETTE_DIAMONDS_BONUS_RECIEVED) && decryptedJSON[SaveStructureData.POTIONS_ROULETTE_DIAMONDS_BONUS_RECIEVED].Type == JSONValueType.Boolean ? decryptedJSON.GetBoolean(SaveStructureData.POTIONS_ROULETTE_DIAMONDS_BONUS_RECIEVED) : false;
                    break;

                //"CHESTS DOUBLE STATE" serialization
                case SaveStructureData.CHESTS_DOUBLE_STATE:
                    // Integer state that starts at 0; the 1.35 migration turns a stored 1 into 0.
                    chestsDoubleState = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.CHESTS_DOUBLE_STATE) && decryptedJSON[SaveStructureData.CHESTS_DOUBLE_STATE].Type == JSONValueType.Number ? (Int32)decryptedJSON.GetNumber(SaveStructureData.CHESTS_DOUBLE_STATE) : 0;
                    break;

                //"AUTO TAP HELPER EXPIRE DATE" serialization
                case SaveStructureData.AUTO_TAP_HELPER_EXPIRE_DATE:
                    // Same one-year-ago default as the other expire dates.
                    autoTapHelperExpireDate = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.AUTO_TAP_HELPER_EXPIRE_DATE) && decryptedJSON[SaveStructureData.AUTO_TAP_HELPER_EXPIRE_DATE].Type == JSONValueType.Number ? DateTime.FromOADate(decryptedJSON.GetNumber(SaveStructureData.AUTO_TAP_HELPER_EXPIRE_DATE)) : DateTime.UtcNow.Subtract(TimeSpan.FromDays(365));
                    break;

                //"INTRO SHOWN" serialization
                case SaveStructureData.INTRO_SHOWN:
                    // A missing or non-boolean value reads as false.
                    introShown = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.INTRO_SHOWN) && decryptedJSON[SaveStructureData.INTRO_SHOWN].Type == JSONValueType.Boolean ? decryptedJSON.GetBoolean(SaveStructureData.INTRO_SHOWN) : false;
                    break;

                //"DEMO SHOWN" serialization
                case SaveStructureData.DEMO_SHOWN:
                    // Defaults to false, and the 1.23 migration sets it to true for older saves.
                    demoShown = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.DEMO_SHOWN) && decryptedJSON[SaveStructureData.DEMO_SHOWN].Type == JSONValueType.Boolean ? decryptedJSON.GetBoolean(SaveStructureData.DEMO_SHOWN) : false;
                    break;

                //"SHORT MEGA REWARD BOOST STATE" serialization
                case SaveStructureData.SHORT_MEGA_REWARD_BOOST_STATE:
                    // Starts at 0 when absent.
                    shortMegaRewardBoostState = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.SHORT_MEGA_REWARD_BOOST_STATE) && decryptedJSON[SaveStructureData.SHORT_MEGA_REWARD_BOOST_STATE].Type == JSONValueType.Number ? (Int32)decryptedJSON.GetNumber(SaveStructureData.SHORT_MEGA_REWARD_BOOST_STATE) : 0;
                    break;

                //"SHORT MEGA REWARD BOOST EXPIRE DATE" serialization
                case SaveStructureData.SHORT_MEGA_REWARD_BOOST_EXPIRE_DATE:
                    // One year in the past when absent.
                    shortMegaRewardBoostExpireDate = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.SHORT_MEGA_REWARD_BOOST_EXPIRE_DATE) && decryptedJSON[SaveStructureData.SHORT_MEGA_REWARD_BOOST_EXPIRE_DATE].Type == JSONValueType.Number ? DateTime.FromOADate(decryptedJSON.GetNumber(SaveStructureData.SHORT_MEGA_REWARD_BOOST_EXPIRE_DATE)) : DateTime.UtcNow.Subtract(TimeSpan.FromDays(365));
                    break;

                //"SHORT MEGA REWARD BOOST ENEMY REWARD MULTIPLIER" serialization
                case SaveStructureData.SHORT_MEGA_REWARD_BOOST_ENEMY_REWARD_MULTIPLIER:
                    // Multipliers in this class default to 1, not 0, so a missing value leaves a
                    // product unchanged.
                    shortMegaRewardBoostEnemyRewardMultiplier = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.SHORT_MEGA_REWARD_BOOST_ENEMY_REWARD_MULTIPLIER) && decryptedJSON[SaveStructureData.SHORT_MEGA_REWARD_BOOST_ENEMY_REWARD_MULTIPLIER].Type == JSONValueType.Number ? (Int32)decryptedJSON.GetNumber(SaveStructureData.SHORT_MEGA_REWARD_BOOST_ENEMY_REWARD_MULTIPLIER) : 1;
                    break;

                //"HORSE UNLOCKED" serialization
                case SaveStructureData.HORSE_UNLOCKED:
                    horseUnlocked = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.HORSE_UNLOCKED) && decryptedJSON[SaveStructureData.HORSE_UNLOCKED].Type == JSONValueType.Boolean ? decryptedJSON.GetBoolean(SaveStructureData.HORSE_UNLOCKED) : false;
                    break;

                //"CURRENT CHAPTER NAME" serialization
                case SaveStructureData.CURRENT_CHAPTER_NAME:
                    // The nested object is parsed inside a try whose empty catch leaves
                    // currentChapterName as it was, which is null for a new instance.
                    if (decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.CURRENT_CHAPTER_NAME) && decryptedJSON[SaveStructureData.CURRENT_CHAPTER_NAME].Type == JSONValueType.Object)
                    {
                        try { currentChapterName = new ChapterComplexNameData(decryptedJSON.GetObject(SaveStructureData.CURRENT_CHAPTER_NAME)); }
                        catch { }
                    }
                    // Any path that produced no chapter name, whether a missing key, a wrong type
                    // or a parse failure, ends with a default ChapterComplexNameData, so the field
                    // is non-null after construction.
                    if (currentChapterName == null)
                    {
                        currentChapterName = new ChapterComplexNameData();
                    }
                    break;

                //"LAST ARMOR BOUGHT DATE" serialization
                case SaveStructureData.LAST_ARMOR_BOUGHT_DATE:
                    // One year in the past when absent.
                    lastArmorBoughtDate = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.LAST_ARMOR_BOUGHT_DATE) && decryptedJSON[SaveStructureData.LAST_ARMOR_BOUGHT_DATE].Type == JSONValueType.Number ? DateTime.FromOADate(decryptedJSON.GetNumber(SaveStructureData.LAST_ARMOR_BOUGHT_DATE)) : DateTime.UtcNow.Subtract(TimeSpan.FromDays(365));
                    break;

                //"BOSS ILLBEBACK SHOWN" serialization
                case SaveStructureData.BOSS_ILLBEBACK_SHOWN:
                    bossIllbebackShown = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.BOSS_ILLBEBACK_SHOWN) && decryptedJSON[SaveStructureData.BOSS_ILLBEBACK_SHOWN].Type == JSONValueType.Boolean ? decryptedJSON.GetBoolean(SaveStructureData.BOSS_ILLBEBACK_SHOWN) : false;
                    break;

                //"RAGE MODE TIME LEFT" serialization
                case SaveStructureData.RAGE_MODE_TIME_LEFT:
                    // Truncated to an Int32 on load, with 0 when absent.
                    rageModeTimeLeft = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.RAGE_MODE_TIME_LEFT) && decryptedJSON[SaveStructureData.RAGE_MODE_TIME_LEFT].Type == JSONValueType.Number ? (Int32)decryptedJSON.GetNumber(SaveStructureData.RAGE_MODE_TIME_LEFT) : 0;
                    break;

                //"RAGE MODE IS ACTIVE" serialization
                case SaveStructureData.RAGE_MODE_IS_ACTIVE:
                    rageModeIsActive = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.RAGE_MODE_IS_ACTIVE) && decryptedJSON[SaveStructureData.RAGE_MODE_IS_ACTIVE].Type == JSONValueType.Boolean ? decryptedJSON.GetBoolean(SaveStructureData.RAGE_MODE_IS_ACTIVE) : false;
                    break;

                //"RAGE MODE TREASURES ALREADY EXCHANGED" serialization
                case SaveStructureData.RAGE_MODE_TREASURES_ALREADY_EXCHANGED:
                    rageModeTreasuresAlreadyExchanged = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.RAGE_MODE_TREASURES_ALREADY_EXCHANGED) && decryptedJSON[SaveStructureData.RAGE_MODE_TREASURES_ALREADY_EXCHANGED].Type == JSONValueType.Boolean ? decryptedJSON.GetBoolean(SaveStructureData.RAGE_MODE_TREASURES_ALREADY_EXCHANGED) : false;
                    break;

                //"HORSE SPEED UP EXPIRE DATE" serialization
                case SaveStructureData.HORSE_SPEED_UP_EXPIRE_DATE:
                    // One year in the past when absent.
                    horseSpeedUpExpireDate = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.HORSE_SPEED_UP_EXPIRE_DATE) && decryptedJSON[SaveStructureData.HORSE_SPEED_UP_EXPIRE_DATE].Type == JSONValueType.Number ? DateTime.FromOADate(decryptedJSON.GetNumber(SaveStructureData.HORSE_SPEED_UP_EXPIRE_DATE)) : DateTime.UtcNow.Subtract(TimeSpan.FromDays(365));
                    break;

                //"HORSE SPEED UP IS ACTIVE" serialization
                case SaveStructureData.HORSE_SPEED_UP_IS_ACTIVE:
                    // Tested by the 1.26 migration, which then sets the speed-up index to 1.
                    horseSpeedUpIsActive = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.HORSE_SPEED_UP_IS_ACTIVE) && decryptedJSON[SaveStructureData.HORSE_SPEED_UP_IS_ACTIVE].Type == JSONValueType.Boolean ? decryptedJSON.GetBoolean(SaveStructureData.HORSE_SPEED_UP_IS_ACTIVE) : false;
                    break;

                //"HORSE SPEED UP INDEX" serialization
                case SaveStructureData.HORSE_SPEED_UP_INDEX:
                    // Starts at 0 when absent.
                    horseSpeedUpIndex = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.HORSE_SPEED_UP_INDEX) && decryptedJSON[SaveStructureData.HORSE_SPEED_UP_INDEX].Type == JSONValueType.Number ? (Int32)decryptedJSON.GetNumber(SaveStructureData.HORSE_SPEED_UP_INDEX) : 0;
                    break;

                //"UPGRADES MULTIPLIER" serialization
                case SaveStructureData.UPGRADES_MULTIPLIER:
                    // Multiplier with the usual default of 1.
                    upgradesMultiplier = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.UPGRADES_MULTIPLIER) && decryptedJSON[SaveStructureData.UPGRADES_MULTIPLIER].Type == JSONValueType.Number ? (Int32)decryptedJSON.GetNumber(SaveStructureData.UPGRADES_MULTIPLIER) : 1;
                    break;

                //"HARDEN OVER TIME BOSS COUNTER" serialization
                case SaveStructureData.HARDEN_OVER_TIME_BOSS_COUNTER:
                    // Starts at 0 when absent.
                    hardenOverTimeBossCounter = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.HARDEN_OVER_TIME_BOSS_COUNTER) && decryptedJSON[SaveStructureData.HARDEN_OVER_TIME_BOSS_COUNTER].Type == JSONValueType.Number ? (Int32)decryptedJSON.GetNumber(SaveStructureData.HARDEN_OVER_TIME_BOSS_COUNTER) : 0;
                    break;

                //"BOSSES KILLED SINCE LAST REBORN" serialization
                case SaveStructureData.BOSSES_KILLED_SINCE_LAST_REBORN:
                    // Starts at 0, and the 1.23 migration overwrites it with bossLevel for older
                    // saves.
                    bossesKilledSinceLastReborn = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.BOSSES_KILLED_SINCE_LAST_REBORN) && decryptedJSON[SaveStructureData.BOSSES_KILLED_SINCE_LAST_REBORN].Type == JSONValueType.Number ? (Int32)decryptedJSON.GetNumber(SaveStructureData.BOSSES_KILLED_SINCE_LAST_REBORN) : 0;
                    break;

                //"STARTER PACK AD SHOWNIN GAME" serialization
                case SaveStructureData.STARTER_PACK_AD_SHOWN_IN_GAME:
                    starterPackAdShownInGame = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.STARTER_PACK_AD_SHOWN_IN_GAME) && decryptedJSON[SaveStructureData.STARTER_PACK_AD_SHOWN_IN_GAME].Type == JSONValueType.Boolean ? decryptedJSON.GetBoolean(SaveStructureData.STARTER_PACK_AD_SHOWN_IN_GAME) : false;
                    break;

                //"MULTITOUCH TUTORIAL SHOWN" serialization
                case SaveStructureData.MULTITOUCH_TUTORIAL_SHOWN:
                    multitouchTutorialShown = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.MULTITOUCH_TUTORIAL_SHOWN) && decryptedJSON[SaveStructureData.MULTITOUCH_TUTORIAL_SHOWN].Type == JSONValueType.Boolean ? decryptedJSON.GetBoolean(SaveStructureData.MULTITOUCH_TUTORIAL_SHOWN) : false;
                    break;

                //"BOSSES LEFT TO SHOW OPTIONAL REFILL TUTORIAL" serialization
                case SaveStructureData.BOSSES_LEFT_TO_SHOW_OPTIONAL_REFILL_TUTORIAL:
                    // Starts at 0 when absent.
                    bossesLeftToShowOptionalRefillTutorial = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.BOSSES_LEFT_TO_SHOW_OPTIONAL_REFILL_TUTORIAL) && decryptedJSON[SaveStructureData.BOSSES_LEFT_TO_SHOW_OPTIONAL_REFILL_TUTORIAL].Type == JSONValueType.Number ? (Int32)decryptedJSON.GetNumber(SaveStructureData.BOSSES_LEFT_TO_SHOW_OPTIONAL_REFILL_TUTORIAL) : 0;
                    break;

                //"OPTIONAL REFILL TUTORIAL WAS SHOWN ON CURRENT BOSS" serialization
                case SaveStructureData.OPTIONAL_REFILL_TUTORIAL_WAS_SHOWN_ON_CURRENT_BOSS:
                    optionalRefillTutorialWasShownOnCurrentBoss = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.OPTIONAL_REFILL_TUTORIAL_WAS_SHOWN_ON_CURRENT_BOSS) && decryptedJSON[SaveStructureData.OPTIONAL_REFILL_TUTORIAL_WAS_SHOWN_ON_CURRENT_BOSS].Type == JSONValueType.Boolean ? decryptedJSON.GetBoolean(SaveStructureData.OPTIONAL_REFILL_TUTORIAL_WAS_SHOWN_ON_CURRENT_BOSS) : false;
                    break;

                //"IAP DAMAGE BOOSTER EXPIRE DATE" serialization
                case SaveStructureData.IAP_DAMAGE_BOOSTER_EXPIRE_DATE:
                    // One year in the past when absent.
                    iapDamageBoosterExpireDate = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.IAP_DAMAGE_BOOSTER_EXPIRE_DATE) && decryptedJSON[SaveStructureData.IAP_DAMAGE_BOOSTER_EXPIRE_DATE].Type == JSONValueType.Number ? DateTime.FromOADate(decryptedJSON.GetNumber(SaveStructureData.IAP_DAMAGE_BOOSTER_EXPIRE_DATE)) : DateTime.UtcNow.Subtract(TimeSpan.FromDays(365));
                    break;

                //"IAP DAMAGE BOOSTER IS ACTIVE" serialization
                case SaveStructureData.IAP_DAMAGE_BOOSTER_IS_ACTIVE:
                    iapDamageBoosterIsActive = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.IAP_DAMAGE_BOOSTER_IS_ACTIVE) && decryptedJSON[SaveStructureData.IAP_DAMAGE_BOOSTER_IS_ACTIVE].Type == JSONValueType.Boolean ? decryptedJSON.GetBoolean(SaveStructureData.IAP_DAMAGE_BOOSTER_IS_ACTIVE) : false;
                    break;

                //"IAP DAMAGE BOOSTER MULTIPLIER" serialization
                case SaveStructureData.IAP_DAMAGE_BOOSTER_MULTIPLIER:
                    // Defaults to 1, and the 1.37 migration replaces it with an in-app entry's
                    // multiplier when the booster is active.
                    iapDamageBoosterMultiplier = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.IAP_DAMAGE_BOOSTER_MULTIPLIER) && decryptedJSON[SaveStructureData.IAP_DAMAGE_BOOSTER_MULTIPLIER].Type == JSONValueType.Number ? (Int32)decryptedJSON.GetNumber(SaveStructureData.IAP_DAMAGE_BOOSTER_MULTIPLIER) : 1;
                    break;

                //"TAP TUTORIAL IS SHOWN" serialization
                case SaveStructureData.TAP_TUTORIAL_IS_SHOWN:
                    // Defaults to false, and the 1.33 migration sets it when the save shows
                    // progress.
                    tapTutorialShown = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.TAP_TUTORIAL_IS_SHOWN) && decryptedJSON[SaveStructureData.TAP_TUTORIAL_IS_SHOWN].Type == JSONValueType.Boolean ? decryptedJSON.GetBoolean(SaveStructureData.TAP_TUTORIAL_IS_SHOWN) : false;
                    break;

                //"LAST SKULL FOR BOSS POTION REWARD" serialization
                case SaveStructureData.LAST_SKULL_FOR_BOSS_POTION_REWARD:
                    // Defaults to -1, like the sword generation counter.
                    lastSkullForBossPotionReward = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.LAST_SKULL_FOR_BOSS_POTION_REWARD) && decryptedJSON[SaveStructureData.LAST_SKULL_FOR_BOSS_POTION_REWARD].Type == JSONValueType.Number ? (Int32)decryptedJSON.GetNumber(SaveStructureData.LAST_SKULL_FOR_BOSS_POTION_REWARD) : -1;
                    break;

                //"DISTANCE COUNTER" serialization
                case SaveStructureData.DISTANCE_COUNTER:
                    // Cast from the stored double to Single, so anything beyond a float's roughly
                    // seven significant digits is lost on load.
                    distanceCounter = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.DISTANCE_COUNTER) && decryptedJSON[SaveStructureData.DISTANCE_COUNTER].Type == JSONValueType.Number ? (Single)decryptedJSON.GetNumber(SaveStructureData.DISTANCE_COUNTER) : 0f;
                    break;

                //"MEGA STARTER PACK BOUGHT" serialization
                case SaveStructureData.MEGA_STARTER_PACK_BOUGHT:
                    // A purchase count rather than a flag, starting at 0.
                    megaStarterPackBoughtTimes = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.MEGA_STARTER_PACK_BOUGHT) && decryptedJSON[SaveStructureData.MEGA_STARTER_PACK_BOUGHT].Type == JSONValueType.Number ? (Int32)decryptedJSON.GetNumber(SaveStructureData.MEGA_STARTER_PACK_BOUGHT) : 0;
                    break;

                //"REMOVE ADS PURCHASED" serialization
                case SaveStructureData.REMOVE_ADS_PURCHASED:
                    removeAdsPurchased = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.REMOVE_ADS_PURCHASED) && decryptedJSON[SaveStructureData.REMOVE_ADS_PURCHASED].Type == JSONValueType.Boolean ? decryptedJSON.GetBoolean(SaveStructureData.REMOVE_ADS_PURCHASED) : false;
                    break;

                //"SKULLS SPENT ON ARTIFACT" serialization
                case SaveStructureData.SKULLS_SPENT_ON_ARTIFACT:
                    // BigInteger decimal string, defaulting to 0.
                    skullsSpentOnArtifact = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.SKULLS_SPENT_ON_ARTIFACT) && decryptedJSON[SaveStructureData.SKULLS_SPENT_ON_ARTIFACT].Type == JSONValueType.String ? new ScottGarland.BigInteger(decryptedJSON.GetString(SaveStructureData.SKULLS_SPENT_ON_ARTIFACT)) : 0;
                    break;

                //"FACEBOOK LOGIN REWARD COLLECTED" serialization
                case SaveStructureData.FACEBOOK_LOGIN_REWARD_COLLECTED:
                    facebookLoginRewardCollected = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.FACEBOOK_LOGIN_REWARD_COLLECTED) && decryptedJSON[SaveStructureData.FACEBOOK_LOGIN_REWARD_COLLECTED].Type == JSONValueType.Boolean ? decryptedJSON.GetBoolean(SaveStructureData.FACEBOOK_LOGIN_REWARD_COLLECTED) : false;
                    break;

                //"FACEBOOK FRIEND REWARD" serialization
                case SaveStructureData.FACEBOOK_FRIEND_REWARDS:
                    // Friend rewards keyed by a string ID, and the same ID is passed into each
                    // FBFriendRewardData; no padding is applied.
                    facebookFriendRewardsDictionary = new Dictionary<String, FBFriendRewardData>();
                    if (decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.FACEBOOK_FRIEND_REWARDS) && decryptedJSON[SaveStructureData.FACEBOOK_FRIEND_REWARDS].Type == JSONValueType.Object)
                    {
                        try
                        {
                            JSONObject facebookFriendRewardsObject = decryptedJSON.GetObject(SaveStructureData.FACEBOOK_FRIEND_REWARDS);
                            foreach (KeyValuePair<String, JSONValue> item in facebookFriendRewardsObject)
                            {
                                facebookFriendRewardsDictionary.Add(item.Key, new FBFriendRewardData(item.Key, item.Value.Obj));
                            }
                        }
                        catch
                        {
                            facebookFriendRewardsDictionary.Clear();
                        }
                    }
                    break;

                //"MONSTERS LEFT FOR NEXT DRAGON UNLOCK" serialization
                case SaveStructureData.MONSTERS_LEFT_FOR_NEXT_DRAGON_UNLOCK:
                    // Defaults to -1 as a BigInteger when absent.
                    monstersLeftForNextDragonUnlock = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.MONSTERS_LEFT_FOR_NEXT_DRAGON_UNLOCK) && decryptedJSON[SaveStructureData.MONSTERS_LEFT_FOR_NEXT_DRAGON_UNLOCK].Type == JSONValueType.String ? new ScottGarland.BigInteger(decryptedJSON.GetString(SaveStructureData.MONSTERS_LEFT_FOR_NEXT_DRAGON_UNLOCK)) : -1;
                    break;

                //"MANA" serialization
                case SaveStructureData.MANA:
                    // A new save starts with mana at MaxMana from the balance data.
                    mana = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.MANA) && decryptedJSON[SaveStructureData.MANA].Type == JSONValueType.Number ? (Int32)decryptedJSON.GetNumber(SaveStructureData.MANA) : MainManager.Instance.DynamicBalanceData.MaxMana;
                    break;

                //"LAST MANA INCOME UPDATE DATE" serialization
                case SaveStructureData.LAST_MANA_INCOME_DATE:
                    // One year in the past when absent.
                    lastManaIncomeDate = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.LAST_MANA_INCOME_DATE) && decryptedJSON[SaveStructureData.LAST_MANA_INCOME_DATE].Type == JSONValueType.Number ? DateTime.FromOADate(decryptedJSON.GetNumber(SaveStructureData.LAST_MANA_INCOME_DATE)) : DateTime.UtcNow.Subtract(TimeSpan.FromDays(365));
                    break;

                //"EQUIPPED ARMOR INDEX" serialization
                case SaveStructureData.EQUIPPED_ARMOR_INDEX:
                    // Starts at 0, and the 1.36 migration derives it from worldLevel for older
                    // saves.
                    equippedArmorIndex = decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.EQUIPPED_ARMOR_INDEX) && decryptedJSON[SaveStructureData.EQUIPPED_ARMOR_INDEX].Type == JSONValueType.Number ? (Int32)decryptedJSON.GetNumber(SaveStructureData.EQUIPPED_ARMOR_INDEX) : 0;
                    break;
            }
        }

        //So there's no need in reset to defaults for all users, because it's "dirty, dirty, dirty"
        if (decryptedJSON != null && decryptedJSON.ContainsKey(SaveStructureData.APP_VERSION) && decryptedJSON[SaveStructureData.APP_VERSION].Type == JSONValueType.String)
        {
            // Migrations run only for input that carried a string version, so a null input or a
            // save without APP_VERSION skips them. The version tested is the one read from the
            // JSON, not the running build's.
            float originalVersion;
            // Parsing with the invariant culture reads "1.24" as 1.24 whatever the device locale.
            // A string with two dots, such as "1.24.1", fails TryParse, and then no migration runs
            // at all.
            if (Single.TryParse(decryptedJSON.GetString(SaveStructureData.APP_VERSION), NumberStyles.Any, CultureInfo.InvariantCulture, out originalVersion))
            {
                // This local passes worldLevel and megaBossLevel through GetActualMegabossLevel
                // and is used only by the 1.34 time roulette check.
                int megabossLevel = Constants.Gameplay.GetActualMegabossLevel(worldLevel, megaBossLevel);

                #region Graceful migration
                // Each block runs when Utils.CompareFloatApprox returns zero or less for the saved
                // version against its threshold, that is, when the save is at or below it. The
                // blocks are separate ifs in ascending order, so an old save passes through every
                // later block as well. For example, a save stamped 1.20 skips the 1.15 to 1.19
                // blocks and runs 1.21 through 1.37 in turn.
                if (Utils.CompareFloatApprox(originalVersion, 1.15f) <= 0)
                {
                    #region Skip "Close Map" tutorial
                    // An index above Count - 1 for the Stats group means all its steps are past,
                    // and the CloseMap group is then set to its own Count to mark it finished too.
                    if (tutorialIndexesDictionary[TutorialGroups.Stats] > TUTORIALS_BY_GROUP[TutorialGroups.Stats].Count - 1)
                    {
                        tutorialIndexesDictionary[TutorialGroups.CloseMap] = TUTORIALS_BY_GROUP[TutorialGroups.CloseMap].Count; //consider this tutorial shown up
                    }
                    #endregion
                    // For example, chapter 2 with environment 4 becomes 4, while chapter 5 with
                    // environment 4 stays 5.
                    chapterLevel = UnityEngine.Mathf.Max(chapterLevel, environmentLevel); //in case of some messy gluing of obsolete data, adjust this value
                    #region Reset saved fairies stats
                    // The indexer setter adds the entry if it is missing, so both resets succeed
                    // whether or not the stat was padded.
                    actualStatsDictionary[StatTypes.FairiesSaved] = 0;
                    displayedStatsDictionary[StatTypes.FairiesSaved] = 0;
                    // The achievement is replaced with a fresh record that uses the same arguments
                    // as the padding defaults, which wipes its progress.
                    achievementsDictionary[AchievementTypes.SaveXFairies] = new DynamicAchievementData(MainManager.Instance.DynamicBalanceData.StaticAchievementsDataDictionary[AchievementTypes.SaveXFairies], 0, -1, false, DateTime.UtcNow.Subtract(TimeSpan.FromDays(365)));
                    #endregion
                }
                #endregion

                #region Radical migration
                if (Utils.CompareFloatApprox(originalVersion, 1.16f) <= 0)
                {
                    // The indexer setter creates the entry if absent, so this always leaves a
                    // level of 0.
                    artefactLevelsDictionary[ArtefactTypes.ExtendedPotionTime] = 0; //reset the artefact level completely
                }
                if (Utils.CompareFloatApprox(originalVersion, 1.17f) <= 0)
                {
                    notificationsEnabled = true; //enable notifications in order to prevent situations when user doesn't see any after 1.16
                    // The upper bound here is Count - 1, one less than the later 1.26 and 1.36
                    // clamps. With 50 health entries, a level of 60 becomes 49 here and stays 49
                    // afterwards.
                    monstersLevel = UnityEngine.Mathf.Clamp(monstersLevel, 1, MainManager.Instance.DynamicBalanceData.MonstersHealthList.Count - 1); //prevent monsters on the last enviroment from decreasing HP
                    kingdomLandsCleared = false; //prevent a problem when a user has the repieced kingdoms and won't see the "New kingdom" button
                }
                if (Utils.CompareFloatApprox(originalVersion, 1.19f) <= 0)
                {
                    // Reading the Hero entry through the indexer requires that key to be in the
                    // upgrade dictionary.
                    if (upgradeLevelsDictionary[UpgradeTypes.Hero] < 1) //in case a user cleared the starting boss HP with double DPS
                    {
                        upgradeLevelsDictionary[UpgradeTypes.Hero] = 1; //we mercy him
                    }
                }
                if (Utils.CompareFloatApprox(originalVersion, 1.21f) <= 0)
                {
                    // For example, 37 becomes 10 and -2 becomes 0.
                    miniCoins = UnityEngine.Mathf.Clamp(miniCoins, 0, 10); //fix a possible inappropriate mini coin amount
                }
                if (Utils.CompareFloatApprox(originalVersion, 1.23f) <= 0)
                {
                    demoShown = true; //turn of the Intro playback for migrated users
                    bossesKilledSinceLastReborn = bossLevel; //just to prevent appearing the wrong monsters count to kill message
                }
                if (Utils.CompareFloatApprox(originalVersion, 1.24f) <= 0)
                {
                    // Lives become the initial lives for megaBossLevel minus (bossLevel - 1 - k) /
                    // MegaBossRushInterval, where k is 1 for the two megaboss-related objective
                    // types and 0 otherwise, clamped between 0 and those initial lives. For
                    // example, with 3 initial lives, bossLevel 7, a non-megaboss objective and an
                    // interval of 3, integer division gives (7 - 1 - 0) / 3 = 2, so lives become
                    // 1.
                    megaBossLives = UnityEngine.Mathf.Clamp(Constants.Gameplay.GetInitialMegaBossLives(megaBossLevel) - (bossLevel - 1 - (activeObjectiveType == ObjectiveData.Types.KillMegaBoss || activeObjectiveType == ObjectiveData.Types.KillMonstersToMakeMegaBossAppear ? 1 : 0)) / MainManager.Instance.DynamicBalanceData.MegaBossRushInterval, 0, Constants.Gameplay.GetInitialMegaBossLives(megaBossLevel));
                }
                if (Utils.CompareFloatApprox(originalVersion, 1.26f) <= 0)
                {
                    // Only the two monster-kill objective types are rebuilt; other objective types
                    // keep their stored values.
                    switch (activeObjectiveType)
                    {
                        case ObjectiveData.Types.KillMonstersToMakeBossAppear:
                            // The target is derived again from the list, with
                            // bossesKilledSinceLastReborn clamped to its index range.
                            activeObjectiveTargetValue = MainManager.Instance.DynamicBalanceData.MonstersToKillToMakeBossAppearList[UnityEngine.Mathf.Clamp(bossesKilledSinceLastReborn, 0, MainManager.Instance.DynamicBalanceData.MonstersToKillToMakeBossAppearList.Count - 1)];
                            // Progress is then clamped to one below that target, so it stays short
                            // of completion. For example, a target of 20 with stored progress 35
                            // becomes 19.
                            activeObjectiveCurrentValue = Utils.Clamp(activeObjectiveCurrentValue, 0, MainManager.Instance.DynamicBalanceData.MonstersToKillToMakeBossAppearList[UnityEngine.Mathf.Clamp(bossesKilledSinceLastReborn, 0, MainManager.Instance.DynamicBalanceData.MonstersToKillToMakeBossAppearList.Count - 1)] - 1);
                            break;
                        case ObjectiveData.Types.KillMonstersToMakeMegaBossAppear:
                            // The megaboss variant indexes with the counter minus one, so with 0
                            // kills both variants land on index 0 through the clamp.
                            activeObjectiveTargetValue = MainManager.Instance.DynamicBalanceData.MonstersToKillToMakeBossAppearList[UnityEngine.Mathf.Clamp(bossesKilledSinceLastReborn - 1, 0, MainManager.Instance.DynamicBalanceData.MonstersToKillToMakeBossAppearList.Count - 1)];
                            activeObjectiveCurrentValue = Utils.Clamp(activeObjectiveCurrentValue, 0, MainManager.Instance.DynamicBalanceData.MonstersToKillToMakeBossAppearList[UnityEngine.Mathf.Clamp(bossesKilledSinceLastReborn - 1, 0, MainManager.Instance.DynamicBalanceData.MonstersToKillToMakeBossAppearList.Count - 1)] - 1);
                            break;
                    }
                    if (horseSpeedUpIsActive)
                    {
                        horseSpeedUpIndex = 1; //migration rule: switch from short speed up to long speed up if there is a horse speed up availability
                    }
                    monstersLevel = UnityEngine.Mathf.Clamp(monstersLevel, 1, MainManager.Instance.DynamicBalanceData.MonstersHealthList.Count); //clamp monster level to the available health list
                }
                if (Utils.CompareFloatApprox(originalVersion, 1.28f) <= 0)
                {
                    // Any level above 0 for this artefact marks the FirstArtefactBuy tutorial
                    // group as finished.
                    if (artefactLevelsDictionary[ArtefactTypes.AutoAttackHelperMultiplier] > 0)
                    {
                        tutorialIndexesDictionary[TutorialGroups.FirstArtefactBuy] = TUTORIALS_BY_GROUP[TutorialGroups.FirstArtefactBuy].Count; //consider first artefact buy to be done
                    }

                    // kingdomLandsCleared is reset when megaBossLevel is below
                    // ResetAvailableAfterMegabosses. It is also reset when megaBossLevel is at or
                    // above that value, the objective is KillMegaBoss and its current value is 0
                    // or less. The >= test on the right always holds once the left side has
                    // failed.
                    if (megaBossLevel < MainManager.Instance.DynamicBalanceData.ResetAvailableAfterMegabosses || (megaBossLevel >= MainManager.Instance.DynamicBalanceData.ResetAvailableAfterMegabosses && activeObjectiveType == ObjectiveData.Types.KillMegaBoss && activeObjectiveCurrentValue <= 0))
                    {
                        kingdomLandsCleared = false; //prevent softlock before and at the reset megaboss
                    }
                }
                if (Utils.CompareFloatApprox(originalVersion, 1.33f) <= 0)
                {
                    // Any of these shows progress past the very start: a later world, megaboss or
                    // boss level, a rushed boss, or an active KillBoss objective. Any one of them
                    // marks the tap tutorial as shown.
                    if (worldLevel > 1 || megaBossLevel > 1 || bossLevel > 1 || bossAlreadyRushed || activeObjectiveType == ObjectiveData.Types.KillBoss)
                    {
                        tapTutorialShown = true;
                    }
                }
                if (Utils.CompareFloatApprox(originalVersion, 1.34f) <= 0)
                {
                    // A BossDead index of 4 or more is pushed to the group's count, marking the
                    // rest of the group finished.
                    if (tutorialIndexesDictionary[TutorialGroups.BossDead] >= 4)
                    {
                        tutorialIndexesDictionary[TutorialGroups.BossDead] = TUTORIALS_BY_GROUP[TutorialGroups.BossDead].Count;
                    }
                    // The BossGone group gets the same treatment.
                    if (tutorialIndexesDictionary[TutorialGroups.BossGone] >= 4)
                    {
                        tutorialIndexesDictionary[TutorialGroups.BossGone] = TUTORIALS_BY_GROUP[TutorialGroups.BossGone].Count;
                    }
                    if (!timeRouletteUnlocked)
                    {
                        // Unlocks when the local megaboss level exceeds 1 or bossLevel is above
                        // MegaBossRushInterval, for example bossLevel 4 with an interval of 3.
                        if (megabossLevel > 1 || bossLevel > MainManager.Instance.DynamicBalanceData.MegaBossRushInterval)
                        {
                            timeRouletteUnlocked = true;
                        }
                    }

                    // The UseTimeRoulette tutorial is marked finished only when the roulette is
                    // unlocked and its first reward was taken, and only if the index has not
                    // already reached the end.
                    if (timeRouletteUnlocked && timeRouletteFirstRewardTaken)
                    {
                        if (tutorialIndexesDictionary[TutorialGroups.UseTimeRoulette] < TUTORIALS_BY_GROUP[TutorialGroups.UseTimeRoulette].Count)
                        {
                            tutorialIndexesDictionary[TutorialGroups.UseTimeRoulette] = TUTORIALS_BY_GROUP[TutorialGroups.UseTimeRoulette].Count;
                        }
                    }
                }
                if (Utils.CompareFloatApprox(originalVersion, 1.35f) <= 0)
                {
                    showDragons = showUpgrades; //if it's already shown, apply the value
                    // Works on a copy of the keys, so nothing is removed from a dictionary while
                    // its keys are being enumerated.
                    List<UpgradeTypes> keys = new List<UpgradeTypes>(upgradeLevelsDictionary.Keys);
                    for (Int32 i1 = 0; i1 < keys.Count; i1++)
                    {
                        // Helper dragon upgrades are left out of the rebuilt dictionaries, and
                        // only the first helper is added back below.
                        if (Constants.Gameplay.GetIfUpgradeIsHelperDragon(keys[i1])) //remove a helper dragon upgrade if there's any
                        {
                            // After RemoveAt the index steps back so that the element shifted into
                            // this slot is tested on the next pass; without i1-- the second of two
                            // adjacent helper keys would be skipped.
                            keys.RemoveAt(i1);
                            i1--;
                        }
                    }
                    // New dictionaries are built from the remaining keys instead of removing
                    // entries in place. The offset lookup below needs every remaining level key to
                    // have an offset entry.
                    Dictionary<UpgradeTypes, Int32> upgradeLevelsDictionaryTemporary = new Dictionary<UpgradeTypes, Int32>();
                    Dictionary<UpgradeTypes, Int32> upgradeOffsetsDictionaryTemporary = new Dictionary<UpgradeTypes, Int32>();
                    foreach (UpgradeTypes key in keys)
                    {
                        upgradeLevelsDictionaryTemporary.Add(key, upgradeLevelsDictionary[key]);
                        upgradeOffsetsDictionaryTemporary.Add(key, upgradeOffsetsDictionary[key]);
                    }
                    // The first helper in DragonHelpersUnlockList is added back at level 1 with
                    // offset 0. The Add succeeds because helper upgrades were filtered out above,
                    // provided GetIfUpgradeIsHelperDragon reports this type as a helper.
                    UpgradeTypes firstDragonHelperUpgrade = Constants.Gameplay.GetUpgradeTypeForHelper(MainManager.Instance.DynamicBalanceData.DragonHelpersUnlockList[0]);
                    upgradeLevelsDictionaryTemporary.Add(firstDragonHelperUpgrade, 1); //init first helper dragon upgrade manually instead of appropriate initializers
                    upgradeOffsetsDictionaryTemporary.Add(firstDragonHelperUpgrade, 0);
                    // Both fields now point at the rebuilt dictionaries, so any reference to the
                    // previous dictionary objects no longer reflects the saved state.
                    upgradeLevelsDictionary = upgradeLevelsDictionaryTemporary;
                    upgradeOffsetsDictionary = upgradeOffsetsDictionaryTemporary; //save all
                    // Sets the DragonHelperBuy tutorial group back to index 0.
                    tutorialIndexesDictionary[TutorialGroups.DragonHelperBuy] = 0;
                    if (chestsDoubleState == 1)
                    {
                        chestsDoubleState = 0; //remove xDOUBLE option from chests
                    }
                }
                if (Utils.CompareFloatApprox(originalVersion, 1.36f) <= 0)
                {
                    monstersLevel = UnityEngine.Mathf.Clamp(monstersLevel, 1, MainManager.Instance.DynamicBalanceData.MonstersHealthList.Count); //clamp monster level to the available health list

                    // Matching keys are gathered first and removed in a second loop, because
                    // changing a Dictionary while enumerating it throws InvalidOperationException.
                    List<String> keys = new List<String>();
                    //Remove the previous equipment data with "Armor" type
                    foreach (var eqData in ownedEquipmentDictionary)
                    {
                        if (eqData.Value.Data.Type == EquipmentTypes.Armor_DEPRECATED)
                        {
                            keys.Add(eqData.Key);
                        }
                    }
                    foreach (var k in keys)
                    {
                        ownedEquipmentDictionary.Remove(k);
                    }
                    // The deprecated armour slot is removed from the equipped map as well, so no
                    // slot points at an item that was just deleted.
                    if (equippedEquipmentIDsDictionary.ContainsKey(EquipmentTypes.Armor_DEPRECATED))
                    {
                        equippedEquipmentIDsDictionary.Remove(EquipmentTypes.Armor_DEPRECATED);
                    }

                    //The flip of the world status - the player will get the correct armor equipped
                    equippedArmorIndex = UnityEngine.Mathf.Clamp(worldLevel - 1, 0, MainManager.Instance.ArmorDataList.Count - 1);
                }
                if (Utils.CompareFloatApprox(originalVersion, 1.37f) <= 0)
                {
                    if (iapDamageBoosterIsActive)
                    {
                        // Looks up a fixed in-app entry in MainManager.Instance.InAppsDictionary,
                        // casts it to InAppDamageMultiplierPurchaseData and copies its Multiplier.
                        // The lookup throws if that key is absent, and the cast fails if the entry
                        // is another type.
                        iapDamageBoosterMultiplier = ((InAppDamageMultiplierPurchaseData)MainManager.Instance.InAppsDictionary["com.branelio.tapknight.25x1w"]).Multiplier;
                    }
                    // For example, a level of 3 becomes 1 and a level of 0 stays 0.
                    artefactLevelsDictionary[ArtefactTypes.HorseBounce] = UnityEngine.Mathf.Clamp(artefactLevelsDictionary[ArtefactTypes.HorseBounce], 0, 1); //Clamp Horse Bounce artifact
                }
                #endregion
            }
        }
    }

    #endregion
    #region SerializationMethods

    /// <summary>
    /// Builds a new JSONObject from the current fields on each call. Dates are written as OA
    /// doubles, BigInteger values as decimal strings, and enum keys and enum values as integers,
    /// which is exactly the form the constructor reads back.
    /// </summary>
    public JSONObject GetJSON()
    {
        JSONObject root = new JSONObject();
        // Walks SAVE_STRUCTURE in the same order as the constructor, so a key's position decides
        // where it is written.
        foreach (String saveStructure in SaveStructureData.SAVE_STRUCTURE)
        {
            if (saveStructure != null)
            {
                switch (saveStructure)
                {
                    case SaveStructureData.APP_VERSION:
                        // Writes the appVersion field, which after loading an existing save still
                        // holds that save's version, not the running build's.
                        root.Add(saveStructure, appVersion);
                        break;
                    case SaveStructureData.ORIGINAL_APP_VERSION:
                        root.Add(saveStructure, originalAppVersion);
                        break;
                    case SaveStructureData.PLAYER_ID:
                        // After construction playerID is non-empty, because the constructor
                        // generates one when the save has none.
                        root.Add(saveStructure, playerID);
                        break;
                    case SaveStructureData.FIRST_LAUNCH_DATE:
                        // ToOADate turns the DateTime into the double that FromOADate reads back
                        // on load.
                        root.Add(saveStructure, firstLaunchDate.ToOADate());
                        break;
                    case SaveStructureData.TOTAL_PLAY_TIME:
                        // Doubles are written unchanged as JSON numbers.
                        root.Add(saveStructure, totalPlayTime);
                        break;
                    case SaveStructureData.CURRENT_SESSION_ID:
                        root.Add(saveStructure, currentSessionID);
                        break;
                    case SaveStructureData.CURRENT_SESSION_PLAYTIME:
                        root.Add(saveStructure, currentSessionPlayTime);
                        break;
                    case SaveStructureData.LAST_SESSION_SUSPEND_DATE:
                        root.Add(saveStructure, lastSessionSuspendDate.ToOADate());
                        break;
                    case SaveStructureData.PERMANENT_INAPP_PURCHASED:
                        root.Add(saveStructure, permanentInAppPurchased);
                        break;
                    case SaveStructureData.STARTER_INAPP_PURCHASED:
                        root.Add(saveStructure, starterInAppPurchased);
                        break;
                    case SaveStructureData.NOTIFICATIONS_ENABLED:
                        root.Add(saveStructure, notificationsEnabled);
                        break;
                    case SaveStructureData.SOUNDS_ENABLED:
                        root.Add(saveStructure, soundsEnabled);
                        break;
                    case SaveStructureData.MUSIC_ENABLED:
                        root.Add(saveStructure, musicEnabled);
                        break;
                    case SaveStructureData.RATE_OFFER_ACCEPTED:
                        root.Add(saveStructure, rateOfferAccepted);
                        break;
                    case SaveStructureData.UPGRADE_LEVELS:
                        // Each enum-keyed dictionary is rebuilt as a nested object with the
                        // integer enum value as its text key, the reverse of the Int32.Parse on
                        // load.
                        JSONObject upgradeLevelsObject = new JSONObject();
                        foreach (KeyValuePair<UpgradeTypes, Int32> item in upgradeLevelsDictionary)
                        {
                            upgradeLevelsObject.Add(((Int32)item.Key).ToString(), item.Value);
                        }
                        root.Add(saveStructure, upgradeLevelsObject);
                        break;
                    case SaveStructureData.EQUIPMENT_IS_AVAILABLE:
                        root.Add(saveStructure, equipmentIsAvailable);
                        break;
                    case SaveStructureData.NEXT_EQUIPMENT_GENERATION_DATE:
                        root.Add(saveStructure, nextEquipmentGenerationDate.ToOADate());
                        break;
                    case SaveStructureData.EQUIPMENT_FIRST_SWORD_BOUGHT:
                        root.Add(saveStructure, equipmentFirstSwordBought);
                        break;
                    case SaveStructureData.SWORDS_PACK_IN_STOCK:
                        JSONObject swordsPackInStockObject = new JSONObject();
                        foreach (KeyValuePair<String, EquipmentData> item in swordsPackInStockDictionary)
                        {
                            // Each equipment entry serializes itself, and the item ID stays the
                            // property name.
                            swordsPackInStockObject.Add(item.Key, item.Value.GetSerializedJSON());
                        }
                        root.Add(saveStructure, swordsPackInStockObject);
                        break;
                    case SaveStructureData.OWNED_EQUIPMENT:
                        JSONObject ownedEquipmentObject = new JSONObject();
                        foreach (KeyValuePair<String, OwnedEquipmentData> item in ownedEquipmentDictionary)
                        {
                            // Owned items keep their dictionary key as the property name, which
                            // the constructor reads back as the key.
                            ownedEquipmentObject.Add(item.Key, item.Value.GetSerializedJSON());
                        }
                        root.Add(saveStructure, ownedEquipmentObject);
                        break;
                    case SaveStructureData.EQUIPPED_EQUIPMENT_IDS:
                        JSONObject equippedEquipmentIDsObject = new JSONObject();
                        foreach (KeyValuePair<EquipmentTypes, String> item in equippedEquipmentIDsDictionary)
                        {
                            // IDs are written as strings, matching the .Str read on load.
                            equippedEquipmentIDsObject.Add(((Int32)item.Key).ToString(), item.Value);
                        }
                        root.Add(saveStructure, equippedEquipmentIDsObject);
                        break;
                    case SaveStructureData.UNLOCKED_SWORD_SLOTS:
                        root.Add(saveStructure, unlockedSwordSlots);
                        break;
                    case SaveStructureData.POTIONS_ARE_AVAILABLE:
                        root.Add(saveStructure, potionsAreAvailable);
                        break;
                    case SaveStructureData.INGREDIENT_AMOUNTS:
                        JSONObject ingredientAmountsObject = new JSONObject();
                        foreach (KeyValuePair<IngredientTypes, Int32> item in ingredientAmountsDictionary)
                        {
                            ingredientAmountsObject.Add(((Int32)item.Key).ToString(), item.Value);
                        }
                        root.Add(saveStructure, ingredientAmountsObject);
                        break;
                    case SaveStructureData.POTION_TIMEOUTS:
                        JSONObject potionTimeoutsObject = new JSONObject();
                        foreach (KeyValuePair<PotionTypes, Int32> item in potionTimeoutsDictionary)
                        {
                            potionTimeoutsObject.Add(((Int32)item.Key).ToString(), item.Value);
                        }
                        root.Add(saveStructure, potionTimeoutsObject);
                        break;
                    case SaveStructureData.USED_POTIONS:
                        // Used potions go out as a JSON array, the form the USED_POTIONS case
                        // checks for with JSONValueType.Array.
                        JSONArray used_potion_typesArray = new JSONArray();
                        foreach (PotionTypes item in usedPotionsList)
                        {
                            // Each potion type is written as its integer value.
                            used_potion_typesArray.Add((Int32)item);
                        }
                        root.Add(saveStructure, used_potion_typesArray);
                        break;
                    case SaveStructureData.ACHIEVEMENTS:
                        JSONObject achievementsObject = new JSONObject();
                        foreach (KeyValuePair<AchievementTypes, DynamicAchievementData> item in achievementsDictionary)
                        {
                            // Only the dynamic progress part is written; the static definition is
                            // looked up again by key on load.
                            achievementsObject.Add(((Int32)item.Key).ToString(), item.Value.GetSerializedJSON());
                        }
                        root.Add(saveStructure, achievementsObject);
                        break;
                    case SaveStructureData.BOSS_TYPES_ORDER:
                        JSONArray bossTypesOrderArray = new JSONArray();
                        foreach (Int32 item in bossTypesOrderList)
                        {
                            bossTypesOrderArray.Add(item);
                        }
                        root.Add(saveStructure, bossTypesOrderArray);
                        break;
                    case SaveStructureData.ARTEFACT_LEVELS:
                        JSONObject artefactLevelsObject = new JSONObject();
                        foreach (KeyValuePair<ArtefactTypes, Int32> item in artefactLevelsDictionary)
                        {
                            artefactLevelsObject.Add(((Int32)item.Key).ToString(), item.Value);
                        }
                        root.Add(saveStructure, artefactLevelsObject);
                        break;
                    case SaveStructureData.ACTUAL_STATS:
                        JSONObject actualStatsObject = new JSONObject();
                        foreach (KeyValuePair<StatTypes, ScottGarland.BigInteger> item in actualStatsDictionary)
                        {
                            // BigInteger values go out through ToString so they come back through
                            // the string constructor used on load.
                            actualStatsObject.Add(((Int32)item.Key).ToString(), item.Value.ToString());
                        }
                        root.Add(saveStructure, actualStatsObject);
                        break;
                    case SaveStructureData.DISPLAYED_STATS:
                        JSONObject displayedStatsObject = new JSONObject();
                        foreach (KeyValuePair<StatTypes, ScottGarland.BigInteger> item in displayedStatsDictionary)
                        {
                            displayedStatsObject.Add(((Int32)item.Key).ToString(), item.Value.ToString());
                        }
                        root.Add(saveStructure, displayedStatsObject);
                        break;
                    case SaveStructureData.UPGRADE_OFFSETS:
                        JSONObject upgradeOffsetsObject = new JSONObject();
                        foreach (KeyValuePair<UpgradeTypes, Int32> item in upgradeOffsetsDictionary)
                        {
                            upgradeOffsetsObject.Add(((Int32)item.Key).ToString(), item.Value);
                        }
                        root.Add(saveStructure, upgradeOffsetsObject);
                        break;
                    case SaveStructureData.TUTORIAL_INDEXES:
                        JSONObject tutorialIndexesObject = new JSONObject();
                        foreach (KeyValuePair<TutorialGroups, Int32> item in tutorialIndexesDictionary)
                        {
                            tutorialIndexesObject.Add(((Int32)item.Key).ToString(), item.Value);
                        }
                        root.Add(saveStructure, tutorialIndexesObject);
                        break;
                    case SaveStructureData.ENEMIES_ENCOUNTERED:
                        JSONObject enemiesEncounteredObject = new JSONObject();
                        foreach (KeyValuePair<String, Boolean> item in enemiesEncounteredDictionary)
                        {
                            // Encounter flags are written as JSON booleans keyed by enemy ID.
                            enemiesEncounteredObject.Add(item.Key, item.Value);
                        }
                        root.Add(saveStructure, enemiesEncounteredObject);
                        break;
                    case SaveStructureData.DRAGON_HELPER_STATES:
                        JSONObject dragonHelperStatesObject = new JSONObject();
                        foreach (KeyValuePair<DragonHelperTypes, DragonHelperStateData> item in dragonHelperStatesDictionary)
                        {
                            // Dragon helper states serialize themselves under the helper type's
                            // integer key.
                            dragonHelperStatesObject.Add(((Int32)item.Key).ToString(), item.Value.GetSerializedJSON());
                        }
                        root.Add(saveStructure, dragonHelperStatesObject);
                        break;
                    case SaveStructureData.POWERUP_MANAGER_DATA:
                        JSONObject powerupManagerDataObject = new JSONObject();
                        foreach (KeyValuePair<PowerupTypes, PowerupManager.PowerupData> item in powerupManagerDataDictionary)
                        {
                            // Powerup entries use GetDescriptor rather than a GetSerializedJSON
                            // method.
                            powerupManagerDataObject.Add(((Int32)item.Key).ToString(), item.Value.GetDescriptor());
                        }
                        root.Add(saveStructure, powerupManagerDataObject);
                        break;
                    case SaveStructureData.USE_DEFAULT_BOSS_AND_MEGABOSS_DATA:
                        root.Add(saveStructure, useDefaultBossAndMegabossData);
                        break;
                    case SaveStructureData.BOSS_ALREADY_RUSHED:
                        root.Add(saveStructure, bossAlreadyRushed);
                        break;
                    case SaveStructureData.BOSS_INITIAL_HEALTH:
                        // Boss health values are written as decimal text, matching the string
                        // check in the constructor.
                        root.Add(saveStructure, bossInitialHealth.ToString());
                        break;
                    case SaveStructureData.BOSS_HEALTH:
                        root.Add(saveStructure, bossHealth.ToString());
                        break;
                    case SaveStructureData.MEGABOSS_ALREADY_RUSHED:
                        root.Add(saveStructure, megaBossAlreadyRushed);
                        break;
                    case SaveStructureData.MEGABOSS_INITIAL_HEALTH:
                        root.Add(saveStructure, megaBossInitialHealth.ToString());
                        break;
                    case SaveStructureData.MEGABOSS_HEALTH:
                        root.Add(saveStructure, megaBossHealth.ToString());
                        break;
                    case SaveStructureData.MEGABOSS_LIVES:
                        root.Add(saveStructure, megaBossLives);
                        break;
                    case SaveStructureData.ACTIVE_OBJECTIVE_TYPE:
                        // Enums are written as their integer value, matching the Int32 casts on
                        // load.
                        root.Add(saveStructure, (Int32)activeObjectiveType);
                        break;
                    case SaveStructureData.ACTIVE_OBJECTIVE_START_VALUE:
                        root.Add(saveStructure, activeObjectiveStartValue.ToString());
                        break;
                    case SaveStructureData.ACTIVE_OBJECTIVE_TARGET_VALUE:
                        root.Add(saveStructure, activeObjectiveTargetValue.ToString());
                        break;
                    case SaveStructureData.ACTIVE_OBJECTIVE_CURRENT_VALUE:
                        root.Add(saveStructure, activeObjectiveCurrentValue.ToString());
                        break;
                    case SaveStructureData.ACTIVE_MISSION_TARGET_TYPE:
                        root.Add(saveStructure, (Int32)activeMissionTargetType);
                        break;
                    case SaveStructureData.ACTIVE_MISSION_TARGET_WEAPON_TYPE:
                        root.Add(saveStructure, (Int32)activeMissionTargetWeaponType);
                        break;
                    case SaveStructureData.ACTIVE_MISSION_TARGET_VALUE:
                        root.Add(saveStructure, activeMissionTargetValue.ToString());
                        break;
                    case SaveStructureData.ACTIVE_MISSION_CURRENT_VALUE:
                        root.Add(saveStructure, activeMissionCurrentValue.ToString());
                        break;
                    case SaveStructureData.ACTIVE_MISSION_REWARD_DIAMONDS:
                        root.Add(saveStructure, activeMissionRewardDiamonds.ToString());
                        break;
                    case SaveStructureData.ACTIVE_MISSION_REWARD_SKULLS:
                        root.Add(saveStructure, activeMissionRewardSkulls.ToString());
                        break;
                    case SaveStructureData.ACTIVE_MISSION_REWARD_INGREDIENTS:
                        // Booleans are added directly and come back through the
                        // JSONValueType.Boolean check.
                        root.Add(saveStructure, activeMissionRewardIngredients);
                        break;
                    case SaveStructureData.ACTIVE_MISSION_REWARD_TAKEN:
                        root.Add(saveStructure, activeMissionRewardTaken);
                        break;
                    case SaveStructureData.ENVIRONMENT_LEVEL:
                        root.Add(saveStructure, environmentLevel);
                        break;
                    case SaveStructureData.CHAPTER_LEVEL:
                        root.Add(saveStructure, chapterLevel);
                        break;
                    case SaveStructureData.BOSS_LEVEL:
                        root.Add(saveStructure, bossLevel);
                        break;
                    case SaveStructureData.MEGABOSS_LEVEL:
                        root.Add(saveStructure, megaBossLevel);
                        break;
                    case SaveStructureData.WORLD_LEVEL:
                        root.Add(saveStructure, worldLevel);
                        break;
                    case SaveStructureData.MONSTERS_LEVEL:
                        root.Add(saveStructure, monstersLevel);
                        break;
                    case SaveStructureData.MONSTERS_LEFT_TO_SPAWN_BEFORE_STRONG_MONSTERS_SPAWN:
                        root.Add(saveStructure, monstersLeftToSpawnBeforeStrongMonsterSpawn);
                        break;
                    case SaveStructureData.STRONG_MONSTERS_LEFT_TO_SPAWN_DURING_CURRENT_INTERVAL:
                        root.Add(saveStructure, strongMonstersLeftToSpawnDuringCurrentInterval);
                        break;
                    case SaveStructureData.BOSS_INGREDIENT_GIVE_INDEX:
                        root.Add(saveStructure, bossIngredientGiveIndex);
                        break;
                    case SaveStructureData.FIRST_STRONG_MONSTERS_SPAWNED:
                        root.Add(saveStructure, firstStrongMonstersSpawned);
                        break;
                    case SaveStructureData.STRONG_MONSTERS_SPAWN_INTERVAL_INDEX:
                        root.Add(saveStructure, strongMonstersSpawnIntervalIndex);
                        break;
                    case SaveStructureData.STRONG_MONSTERS_SPAWN_COUNT_INDEX:
                        root.Add(saveStructure, strongMonstersSpawnCountIndex);
                        break;
                    case SaveStructureData.COINS:
                        // Currencies held as BigInteger are written as decimal strings, never as
                        // JSON numbers.
                        root.Add(saveStructure, coins.ToString());
                        break;
                    case SaveStructureData.MINI_COINS:
                        root.Add(saveStructure, miniCoins);
                        break;
                    case SaveStructureData.DIAMONDS:
                        root.Add(saveStructure, diamonds.ToString());
                        break;
                    case SaveStructureData.SKULLS:
                        root.Add(saveStructure, skulls.ToString());
                        break;
                    case SaveStructureData.TREASURES:
                        root.Add(saveStructure, treasures);
                        break;
                    case SaveStructureData.LAST_TREASURE_INCOME_DATE:
                        root.Add(saveStructure, lastTreasureIncomeDate.ToOADate());
                        break;
                    case SaveStructureData.COIN_GHOST_NEXT_APPEARANCE_DATE:
                        root.Add(saveStructure, coinGhostNextAppearanceDate.ToOADate());
                        break;
                    case SaveStructureData.POTIONS_UNLOCKED:
                        root.Add(saveStructure, potionsUnlocked);
                        break;
                    case SaveStructureData.POTION_RESEARCH_STARTED:
                        root.Add(saveStructure, potionResearchStarted);
                        break;
                    case SaveStructureData.POTIONS_RESEARCH_AVAILABLE_COUNTER:
                        root.Add(saveStructure, potionsResearchAvailableCounter);
                        break;
                    case SaveStructureData.POTION_RESEARCH_COMPLETE_DATE:
                        root.Add(saveStructure, potionResearchCompleteDate.ToOADate());
                        break;
                    case SaveStructureData.SWORD_GENERATIONS_IN_A_ROW:
                        root.Add(saveStructure, swordGenerationsInARow);
                        break;
                    case SaveStructureData.LAST_MISSION_ASSIGN_DATE:
                        root.Add(saveStructure, lastMissionAssignDate.ToOADate());
                        break;
                    case SaveStructureData.CURRENT_MISSION_DAY:
                        root.Add(saveStructure, currentMissionDay);
                        break;
                    case SaveStructureData.SEQUENTIAL_MISSION_DAYS:
                        root.Add(saveStructure, sequentialMissionDays);
                        break;
                    case SaveStructureData.BOSSES_KILLED_IN_CURRENT_ENVIRONMENT:
                        root.Add(saveStructure, bossesKilledInCurrentEnvironment);
                        break;
                    case SaveStructureData.EQUIPMENT_RINGS_AVAILABLE:
                        root.Add(saveStructure, equipmentRingsAvailable);
                        break;
                    case SaveStructureData.EQUIPMENT_ALREADY_GENERATED:
                        root.Add(saveStructure, equipmentAlreadyGenerated);
                        break;
                    case SaveStructureData.SHOW_UPGRADES:
                        root.Add(saveStructure, showUpgrades);
                        break;
                    case SaveStructureData.SHOW_DRAGONS:
                        root.Add(saveStructure, showDragons);
                        break;
                    case SaveStructureData.SHOW_ACHIEVEMENTS:
                        root.Add(saveStructure, showAchievements);
                        break;
                    case SaveStructureData.MINUTES_PLAYED:
                        root.Add(saveStructure, minutesPlayed.ToString());
                        break;
                    case SaveStructureData.TOTAL_RATING:
                        root.Add(saveStructure, totalRating.ToString());
                        break;
                    case SaveStructureData.TOTAL_RATING_TARGET_INDEX:
                        root.Add(saveStructure, totalRatingTargetIndex);
                        break;
                    case SaveStructureData.MAX_HERO_LEVEL_IN_ALL_KINGDOMS:
                        root.Add(saveStructure, maxHeroLevelInAllKingdoms);
                        break;
                    case SaveStructureData.NEW_KINGDOM_SKULLS_REWARD:
                        // A null newKingdomSkullsReward is the one value skipped entirely; leaving
                        // its key out makes the constructor restore null.
                        if (newKingdomSkullsReward != null)
                        {
                            root.Add(saveStructure, newKingdomSkullsReward.ToString());
                        }
                        break;
                    case SaveStructureData.NEW_KINGDOM_INGREDIENT_REWARD:
                        // The enum goes out as an integer, so a later load casts the same number
                        // back.
                        root.Add(saveStructure, (Int32)newKingdomIngredientReward);
                        break;
                    case SaveStructureData.COIN_GHOST_CONTACTS_COUNTER:
                        root.Add(saveStructure, coinGhostContactsCounter);
                        break;
                    case SaveStructureData.COIN_GHOST_FIRST_VIDEO_AD_OFFERED:
                        root.Add(saveStructure, coinGhostFirstVideoAdOffered);
                        break;
                    case SaveStructureData.CHEST_EXCHANGE_ALREADY_MADE:
                        root.Add(saveStructure, chestExchangeAlreadyMade);
                        break;
                    case SaveStructureData.ENABLE_POTIONS_ROULETTE:
                        root.Add(saveStructure, enablePotionsRoulette);
                        break;
                    case SaveStructureData.TOTAL_DOLLARS_SPENT:
                        root.Add(saveStructure, totalDollarsSpent);
                        break;
                    case SaveStructureData.TOTAL_SHARES_MADE:
                        root.Add(saveStructure, totalSharesMade);
                        break;
                    case SaveStructureData.KINGDOM_LANDS_CLEARED:
                        root.Add(saveStructure, kingdomLandsCleared);
                        break;
                    case SaveStructureData.TIME_ROULETTE_UNLOCKED:
                        root.Add(saveStructure, timeRouletteUnlocked);
                        break;
                    case SaveStructureData.TIME_ROULETTE_REWARD_TYPE:
                        root.Add(saveStructure, timeRouletteRewardType);
                        break;
                    case SaveStructureData.TIME_ROULETTE_ENEMY_REWARD_MULTIPLIER_EXPIRE_DATE:
                        root.Add(saveStructure, timeRouletteEnemyRewardMultiplierExpireDate.ToOADate());
                        break;
                    case SaveStructureData.TIME_ROULETTE_FIRST_REWARD_TAKEN:
                        root.Add(saveStructure, timeRouletteFirstRewardTaken);
                        break;
                    case SaveStructureData.COOLDOWNS_REFILL_DIAMONDS_BONUS_RECIEVED:
                        root.Add(saveStructure, cooldownsRefillDiamondsBonusRecieved);
                        break;
                    case SaveStructureData.POTIONS_ROULETTE_DIAMONDS_BONUS_RECIEVED:
                        root.Add(saveStructure, potionsRouletteDiamondsBonusRecieved);
                        break;
                    case SaveStructureData.CHESTS_DOUBLE_STATE:
                        root.Add(saveStructure, chestsDoubleState);
                        break;
                    case SaveStructureData.AUTO_TAP_HELPER_EXPIRE_DATE:
                        root.Add(saveStructure, autoTapHelperExpireDate.ToOADate());
                        break;
                    case SaveStructureData.INTRO_SHOWN:
                        root.Add(saveStructure, introShown);
                        break;
                    case SaveStructureData.DEMO_SHOWN:
                        root.Add(saveStructure, demoShown);
                        break;
                    case SaveStructureData.SHORT_MEGA_REWARD_BOOST_STATE:
                        root.Add(saveStructure, shortMegaRewardBoostState);
                        break;
                    case SaveStructureData.SHORT_MEGA_REWARD_BOOST_EXPIRE_DATE:
                        root.Add(saveStructure, shortMegaRewardBoostExpireDate.ToOADate());
                        break;
                    case SaveStructureData.SHORT_MEGA_REWARD_BOOST_ENEMY_REWARD_MULTIPLIER:
                        root.Add(saveStructure, shortMegaRewardBoostEnemyRewardMultiplier);
                        break;
                    case SaveStructureData.HORSE_UNLOCKED:
                        root.Add(saveStructure, horseUnlocked);
                        break;
                    case SaveStructureData.CURRENT_CHAPTER_NAME:
                        // Written as a nested object; currentChapterName must not be null here,
                        // which holds after construction.
                        root.Add(saveStructure, currentChapterName.GetJSON());
                        break;
                    case SaveStructureData.LAST_ARMOR_BOUGHT_DATE:
                        root.Add(saveStructure, lastArmorBoughtDate.ToOADate());
                        break;
                    case SaveStructureData.BOSS_ILLBEBACK_SHOWN:
                        root.Add(saveStructure, bossIllbebackShown);
                        break;
                    case SaveStructureData.RAGE_MODE_TIME_LEFT:
                        root.Add(saveStructure, rageModeTimeLeft);
                        break;
                    case SaveStructureData.RAGE_MODE_IS_ACTIVE:
                        root.Add(saveStructure, rageModeIsActive);
                        break;
                    case SaveStructureData.RAGE_MODE_TREASURES_ALREADY_EXCHANGED:
                        root.Add(saveStructure, rageModeTreasuresAlreadyExchanged);
                        break;
                    case SaveStructureData.HORSE_SPEED_UP_EXPIRE_DATE:
                        root.Add(saveStructure, horseSpeedUpExpireDate.ToOADate());
                        break;
                    case SaveStructureData.HORSE_SPEED_UP_IS_ACTIVE:
                        root.Add(saveStructure, horseSpeedUpIsActive);
                        break;
                    case SaveStructureData.HORSE_SPEED_UP_INDEX:
                        root.Add(saveStructure, horseSpeedUpIndex);
                        break;
                    case SaveStructureData.UPGRADES_MULTIPLIER:
                        root.Add(saveStructure, upgradesMultiplier);
                        break;
                    case SaveStructureData.HARDEN_OVER_TIME_BOSS_COUNTER:
                        root.Add(saveStructure, hardenOverTimeBossCounter);
                        break;
                    case SaveStructureData.BOSSES_KILLED_SINCE_LAST_REBORN:
                        root.Add(saveStructure, bossesKilledSinceLastReborn);
                        break;
                    case SaveStructureData.STARTER_PACK_AD_SHOWN_IN_GAME:
                        root.Add(saveStructure, starterPackAdShownInGame);
                        break;
                    case SaveStructureData.MULTITOUCH_TUTORIAL_SHOWN:
                        root.Add(saveStructure, multitouchTutorialShown);
                        break;
                    case SaveStructureData.BOSSES_LEFT_TO_SHOW_OPTIONAL_REFILL_TUTORIAL:
                        root.Add(saveStructure, bossesLeftToShowOptionalRefillTutorial);
                        break;
                    case SaveStructureData.OPTIONAL_REFILL_TUTORIAL_WAS_SHOWN_ON_CURRENT_BOSS:
                        root.Add(saveStructure, optionalRefillTutorialWasShownOnCurrentBoss);
                        break;
                    case SaveStructureData.IAP_DAMAGE_BOOSTER_EXPIRE_DATE:
                        root.Add(saveStructure, iapDamageBoosterExpireDate.ToOADate());
                        break;
                    case SaveStructureData.IAP_DAMAGE_BOOSTER_IS_ACTIVE:
                        root.Add(saveStructure, iapDamageBoosterIsActive);
                        break;
                    case SaveStructureData.IAP_DAMAGE_BOOSTER_MULTIPLIER:
                        root.Add(saveStructure, iapDamageBoosterMultiplier);
                        break;
                    case SaveStructureData.TAP_TUTORIAL_IS_SHOWN:
                        root.Add(saveStructure, tapTutorialShown);
                        break;
                    case SaveStructureData.LAST_SKULL_FOR_BOSS_POTION_REWARD:
                        root.Add(saveStructure, lastSkullForBossPotionReward);
                        break;
                    case SaveStructureData.DISTANCE_COUNTER:
                        // distanceCounter is a Single; on load it is read as a double and cast
                        // back down.
                        root.Add(saveStructure, distanceCounter);
                        break;
                    case SaveStructureData.MEGA_STARTER_PACK_BOUGHT:
                        root.Add(saveStructure, megaStarterPackBoughtTimes);
                        break;
                    case SaveStructureData.REMOVE_ADS_PURCHASED:
                        root.Add(saveStructure, removeAdsPurchased);
                        break;
                    case SaveStructureData.SKULLS_SPENT_ON_ARTIFACT:
                        root.Add(saveStructure, skullsSpentOnArtifact.ToString());
                        break;
                    case SaveStructureData.FACEBOOK_LOGIN_REWARD_COLLECTED:
                        root.Add(saveStructure, facebookLoginRewardCollected);
                        break;
                    case SaveStructureData.FACEBOOK_FRIEND_REWARDS:
                        JSONObject facebookFriendRewardsObject = new JSONObject();
                        foreach (KeyValuePair<String, FBFriendRewardData> item in facebookFriendRewardsDictionary)
                        {
                            // Friend reward entries serialize themselves under their string ID.
                            facebookFriendRewardsObject.Add(item.Key, item.Value.GetSerializedJSON());
                        }
                        root.Add(saveStructure, facebookFriendRewardsObject);
                        break;
                    case SaveStructureData.MONSTERS_LEFT_FOR_NEXT_DRAGON_UNLOCK:
                        // A BigInteger written as text, so a value of -1 is saved as "-1".
                        root.Add(saveStructure, monstersLeftForNextDragonUnlock.ToString());
                        break;
                    case SaveStructureData.MANA:
                        root.Add(saveStructure, mana);
                        break;
                    case SaveStructureData.LAST_MANA_INCOME_DATE:
                        root.Add(saveStructure, lastManaIncomeDate.ToOADate());
                        break;
                    case SaveStructureData.EQUIPPED_ARMOR_INDEX:
                        root.Add(saveStructure, equippedArmorIndex);
                        break;
                }
            }
        }

        return root;
    }

    #endregion
    #region Static fields

    /// <summary>
    /// Word lists used to build player IDs. They are loaded from the UniqueNames asset on first use
    /// and kept as long as the class stays loaded; the ID builder draws from this first list three
    /// times.
    /// </summary>
    private static JSONArray playerIDNamesJSONArray;
    /// <summary>
    /// Second word list, drawn from once per generated ID.
    /// </summary>
    private static JSONArray playerIDNicksJSONArray;
    /// <summary>
    /// Third word list, drawn from once per generated ID just before the device identifier.
    /// </summary>
    private static JSONArray playerIDOriginJSONArray;

    #endregion
    #region Fields

    /// <summary>
    /// After loading an existing save this holds the version string read from it; only a save
    /// without the key gets the running build's version.
    /// </summary>
    public String appVersion;
    /// <summary>
    /// Falls back to appVersion when the save lacks it.
    /// </summary>
    public String originalAppVersion;
    /// <summary>
    /// Generated in the constructor when it is missing or empty, from random words, the device
    /// identifier and a UTC timestamp.
    /// </summary>
    public String playerID;
    /// <summary>
    /// Dates in this class are saved as OA doubles, so their DateTimeKind does not survive a save
    /// and reload.
    /// </summary>
    public DateTime firstLaunchDate;
    public Double totalPlayTime;
    /// <summary>
    /// A double even though it counts sessions, and it starts at 1.
    /// </summary>
    public Double currentSessionID;
    public Double currentSessionPlayTime;
    public DateTime lastSessionSuspendDate;
    public Boolean permanentInAppPurchased;
    public Boolean starterInAppPurchased;
    public Boolean notificationsEnabled;
    public Boolean soundsEnabled;
    public Boolean musicEnabled;
    public Boolean rateOfferAccepted;
    /// <summary>
    /// Upgrade type to level; a fresh save holds the hero upgrade and the first helper dragon
    /// upgrade, both at level 1.
    /// </summary>
    public Dictionary<UpgradeTypes, Int32> upgradeLevelsDictionary;
    public Boolean equipmentIsAvailable;
    public DateTime nextEquipmentGenerationDate;
    public Boolean equipmentFirstSwordBought;
    /// <summary>
    /// Not padded, so it can be empty after loading.
    /// </summary>
    public Dictionary<String, EquipmentData> swordsPackInStockDictionary;
    /// <summary>
    /// Keyed by item ID; the constructor adds a starting sword and the RN_1 ring entry when the
    /// save owns none of that type.
    /// </summary>
    public Dictionary<String, OwnedEquipmentData> ownedEquipmentDictionary;
    /// <summary>
    /// Equipment type to the ID of the item worn; empty sword and ring slots are filled from owned
    /// items during loading.
    /// </summary>
    public Dictionary<EquipmentTypes, String> equippedEquipmentIDsDictionary;
    public Int32 unlockedSwordSlots;
    public Boolean potionsAreAvailable;
    /// <summary>
    /// Each ingredient type in INGREDIENT_TYPES is present after loading, with 1 for types the save
    /// lacked.
    /// </summary>
    public Dictionary<IngredientTypes, Int32> ingredientAmountsDictionary;
    public Dictionary<PotionTypes, Int32> potionTimeoutsDictionary;
    /// <summary>
    /// May contain repeats, and its order follows the saved array.
    /// </summary>
    public List<PotionTypes> usedPotionsList;
    /// <summary>
    /// Each entry pairs saved progress with the static achievement definition of the same type.
    /// </summary>
    public Dictionary<AchievementTypes, DynamicAchievementData> achievementsDictionary;
    public List<Int32> bossTypesOrderList;
    public Dictionary<ArtefactTypes, Int32> artefactLevelsDictionary;
    /// <summary>
    /// Padded with 0 for each StatTypes entry in STAT_TYPES, as is displayedStatsDictionary.
    /// </summary>
    public Dictionary<StatTypes, ScottGarland.BigInteger> actualStatsDictionary;
    public Dictionary<StatTypes, ScottGarland.BigInteger> displayedStatsDictionary;
    /// <summary>
    /// Has the same keys as upgradeLevelsDictionary after loading padding.
    /// </summary>
    public Dictionary<UpgradeTypes, Int32> upgradeOffsetsDictionary;
    /// <summary>
    /// Tutorial index per group; the migrations treat a value equal to the group's tutorial count
    /// as the whole group finished.
    /// </summary>
    public Dictionary<TutorialGroups, Int32> tutorialIndexesDictionary;
    public Dictionary<String, Boolean> enemiesEncounteredDictionary;
    public Dictionary<DragonHelperTypes, DragonHelperStateData> dragonHelperStatesDictionary;
    /// <summary>
    /// One PowerupData per type in POWERUP_TYPES after loading.
    /// </summary>
    public Dictionary<PowerupTypes, PowerupManager.PowerupData> powerupManagerDataDictionary;
    public Boolean useDefaultBossAndMegabossData;
    public Boolean bossAlreadyRushed;
    public ScottGarland.BigInteger bossInitialHealth;
    public ScottGarland.BigInteger bossHealth;
    public Boolean megaBossAlreadyRushed;
    public ScottGarland.BigInteger megaBossInitialHealth;
    public ScottGarland.BigInteger megaBossHealth;
    /// <summary>
    /// Recomputed by the 1.24 migration from bossLevel and the rush interval.
    /// </summary>
    public Int32 megaBossLives;
    /// <summary>
    /// Decides which target list entry the 1.26 migration uses, and whether k is subtracted in the
    /// 1.24 lives formula.
    /// </summary>
    public ObjectiveData.Types activeObjectiveType;
    public ScottGarland.BigInteger activeObjectiveStartValue;
    public ScottGarland.BigInteger activeObjectiveTargetValue;
    public ScottGarland.BigInteger activeObjectiveCurrentValue;
    public MissionData.TargetTypes activeMissionTargetType;
    public MissionData.TargetWeaponTypes activeMissionTargetWeaponType;
    public ScottGarland.BigInteger activeMissionTargetValue;
    public ScottGarland.BigInteger activeMissionCurrentValue;
    public ScottGarland.BigInteger activeMissionRewardDiamonds;
    public ScottGarland.BigInteger activeMissionRewardSkulls;
    public Boolean activeMissionRewardIngredients;
    public Boolean activeMissionRewardTaken;
    public Int32 environmentLevel;
    public Int32 chapterLevel;
    public Int32 bossLevel;
    public Int32 megaBossLevel;
    public Int32 worldLevel;
    public Int32 monstersLevel;
    public Int32 monstersLeftToSpawnBeforeStrongMonsterSpawn;
    public Int32 strongMonstersLeftToSpawnDuringCurrentInterval;
    public Int32 bossIngredientGiveIndex;
    public Int32 firstStrongMonstersSpawned;
    public Int32 strongMonstersSpawnIntervalIndex;
    public Int32 strongMonstersSpawnCountIndex;
    /// <summary>
    /// Currency that can grow large is held as BigInteger and saved as a decimal string.
    /// </summary>
    public ScottGarland.BigInteger coins;
    /// <summary>
    /// Clamped to 0..10 by the 1.21 migration.
    /// </summary>
    public Int32 miniCoins;
    public ScottGarland.BigInteger diamonds;
    public ScottGarland.BigInteger skulls;
    public Int32 treasures;
    public DateTime lastTreasureIncomeDate;
    public DateTime coinGhostNextAppearanceDate;
    public Int32 potionsUnlocked;
    public Boolean potionResearchStarted;
    public Int32 potionsResearchAvailableCounter;
    public DateTime potionResearchCompleteDate;
    public Int32 swordGenerationsInARow;
    public DateTime lastMissionAssignDate;
    public Int32 currentMissionDay;
    public Int32 sequentialMissionDays;
    public Int32 bossesKilledInCurrentEnvironment;
    public Boolean equipmentRingsAvailable;
    public Boolean equipmentAlreadyGenerated;
    public Boolean showUpgrades;
    public Boolean showDragons;
    public Boolean showAchievements;
    public ScottGarland.BigInteger minutesPlayed;
    public ScottGarland.BigInteger totalRating;
    public Int32 totalRatingTargetIndex;
    public Int32 maxHeroLevelInAllKingdoms;
    /// <summary>
    /// Can be null, and GetJSON then leaves its key out.
    /// </summary>
    public ScottGarland.BigInteger newKingdomSkullsReward;
    public IngredientTypes newKingdomIngredientReward;
    public Int32 coinGhostContactsCounter;
    public Boolean coinGhostFirstVideoAdOffered;
    public Boolean chestExchangeAlreadyMade;
    public Boolean enablePotionsRoulette;
    public Double totalDollarsSpent;
    public Int32 totalSharesMade;
    public Boolean kingdomLandsCleared;
    public Boolean timeRouletteUnlocked;
    public Int32 timeRouletteRewardType;
    public DateTime timeRouletteEnemyRewardMultiplierExpireDate;
    public Boolean timeRouletteFirstRewardTaken;
    public Boolean cooldownsRefillDiamondsBonusRecieved;
    public Boolean potionsRouletteDiamondsBonusRecieved;
    /// <summary>
    /// Integer state; the 1.35 migration turns a value of 1 into 0.
    /// </summary>
    public Int32 chestsDoubleState;
    public DateTime autoTapHelperExpireDate;
    public Boolean demoShown;
    public Boolean introShown;
    public Int32 shortMegaRewardBoostState;
    public DateTime shortMegaRewardBoostExpireDate;
    public Int32 shortMegaRewardBoostEnemyRewardMultiplier;
    public Boolean horseUnlocked;
    /// <summary>
    /// Non-null after construction, since every load path ends with a default instance when parsing
    /// fails.
    /// </summary>
    public ChapterComplexNameData currentChapterName;
    public DateTime lastArmorBoughtDate;
    public Boolean bossIllbebackShown;
    public Int32 rageModeTimeLeft;
    public Boolean rageModeIsActive;
    public Boolean rageModeTreasuresAlreadyExchanged;
    public DateTime horseSpeedUpExpireDate;
    public Boolean horseSpeedUpIsActive;
    public Int32 horseSpeedUpIndex;
    public Int32 upgradesMultiplier;
    public Int32 hardenOverTimeBossCounter;
    public Int32 bossesKilledSinceLastReborn;
    public Boolean starterPackAdShownInGame;
    public Boolean multitouchTutorialShown;
    public Int32 bossesLeftToShowOptionalRefillTutorial;
    public Boolean optionalRefillTutorialWasShownOnCurrentBoss;
    public DateTime iapDamageBoosterExpireDate;
    public Boolean iapDamageBoosterIsActive;
    public Int32 iapDamageBoosterMultiplier;
    public Boolean tapTutorialShown;
    public Int32 lastSkullForBossPotionReward;
    /// <summary>
    /// Saved from a float and read back through a double cast down to Single.
    /// </summary>
    public Single distanceCounter;
    public Int32 megaStarterPackBoughtTimes;
    public Boolean removeAdsPurchased;
    public ScottGarland.BigInteger skullsSpentOnArtifact;
    public Boolean facebookLoginRewardCollected;
    public Dictionary<String, FBFriendRewardData> facebookFriendRewardsDictionary;
    public ScottGarland.BigInteger monstersLeftForNextDragonUnlock;
    public Int32 mana;
    public DateTime lastManaIncomeDate;
    /// <summary>
    /// Index into MainManager.Instance.ArmorDataList; the 1.36 migration clamps it to that list's
    /// range.
    /// </summary>
    public Int32 equippedArmorIndex;
    #endregion
}
