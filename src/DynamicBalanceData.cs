/*
 * Holds the data records for in-app purchase offers, level objectives and equipment, and moves
 * equipment to and from compact JSON. Each purchase class keeps the raw amounts in private fields
 * and recomputes the public amounts whenever a special offer or another input changes. Those
 * recomputations read balance and monetization values from the MainManager singleton, so it must
 * be loaded before any of them run. Equipment round-trips through short JSON keys, with enums
 * stored as ints and BigIntegers stored as decimal strings.
 */
using System;
using UnityEngine;
using ScottGarland;
using Boomlagoon.JSON;
using System.Collections.Generic;
using static Constants.Gameplay;

/// <summary>
/// Base purchase record. Copy is virtual so each subclass can carry its own private raw amounts and
/// rebuild its derived values.
/// </summary>
public class InAppBasePurchaseData : IDuplicatable<InAppBasePurchaseData>
{
    public InAppBasePurchaseData()
    {
    }

    public InAppBasePurchaseData(int index, string type, string name, double price, string currency,
        string priceString)
    {
        Index = index;
        Type = type;
        Name = name;
        // USDPriceHardcoded keeps the price given at construction, while Price, Currency and
        // PriceString have public setters and can be replaced later.
        USDPriceHardcoded = price;
        Price = price;
        Currency = currency;
        PriceString = priceString;
        // Starts with no offer, so subclass constructors that call their update methods compute
        // the plain amounts.
        SpecialOffer = null;
    }

    public int Index { get; protected set; }
    public string Type { get; protected set; }
    public string Name { get; protected set; }
    public double USDPriceHardcoded { get; protected set; }
    public double Price { get; set; }
    public string Currency { get; set; }
    public string PriceString { get; set; }
    public IAPSpecialOffer SpecialOffer { get; protected set; }

    public virtual void SetSpecialOffer(IAPSpecialOffer offer)
    {
        SpecialOffer = offer;
    }

    public virtual InAppBasePurchaseData Copy()
    {
        // A shallow copy: the copy points to the same IAPSpecialOffer instance.
        return new InAppBasePurchaseData()
        {
            Index = Index,
            Type = Type,
            Name = Name,
            USDPriceHardcoded = USDPriceHardcoded,
            Price = Price,
            Currency = Currency,
            PriceString = PriceString,
            SpecialOffer = SpecialOffer
        };
    }
}

/// <summary>
/// Diamond pack whose Diamonds and BonusPercentage are derived from the raw diamond count and the
/// current special offer.
/// </summary>
public class InAppDiamondsPurchaseData : InAppBasePurchaseData
{
    /// <summary>
    /// Raw diamond count before any offer factor. Only DiamondsWithoutOffer exposes it.
    /// </summary>
    private BigInteger _diamonds;

    public InAppDiamondsPurchaseData()
    {
    }

    public InAppDiamondsPurchaseData(int index, string type, string name, double price, string currency, 
                                     string priceString, BigInteger diamonds) 
                                     : base(index, type, name, price, currency, priceString)
    {
        _diamonds = diamonds;
            
        // Needs MainManager.Instance.Leanplum.MonetizationData.InAppProfitsList to hold at least
        // one entry, because UpdateDiamonds reads index 0.
        UpdateDiamonds();
    }

    public BigInteger Diamonds { get; private set; }
    public int BonusPercentage { get; private set; }

    public BigInteger DiamondsWithoutOffer
    {
        get { return _diamonds; }
    }

    public override void SetSpecialOffer(IAPSpecialOffer offer)
    {
        SpecialOffer = offer;
            
        UpdateDiamonds();
    }

    public void SetCleanDiamonds(BigInteger diamonds)
    {
        _diamonds = diamonds;
            
        UpdateDiamonds();
    }

