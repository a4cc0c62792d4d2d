/*
 * Builds a game balance configuration from one parsed JSON object. Every property is assigned only
 * in the constructor, which reads each key in turn and turns numbers, enum names and big-number
 * strings into typed values. Leveled tables such as currency, health, damage and upgrade costs are
 * not listed in the JSON; three private helpers expand a start value, a multiplier or step, and a
 * step count into a list. Boss-unlock cycles are kept privately and read through getters that
 * index them by megaboss level modulo the cycle count, and GetNextPowerupData walks those cycles
 * to find the next locked powerup and how many bosses away it is. Some steps depend on earlier
 * ones: cost tables reuse the step count of the matching damage object, and the enemy health
 * overwrite patches MonstersHealthList after it is generated.
 */
using System;
using System.Collections.Generic;
using Boomlagoon.JSON;
using static Constants.Gameplay;
using ScottGarland;

/// <summary>
/// Every property has a private setter that only the constructor uses. The list and dictionary
/// properties still hand out the stored collections themselves, so a caller that changes one
/// changes it for every other reader.
/// </summary>
public class BalanceData
{
    /// <summary>
    /// Display suffixes in the order of the wrappedSuffixes array, exposed without copying through
    /// LargeDoubleSuffixesList.
    /// </summary>
    private readonly List<string> largeDoublesSuffixesList;

    /// <summary>
    /// Indexed by the integer value of PowerupTypes in GetPowerupCooldown, so the spCooldown array
    /// order must follow the enum order.
    /// </summary>
    private readonly List<float> powerupCooldownsList;
    /// <summary>
    /// Indexed the same way as the cooldowns, by the integer value of PowerupTypes, so spUseTime
    /// must follow the enum order too.
    /// </summary>
    private readonly List<float> powerupUseTimesList;

    /// <summary>
    /// One dictionary per megaboss cycle, mapping a boss number within that cycle to what it
    /// unlocks. GetBossUnlocksDictionary and GetNextPowerupData read this list, and the two powerup
    /// lists below are derived from it.
    /// </summary>
    private readonly List<Dictionary<int, UnlockableTypes>> bossUnlocksList;
    /// <summary>
    /// Boss number of the second powerup-granting entry of each cycle. A cycle with fewer than two
    /// such entries adds nothing, so this list can be shorter than bossUnlocksList.
    /// </summary>
    private readonly List<int> secondUnlocksBossNumbersList;
    /// <summary>
    /// First powerup granted in each cycle. A cycle with no powerup adds nothing, so this list can
    /// also be shorter than bossUnlocksList.
    /// </summary>
    private readonly List<PowerupTypes> firstUnlockablePowerupList;

