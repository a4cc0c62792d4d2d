/*
 * Describes one mission: a kill target filtered by weapon, a numeric goal, the player's progress
 * toward it, and diamond, skull and ingredient rewards. It is built either from reward and
 * objective JSON, starting with no progress and no reward taken, or field by field when the state
 * is already known. Callers update CurrentValue and RewardTaken directly. IsCompleted compares
 * progress to the goal, and GetTargetString turns the target and weapon into a localized sentence.
 */
using System;

using Boomlagoon.JSON;
using ScottGarland;

public class MissionData
{	
	/// <summary>
	/// NoType marks a mission that IsValid rejects and that GetTargetString renders as an empty
	/// string.
	/// </summary>
	public enum TargetTypes { NoType, Monsters, Bosses }
	public TargetTypes TargetType { get; private set; }

	public enum TargetWeaponTypes { AnyWeapon, Spear, Lightning, Cannon, Poison, Bow, Fire, Snowball, Freeze }
	public TargetWeaponTypes TargetWeaponType { get; private set; }

	public BigInteger TargetValue { get; private set; }
	public BigInteger CurrentValue { get; set; }
	public BigInteger RewardDiamonds { get; private set; }
	public BigInteger RewardSkulls { get; private set; }
	public bool RewardIngredients { get; private set; }
	public bool RewardTaken { get; set; }

	/** Methods **/
	public MissionData(JSONObject rewardJSON, JSONObject objectiveJSON)
	{
		// Enum.Parse is case-sensitive and throws if the JSON string names no member.
		TargetType = (TargetTypes)Enum.Parse(typeof(TargetTypes), objectiveJSON.GetString("targetType"));
		TargetWeaponType = (TargetWeaponTypes)Enum.Parse(typeof(TargetWeaponTypes), objectiveJSON.GetString("targetWeaponType"));
		// Target and rewards are read from strings, so they can exceed the range of a JSON number.
		TargetValue = new BigInteger(objectiveJSON.GetString("targetValue"));

		CurrentValue = (BigInteger)0;
		RewardDiamonds = new BigInteger(rewardJSON.GetString("rewardDiamonds"));
		RewardSkulls = new BigInteger(rewardJSON.GetString("rewardSkulls"));
		// The JSON key is rewardBlackIngredients, stored under the shorter property name.
		RewardIngredients = rewardJSON.GetBoolean("rewardBlackIngredients");
		RewardTaken = false;

	}

	/// <summary>
	/// Takes every field as given, including progress and the reward flag, with no checks.
	/// </summary>
	public MissionData(TargetTypes newTargetType, TargetWeaponTypes newTargetWeaponType, BigInteger newTargetValue,
	                    BigInteger newCurrentValue, BigInteger newRewardDiamonds, BigInteger newRewardSkulls, bool newRewardIngredients,
	                    bool newRewardTaken)
	{	
		TargetType = newTargetType;
		TargetWeaponType = newTargetWeaponType;
		TargetValue = newTargetValue;

		CurrentValue = newCurrentValue;
		RewardDiamonds = newRewardDiamonds;
		RewardSkulls = newRewardSkulls;
		RewardIngredients = newRewardIngredients;
		RewardTaken = newRewardTaken;
	}

	public bool IsCompleted()
	{
		// Reaching the goal exactly counts; for example, 10 kills against a target of 10 is
		// complete.
		return CurrentValue >= TargetValue;
	}

	public bool IsValid()
	{
		return TargetType != TargetTypes.NoType;
	}

	public string GetTargetString()
	{
		// Monsters accept AnyWeapon, Spear, Lightning, Cannon, Poison, Bow and Fire. Bosses accept
		// only Cannon, Poison, Fire, Snowball and Freeze. Any other pair throws.
		switch(TargetType)
		{
		case TargetTypes.Monsters:
			switch(TargetWeaponType)
			{
			case TargetWeaponTypes.AnyWeapon:
				return MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.MissionKillMonstersAnyWeapon, MainManager.Instance.WrapBigInteger(TargetValue));
			case TargetWeaponTypes.Spear:
				return MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.MissionKillMonstersSpear, MainManager.Instance.WrapBigInteger(TargetValue));
			case TargetWeaponTypes.Lightning:
				return MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.MissionKillMonstersLightning, MainManager.Instance.WrapBigInteger(TargetValue));
			case TargetWeaponTypes.Cannon:
				return MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.MissionKillMonstersCannon, MainManager.Instance.WrapBigInteger(TargetValue));
			case TargetWeaponTypes.Poison:
				return MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.MissionKillMonstersPoison, MainManager.Instance.WrapBigInteger(TargetValue));
			case TargetWeaponTypes.Bow:
				return MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.MissionKillMonstersBow, MainManager.Instance.WrapBigInteger(TargetValue));
			case TargetWeaponTypes.Fire:
				return MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.MissionKillMonstersFire, MainManager.Instance.WrapBigInteger(TargetValue));
			default:
				throw new Exception("WRONG SWITCH FOR " + TargetWeaponType);
			}
		case TargetTypes.Bosses:
			switch(TargetWeaponType)
			{
			case TargetWeaponTypes.Cannon:
				return MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.MissionKillBossCannon, MainManager.Instance.WrapBigInteger(TargetValue));
			case TargetWeaponTypes.Poison:
				return MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.MissionKillBossPoison, MainManager.Instance.WrapBigInteger(TargetValue));
			case TargetWeaponTypes.Fire:
				return MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.MissionKillBossFire, MainManager.Instance.WrapBigInteger(TargetValue));
			case TargetWeaponTypes.Snowball:
				return MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.MissionKillBossSnowball, MainManager.Instance.WrapBigInteger(TargetValue));
			case TargetWeaponTypes.Freeze:
				return MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.MissionKillBossFreeze, MainManager.Instance.WrapBigInteger(TargetValue));
			default:
				throw new Exception("WRONG SWITCH FOR " + TargetWeaponType);
			}
		}
		// Only NoType reaches here.
		return string.Empty;
	}
}