    /// <summary>
    /// Every setter that changes the raw count or the offer goes through here. A later change to
    /// Price alone does not recompute BonusPercentage.
    /// </summary>
    private void UpdateDiamonds()
    {
        if (SpecialOffer == null)
        {
            Diamonds = _diamonds;
        }
        else
        {
            // The offer's CountFactor scales the raw count, for example 1000 diamonds with a
            // factor of 2 gives 2000.
            Diamonds = Utils.MultiplyBigIntegerByFloat(_diamonds, SpecialOffer.CountFactor);
        }
            
            
        // Reference rate: the first InAppProfitsList entry scaled by a fixed coefficient. Each
        // pack's per-price rate is compared against it.
        BigInteger diamondsForCom = Utils.MultiplyBigIntegerByDouble(MainManager.Instance.Leanplum.MonetizationData.InAppProfitsList[0], 0.5025125628140703);
        // Diamonds per unit of Price for this pack, taken after the offer factor.
        BigInteger diamondsForBuyer = Utils.MultiplyBigIntegerByDouble(Diamonds, 1d / Price);
            
        // Bonus is the difference between this pack's rate and the reference rate, passed to
        // GetBigIntegerPercentage, multiplied by 100 and rounded to a whole number.
        BonusPercentage = Mathf.RoundToInt(Utils.GetBigIntegerPercentage(diamondsForCom, diamondsForBuyer - diamondsForCom) * 100f);
    }

    public override InAppBasePurchaseData Copy()
    {
        InAppDiamondsPurchaseData localPurchaseDataCopy = new InAppDiamondsPurchaseData()
        {
            Index = Index,
            Type = Type,
            Name = Name,
            USDPriceHardcoded = USDPriceHardcoded,
            Price = Price,
            Currency = Currency,
            PriceString = PriceString,
            SpecialOffer = SpecialOffer,
            _diamonds = _diamonds
        };
        // Derived values are recomputed instead of copied, so they reflect the MainManager data as
        // it is when the copy is made.
        localPurchaseDataCopy.UpdateDiamonds();
        return localPurchaseDataCopy;
    }
}

/// <summary>
/// Bundle pack whose diamonds, skulls and coins each depend on raw values, game progress and the
/// special offer.
/// </summary>
public class InAppPackPurchaseData : InAppBasePurchaseData
{
    private BigInteger _diamonds;
    /// <summary>
    /// Base skull amount. The mega boss level and the purchase count add to it in
    /// CalculateCleanSkulls.
    /// </summary>
    private BigInteger _cleanSkulls;
    private int _actualMegaBossLevel;
    private int _timesBought;
    private int _chestsToCoinsMultipler;
    private BigInteger _miniCoinsReward;

    public InAppPackPurchaseData()
    {
    }

    public InAppPackPurchaseData(int index, string type, string name, double price, string currency,
        string priceString, BigInteger diamonds, BigInteger skulls, int chestsToCoinsMultipler, 
        Dictionary<IngredientGroups, int> ingredients)
        : base(index, type, name, price, currency, priceString)
    {
        _diamonds = diamonds;
        _cleanSkulls = skulls;
        // Level 1 and zero purchases make both skull increments zero until the setters change
        // them.
        _actualMegaBossLevel = 1;
        _timesBought = 0;
        // Coins are computed from a mini coin reward of 1 until SetMiniCoinsReward supplies the
        // real value.
        _miniCoinsReward = 1;
        _chestsToCoinsMultipler = chestsToCoinsMultipler;

        Ingredients = ingredients;

        UpdateDiamondsAndSkulls();
        // Diamonds and skulls come before coins here, but the two update methods do not depend on
        // each other.
        UpdateCoins();
    }

    public Dictionary<IngredientGroups, int> Ingredients { get; set; }
    public BigInteger Diamonds { get; private set; }

    public BigInteger Skulls { get; private set; }

    public BigInteger Coins { get; private set; }

    public BigInteger DiamondsWithoutOffer
    {
        get { return _diamonds; }
    }

    public BigInteger SkullsWithoutOffer
    {
        // Recomputed on every read from the current DynamicBalanceData increments, not cached.
        get { return CalculateCleanSkulls(); }
    }

    public BigInteger CoinsWithoutOffer
    {
        get { return CalculateCleanCoins(); }
    }

    /// <summary>
    /// Only coins depend on this value, so only UpdateCoins is called.
    /// </summary>
    public void SetMiniCoinsReward(BigInteger miniCoinsReward)
    {
        _miniCoinsReward = miniCoinsReward;
        UpdateCoins();
    }

