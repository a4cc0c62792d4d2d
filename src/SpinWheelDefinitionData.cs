/*
 * Describes spin wheel rewards read from JSON descriptors: a multiplier with its factor and
 * duration, and a currency type with an amount. Both classes record their slot index, a fixed
 * reward type, an id and a sprite name built from that id.
 */
using System;
using UnityEngine;

using Boomlagoon.JSON;
using ScottGarland;

public class RouletteRewardMultiplierData : IRouletteRewardData
{
	public int Index { get; private set; }
	public Constants.Gameplay.RouletteRewardTypes Type { get; private set; }
	public int ID { get; private set; }
	public string SpriteID { get; private set; }
	public int Multiplier { get; private set; }
	public float Duration { get; private set; }
	
	public RouletteRewardMultiplierData(int index, JSONObject jsonDescriptor)
	{
		Index = index;

		Type = Constants.Gameplay.RouletteRewardTypes.Multiplier;
		ID = (int)jsonDescriptor.GetNumber("id");
		// The id is padded to at least two digits, so id 3 gives "spinWheelMult03" and id 12 gives
		// "spinWheelMult12".
		SpriteID = "spinWheelMult" + ID.ToString("00");
		Multiplier = (int)jsonDescriptor.GetNumber("multiplier");
		Duration = (float)jsonDescriptor.GetNumber("duration");
	}
	
	public override string ToString()
	{
		return string.Format("Type:{0}, Ind:{1}, Mul:{2},Dur:{3}", Type, Index, Multiplier, Duration);
	}
}

public class RouletteRewardCurrencyData : IRouletteRewardData
{
	public int Index { get; private set; }
	public Constants.Gameplay.RouletteRewardTypes Type { get; private set; }
	public int ID { get; private set; }
	public string SpriteID { get; private set; }
	public Constants.Gameplay.CurrencyTypes CurrencyType { get; private set; }
	public BigInteger CurrencyAmount { get; private set; }
	
	public RouletteRewardCurrencyData(int index, JSONObject jsonDescriptor)
	{
		Index = index;

		Type = Constants.Gameplay.RouletteRewardTypes.Currency;
		ID = (int)jsonDescriptor.GetNumber("id");
		// Uses the same sprite prefix as the multiplier reward.
		SpriteID = "spinWheelMult" + ID.ToString("00");
		
		// Enum.Parse is case-sensitive and throws if curType names no CurrencyTypes member.
		CurrencyType = (Constants.Gameplay.CurrencyTypes)Enum.Parse(typeof(Constants.Gameplay.CurrencyTypes), jsonDescriptor.GetString("curType"));
		// The amount is read from a string, so it can exceed a JSON number's range.
		CurrencyAmount = new BigInteger(jsonDescriptor.GetString("curAmount"));
	}
	
	public override string ToString()
	{
		// The amount is formatted through WrapBigInteger, so this needs MainManager.Instance to be
		// set.
		return string.Format("Type:{0}, Ind:{1}, CurType:{2}, CurAmt:{3}", Type, Index, CurrencyType, MainManager.Instance.WrapBigInteger(CurrencyAmount));
	}

}