    /// <summary>
    /// Reads the keys one after another. Enum.Parse throws ArgumentException on a name that is not
    /// a member, int.Parse throws FormatException on a non-numeric key, and Dictionary.Add throws
    /// on a repeated key; any of these ends construction.
    /// </summary>
    public BalanceData(JSONObject inputJSON)
    {
        //large doubles
        largeDoublesSuffixesList = new List<string>();

        JSONArray suffixesArray = inputJSON.GetArray("wrappedSuffixes");
        for (int i = 0; i < suffixesArray.Length; i++)
        {
            largeDoublesSuffixesList.Add(suffixesArray[i].Str);
        }

        //enemies appear/die
        MonstersToKillToMakeBossAppearList = new List<int>();
        // Each entry is truncated toward zero by the int cast, so 9.7 in the JSON becomes 9.
        JSONArray monsterToKillArray = inputJSON.GetArray("killEnemiesUntilBoss");
        for (int i = 0; i < monsterToKillArray.Length; i++)
        {
            MonstersToKillToMakeBossAppearList.Add((int)monsterToKillArray[i].Number);
        }

        KillBossesForEnvironmentChange = (int)inputJSON.GetNumber("killBossesForEnvironmentChange");

        //potions
        powerupCooldownsList = new List<float>();
        // Entry k becomes the cooldown of the PowerupTypes member whose numeric value is k, and
        // the cast narrows the double to float.
        JSONArray powerupCooldownsArray = inputJSON.GetArray("spCooldown");
        for (int i = 0; i < powerupCooldownsArray.Length; i++)
        {
            powerupCooldownsList.Add((float)powerupCooldownsArray[i].Number);
        }

        powerupUseTimesList = new List<float>();
        JSONArray powerupUseTimesArray = inputJSON.GetArray("spUseTime");
        for (int i = 0; i < powerupUseTimesArray.Length; i++)
        {
            powerupUseTimesList.Add((float)powerupUseTimesArray[i].Number);
        }

        BossCurrencyCoefficient = (float)inputJSON.GetNumber("bossCurrencyCoef");
        MegaBossCurrencyCoefficient = (float)inputJSON.GetNumber("megaBossCurrencyCoef");
        MegaBossGhostCurrencyCoefficient = (float)inputJSON.GetNumber("megaBossGhostCurrencyCoef");

        // Passing null as the step override makes GetBalanceBigIntegerList use the object's own
        // steps value, which gives steps + 1 entries, level 0 through steps.
        CurrencyList = GetBalanceBigIntegerList(inputJSON.GetObject("currency"), null);
        // MonstersHealthList is patched in place later by the enemyHealthOverwrite loop, so this
        // assignment must stay ahead of that loop.
        MonstersHealthList = GetBalanceBigIntegerList(inputJSON.GetObject("enemyHealth"), null);
        KnightDamageList = GetBalanceBigIntegerList(inputJSON.GetObject("knightDamage"), null);
        LightningDamageList = GetBalanceBigIntegerList(inputJSON.GetObject("lightningDamage"), null);
        SnowballDamageList = GetBalanceBigIntegerList(inputJSON.GetObject("snowDamage"), null);
        CannonDamageList = GetBalanceBigIntegerList(inputJSON.GetObject("cannonDamage"), null);
        PoisonDamageList = GetBalanceBigIntegerList(inputJSON.GetObject("poisonDamage"), null);
        FireDamageList = GetBalanceBigIntegerList(inputJSON.GetObject("fireDamage"), null);

        // The dragon damage multipliers grow linearly: GetBalanceFloatList adds a fixed step per
        // level instead of multiplying, and each table is read from its own helperNNDmg object.
        Dragon1DamageMultipliersList = GetBalanceFloatList(inputJSON.GetObject("helper01Dmg"), null);
        Dragon2DamageMultipliersList = GetBalanceFloatList(inputJSON.GetObject("helper02Dmg"), null);
        Dragon3DamageMultipliersList = GetBalanceFloatList(inputJSON.GetObject("helper03Dmg"), null);
        Dragon4DamageMultipliersList = GetBalanceFloatList(inputJSON.GetObject("helper04Dmg"), null);
        Dragon5DamageMultipliersList = GetBalanceFloatList(inputJSON.GetObject("helper05Dmg"), null);
        Dragon6DamageMultipliersList = GetBalanceFloatList(inputJSON.GetObject("helper06Dmg"), null);
        Dragon7DamageMultipliersList = GetBalanceFloatList(inputJSON.GetObject("helper07Dmg"), null);
        Dragon8DamageMultipliersList = GetBalanceFloatList(inputJSON.GetObject("helper08Dmg"), null);
        Dragon9DamageMultipliersList = GetBalanceFloatList(inputJSON.GetObject("helper09Dmg"), null);
        Dragon10DamageMultipliersList = GetBalanceFloatList(inputJSON.GetObject("helper10Dmg"), null);
        Dragon11DamageMultipliersList = GetBalanceFloatList(inputJSON.GetObject("helper11Dmg"), null);
        Dragon12DamageMultipliersList = GetBalanceFloatList(inputJSON.GetObject("helper12Dmg"), null);
        Dragon13DamageMultipliersList = GetBalanceFloatList(inputJSON.GetObject("helper13Dmg"), null);
        Dragon14DamageMultipliersList = GetBalanceFloatList(inputJSON.GetObject("helper14Dmg"), null);
        Dragon15DamageMultipliersList = GetBalanceFloatList(inputJSON.GetObject("helper15Dmg"), null);
        Dragon16DamageMultipliersList = GetBalanceFloatList(inputJSON.GetObject("helper16Dmg"), null);
        Dragon17DamageMultipliersList = GetBalanceFloatList(inputJSON.GetObject("helper17Dmg"), null);
        Dragon18DamageMultipliersList = GetBalanceFloatList(inputJSON.GetObject("helper18Dmg"), null);
        Dragon19DamageMultipliersList = GetBalanceFloatList(inputJSON.GetObject("helper19Dmg"), null);
        Dragon20DamageMultipliersList = GetBalanceFloatList(inputJSON.GetObject("helper20Dmg"), null);

        // The step count comes from the matching damage object, not from the cost object. Each
        // damage table and its cost table are therefore generated for the same number of levels,
        // and any steps key inside the cost object is ignored.
        KnightUpgradeCostList = GetBalanceBigIntegerList(inputJSON.GetObject("knightDamageCost"),
            (int)inputJSON.GetObject("knightDamage").GetNumber("steps"));//In case need to overwrite steps value
        LightningUpgradeCostList = GetBalanceBigIntegerList(inputJSON.GetObject("lightningDamageCost"),
            (int)inputJSON.GetObject("lightningDamage").GetNumber("steps"));
        SnowballUpgradeCostList = GetBalanceBigIntegerList(inputJSON.GetObject("snowDamageCost"),
            (int)inputJSON.GetObject("snowDamage").GetNumber("steps"));
        CannonUpgradeCostList = GetBalanceBigIntegerList(inputJSON.GetObject("cannonDamageCost"),
            (int)inputJSON.GetObject("cannonDamage").GetNumber("steps"));
        PoisonUpgradeCostList = GetBalanceBigIntegerList(inputJSON.GetObject("poisonDamageCost"),
            (int)inputJSON.GetObject("poisonDamage").GetNumber("steps"));
        FireUpgradeCostList = GetBalanceBigIntegerList(inputJSON.GetObject("fireDamageCost"),
            (int)inputJSON.GetObject("fireDamage").GetNumber("steps"));

        // The dragon cost tables use the integer helper. It reads the multiplier as a BigInteger
        // from a string, so each level is an exact whole-number product. Their length follows the
        // steps of the matching helperNNDmg object.
        Dragon1UpgradeCostList = GetDragonCostBalanceBigIntegerList(inputJSON.GetObject("helper01DmgCost"),
            (int)inputJSON.GetObject("helper01Dmg").GetNumber("steps"));
        Dragon2UpgradeCostList = GetDragonCostBalanceBigIntegerList(inputJSON.GetObject("helper02DmgCost"),
            (int)inputJSON.GetObject("helper02Dmg").GetNumber("steps"));
        Dragon3UpgradeCostList = GetDragonCostBalanceBigIntegerList(inputJSON.GetObject("helper03DmgCost"),
            (int)inputJSON.GetObject("helper03Dmg").GetNumber("steps"));
        Dragon4UpgradeCostList = GetDragonCostBalanceBigIntegerList(inputJSON.GetObject("helper04DmgCost"),
            (int)inputJSON.GetObject("helper04Dmg").GetNumber("steps"));
        Dragon5UpgradeCostList = GetDragonCostBalanceBigIntegerList(inputJSON.GetObject("helper05DmgCost"),
            (int)inputJSON.GetObject("helper05Dmg").GetNumber("steps"));
        Dragon6UpgradeCostList = GetDragonCostBalanceBigIntegerList(inputJSON.GetObject("helper06DmgCost"),
            (int)inputJSON.GetObject("helper06Dmg").GetNumber("steps"));
        Dragon7UpgradeCostList = GetDragonCostBalanceBigIntegerList(inputJSON.GetObject("helper07DmgCost"),
            (int)inputJSON.GetObject("helper07Dmg").GetNumber("steps"));
        Dragon8UpgradeCostList = GetDragonCostBalanceBigIntegerList(inputJSON.GetObject("helper08DmgCost"),
            (int)inputJSON.GetObject("helper08Dmg").GetNumber("steps"));
        Dragon9UpgradeCostList = GetDragonCostBalanceBigIntegerList(inputJSON.GetObject("helper09DmgCost"),
            (int)inputJSON.GetObject("helper09Dmg").GetNumber("steps"));
        Dragon10UpgradeCostList = GetDragonCostBalanceBigIntegerList(inputJSON.GetObject("helper10DmgCost"),
            (int)inputJSON.GetObject("helper10Dmg").GetNumber("steps"));
        Dragon11UpgradeCostList = GetDragonCostBalanceBigIntegerList(inputJSON.GetObject("helper11DmgCost"),
            (int)inputJSON.GetObject("helper11Dmg").GetNumber("steps"));
        Dragon12UpgradeCostList = GetDragonCostBalanceBigIntegerList(inputJSON.GetObject("helper12DmgCost"),
            (int)inputJSON.GetObject("helper12Dmg").GetNumber("steps"));
        Dragon13UpgradeCostList = GetDragonCostBalanceBigIntegerList(inputJSON.GetObject("helper13DmgCost"),
            (int)inputJSON.GetObject("helper13Dmg").GetNumber("steps"));
        Dragon14UpgradeCostList = GetDragonCostBalanceBigIntegerList(inputJSON.GetObject("helper14DmgCost"),
            (int)inputJSON.GetObject("helper14Dmg").GetNumber("steps"));
        Dragon15UpgradeCostList = GetDragonCostBalanceBigIntegerList(inputJSON.GetObject("helper15DmgCost"),
            (int)inputJSON.GetObject("helper15Dmg").GetNumber("steps"));
        Dragon16UpgradeCostList = GetDragonCostBalanceBigIntegerList(inputJSON.GetObject("helper16DmgCost"),
            (int)inputJSON.GetObject("helper16Dmg").GetNumber("steps"));
        Dragon17UpgradeCostList = GetDragonCostBalanceBigIntegerList(inputJSON.GetObject("helper17DmgCost"),
            (int)inputJSON.GetObject("helper17Dmg").GetNumber("steps"));
        Dragon18UpgradeCostList = GetDragonCostBalanceBigIntegerList(inputJSON.GetObject("helper18DmgCost"),
            (int)inputJSON.GetObject("helper18Dmg").GetNumber("steps"));
        Dragon19UpgradeCostList = GetDragonCostBalanceBigIntegerList(inputJSON.GetObject("helper19DmgCost"),
            (int)inputJSON.GetObject("helper19Dmg").GetNumber("steps"));
        Dragon20UpgradeCostList = GetDragonCostBalanceBigIntegerList(inputJSON.GetObject("helper20DmgCost"),
            (int)inputJSON.GetObject("helper20Dmg").GetNumber("steps"));

        //powerups and unlocks
        bossUnlocksList = new List<Dictionary<int, UnlockableTypes>>();
        AllPowerupsUnlockOrderList = new List<UnlockableTypes>();
        // Each array element is one cycle: an object whose keys are boss numbers written as
        // decimal strings and whose values are UnlockableTypes names.
        JSONArray bossUnlocksArray = inputJSON.GetArray("bossUnlocks");
        foreach (JSONValue jsonValue in bossUnlocksArray)
        {
            Dictionary<int, UnlockableTypes> currentDictionary = new Dictionary<int, UnlockableTypes>();
            JSONObject jsonObject = jsonValue.Obj;
            foreach (KeyValuePair<string, JSONValue> keyValuePair in jsonObject)
            {
                // Besides parse errors, Dictionary.Add throws if two keys in one object parse to
                // the same number, for example "5" and "05".
                currentDictionary.Add(int.Parse(keyValuePair.Key),
                    (UnlockableTypes)Enum.Parse(typeof(UnlockableTypes), keyValuePair.Value.Str));
            }

            // Appends this cycle's unlockables in the dictionary's enumeration order. The combined
            // list runs cycle by cycle and includes entries that are not powerups.
            AllPowerupsUnlockOrderList.AddRange(new List<UnlockableTypes>(currentDictionary.Values));

            bossUnlocksList.Add(currentDictionary);
        }

        firstUnlockablePowerupList = new List<PowerupTypes>();
        secondUnlocksBossNumbersList = new List<int>();
        // A second pass over the finished cycles picks, per cycle, the first two entries that
        // ConvertUnlockableToPowerup maps to a powerup. Entries it maps to null are passed over.
        foreach (Dictionary<int, UnlockableTypes> dictionary in bossUnlocksList)
        {
            // The flags reset for each cycle, so each cycle contributes at most one entry to each
            // of the two lists.
            bool firstPowerupFound = false;
            bool secondPowerupFound = false;
            foreach (KeyValuePair<int, UnlockableTypes> keyValuePair in dictionary)
            {
                PowerupTypes? powerup = Constants.Gameplay.ConvertUnlockableToPowerup(keyValuePair.Value);

                // For the first hit only the powerup itself is stored. The continue keeps scanning
                // the same cycle for a second hit.
                if (!firstPowerupFound && powerup != null)
                {
                    firstPowerupFound = true;
                    firstUnlockablePowerupList.Add(powerup.Value);
                    continue;
                }

                // For the second hit only its boss number, the key, is stored, and break ends this
                // cycle's scan. Example: if only Spear and Lightning convert, {3:
                // EquipmentSection, 5: Spear, 9: Lightning} stores Spear as the first powerup and
                // 9 as the second boss number.
                if (firstPowerupFound && !secondPowerupFound && powerup != null)
                {
                    secondPowerupFound = true;
                    secondUnlocksBossNumbersList.Add(keyValuePair.Key);
                    break;
                }
            }
        }

        //others
        BossHealthMultiplier = (int)inputJSON.GetNumber("bossToEnemyHealthCoef");
        MegaBossHealthMultiplier = (int)inputJSON.GetNumber("megabossToEnemyHealthCoef");
        MegaBossGhostHealthMultiplier = (int)inputJSON.GetNumber("megabossGhostToEnemyHealthCoef");
        MegaBossRushInterval = (int)inputJSON.GetNumber("megabossRushInterval");
        DemoBosses = (int)inputJSON.GetNumber("demoBosses");

        MonstersHealthIncrementMultiplier = (float)inputJSON.GetNumber("monstersHealthIncrementMultiplier");
        BossHealthIncrementMultiplier = (float)inputJSON.GetNumber("bossHealthIncrementMultiplier");
        // These two values are parsed from JSON strings rather than numbers, so values with more
        // digits than a double holds exactly keep every digit.
        FirstGhostHealthOverwrite = new BigInteger(inputJSON["firstGhostHealthOverwrite"].Str);
        FirstMegabossHealthOverwrite = new BigInteger(inputJSON["firstMegabossHealthOverwrite"].Str);

        MonstersToSpawnDuringEnvironmentChange = (int)inputJSON.GetNumber("crowdAmount");
        MonstersToSpawnDuringFirstLaunch = (int)inputJSON.GetNumber("firstCrowdAmount");

        StrongMonstersHealthMultiplier = (int)inputJSON.GetNumber("fatHealthMultiplier");
        StrongMonstersSpecialHealthMultiplier = (int)inputJSON.GetNumber("firstFatHealthMultiplier");
        StrongMonstersAmountWithSpecialHealthMultiplierDuringFirstLaunch = (int)inputJSON.GetNumber("firstFatAmount");

        // The spawn intervals and the spawn counts come from two separate arrays, fatGen and
        // fatCnt. Each is read in array order and truncated to int.
        StrongMonstersSpawnIntervalsList = new List<int>();
        JSONArray strongMonstersSpawnIntervalsArray = inputJSON.GetArray("fatGen");
        for (int i = 0; i < strongMonstersSpawnIntervalsArray.Length; i++)
        {
            StrongMonstersSpawnIntervalsList.Add((int)strongMonstersSpawnIntervalsArray[i].Number);
        }

        StrongMonstersSpawnCountList = new List<int>();
        JSONArray strongMonstersSpawnCountArray = inputJSON.GetArray("fatCnt");
        for (int i = 0; i < strongMonstersSpawnCountArray.Length; i++)
        {
            StrongMonstersSpawnCountList.Add((int)strongMonstersSpawnCountArray[i].Number);
        }

        // The coin-ghost values are cast to int before assignment, so they must fit in an int even
        // where the property is a BigInteger. The int converts to BigInteger on assignment.
        CoinGhostMinAppearInterval = (int)inputJSON.GetNumber("coinDropperComeBackTimeMin");
        CoinGhostMaxAppearInterval = (int)inputJSON.GetNumber("coinDropperComeBackTimeMax");
        CoinGhostMinCoinsRewardMultiplier = (int)inputJSON.GetNumber("coinDropperCoinsMin");
        CoinGhostMaxCoinsRewardMultiplier = (int)inputJSON.GetNumber("coinDropperCoinsMax");
        CoinGhostCoinsAdMultiplier = (int)inputJSON.GetNumber("coinDropperCoinsAdMultiplier");
        CoinGhostMinDiamondsRewardMultiplier = (int)inputJSON.GetNumber("coinDropperDiamondsMin");
        CoinGhostMaxDiamondsRewardMultiplier = (int)inputJSON.GetNumber("coinDropperDiamondsMax");
        CoinGhostMinBossLevelToAppear = (int)inputJSON.GetNumber("coinDropperAppearBossLevel");
        CoinGhostMiniPotionLength = (int)inputJSON.GetNumber("coinDropperPotionLength");
        CoinGhostBossForAds = (int)inputJSON.GetNumber("coinDropperBossForAds");

        CoinGhostRewardsList = new List<string>();
        JSONArray coinGhostRewardsArray = inputJSON.GetArray("coinDropperRewards");
        for (int i = 0; i < coinGhostRewardsArray.Length; i++)
        {
            CoinGhostRewardsList.Add(coinGhostRewardsArray[i].Str);
        }

        MonsterSpeed = (float)inputJSON.GetNumber("monsterSpeed");
        BossSpeed = (float)inputJSON.GetNumber("bossSpeed");
        FramesBetweenMonsterSpawn = (int)inputJSON.GetNumber("framesBetweenMonsterSpawn");

        // Each string must name an IngredientGroups member, and the list keeps the array order.
        BossIngredientGiveList = new List<IngredientGroups>();
        JSONArray bossIngredientGiveArray = inputJSON.GetArray("bossIngredientGive");
        for (int i = 0; i < bossIngredientGiveArray.Length; i++)
        {
            BossIngredientGiveList.Add(
                (IngredientGroups)Enum.Parse(typeof(IngredientGroups),
                    bossIngredientGiveArray[i].Str));
        }

        TreasureIncomeInterval = (float)inputJSON.GetNumber("treasurePerSecond");
        ManaIncomeInterval = (float)inputJSON.GetNumber("manaPerSecond");
        TreasuresDefaultMax = (int)inputJSON.GetNumber("treasureMaximumCanBeStored");
        TreasuresMinimumCanBeConverted = (int)inputJSON.GetNumber("treasureMinimumCanBeConvertedToCoins");
        TreasuresStart = (int)inputJSON.GetNumber("treasureStart");

        ChestExchangeCoefficient = (int)inputJSON.GetNumber("chestExchange");
        MaxChestsDailyIncrement = (int)inputJSON.GetNumber("maxChestsDailyIncrement");

        CooldownRefillCostCoefficient = (int)inputJSON.GetNumber("resetCooldownCostCoef");
        CooldownRefillCostBase = (int)inputJSON.GetNumber("resetCooldownCostFirst");

        BalanceVersion = (float)inputJSON.GetNumber("balanceVersion");
        BalanceVersionNote = inputJSON.GetString("balanceNote");

        StaticAchievementsDataDictionary = new Dictionary<AchievementTypes, StaticAchievementData>();
        JSONObject achievementsJSONObject = inputJSON.GetObject("achievements");
        // Each key and its nested object go to StaticAchievementData. The dictionary is keyed by
        // the Type that object reports, not by the raw key, so two entries that resolve to the
        // same type make Add throw.
        var enumerator = achievementsJSONObject.GetEnumerator();
        while (enumerator.MoveNext())
        {
            StaticAchievementData staticAchievementData = new StaticAchievementData(enumerator.Current.Key, enumerator.Current.Value.Obj);
            StaticAchievementsDataDictionary.Add(staticAchievementData.Type, staticAchievementData);
        }

        //new implementations
        AuraExplosionInterval = (float)inputJSON.GetNumber("auraExplosionInterval");
        MonsterSpawnRowMin = (int)inputJSON.GetNumber("monsterSpawnRowMin");
        MonsterSpawnRowMax = (int)inputJSON.GetNumber("monsterSpawnRowMax");
        // This cost is read as a number and truncated to int before it becomes a BigInteger.
        // ManaRefreshCost below is parsed from a string instead, which allows values beyond int
        // range.
        GoldenDragonSummonCost = (int)inputJSON.GetNumber("goldenDragonSummonCost");
        ManaRefreshCost = new BigInteger(inputJSON.GetString("manaRefreshCost"));
        ManaRefreshAmount = (int)inputJSON.GetNumber("manaRefreshAmount");
        GoldenDragonRewardMultiplier = (int)inputJSON.GetNumber("goldenDragonBonusMultiplier");
        // The equipmentGeneration object is handed to EquipmentGenerationData.
        // GetEquipmentPackSlotPrice later reads its free-slot count, buyable-slot count and price
        // multiplier.
        EquipmentGenerationDataObject = new EquipmentGenerationData(inputJSON.GetObject("equipmentGeneration"));
        EquipmentGenerationInterval = (int)inputJSON.GetNumber("equipmentGenerationInterval");

        // The potion research values are truncated to int. PotionResearchSkipPrice then converts
        // from that int to BigInteger.
        StartPotionsUnlocked = (int)inputJSON.GetNumber("startPotionsUnlocked");
        FirstPotionResearchInterval = (int)inputJSON.GetNumber("firstPotionResearchInterval");
        SecondPotionResearchInterval = (int)inputJSON.GetNumber("secondPotionResearchInterval");
        ThirdPotionResearchInterval = (int)inputJSON.GetNumber("thirdPotionResearchInterval");
        PotionResearchInterval = (int)inputJSON.GetNumber("potionResearchInterval");
        PotionResearchSkipPrice = (int)inputJSON.GetNumber("potionResearchSkipPrice");
        FirstPotionResearchAvailableAfterMonstersKill =
            (int)inputJSON.GetNumber("firstPotionResearchAvailableAfterMonstersKill");
        NextPotionResearchAvailableIntervalAfterMonstersKill =
            (int)inputJSON.GetNumber("nextPotionsResearchAvailableInterval");

        IngredientCraftRedPrice = (int)inputJSON.GetNumber("ingredientCraftRedPrice");
        IngredientCraftYellowPrice = (int)inputJSON.GetNumber("ingredientCraftYellowPrice");
        IngredientCraftBlackPrice = (int)inputJSON.GetNumber("ingredientCraftBlackPrice");
        IngredientSpinPrice = (int)inputJSON.GetNumber("ingredientBlackBuyPrice");
        SecondPotionResearchSkipAvailable = inputJSON.GetBoolean("secondPotionResearchSkipAvailable");
        ArtefactFreezeDealsDamageMultiplier = (int)inputJSON.GetNumber("artefactFreezeDealsDamageTapMultiplier");
        ArrowDamageMultiplier = (int)inputJSON.GetNumber("arrowDmgMultiplier");
        PoisonDropsPerUse = (int)inputJSON.GetNumber("totalPoisonDrops");

        DragonHelpersDictionary = new Dictionary<DragonHelperTypes, DragonHelperBalanceData>();
        JSONObject dragonPropertiesObject = inputJSON.GetObject("dragonProperties");
        // Each key must name a DragonHelperTypes member. The parsed type and the nested object are
        // passed together to DragonHelperBalanceData, and one type appearing twice would make Add
        // throw.
        foreach (KeyValuePair<string, JSONValue> keyValuePair in dragonPropertiesObject)
        {
            DragonHelperTypes currentType = (DragonHelperTypes)Enum.Parse(typeof(DragonHelperTypes), keyValuePair.Key);
            DragonHelpersDictionary.Add(currentType, new DragonHelperBalanceData(currentType, keyValuePair.Value.Obj));
        }

        SpiderShootInterval = (float)inputJSON.GetNumber("spiderShootInterval");
        MaxMana = (int)inputJSON.GetNumber("maxMana");
        DragonRefillPrice = (int)inputJSON.GetNumber("dragonRefillPrice");
        DragonSplash = inputJSON.GetBoolean("dragonSplash");
        UpgradeKnightLevelToEnableFirstDragon = (int)inputJSON.GetNumber("firstDragonAppearsOnKnightLevel");

        // These three sections are stored as raw JSONObject values and are not parsed here;
        // readers of PotionsJSON, MissionJSON and ArtefactsJSON parse them.
        PotionsJSON = inputJSON.GetObject("potions");
        MissionJSON = inputJSON.GetObject("missions");
        ArtefactsJSON = inputJSON.GetObject("artefacts");

        EquipmentRingsLevelToOpen = (int)inputJSON.GetNumber("EquipmentRingsLevelToOpen");

        MonsterSpeakIntervalMin = (int)inputJSON.GetNumber("monsterSpeakIntervalMin");
        MonsterSpeakIntervalMax = (int)inputJSON.GetNumber("monsterSpeakIntervalMax");

        // Both rating maps take StatTypes names as keys and truncate their values to int.
        RatingCoefficients = new Dictionary<StatTypes, int>();
        JSONObject ratingCoefsObject = inputJSON.GetObject("ratingCoefs");
        foreach (KeyValuePair<string, JSONValue> keyValuePair in ratingCoefsObject)
        {
            RatingCoefficients.Add((StatTypes)Enum.Parse(typeof(StatTypes), keyValuePair.Key), (int)keyValuePair.Value.Number);
        }

        RatingStarAppearCoefficients = new Dictionary<StatTypes, int>();
        JSONObject ratingStarAppearCoefsObject = inputJSON.GetObject("ratingStarsAppearCoefs");
        foreach (KeyValuePair<string, JSONValue> keyValuePair in ratingStarAppearCoefsObject)
        {
            RatingStarAppearCoefficients.Add((StatTypes)Enum.Parse(typeof(StatTypes), keyValuePair.Key), (int)keyValuePair.Value.Number);
        }

        // The star score thresholds and the diamond rewards are kept as separate lists of
        // BigInteger, each parsed from strings in array order.
        RatingScoresForStars = new List<BigInteger>();
        JSONArray ratingScoresForStarsArray = inputJSON.GetArray("ratingScoresForStars");
        foreach (JSONValue scoresValue in ratingScoresForStarsArray)
        {
            RatingScoresForStars.Add(new BigInteger(scoresValue.Str));
        }

        DiamondsRewardForStars = new List<BigInteger>();
        JSONArray diamondsRewardForStarsArray = inputJSON.GetArray("diamondsRewardForStars");
        foreach (JSONValue diamondsReward in diamondsRewardForStarsArray)
        {
            DiamondsRewardForStars.Add(new BigInteger(diamondsReward.Str));
        }

        NextKingdomMonstersHealthCoefficient = (float)inputJSON.GetNumber("nextKingdomMonstersHealthCoeff");
        NextKingdomBossesHealthCoefficient = (float)inputJSON.GetNumber("nextKingdomBossesHealthCoeff");
        NextKingdomMegaBossesHealthCoefficient = (float)inputJSON.GetNumber("nextKingdomMegaBossesHealthCoeff");

        // The keys must be UpgradeTypes names, and each offset is truncated to int.
        UpgradeStartOffsets = new Dictionary<UpgradeTypes, int>();
        JSONObject upgradesOffsetObject = inputJSON.GetObject("upgradeOffsets");
        foreach (KeyValuePair<string, JSONValue> keyValuePair in upgradesOffsetObject)
        {
            UpgradeStartOffsets.Add((UpgradeTypes)Enum.Parse(typeof(UpgradeTypes), keyValuePair.Key), (int)keyValuePair.Value.Number);
        }

        StatsUnlockBossLevel = (int)inputJSON.GetNumber("ratingUnlockBossLevel");

        BossBounceBackFromHitArtefactMinIntervals = new List<int>();
        JSONArray bossBounceBackMinIntervalsArray = inputJSON.GetArray("bossBounceBackFromHitArtefactMinIntervals");
        foreach (JSONValue minIntervalValue in bossBounceBackMinIntervalsArray)
        {
            BossBounceBackFromHitArtefactMinIntervals.Add((int)minIntervalValue.Number);
        }
        BossBounceBackFromHitArtefactRange = (int)inputJSON.GetNumber("bossBounceBackFromHitArtefactRange");
        BossBounceBackFromHitPotionMin = (int)inputJSON.GetNumber("bossBounceBackFromHitPotionMin");
        BossBounceBackFromHitPotionMax = (int)inputJSON.GetNumber("bossBounceBackFromHitPotionMax");

        // Each reward object names its kind in a "type" field. Multiplier rewards also feed the
        // running maximum and the duration sum that becomes an average after the loop.
        ReturnRouletteRewards = new List<IRouletteRewardData>();
        JSONArray rouletteRewardsArray = inputJSON.GetArray("returnRouletteRewards");
        // The position of every reward in the array, counting both kinds, is handed to each
        // reward's constructor.
        int rouletteInitialIndex = 0;
        // Counts only Multiplier rewards and serves as the divisor for the average duration.
        int rouletteMultiplierRewardsCount = 0;
        foreach (JSONValue jsonValue in rouletteRewardsArray)
        {
            RouletteRewardTypes type
                = (RouletteRewardTypes)Enum.Parse(typeof(RouletteRewardTypes), jsonValue.Obj.GetString("type"));

            // A type other than Multiplier or Currency matches no case and adds nothing, but the
            // index below still advances past it.
            switch (type)
            {
                case RouletteRewardTypes.Multiplier:
                    RouletteRewardMultiplierData rouletteRewardMultiplierData = new RouletteRewardMultiplierData(rouletteInitialIndex, jsonValue.Obj);
                    // MaxRouletteRewardMultiplier starts at the int default of 0, so this keeps
                    // the largest multiplier seen, and it stays 0 when there are none.
                    if (MaxRouletteRewardMultiplier < rouletteRewardMultiplierData.Multiplier)
                    {
                        MaxRouletteRewardMultiplier = rouletteRewardMultiplierData.Multiplier;
                    }
                    ReturnRouletteRewards.Add(rouletteRewardMultiplierData);
                    rouletteMultiplierRewardsCount++;
                    // Durations are summed here and divided once after the loop.
                    AverageReturnRouletteMultiplierDuration += rouletteRewardMultiplierData.Duration;
                    break;
                case RouletteRewardTypes.Currency:
                    ReturnRouletteRewards.Add(new RouletteRewardCurrencyData(rouletteInitialIndex, jsonValue.Obj));
                    break;
            }
            rouletteInitialIndex += 1;
        }
        // Example: Multiplier rewards lasting 60 and 120 give 180 / 2 = 90. With no Multiplier
        // entries, this divides 0 by 0 in float arithmetic and yields NaN.
        AverageReturnRouletteMultiplierDuration /= rouletteMultiplierRewardsCount;

        TapsFor2xDamage = (int)inputJSON.GetNumber("tapsFor2xDamage");
        TapsFor3xDamage = (int)inputJSON.GetNumber("tapsFor3xDamage");

        AutoAttackHelperBaseHitsPerSecond = (float)inputJSON.GetNumber("autoAttackHelperBaseHitsPerSecond");

        FBShareRedirectLink = inputJSON.GetString("FBShareRedirectLink");
        FBSharePromoImgLink = inputJSON.GetString("FBSharePromoImgLink");

        NextKingdomRewardDiamondsMultiplier = (int)inputJSON.GetNumber("nextKingdomRewardDiamondsMultiplier");
        NextKingdomRewardCoinsMultiplier = (int)inputJSON["nextKingdomRewardCoinsMultiplier"].Number;

        // These ten lives are set in code and not read from the JSON.
        MegaBossLives = new List<int>() { 4, 5, 5, 6, 6, 6, 7, 7, 7, 8 };
        UpgradesReminderBossLevel = (int)inputJSON["upgradesReminderBossLevel"].Number;
        RouletteUnlockBossLevel = (int)inputJSON["rouletteUnlockBossLevel"].Number;
        ResetAvailableAfterMegabosses = (int)inputJSON["resetAvailableAfterMegabosses"].Number;

        DragonCriticalDamageMultiplier = (int)inputJSON["dragonCriticalDamageMultiplier"].Number;

        // The critical chances, stun chances and stun durations below are read as floats in array
        // order.
        DragonCriticalChances = new List<float>();
        JSONArray dragonCriticalArray = inputJSON.GetArray("dragonCriticalChances");
        foreach (JSONValue dragonCriticalChanceValue in dragonCriticalArray)
        {
            DragonCriticalChances.Add((float)dragonCriticalChanceValue.Number);
        }

        BossStunChances = new List<float>();
        JSONArray bossStunChancesArray = inputJSON.GetArray("bossStunChances");
        foreach (JSONValue bossStunChance in bossStunChancesArray)
        {
            BossStunChances.Add((float)bossStunChance.Number);
        }

        BossStunDuration = new List<float>();
        JSONArray bossStunDurationsArray = inputJSON.GetArray("bossStunDuration");
        foreach (JSONValue bossStunDuration in bossStunDurationsArray)
        {
            BossStunDuration.Add((float)bossStunDuration.Number);
        }


        // Each key maps to the list of prefab name strings in its array. The group names stay
        // plain strings and are not parsed to an enum.
        EnemyGroups = new Dictionary<string, List<string>>();
        JSONObject enemyGroupsObject = inputJSON.GetObject("enemyGroups");
        foreach (KeyValuePair<string, JSONValue> keyValuePair in enemyGroupsObject)
        {
            List<string> prefabNamesList = new List<string>();
            JSONArray prefabNames = keyValuePair.Value.Array;
            foreach (JSONValue prefabNameValue in prefabNames)
            {
                prefabNamesList.Add(prefabNameValue.Str);
            }
            EnemyGroups.Add(keyValuePair.Key, prefabNamesList);
        }

        CoinsBonusBossNumber = (int)inputJSON["coinsBonusBossNumber"].Number;
        CoinsBonusBossAmount = new BigInteger(inputJSON["coinsBonusBossAmount"].Str);
        X80RewardMultiplier = (int)inputJSON["x80RewardMultiplier"].Number;
        FastTapEnabled = inputJSON["fastTapEnabled"].Boolean;

        MonstersHealthIncrementMultiplierOverTime =
            (float)inputJSON["monstersHealthIncrementMultiplierOverTime"].Number;

        DemoMonsters = (int)inputJSON["demoMonsters"].Number;

        // Entries line up by index with MonstersHealthList, which was generated from enemyHealth
        // above. A value of "0" keeps the generated health, and any other string replaces it.
        JSONArray enemyHealthArray = inputJSON.GetArray("enemyHealthOverwrite");
        int healthIndex = 0;
        foreach (JSONValue healthValue in enemyHealthArray)
        {
            string valueString = healthValue.Str;
            // Only the exact string "0" means keep. For example, ["0", "500", "0"] replaces only
            // index 1 with 500. An array longer than MonstersHealthList, which has enemyHealth
            // steps + 1 entries, makes the indexer throw ArgumentOutOfRangeException.
            if (!string.Equals(valueString, "0"))
            {
                MonstersHealthList[healthIndex] = new BigInteger(valueString);
            }
            healthIndex++;
        }

        StarterPackAdUnlockedOnMegaBoss = (int)inputJSON["starterPackAdUnlockedOnMegaBoss"].Number;
        StarterPackAdUnlockedOnBoss = (int)inputJSON["starterPackAdUnlockedOnBoss"].Number;
        StarterPackAdSuspendTimeout = (int)inputJSON["starterPackAdSuspendTimeout"].Number;
        DemoMode = (int)inputJSON["demoMode"].Number;

        HorseAccelerationDurations = new List<int>();
        JSONArray horseAccelerationDurationsArray = inputJSON.GetArray("horseAccelerationDurations");
        for (int i = 0; i < horseAccelerationDurationsArray.Length; i++)
        {
            HorseAccelerationDurations.Add((int)horseAccelerationDurationsArray[i].Number);
        }

        BaseCriticalChance = (int)inputJSON["baseCriticalChance"].Number;
        RestoreBossHealthAfterRush = inputJSON["restoreBossHealthAfterRush"].Boolean;
        Upgrades10xAvailableAfterBoss = (int)inputJSON["upgrades10xAvailableAfterBoss"].Number;
        UpgradesVideoCoinsMultiplier = (int)inputJSON["upgradesVideoCoinsMultiplier"].Number;

        MonstersSpawnFillX = (float)inputJSON["monstersSpawnFillX"].Number;
        MonstersSpawnFillXFrequent = (float)inputJSON["monstersSpawnFillXFrequent"].Number;

        SkullsForIllusion = (int)inputJSON["skullsForIllusion"].Number;
        SkullsForMegaboss = (int)inputJSON["skullsForMegaboss"].Number;
        SkullsForReborn = (int)inputJSON["skullsForReborn"].Number;
        SkullsRebornIncrement = (int)inputJSON["skullsRebornIncrement"].Number;

        StarterPackMegaPackMegabossSkullsIncrement =
            (int)inputJSON["starterPackMegaPackMegabossSkullsIncrement"].Number;

        StarterPackMegaPackBoughtSkullsIncrement =
            (int)inputJSON["starterPackMegaPackBoughtSkullsIncrement"].Number;

        // Both collections are filled by the same loop from two parallel arrays.
        DragonHelpersUnlockList = new List<DragonHelperTypes>();

        HelpersUnlockMonsters = new Dictionary<UpgradeTypes, BigInteger>();
        JSONArray dragonHelpersUnlockArray = inputJSON.GetArray("helperUnlockOrder");
        JSONArray dragonHelpersUnlockMonsterArray = inputJSON.GetArray("helperUnlockMonsters");
        // The loop length comes from helperUnlockOrder alone, and helperUnlockMonsters is read
        // with the same index, so it needs at least as many entries.
        for (int i = 0; i < dragonHelpersUnlockArray.Length; i++)
        {
            DragonHelperTypes currentType = (DragonHelperTypes)Enum.Parse(typeof(DragonHelperTypes),
                dragonHelpersUnlockArray[i].Str);

            DragonHelpersUnlockList.Add(currentType);
            // The key is whatever upgrade type GetUpgradeTypeForHelper returns for the helper. If
            // two helpers yield the same upgrade type, Add throws, and the monster count is parsed
            // from a string.
            HelpersUnlockMonsters.Add(Constants.Gameplay.GetUpgradeTypeForHelper(currentType), new BigInteger(dragonHelpersUnlockMonsterArray[i].Str));
        }

        DragonRefillCheaperOverTime = inputJSON["dragonRefillCheaperOverTime"].Boolean;
    }