    /// <summary>
    /// Changing the level changes skulls, which UpdateDiamondsAndSkulls recomputes; coins are left
    /// as they are.
    /// </summary>
    public void SetActualMegaBossLevel(int actualMegaBossLevel)
    {
        _actualMegaBossLevel = actualMegaBossLevel;

        UpdateDiamondsAndSkulls();
    }

    public void SetTimesBought(int timesBought)
    {
        _timesBought = timesBought;

        UpdateDiamondsAndSkulls();
    }

    /// <summary>
    /// The offer factor applies to all three amounts, so both update methods must run.
    /// </summary>
    public override void SetSpecialOffer(IAPSpecialOffer offer)
    {
        SpecialOffer = offer;

        UpdateDiamondsAndSkulls();
        UpdateCoins();
    }

    /// <summary>
    /// Replaces all raw inputs at once. The level, purchase count and mini coin reward already set
    /// are kept.
    /// </summary>
    public void SetCleanDiamondsSkullsAndCoins(BigInteger diamonds, BigInteger skulls, int chestsToCoinsMultipler)
    {
        _diamonds = diamonds;
        _cleanSkulls = skulls;
        _chestsToCoinsMultipler = chestsToCoinsMultipler;

        UpdateDiamondsAndSkulls();
        UpdateCoins();
    }

    private void UpdateCoins()
    {
        if (SpecialOffer == null)
        {
            Coins = CalculateCleanCoins();
        }
        else
        {
            // The offer factor multiplies the clean coin amount in the same way as diamonds and
            // skulls.
            Coins = Utils.MultiplyBigIntegerByFloat(CalculateCleanCoins(), SpecialOffer.CountFactor);
        }
    }

    private void UpdateDiamondsAndSkulls()
    {
        if (SpecialOffer == null)
        {
            Diamonds = _diamonds;
        }
        else
        {
            Diamonds = Utils.MultiplyBigIntegerByFloat(_diamonds, SpecialOffer.CountFactor);
        }

        if (SpecialOffer == null)
        {
            Skulls = CalculateCleanSkulls();
        }
        else
        {
            Skulls = Utils.MultiplyBigIntegerByFloat(CalculateCleanSkulls(), SpecialOffer.CountFactor);
        }
    }

    /// <summary>
    /// Clean coins are _miniCoinsReward × ChestExchangeCoefficient, scaled by
    /// _chestsToCoinsMultipler / TreasuresDefaultMax. For example, a multiplier of 5 with a maximum
    /// of 10 scales by 0.5. The float cast keeps that ratio fractional instead of integer 0.
    /// </summary>
    private BigInteger CalculateCleanCoins()
    {
        return Utils.MultiplyBigIntegerByFloat(_miniCoinsReward * MainManager.Instance.DynamicBalanceData.ChestExchangeCoefficient,
            (float) _chestsToCoinsMultipler / MainManager.Instance.DynamicBalanceData.TreasuresDefaultMax);
    }

    /// <summary>
    /// Clean skulls are base + (level − 1) × mega boss increment + times bought × bought increment.
    /// For example, base 100, level 3 with increment 10, and 2 purchases with increment 5 give 100
    /// + 20 + 10 = 130.
    /// </summary>
    private BigInteger CalculateCleanSkulls()
    {
        return _cleanSkulls + (_actualMegaBossLevel - 1)*MainManager.Instance.DynamicBalanceData.StarterPackMegaPackMegabossSkullsIncrement + 
            _timesBought * MainManager.Instance.DynamicBalanceData.StarterPackMegaPackBoughtSkullsIncrement;
    }

