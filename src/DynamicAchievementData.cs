/*
 * Tracks a player's progress through one achievement's tiered targets, pairing per-player state
 * with target and reward lists copied from a StaticAchievementData. Both constructors derive
 * AllLevelsCompleted, TargetLevel and LevelCompleted from CurrentLevel and CurrentValue by the
 * same rules, so the serialized form stores only value, level, reward flag and date.
 * IncrementValue and SetValue raise LevelCompleted when the target is reached.
 * TakeRewardAndGoToNextLevel advances a tier and re-checks it, and Copy rebuilds from the global
 * static data rather than from this instance's lists.
 */
using System;
using System.Collections.Generic;

using Boomlagoon.JSON;
using ScottGarland;

public class DynamicAchievementData : IDuplicatable<DynamicAchievementData>
{
	public Constants.Gameplay.AchievementTypes Type { get; private set; }
	public BigInteger CurrentValue { get; private set; }
	/// <summary>
	/// Reads the list at TargetLevel, which the constructors and TakeRewardAndGoToNextLevel keep
	/// below targetValuesList.Count as long as CurrentLevel starts below it.
	/// </summary>
	public BigInteger TargetValue { get { return targetValuesList[TargetLevel]; } }
	public int CurrentLevel { get; private set; }
	public int TargetLevel { get; private set; }
	/// <summary>
	/// Needs rewardsList to have an entry at every index TargetLevel can take, so at least as many
	/// entries as targetValuesList.
	/// </summary>
	public BigInteger TargetReward { get { return rewardsList[TargetLevel]; } }
	public bool LevelCompleted { get; private set; }
	public bool RewardTaken { get; private set; }
	public bool AllLevelsCompleted { get; private set; }
	public DateTime LastUpdatedDate { get; private set; }

	private List<BigInteger> targetValuesList;
	private List<BigInteger> rewardsList;

	/// <summary>
	/// Takes already-known state, as Copy does; the derived fields follow the same rules as in the
	/// JSON constructor.
	/// </summary>
	public DynamicAchievementData(StaticAchievementData data, BigInteger currentValue, int currentLevel, bool rewardTaken, DateTime lastUpdateDate)
	{
		//First, get the Type and Lists from the static data, which will never change.
		Type = data.Type;
		// Copies, so later changes here never reach the shared static lists.
		targetValuesList = new List<BigInteger>(data.TargetValuesList);
		rewardsList = new List<BigInteger>(data.RewardsList);
		
		CurrentValue = currentValue;

		//CurrentLevel tracks what level you completed. If you are at level 0 and has 0 coins, you are just starting.
		CurrentLevel = currentLevel;

		//Check if all levels are completed, TargetLevel and TargetValues depend on this.
		AllLevelsCompleted = CurrentLevel + 1 >= targetValuesList.Count;

		//If all levels are completed, the Target is the last level and the values are the last values.
		TargetLevel = AllLevelsCompleted ? CurrentLevel : CurrentLevel + 1;

		//Check if you have gained enough value for an upgrade.
		LevelCompleted = CurrentValue >= targetValuesList[TargetLevel];

		//If you are at level X and still have a pending upgrade, this is false. If there is no upgrade pending because you
		//have completed all levels or you have taken the reward, this is true.
		RewardTaken = rewardTaken;
		
		LastUpdatedDate = lastUpdateDate;
	}

	//Rebuilds the Dynamic object, from serialized data.
	public DynamicAchievementData(StaticAchievementData data, JSONObject serializedJSON)
	{
		Type = data.Type;
		targetValuesList = new List<BigInteger>(data.TargetValuesList);
		rewardsList = new List<BigInteger>(data.RewardsList);

		// cv is stored as a decimal string, so values beyond double precision survive a round
		// trip.
		CurrentValue = new BigInteger(serializedJSON.GetString("cv"));
		CurrentLevel = (int)serializedJSON.GetNumber("cl");
		// Example with targets [0,10,100]: level 0 targets index 1, level 1 targets index 2, and
		// level 2 is the last, so AllLevelsCompleted is true and TargetLevel stays 2. Index 0 is a
		// target only when the list has one entry.
		AllLevelsCompleted = CurrentLevel + 1 >= targetValuesList.Count;
		TargetLevel = AllLevelsCompleted ? CurrentLevel : CurrentLevel + 1;
		// Recomputed rather than stored, so a loaded value already past the target shows as
		// completed.
		LevelCompleted = CurrentValue >= targetValuesList[TargetLevel];
		RewardTaken = serializedJSON.GetBoolean("rt");
		// lud is an OLE Automation date number, matching ToOADate in GetSerializedJSON.
		LastUpdatedDate = DateTime.FromOADate(serializedJSON.GetNumber("lud"));
	}
	
	/** Methods **/
	public JSONObject GetSerializedJSON()
	{
		// Keys must match those read by the JSON constructor; the derived flags are left out
		// because they are recomputed on load.
		JSONObject toReturn = new JSONObject
		{
			{"cv", CurrentValue.ToString()},
			{"cl", CurrentLevel},
			{"rt", RewardTaken},
			{"lud", LastUpdatedDate.ToOADate()}
		};
		
		return toReturn;
	}