    /// <summary>
    /// Returns the stored list itself, not a copy.
    /// </summary>
    public List<string> LargeDoubleSuffixesList
    {
        get { return largeDoublesSuffixesList; }
    }

    public List<int> MonstersToKillToMakeBossAppearList { get; private set; }

    /// <summary>
    /// This number is used to define when bg will change
    /// </summary>
    public int KillBossesForEnvironmentChange { get; private set; }

    public int MonstersToSpawnDuringEnvironmentChange { get; private set; }

    public int MonstersToSpawnDuringFirstLaunch { get; private set; }

    public int StrongMonstersHealthMultiplier { get; private set; }

    public int StrongMonstersSpecialHealthMultiplier { get; private set; }

    public int StrongMonstersAmountWithSpecialHealthMultiplierDuringFirstLaunch { get; private set; }

    /// <summary>
    /// Uses the enum's numeric value as the list index. A member whose value is at or past the
    /// length of the spCooldown array throws ArgumentOutOfRangeException.
    /// </summary>
    public float GetPowerupCooldown(PowerupTypes type)
    {
        return powerupCooldownsList[(int)type];
    }

    /// <summary>
    /// Indexed the same way from spUseTime, so a missing entry for a member throws the same way.
    /// </summary>
    public float GetPowerupUseTime(PowerupTypes type)
    {
        return powerupUseTimesList[(int)type];
    }