    public override InAppBasePurchaseData Copy()
    {
        InAppPackPurchaseData localPurchaseDataCopy = new InAppPackPurchaseData()
        {
            Index = Index,
            Type = Type,
            Name = Name,
            USDPriceHardcoded = USDPriceHardcoded,
            Price = Price,
            Currency = Currency,
            PriceString = PriceString,
            SpecialOffer = SpecialOffer,
            _diamonds = _diamonds,
            _cleanSkulls = _cleanSkulls,
            _actualMegaBossLevel = _actualMegaBossLevel,
            _timesBought = _timesBought,
            _chestsToCoinsMultipler = _chestsToCoinsMultipler,
            _miniCoinsReward = _miniCoinsReward
        };
        // Derived values are rebuilt from the copied raw fields and the current
        // DynamicBalanceData.
        localPurchaseDataCopy.UpdateDiamondsAndSkulls();
        localPurchaseDataCopy.UpdateCoins();
        // Ingredients get a new dictionary, so edits to the copy do not reach the original.
        // Ingredients must not be null here, because the Dictionary copy constructor rejects null.
        localPurchaseDataCopy.Ingredients = new Dictionary<IngredientGroups, int>(Ingredients);
        return localPurchaseDataCopy;
    }
}

/// <summary>
/// Timed damage boost. Multiplier is the raw multiplier scaled by the offer factor, and Duration is
/// stored as given.
/// </summary>
public class InAppDamageMultiplierPurchaseData : InAppBasePurchaseData
{
    private int _multiplier;

    public InAppDamageMultiplierPurchaseData()
    {
    }

    public InAppDamageMultiplierPurchaseData(int index, string type, string name, double price, string currency, 
                                             string priceString, int multiplier, TimeSpan duration)
        : base(index, type, name, price, currency, priceString)
    {
        _multiplier = multiplier;
        Duration = duration;

        UpdateMultiplier();
    }

    public TimeSpan Duration { get; set; }
    public int Multiplier { get; private set; }

    public int MultiplierWithoutOffer
    {
        get { return _multiplier; }
    }

    public void SetCleanMultiplier(int newMultiplier)
    {
        _multiplier = newMultiplier;

        UpdateMultiplier();
    }

    public override void SetSpecialOffer(IAPSpecialOffer offer)
    {
        SpecialOffer = offer;

        UpdateMultiplier();
    }

    private void UpdateMultiplier()
    {
        if (SpecialOffer == null)
        {
            Multiplier = _multiplier;
        }
        else
        {
            // The scaled value is rounded to an int by Unity's Mathf.RoundToInt, where exact
            // halves go to the even integer. For example, 3 × 1.5 = 4.5 becomes 4.
            Multiplier = Mathf.RoundToInt(_multiplier * SpecialOffer.CountFactor);
        }
    }

    public override InAppBasePurchaseData Copy()
    {
        InAppDamageMultiplierPurchaseData localPurchaseDataCopy = new InAppDamageMultiplierPurchaseData()
        {
            Index = Index,
            Type = Type,
            Name = Name,
            USDPriceHardcoded = USDPriceHardcoded,
            Price = Price,
            Currency = Currency,
            PriceString = PriceString,
            SpecialOffer = SpecialOffer,
            _multiplier = _multiplier,
            Duration = Duration
        };
        localPurchaseDataCopy.UpdateMultiplier();
        return localPurchaseDataCopy;
    }
}

/// <summary>
/// Progress for one objective. The meaning of the three values depends on Type.
/// </summary>
public class ObjectiveData
{
    public enum Types
    {
        KillMonstersToMakeBossAppear,
        KillBoss,
        KillMonstersToMakeMegaBossAppear,
        KillMegaBoss
    }

    public ObjectiveData(Types newType, BigInteger newStartValue, BigInteger newTargetValue, BigInteger newCurrentValue)
    {
        Type = newType;
        StartValue = newStartValue;
        TargetValue = newTargetValue;
        CurrentValue = newCurrentValue;
    }

    public Types Type { get; set; }
    public BigInteger StartValue { get; set; }
    public BigInteger TargetValue { get; set; }
    public BigInteger CurrentValue { get; set; }

    /// <summary>
    /// Kill-count objectives measure CurrentValue against TargetValue. Boss objectives measure
    /// CurrentValue against StartValue. Int values cast outside the four named types give 0.
    /// </summary>
    public float GetProgressPercentage()
    {
        switch (Type)
        {
            case Types.KillMonstersToMakeBossAppear:
            case Types.KillMonstersToMakeMegaBossAppear:
            {
                return Utils.GetBigIntegerPercentage(TargetValue, CurrentValue);
            }
            case Types.KillBoss:
            case Types.KillMegaBoss:
            {
                return Utils.GetBigIntegerPercentage(StartValue, CurrentValue);
            }
                
        }

        return 0;
    }

