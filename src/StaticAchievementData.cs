/*
 * Holds the fixed definition of one achievement: its type, chosen from the descriptor key, and
 * per-tier lists of target values and rewards read from JSON. DynamicAchievementData copies both
 * lists and indexes them by the same tier number, so they are meant to line up entry for entry.
 */
using UnityEngine;
using System.Collections.Generic;

using Boomlagoon.JSON;
using ScottGarland;

public class StaticAchievementData
{
	public Constants.Gameplay.AchievementTypes Type { get; private set; }
	public List<BigInteger> TargetValuesList;
	public List<BigInteger> RewardsList;
	
	public StaticAchievementData(string descriptorKey, JSONObject descriptorJSON)
	{
		// Keys are matched exactly and case-sensitively. An unknown key matches no case and leaves
		// Type at the enum's default value.
		switch(descriptorKey)
		{
		case "tapXTimes":
			Type = Constants.Gameplay.AchievementTypes.TapXTimes;
			break;
		case "killXMonsters":
			Type = Constants.Gameplay.AchievementTypes.KillXMonsters;
			break;
		case "collectXCoins":
			Type = Constants.Gameplay.AchievementTypes.CollectXCoins;
			break;
		case "killXBosses":
			Type = Constants.Gameplay.AchievementTypes.KillXBosses;
			break;
		case "collectXIngredients":
			Type = Constants.Gameplay.AchievementTypes.CollectXIngredients;
			break;
		case "knightLevelX":
			Type = Constants.Gameplay.AchievementTypes.UpgradePlayerLevelXTimes;
			break;
		case "tapHorseXTimes":
			Type = Constants.Gameplay.AchievementTypes.TapHorseXTimes;
			break;
		case "bounceOffHorseXTimes":
			Type = Constants.Gameplay.AchievementTypes.BounceEnemyOffHorseXTimes;
			break;
		case "XGoldenDragons":
			Type = Constants.Gameplay.AchievementTypes.LaunchXGoldenDragons;
			break;
		case "saveXFairies":
			Type = Constants.Gameplay.AchievementTypes.SaveXFairies;
			break;
		case "collectXtreasure":
			Type = Constants.Gameplay.AchievementTypes.CollectXTreasures;
			break;
		case "cookXPotions":
			Type = Constants.Gameplay.AchievementTypes.CreateXPotions;
			break;
		case "buyXSwords":
			Type = Constants.Gameplay.AchievementTypes.BuyXSwords;
			break;
		case "killXFatMonsters":
			Type = Constants.Gameplay.AchievementTypes.KillXStrongMonsters;
			break;
		case "completeXKingdoms":
			Type = Constants.Gameplay.AchievementTypes.CompleteXKingdoms;
			break;
		case "walkXKMs":
			Type = Constants.Gameplay.AchievementTypes.WalkXKMs;
			break;
		}
		
		TargetValuesList = new List<BigInteger>();
		JSONArray tempTargetValueJSONArray = descriptorJSON.GetArray("targetValues");
		for(int i = 0; i < tempTargetValueJSONArray.Length; i++)
		{
			// Targets are stored as JSON strings and parsed as BigInteger, so they can be larger
			// than a JSON number holds.
			TargetValuesList.Add(new BigInteger(tempTargetValueJSONArray[i].Str));
		}
		
		RewardsList = new List<BigInteger>();
		JSONArray tempRewardJSONArray = descriptorJSON.GetArray("awards");
		for(int i = 0; i < tempRewardJSONArray.Length; i++)
		{
			// Rewards are JSON numbers truncated through int, so each must fit in int range.
			RewardsList.Add((BigInteger)(int)tempRewardJSONArray[i].Number);
		}
	}
}