    public float BossCurrencyCoefficient { get; private set; }

    public float MegaBossCurrencyCoefficient { get; private set; }

    public float MegaBossGhostCurrencyCoefficient { get; private set; }

    public List<BigInteger> CurrencyList { get; private set; }

    public List<BigInteger> MonstersHealthList { get; private set; }

    public List<BigInteger> KnightDamageList { get; private set; }

    public List<BigInteger> LightningDamageList { get; private set; }

    public List<BigInteger> SnowballDamageList { get; private set; }

    public List<BigInteger> CannonDamageList { get; private set; }

    public List<BigInteger> PoisonDamageList { get; private set; }

    public List<BigInteger> FireDamageList { get; private set; }

    public List<float> Dragon1DamageMultipliersList { get; private set; }

    public List<float> Dragon2DamageMultipliersList { get; private set; }

    public List<float> Dragon3DamageMultipliersList { get; private set; }

    public List<float> Dragon4DamageMultipliersList { get; private set; }

    public List<float> Dragon5DamageMultipliersList { get; private set; }

    public List<float> Dragon6DamageMultipliersList { get; private set; }

    public List<float> Dragon7DamageMultipliersList { get; private set; }

    public List<float> Dragon8DamageMultipliersList { get; private set; }

    public List<float> Dragon9DamageMultipliersList { get; private set; }