    public bool IsCompleted()
    {
        switch (Type)
        {
            case Types.KillMonstersToMakeBossAppear:
            case Types.KillMonstersToMakeMegaBossAppear:
            {
                // Kill counts rise toward the target, so the objective is met once the count
                // reaches it.
                return CurrentValue >= TargetValue;
            }
            case Types.KillBoss:
            case Types.KillMegaBoss:
            {
                // For boss objectives the value falls, so the objective is met once CurrentValue
                // drops to TargetValue or below. An int value cast outside the named types counts
                // as completed.
                return CurrentValue <= TargetValue;
            }
                
        }

        return true;
    }
}

/// <summary>
/// Read-only equipment generation settings taken from a descriptor JSON. The sword, ring and armor
/// sections are kept as raw JSON for other code to parse.
/// </summary>
public class EquipmentGenerationData
{
    public EquipmentGenerationData(JSONObject descriptorJSON)
    {
        // GetNumber returns a double, and the int cast truncates it, so 2.9 becomes 2.
        MinFreeSlots = (int) descriptorJSON.GetNumber("minFreeSlots");
        MaxFreeSlots = (int) descriptorJSON.GetNumber("maxFreeSlots");
        EquipmentGenerationsToAddFreeSlot = (int) descriptorJSON.GetNumber("generationsToAddFreeSlot");
        MaxAdditionalSlotsToBuy = (int) descriptorJSON.GetNumber("maxAdditionalSlotsToBuy");
        AdditionalSlotPriceMultiplier = (int) descriptorJSON.GetNumber("additionalSlotPriceMultiplier");
        PrefixChance = (int) descriptorJSON.GetNumber("prefixChance");
        SuffixChance = (int) descriptorJSON.GetNumber("suffixChance");
        // These keys begin with digits and must match the descriptor exactly.
        OnePerkedItemsMin = (int) descriptorJSON.GetNumber("1perkedItemsMin");
        OnePerkedItemsMax = (int) descriptorJSON.GetNumber("1perkedItemsMax");
        TwoPerkedItemsMin = (int) descriptorJSON.GetNumber("2perkedItemsMin");
        TwoPerkedItemsMax = (int) descriptorJSON.GetNumber("2perkedItemsMax");
        ThreePerkedItemsMin = (int) descriptorJSON.GetNumber("3perkedItemsMin");
        ThreePerkedItemsMax = (int) descriptorJSON.GetNumber("3perkedItemsMax");
        SwordsJSON = descriptorJSON.GetObject("swords");
        RingsJSONArray = descriptorJSON.GetArray("rings");
        ArmorJSON = descriptorJSON.GetObject("armor");
    }

    public int MinFreeSlots { get; private set; }
    public int MaxFreeSlots { get; private set; }
    public int EquipmentGenerationsToAddFreeSlot { get; private set; }
    public int MaxAdditionalSlotsToBuy { get; private set; }
    public int AdditionalSlotPriceMultiplier { get; private set; }
    public int PrefixChance { get; private set; }
    public int SuffixChance { get; private set; }
    public int OnePerkedItemsMin { get; private set; }
    public int OnePerkedItemsMax { get; private set; }
    public int TwoPerkedItemsMin { get; private set; }
    public int TwoPerkedItemsMax { get; private set; }
    public int ThreePerkedItemsMin { get; private set; }
    public int ThreePerkedItemsMax { get; private set; }
    public JSONObject SwordsJSON { get; private set; }
    public JSONArray RingsJSONArray { get; private set; }
    public JSONObject ArmorJSON { get; private set; }
}

/// <summary>
/// Pairs an equipment item with the time it was acquired. Serialized under the keys "od" and "d".
/// </summary>
public class OwnedEquipmentData : IDuplicatable<OwnedEquipmentData>
{
    public OwnedEquipmentData(DateTime newOwnedDate, EquipmentData newData)
    {
        OwnedDate = newOwnedDate;
        Data = newData;
    }

