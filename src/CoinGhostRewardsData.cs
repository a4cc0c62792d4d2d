/*
 * Holds what a coin ghost gives: the base class records the reward kind and the world position it
 * came from. Each subclass fixes that kind in its base constructor call, so callers can switch on
 * Type and then cast to the matching subclass for currency or potion details.
 */
using UnityEngine;

using ScottGarland;

public class CoinGhostReward
{
	public Constants.OtherObjects.CoinGhostRewardTypes Type { get; private set; }
	public Vector3 SourcePosition { get; private set; }

	public CoinGhostReward(Constants.OtherObjects.CoinGhostRewardTypes type, Vector3 sourcePosition)
	{
		Type = type;
		SourcePosition = sourcePosition;
	}
}

public class CoinGhostRewardCurrency : CoinGhostReward
{
	public Constants.Gameplay.CurrencyTypes CurrencyType { get; private set; }
	public BigInteger CurrencyAmount { get; private set; }
	/// <summary>
	/// Stored as given; nothing in these classes reads it.
	/// </summary>
	public bool UseVideo { get; private set; }
	
	public CoinGhostRewardCurrency(Constants.Gameplay.CurrencyTypes currencyType, BigInteger currencyAmount, bool useVideo, Vector3 sourcePosition)
		: base(Constants.OtherObjects.CoinGhostRewardTypes.Currency, sourcePosition)
	{
		CurrencyType = currencyType;
		CurrencyAmount = currencyAmount;
		UseVideo = useVideo;
	}
}

public class CoinGhostRewardPotion : CoinGhostReward
{
	public Constants.Gameplay.PotionTypes PotionType { get; private set; }
	
	public CoinGhostRewardPotion(Constants.Gameplay.PotionTypes potionType, Vector3 sourcePosition)
		: base(Constants.OtherObjects.CoinGhostRewardTypes.MiniPotion, sourcePosition)
	{
		PotionType = potionType;
	}
}