    public List<float> Dragon10DamageMultipliersList { get; private set; }

    public List<float> Dragon11DamageMultipliersList { get; private set; }

    public List<float> Dragon12DamageMultipliersList { get; private set; }

    public List<float> Dragon13DamageMultipliersList { get; private set; }

    public List<float> Dragon14DamageMultipliersList { get; private set; }

    public List<float> Dragon15DamageMultipliersList { get; private set; }

    public List<float> Dragon16DamageMultipliersList { get; private set; }

    public List<float> Dragon17DamageMultipliersList { get; private set; }

    public List<float> Dragon18DamageMultipliersList { get; private set; }

    public List<float> Dragon19DamageMultipliersList { get; private set; }

    public List<float> Dragon20DamageMultipliersList { get; private set; }

    public List<BigInteger> KnightUpgradeCostList { get; private set; }

    public List<BigInteger> LightningUpgradeCostList { get; private set; }

    public List<BigInteger> SnowballUpgradeCostList { get; private set; }

    public List<BigInteger> CannonUpgradeCostList { get; private set; }

    public List<BigInteger> PoisonUpgradeCostList { get; private set; }

    public List<BigInteger> FireUpgradeCostList { get; private set; }

    public List<BigInteger> Dragon1UpgradeCostList { get; private set; }