	/// <summary>
	/// The flag only moves from false to true. Once LevelCompleted is set, further increments leave
	/// it and LastUpdatedDate unchanged until the next tier is taken.
	/// </summary>
	public void IncrementValue(BigInteger increment)
	{
		CurrentValue += increment;

		if(!LevelCompleted && CurrentValue >= targetValuesList[TargetLevel])
		{
			LevelCompleted = true;
			RewardTaken = false;
			LastUpdatedDate = DateTime.UtcNow;
		}
	}

	/// <summary>
	/// As in IncrementValue, lowering the value never clears a LevelCompleted that is already set.
	/// </summary>
	public void SetValue(BigInteger valueToSet)
	{
		CurrentValue = valueToSet;

		if(!LevelCompleted && CurrentValue >= targetValuesList[TargetLevel])
		{
			LevelCompleted = true;
			RewardTaken = false;
			LastUpdatedDate = DateTime.UtcNow;
		}
	}

	/// <summary>
	/// Example with targets [0,10,100] and CurrentValue 150 at level 0: level becomes 1 and the
	/// target becomes index 2. The zero increment finds 150 &gt;= 100, so LevelCompleted is true
	/// again with RewardTaken false.
	/// </summary>
	public void TakeRewardAndGoToNextLevel()
	{
		RewardTaken = true;
		CurrentLevel = TargetLevel;
		AllLevelsCompleted = CurrentLevel + 1 >= targetValuesList.Count;
		TargetLevel = AllLevelsCompleted ? CurrentLevel : CurrentLevel + 1;

		//Check if next level is actually completed.
		if(!AllLevelsCompleted)
		{
			// At the last tier this block is skipped, so RewardTaken stays true and LevelCompleted
			// keeps its old value.
			LevelCompleted = false;
			RewardTaken = false;
			// Adding zero reruns the completion check against the new target without changing the
			// value.
			IncrementValue((BigInteger)0);
		}
	}
	
	public string GetTargetString()
	{
		// Each type maps to its own localization entry, with the target of the current TargetLevel
		// formatted by WrapBigInteger.
		switch(Type)
		{
		case Constants.Gameplay.AchievementTypes.TapXTimes:
			return MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.AchTapXTimes, MainManager.Instance.WrapBigInteger(TargetValue));			
		case Constants.Gameplay.AchievementTypes.KillXMonsters:
			return MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.AchKillXMonsters, MainManager.Instance.WrapBigInteger(TargetValue));
		case Constants.Gameplay.AchievementTypes.CollectXCoins:
			return MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.AchCollectXGold, MainManager.Instance.WrapBigInteger(TargetValue));
		case Constants.Gameplay.AchievementTypes.KillXBosses:
			return MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.AchKillXBosses, MainManager.Instance.WrapBigInteger(TargetValue));
		case Constants.Gameplay.AchievementTypes.CollectXIngredients:
			return MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.AchCollectXIngredients, MainManager.Instance.WrapBigInteger(TargetValue));
		case Constants.Gameplay.AchievementTypes.UpgradePlayerLevelXTimes:
			return MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.AchUpgLevelXTimes, MainManager.Instance.WrapBigInteger(TargetValue));
		case Constants.Gameplay.AchievementTypes.TapHorseXTimes:
			return MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.AchTapHorseXTimes, MainManager.Instance.WrapBigInteger(TargetValue));
		case Constants.Gameplay.AchievementTypes.BounceEnemyOffHorseXTimes:
			return MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.AchBounceOffTheHorseXTimes, MainManager.Instance.WrapBigInteger(TargetValue));
		case Constants.Gameplay.AchievementTypes.LaunchXGoldenDragons:
			return MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.AchSummonGoldenDragonXTimes, MainManager.Instance.WrapBigInteger(TargetValue));
		case Constants.Gameplay.AchievementTypes.SaveXFairies:
			// This type returns a fixed string instead of a localization lookup.
			return "DEPRECATED";
		case Constants.Gameplay.AchievementTypes.CollectXTreasures:
			return MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.AchCollectXChests, MainManager.Instance.WrapBigInteger(TargetValue));
		case Constants.Gameplay.AchievementTypes.CreateXPotions:
			return MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.AchCookXPotions, MainManager.Instance.WrapBigInteger(TargetValue));
		case Constants.Gameplay.AchievementTypes.BuyXSwords:
			return MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.AchBuyXSwords, MainManager.Instance.WrapBigInteger(TargetValue));
		case Constants.Gameplay.AchievementTypes.KillXStrongMonsters:
			return MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.AchKillXStrongMonsters, MainManager.Instance.WrapBigInteger(TargetValue));
		case Constants.Gameplay.AchievementTypes.CompleteXKingdoms:
			return MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.AchCompleteXKingdoms, MainManager.Instance.WrapBigInteger(TargetValue));
		case Constants.Gameplay.AchievementTypes.WalkXKMs:
			return MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.AchWalkXKMs, MainManager.Instance.WrapBigInteger(TargetValue));
		default:
			// Any type without a case throws here.
			throw new Exception("NO SWITCH CASE FOR " + Type);
		}

	}
	
	public DynamicAchievementData Copy()
	{
		// Throws if the global dictionary has no entry for Type. The copy takes its lists from
		// that entry and recomputes its flags.
		return new DynamicAchievementData(MainManager.Instance.DynamicBalanceData.StaticAchievementsDataDictionary[Type], CurrentValue, CurrentLevel, RewardTaken, LastUpdatedDate);
	}
}