    public OwnedEquipmentData(JSONObject serializedJSON)
    {
        // The date is stored as an OLE Automation date, a double counting days, and FromOADate
        // converts it back.
        OwnedDate = DateTime.FromOADate(serializedJSON.GetNumber("od"));
        Data = new EquipmentData(serializedJSON.GetObject("d"));
    }

    public DateTime OwnedDate { get; private set; }
    public EquipmentData Data { get; private set; }
    
    public JSONObject GetSerializedJSON()
    {
        return new JSONObject()
        {
            {"od", OwnedDate.ToOADate()},
            {"d", Data.GetSerializedJSON()}
        };
    }

    public OwnedEquipmentData Copy()
    {
        // Deep enough that the copy gets its own EquipmentData, built by EquipmentData.Copy.
        return new OwnedEquipmentData(OwnedDate, Data.Copy());
    }
}

/// <summary>
/// One equipment item: identity, display name, price and the stat bonuses it gives. It serializes
/// with short keys that the JSON constructor reads back.
/// </summary>
public class EquipmentData : IDuplicatable<EquipmentData>
{
    public EquipmentData(string newID, string newSpriteType, EquipmentTypes newType, AbstractNameData newNameData, 
        CurrencyTypes newPriceType, BigInteger newPrice, Dictionary<EquipmentAffectedPropertyTypes, BigInteger> newAffectedPropertiesDictionary)
    {
        ID = newID;
        SpriteType = newSpriteType;
        Type = newType;
        NameData = newNameData;
        PriceType = newPriceType;
        Price = newPrice;
        AffectedPropertiesDictionary = newAffectedPropertiesDictionary;
    }

    public EquipmentData(JSONObject serializedJSON)
    {
        ID = serializedJSON.GetString("i");
        SpriteType = serializedJSON.GetString("st");
        Type = (EquipmentTypes) (int) serializedJSON.GetNumber("t");
        // When the "n" key is present, the name data is rebuilt from ID and SpriteType rather than
        // read from "nd". GetSerializedJSON writes only "nd", so data saved by this class takes
        // the else branch.
        if (serializedJSON.ContainsKey("n"))
        {
            switch (Type)
            {
                case EquipmentTypes.Swords:
                    // The flag passed is true only for the item whose ID is exactly "SW_1".
                    NameData = new SwordsComplexNameData(ID == "SW_1");
                    break;
                case EquipmentTypes.Rings:
                    int ringIndex;
                    // If SpriteType is not an integer, TryParse leaves ringIndex at 0.
                    int.TryParse(SpriteType, out ringIndex);
                    NameData = new IndexedEntryNameData(LocalizationManager.IndexedEntries.RingXXX, ringIndex);
                    break;
                // For types other than Swords and Rings, NameData is not assigned and stays null.
                default:
                    break;
            }
        }
        else
        {
            switch (Type)
            {
                case EquipmentTypes.Swords:
                    NameData = new SwordsComplexNameData(serializedJSON.GetObject("nd"));
                    break;
                case EquipmentTypes.Rings:
                    NameData = new IndexedEntryNameData(serializedJSON.GetObject("nd"));
                    break;
                default:
                    break;
            }
        }
        PriceType = (CurrencyTypes) (int) serializedJSON.GetNumber("pt");
        // Price is read from a decimal string, matching how GetSerializedJSON writes it.
        Price = new BigInteger(serializedJSON.GetString("p"));
        AffectedPropertiesDictionary = new Dictionary<EquipmentAffectedPropertyTypes, BigInteger>();
        JSONObject affectedPropertiesJSON = serializedJSON.GetObject("ap");
        foreach (KeyValuePair<string, JSONValue> affectedPropertiesDictionaryEntry in affectedPropertiesJSON)
        {
            // Keys are enum values written as int strings, and int.Parse throws on any non-numeric
            // key. Values are BigInteger decimal strings.
            AffectedPropertiesDictionary.Add((EquipmentAffectedPropertyTypes)int.Parse(affectedPropertiesDictionaryEntry.Key), 
                new BigInteger(affectedPropertiesDictionaryEntry.Value.Str));
        }
    }