    public List<BigInteger> Dragon2UpgradeCostList { get; private set; }

    public List<BigInteger> Dragon3UpgradeCostList { get; private set; }

    public List<BigInteger> Dragon4UpgradeCostList { get; private set; }

    public List<BigInteger> Dragon5UpgradeCostList { get; private set; }

    public List<BigInteger> Dragon6UpgradeCostList { get; private set; }

    public List<BigInteger> Dragon7UpgradeCostList { get; private set; }

    public List<BigInteger> Dragon8UpgradeCostList { get; private set; }

    public List<BigInteger> Dragon9UpgradeCostList { get; private set; }

    public List<BigInteger> Dragon10UpgradeCostList { get; private set; }

    public List<BigInteger> Dragon11UpgradeCostList { get; private set; }

    public List<BigInteger> Dragon12UpgradeCostList { get; private set; }

    public List<BigInteger> Dragon13UpgradeCostList { get; private set; }

    public List<BigInteger> Dragon14UpgradeCostList { get; private set; }

    public List<BigInteger> Dragon15UpgradeCostList { get; private set; }

    public List<BigInteger> Dragon16UpgradeCostList { get; private set; }

    public List<BigInteger> Dragon17UpgradeCostList { get; private set; }

    public List<BigInteger> Dragon18UpgradeCostList { get; private set; }

    public List<BigInteger> Dragon19UpgradeCostList { get; private set; }

    public List<BigInteger> Dragon20UpgradeCostList { get; private set; }

    public List<UnlockableTypes> AllPowerupsUnlockOrderList { get; private set; }

    public int BossHealthMultiplier { get; private set; }

    public int MegaBossHealthMultiplier { get; private set; }

    public int MegaBossGhostHealthMultiplier { get; private set; }

    public int MegaBossRushInterval { get; private set; }

    public float MonstersHealthIncrementMultiplier { get; private set; }

    public float BossHealthIncrementMultiplier { get; private set; }

    public BigInteger FirstGhostHealthOverwrite { get; private set; }

    public BigInteger FirstMegabossHealthOverwrite { get; private set; }

    public int DemoBosses { get; private set; }

    public List<int> StrongMonstersSpawnIntervalsList { get; private set; }

    public List<int> StrongMonstersSpawnCountList { get; private set; }

    public int CoinGhostMinAppearInterval { get; private set; }

    public int CoinGhostMaxAppearInterval { get; private set; }

    public BigInteger CoinGhostMinCoinsRewardMultiplier { get; private set; }

    public BigInteger CoinGhostMaxCoinsRewardMultiplier { get; private set; }

    public BigInteger CoinGhostCoinsAdMultiplier { get; private set; }

    public BigInteger CoinGhostMinDiamondsRewardMultiplier { get; private set; }

    public BigInteger CoinGhostMaxDiamondsRewardMultiplier { get; private set; }

    public int CoinGhostMinBossLevelToAppear { get; private set; }

    public int CoinGhostMiniPotionLength { get; private set; }

    public List<string> CoinGhostRewardsList { get; private set; }

    public int CoinGhostBossForAds { get; private set; }

    public float MonsterSpeed { get; private set; }

    public float BossSpeed { get; private set; }

    public int FramesBetweenMonsterSpawn { get; private set; }

    public List<IngredientGroups> BossIngredientGiveList { get; private set; }

    public float TreasureIncomeInterval { get; private set; }

    public float ManaIncomeInterval { get; private set; }

    public int TreasuresDefaultMax { get; private set; }
    public int TreasuresMinimumCanBeConverted { get; private set; }

    public int TreasuresStart { get; private set; }

    public int ChestExchangeCoefficient { get; private set; }

    public int MaxChestsDailyIncrement { get; private set; }

    public int CooldownRefillCostCoefficient { get; private set; }

    public BigInteger CooldownRefillCostBase { get; private set; }

    public float BalanceVersion { get; private set; }

    public string BalanceVersionNote { get; private set; }

    public Dictionary<AchievementTypes, StaticAchievementData> StaticAchievementsDataDictionary { get; private set; }

    public float AuraExplosionInterval { get; private set; }
    public int MonsterSpawnRowMin { get; private set; }
    public int MonsterSpawnRowMax { get; private set; }
    public BigInteger GoldenDragonSummonCost { get; private set; }
    public BigInteger ManaRefreshCost { get; private set; }
    public int ManaRefreshAmount { get; private set; }
    public int GoldenDragonRewardMultiplier { get; private set; }
    public EquipmentGenerationData EquipmentGenerationDataObject { get; private set; }
    public int EquipmentGenerationInterval { get; private set; }

    public int StartPotionsUnlocked { get; private set; }
    public int FirstPotionResearchInterval { get; private set; }
    public int SecondPotionResearchInterval { get; private set; }
    public int ThirdPotionResearchInterval { get; private set; }
    public int PotionResearchInterval { get; private set; }
    public BigInteger PotionResearchSkipPrice { get; private set; }
    public int FirstPotionResearchAvailableAfterMonstersKill { get; private set; }
    public int NextPotionResearchAvailableIntervalAfterMonstersKill { get; private set; }
    public int IngredientCraftRedPrice { get; private set; }
    public int IngredientCraftYellowPrice { get; private set; }
    public int IngredientCraftBlackPrice { get; private set; }
    public int IngredientSpinPrice { get; private set; }
    public bool SecondPotionResearchSkipAvailable { get; private set; }
    public int ArtefactFreezeDealsDamageMultiplier { get; private set; }
    public int ArrowDamageMultiplier { get; private set; }
    public int PoisonDropsPerUse { get; private set; }

    public Dictionary<DragonHelperTypes, DragonHelperBalanceData> DragonHelpersDictionary { get; private set; }
    public float SpiderShootInterval { get; private set; }

    public int MaxMana { get; private set; }

    public int DragonRefillPrice { get; private set; }

    public bool DragonSplash { get; private set; }
    public int UpgradeKnightLevelToEnableFirstDragon { get; private set; }

    public JSONObject PotionsJSON { get; private set; }

    public JSONObject MissionJSON { get; private set; }

    public JSONObject ArtefactsJSON { get; private set; }

    public int EquipmentRingsLevelToOpen { get; private set; }

    public int MonsterSpeakIntervalMin { get; private set; }

    public int MonsterSpeakIntervalMax { get; private set; }

    public Dictionary<StatTypes, int> RatingCoefficients { get; private set; }

    public Dictionary<StatTypes, int> RatingStarAppearCoefficients { get; private set; }

    public List<BigInteger> RatingScoresForStars { get; private set; }

    public List<BigInteger> DiamondsRewardForStars { get; private set; }

    public float NextKingdomMonstersHealthCoefficient { get; private set; }

    public float NextKingdomBossesHealthCoefficient { get; private set; }

    public float NextKingdomMegaBossesHealthCoefficient { get; private set; }

    public Dictionary<UpgradeTypes, int> UpgradeStartOffsets { get; private set; }

    public Dictionary<UpgradeTypes, BigInteger> HelpersUnlockMonsters { get; private set; }

    public int StatsUnlockBossLevel { get; private set; }

    public List<int> BossBounceBackFromHitArtefactMinIntervals { get; private set; }
    public int BossBounceBackFromHitArtefactRange { get; private set; }
    public int BossBounceBackFromHitPotionMin { get; private set; }
    public int BossBounceBackFromHitPotionMax { get; private set; }

    public List<IRouletteRewardData> ReturnRouletteRewards { get; private set; }

    public float AverageReturnRouletteMultiplierDuration { get; private set; }

    public int MaxRouletteRewardMultiplier { get; private set; }

    public int TapsFor2xDamage { get; private set; }

    public int TapsFor3xDamage { get; private set; }

    public float AutoAttackHelperBaseHitsPerSecond { get; private set; }

    public string FBShareRedirectLink { get; private set; }

    public string FBSharePromoImgLink { get; private set; }

    public int NextKingdomRewardDiamondsMultiplier { get; private set; }

    public int NextKingdomRewardCoinsMultiplier { get; private set; }

    public List<int> MegaBossLives { get; private set; }

    public int UpgradesReminderBossLevel { get; private set; }

    public int RouletteUnlockBossLevel { get; private set; }

    public int ResetAvailableAfterMegabosses { get; private set; }

    public int DragonCriticalDamageMultiplier { get; private set; }
    public List<float> DragonCriticalChances { get; private set; }

    public List<float> BossStunChances { get; private set; }
    public List<float> BossStunDuration { get; private set; }

    public Dictionary<string, List<string>> EnemyGroups { get; private set; }

    public int CoinsBonusBossNumber { get; private set; }
    public BigInteger CoinsBonusBossAmount { get; private set; }
    public int X80RewardMultiplier { get; private set; }
    public bool FastTapEnabled { get; private set; }
    public float MonstersHealthIncrementMultiplierOverTime { get; private set; }
    public int DemoMonsters { get; private set; }
    public int StarterPackAdUnlockedOnMegaBoss { get; private set; }
    public int StarterPackAdUnlockedOnBoss { get; private set; }
    public int StarterPackAdSuspendTimeout { get; private set; }
    public int DemoMode { get; private set; }
    public List<int> HorseAccelerationDurations { get; private set; }
    public int BaseCriticalChance { get; private set; }
    public bool RestoreBossHealthAfterRush { get; private set; }

    public int Upgrades10xAvailableAfterBoss { get; private set; }

    public int UpgradesVideoCoinsMultiplier { get; private set; }
    public float MonstersSpawnFillX { get; private set; }
    public float MonstersSpawnFillXFrequent { get; private set; }
    public int SkullsForIllusion { get; private set; }
    public int SkullsForMegaboss { get; private set; }
    public int SkullsForReborn { get; private set; }
    public int SkullsRebornIncrement { get; private set; }
    public int StarterPackMegaPackMegabossSkullsIncrement { get; private set; }
    public int StarterPackMegaPackBoughtSkullsIncrement { get; private set; }
    public List<DragonHelperTypes> DragonHelpersUnlockList { get; private set; }
    public bool DragonRefillCheaperOverTime { get; private set; }

    /// <summary>
    /// Expands startValue, multiplier and steps into steps + 1 entries. While the multiplier is at
    /// most 2 and the previous entry is under 20, entries are computed from the start value times
    /// an accumulated power. Otherwise each entry multiplies the previous one.
    /// </summary>
    private List<BigInteger> GetBalanceBigIntegerList(JSONObject json, int? overrideSteps)
    {
        List<BigInteger> result = new List<BigInteger>();
        BigInteger firstValue = new BigInteger(json["startValue"].Str);
        float multiplier = (float)json["multiplier"].Number;
        float interstepMultiplier = multiplier;
        // A non-null overrideSteps wins, and json["steps"] is then not read at all.
        int steps = overrideSteps == null ? (int)json["steps"].Number : overrideSteps.Value;

        // The upper bound is inclusive: steps = 3 yields four entries, level 0 through 3.
        for (int i = 0; i <= steps; i++)
        {
            BigInteger value = null;
            if (i == 0)
            {
                value = firstValue;
            }
            else if (multiplier <= 2f && result[result.Count - 1] < 20)
            {
                // Small-value branch. Example: start 5 and multiplier 1.5 give 5×1.5, then 5×2.25,
                // then 5×3.375, then 5×5.0625, for roughly 25. The next entry then moves to the
                // chained branch. Building each small value from the start value keeps any
                // rounding inside MultiplyBigIntegerByFloat from compounding while values are
                // small.
                value = Utils.MultiplyBigIntegerByFloat(firstValue, interstepMultiplier);
                // interstepMultiplier advances only in this branch. After k entries built this way
                // it holds the multiplier raised to k + 1.
                interstepMultiplier *= multiplier;
            }
            else
            {
                // Chained branch, used whenever the multiplier is above 2 or the previous entry
                // has reached 20. Each entry is the previous one times the multiplier. With a
                // multiplier below 1, values can fall back under 20 and return to the branch
                // above.
                value = Utils.MultiplyBigIntegerByFloat(result[result.Count - 1], multiplier);
            }
            result.Add(value);
        }
        return result;
    }

    /// <summary>
    /// Builds an integer cost table with a whole-number multiplier, so each step is an exact
    /// BigInteger product and involves no float rounding.
    /// </summary>
    private List<BigInteger> GetDragonCostBalanceBigIntegerList(JSONObject json, int? overrideSteps)
    {
        List<BigInteger> result = new List<BigInteger>();
        BigInteger firstValue = new BigInteger(json["startValue"].Str);
        BigInteger multiplier = new BigInteger(json["multiplier"].Str);
        int steps = overrideSteps == null ? (int)json["steps"].Number : overrideSteps.Value;

        // The start value is added here and again by the i == 0 pass below, so indexes 0 and 1
        // both hold it and the list ends with steps + 2 entries.
        result.Add(firstValue);
        for (int i = 0; i <= steps; i++)
        {
            BigInteger value = null;
            if (i == 0)
            {
                value = firstValue;
            }
            else
            {
                // Example: start 100, multiplier 3 and steps 2 give [100, 100, 300, 900].
                value = result[result.Count - 1] * multiplier;
            }
            result.Add(value);
        }
        return result;
    }

    /// <summary>
    /// Builds a linear float table: start value, then start plus step per level. Like the dragon
    /// cost table, the start value appears at both index 0 and index 1, giving steps + 2 entries.
    /// </summary>
    private List<float> GetBalanceFloatList(JSONObject json, int? overrideSteps)
    {
        List<float> result = new List<float>();
        float firstValue = (float)json["startValue"].Number;
        float step = (float)json["step"].Number;
        int steps = overrideSteps == null ? (int)json["steps"].Number : overrideSteps.Value;

        result.Add(firstValue);
        for (int i = 0; i <= steps; i++)
        {
            // Each entry is computed from firstValue and i rather than from the previous entry, so
            // float error does not accumulate across levels. Example: start 1.0, step 0.5 and
            // steps 2 give [1.0, 1.0, 1.5, 2.0].
            result.Add(firstValue + i * step);
        }
        return result;
    }

    /// <summary>
    /// Megaboss levels count from 1: level 1 maps to index 0, and levels past the cycle count wrap
    /// around. With 4 cycles, level 6 gives 5 % 4 = 1. Level 0 or below gives a negative remainder,
    /// so the indexer throws.
    /// </summary>
    public Dictionary<int, UnlockableTypes> GetBossUnlocksDictionary(int actualMegabossLevel)
    {
        return bossUnlocksList[(actualMegabossLevel - 1) % bossUnlocksList.Count];
    }

    /// <summary>
    /// Wraps over this list's own length. When some cycle had no powerup, that length is shorter
    /// than the cycle list, and the same level can land on a different cycle than in
    /// GetBossUnlocksDictionary.
    /// </summary>
    public PowerupTypes GetFirstUnlockablePowerup(int actualMegabossLevel)
    {
        return firstUnlockablePowerupList[(actualMegabossLevel - 1) % firstUnlockablePowerupList.Count];
    }

    /// <summary>
    /// Wraps over its own length in the same way, and it can be shorter than the cycle list when a
    /// cycle grants fewer than two powerups.
    /// </summary>
    public int GetSecondUnlockBossNumber(int actualMegabossLevel)
    {
        return secondUnlocksBossNumbersList[(actualMegabossLevel - 1) % secondUnlocksBossNumbersList.Count];
    }