    public string ID { get; private set; }
    public string SpriteType { get; private set; }
    public AbstractNameData NameData { get; private set; }
    public EquipmentTypes Type { get; private set; }
    public CurrencyTypes PriceType { get; private set; }
    public BigInteger Price { get; private set; }
    public Dictionary<EquipmentAffectedPropertyTypes, BigInteger> AffectedPropertiesDictionary { get; private set; }

    public JSONObject GetSerializedJSON()
    {
        JSONObject localJSONObject = new JSONObject();
        localJSONObject.Add("i", ID);
        localJSONObject.Add("st", SpriteType);
        localJSONObject.Add("t", (int) Type);
        // NameData writes its own JSON under "nd", which is the key the reading constructor uses
        // when "n" is absent.
        localJSONObject.Add("nd", NameData.GetJSON());
        localJSONObject.Add("pt", (int) PriceType);
        localJSONObject.Add("p", Price.ToString());
        localJSONObject.Add("ap", new JSONObject());
        foreach (KeyValuePair<EquipmentAffectedPropertyTypes, BigInteger> affectedPropertyEntry in AffectedPropertiesDictionary)
        {
            // Mirrors the reader: each enum key becomes its int as a string, and each value
            // becomes its decimal string.
            localJSONObject["ap"].Obj.Add(((int)affectedPropertyEntry.Key).ToString(), affectedPropertyEntry.Value.ToString());
        }
        return localJSONObject;
    }

    public EquipmentData Copy()
    {
        // The copy gets its own NameData copy and property dictionary. The BigInteger Price is
        // passed as is.
        return new EquipmentData(ID, SpriteType, Type, NameData.Copy(), PriceType, Price, 
            new Dictionary<EquipmentAffectedPropertyTypes, BigInteger>(AffectedPropertiesDictionary));
    }

    public override string ToString()
    {
        return string.Format("[EquipmentData: ID={0}, SpriteType={1}, NameData={2}, Type={3}, PriceType={4}, Price={5}, AffectedPropertiesDictionary={6}]", ID, SpriteType, NameData, Type, PriceType, Price, Utils.PrintDictionary(AffectedPropertiesDictionary));
    }
}

/// <summary>
/// Armor definition. Its appearance fields and its gameplay fields can be overwritten separately
/// from another instance.
/// </summary>
public class ArmorData
{
    public ArmorData(string newID, string newSpriteType, AbstractNameData newNameData, 
                     Dictionary<EquipmentAffectedPropertyTypes, BigInteger> newAffectedPropertiesDictionary,
                     int rewardMultiplier, int unlockWorld)
    {
        ID = newID;
        SpriteType = newSpriteType;
        NameData = newNameData;
        AffectedPropertiesDictionary = newAffectedPropertiesDictionary;
        RewardMultiplier = rewardMultiplier;
        UnlockWorld = unlockWorld;
    }

    public string ID { get; private set; }
    public string SpriteType { get; private set; }
    public AbstractNameData NameData { get; private set; }
    public Dictionary<EquipmentAffectedPropertyTypes, BigInteger> AffectedPropertiesDictionary { get; private set; }
    public int RewardMultiplier { get; private set; }
    public int UnlockWorld { get; private set; }

    /// <summary>
    /// Takes only the identity, visual and unlock fields from the other instance, leaving the stats
    /// and reward multiplier untouched.
    /// </summary>
    public void MergeAppearanceAndUtilityData(ArmorData other)
    {
        ID = other.ID;
        SpriteType = other.SpriteType;
        NameData = other.NameData;
        UnlockWorld = other.UnlockWorld;
    }

    public void MergeMechanics(ArmorData other)
    {
        // The dictionary reference is assigned, not copied, so both instances share the same
        // dictionary afterwards.
        AffectedPropertiesDictionary = other.AffectedPropertiesDictionary;
        RewardMultiplier = other.RewardMultiplier;
    }

    public override string ToString()
    {
        return string.Format("[ArmorData: ID={0}, SpriteType={1}, NameData={2}, AffectedPropertiesDictionary={3}, RewardMultiplier={4}, UnlockWorld={5}]", ID, SpriteType, NameData, Utils.PrintDictionary(AffectedPropertiesDictionary), RewardMultiplier, UnlockWorld);
    }
}