    /// <summary>
    /// Finds the next unlockable that is a powerup not yet unlocked according to the callback. It
    /// returns that powerup through nextPowerup and the number of bosses until it through
    /// nextPowerupUnlocksIn, scanning from the current position forward one cycle at a time.
    /// </summary>
    public void GetNextPowerupData(int actualMegabossLevel, int megabossLevel, int bossLevel,
        bool fightingWithCurrentBoss, Func<PowerupTypes, bool> powerupIsUnlockedCallback,
        ref PowerupTypes? nextPowerup, ref int nextPowerupUnlocksIn)
    {
        // The caller's incoming count is discarded; from here on it is only added to.
        nextPowerupUnlocksIn = 0;
        // Starts at the cycle for the current actual megaboss level, using the same wrapping as
        // GetBossUnlocksDictionary.
        int actualMegabossIndex = (actualMegabossLevel - 1) % bossUnlocksList.Count;
        int iterationMegabossLevel = megabossLevel;
        int iterationActualMegabossLevel = actualMegabossLevel;
        // The scan runs from the current cycle to the last one in the list and does not wrap back
        // to index 0. If nothing is found, nextPowerup keeps the caller's value and the count
        // holds the bosses summed so far.
        while (actualMegabossIndex < bossUnlocksList.Count)
        {
            foreach (KeyValuePair<int, UnlockableTypes> keyValuePair in bossUnlocksList[actualMegabossIndex])
            {
                // In the current cycle only entries still ahead count: a key above bossLevel, or
                // equal to it while fightingWithCurrentBoss is true. In every later cycle all
                // entries count.
                if (iterationActualMegabossLevel > actualMegabossLevel ||
                    (iterationActualMegabossLevel == actualMegabossLevel &&
                    (bossLevel < keyValuePair.Key || (bossLevel == keyValuePair.Key && fightingWithCurrentBoss))))
                {
                    // Inside this switch, continue moves on to the next dictionary entry and skips
                    // the return, while break leaves only the switch and reaches the return.
                    // Sections and the horse are therefore never reported.
                    switch (keyValuePair.Value)
                    {
                        case UnlockableTypes.EquipmentSection:
                            continue;
                        case UnlockableTypes.PotionsSection:
                            continue;
                        case UnlockableTypes.Horse:
                            continue;
                        case UnlockableTypes.Spear:
                            // A powerup the callback reports as already unlocked is skipped with
                            // continue, the same way as sections. Every case below follows this
                            // same pattern.
                            if (powerupIsUnlockedCallback(PowerupTypes.Spear))
                            {
                                continue;
                            }
                            nextPowerup = PowerupTypes.Spear;
                            if (iterationActualMegabossLevel == actualMegabossLevel)
                            {
                                // Same cycle: the distance is the key minus the current boss. For
                                // example, bossLevel 12 with a Spear at key 15 gives 3, and a
                                // Spear at key 12 while fighting gives 0.
                                nextPowerupUnlocksIn += keyValuePair.Key - bossLevel;
                            }
                            else
                            {
                                // Later cycle: the key counts from the start of that cycle and is
                                // added to the bosses already summed for the cycles in between.
                                nextPowerupUnlocksIn += keyValuePair.Key;
                            }
                            break;
                        case UnlockableTypes.Lightning:
                            if (powerupIsUnlockedCallback(PowerupTypes.Lightning))
                            {
                                continue;
                            }
                            nextPowerup = PowerupTypes.Lightning;
                            if (iterationActualMegabossLevel == actualMegabossLevel)
                            {
                                nextPowerupUnlocksIn += keyValuePair.Key - bossLevel;
                            }
                            else
                            {
                                nextPowerupUnlocksIn += keyValuePair.Key;
                            }
                            break;
                        case UnlockableTypes.Cannon:
                            if (powerupIsUnlockedCallback(PowerupTypes.Cannon))
                            {
                                continue;
                            }
                            nextPowerup = PowerupTypes.Cannon;
                            if (iterationActualMegabossLevel == actualMegabossLevel)
                            {
                                nextPowerupUnlocksIn += keyValuePair.Key - bossLevel;
                            }
                            else
                            {
                                nextPowerupUnlocksIn += keyValuePair.Key;
                            }
                            break;
                        case UnlockableTypes.Snowball:
                            if (powerupIsUnlockedCallback(PowerupTypes.Snowball))
                            {
                                continue;
                            }
                            nextPowerup = PowerupTypes.Snowball;
                            if (iterationActualMegabossLevel == actualMegabossLevel)
                            {
                                nextPowerupUnlocksIn += keyValuePair.Key - bossLevel;
                            }
                            else
                            {
                                nextPowerupUnlocksIn += keyValuePair.Key;
                            }
                            break;
                        case UnlockableTypes.RapidSlash:
                            if (powerupIsUnlockedCallback(PowerupTypes.RapidSlash))
                            {
                                continue;
                            }
                            nextPowerup = PowerupTypes.RapidSlash;
                            if (iterationActualMegabossLevel == actualMegabossLevel)
                            {
                                nextPowerupUnlocksIn += keyValuePair.Key - bossLevel;
                            }
                            else
                            {
                                nextPowerupUnlocksIn += keyValuePair.Key;
                            }
                            break;
                        case UnlockableTypes.Poison:
                            if (powerupIsUnlockedCallback(PowerupTypes.Poison))
                            {
                                continue;
                            }
                            nextPowerup = PowerupTypes.Poison;
                            if (iterationActualMegabossLevel == actualMegabossLevel)
                            {
                                nextPowerupUnlocksIn += keyValuePair.Key - bossLevel;
                            }
                            else
                            {
                                nextPowerupUnlocksIn += keyValuePair.Key;
                            }
                            break;
                        case UnlockableTypes.Bow:
                            if (powerupIsUnlockedCallback(PowerupTypes.Bow))
                            {
                                continue;
                            }
                            nextPowerup = PowerupTypes.Bow;
                            if (iterationActualMegabossLevel == actualMegabossLevel)
                            {
                                nextPowerupUnlocksIn += keyValuePair.Key - bossLevel;
                            }
                            else
                            {
                                nextPowerupUnlocksIn += keyValuePair.Key;
                            }
                            break;
                        case UnlockableTypes.Fire:
                            if (powerupIsUnlockedCallback(PowerupTypes.Fire))
                            {
                                continue;
                            }
                            nextPowerup = PowerupTypes.Fire;
                            if (iterationActualMegabossLevel == actualMegabossLevel)
                            {
                                nextPowerupUnlocksIn += keyValuePair.Key - bossLevel;
                            }
                            else
                            {
                                nextPowerupUnlocksIn += keyValuePair.Key;
                            }
                            break;
                        case UnlockableTypes.Freeze:
                            if (powerupIsUnlockedCallback(PowerupTypes.Freeze))
                            {
                                continue;
                            }
                            nextPowerup = PowerupTypes.Freeze;
                            if (iterationActualMegabossLevel == actualMegabossLevel)
                            {
                                nextPowerupUnlocksIn += keyValuePair.Key - bossLevel;
                            }
                            else
                            {
                                nextPowerupUnlocksIn += keyValuePair.Key;
                            }
                            break;
                    }
                    // Reached after any found powerup. It is also reached for an eligible entry
                    // whose value has no case in the switch, which ends the search without setting
                    // nextPowerup.
                    return;
                }
            }

            // No eligible entry in this cycle, so the cycle's whole length is added: its lives
            // times the rush interval, minus the bosses already passed when this is the current
            // cycle.
            if (iterationActualMegabossLevel == actualMegabossLevel)
            {
                // Reads MegaBossRushInterval from MainManager.Instance.DynamicBalanceData, so that
                // instance must exist when this runs. Example: if GetInitialMegaBossLives returns
                // 4 and the interval is 10, a cycle spans 40 bosses. At bossLevel 25 this adds 15,
                // and a Lightning at key 7 in the next cycle brings the total to 22.
                nextPowerupUnlocksIn += Constants.Gameplay.GetInitialMegaBossLives(iterationMegabossLevel)
                                        * MainManager.Instance.DynamicBalanceData.MegaBossRushInterval - bossLevel;
            }
            else
            {
                nextPowerupUnlocksIn += Constants.Gameplay.GetInitialMegaBossLives(iterationMegabossLevel) * MainManager.Instance.DynamicBalanceData.MegaBossRushInterval;
            }
            actualMegabossIndex++;
            // Cycles the plain megaboss level through 1 to 10, so 3 becomes 4 and 10 becomes 1,
            // while the actual level keeps counting up.
            iterationMegabossLevel = iterationMegabossLevel % 10 + 1;
            iterationActualMegabossLevel++;
        }
    }

    public BigInteger GetEquipmentPackSlotPrice(int slotToBuy)
    {
        // Only slots inside the band above the free ones get a price. With MaxFreeSlots 3 and
        // MaxAdditionalSlotsToBuy 2, slots 4 and 5 are priced, and every other slot, including
        // free ones, reaches the zero return.
        if (slotToBuy > EquipmentGenerationDataObject.MaxFreeSlots &&
            slotToBuy <= EquipmentGenerationDataObject.MaxFreeSlots + EquipmentGenerationDataObject.MaxAdditionalSlotsToBuy)
        {
            // Starts at 1 so the loop produces the multiplier raised to (slotToBuy -
            // MaxFreeSlots).
            BigInteger result = 1;
            // Multiplies once per slot beyond the free ones. With MaxFreeSlots 3 and a multiplier
            // of 2, slot 4 costs 2 and slot 5 costs 4.
            for (int i = 0; i < slotToBuy - EquipmentGenerationDataObject.MaxFreeSlots; i++)
            {
                result *= EquipmentGenerationDataObject.AdditionalSlotPriceMultiplier;
            }
            return result;
        }
        return 0;//it shouldn't be sold
    }

    public bool CoinGhostCanOfferVideo(int bossesKilledSinceLastReborn)
    {
        // The comparison is strictly greater: with CoinGhostBossForAds at 5, the offer starts at
        // the sixth boss killed since the last reborn.
        return bossesKilledSinceLastReborn > CoinGhostBossForAds;
    }
}
