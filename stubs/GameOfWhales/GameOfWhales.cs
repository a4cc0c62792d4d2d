// GameOfWhales SDK (GameOfWhales, SpecialOffer): plain stand-in; calls are ignored and no special offer ever appears.
using System;
using System.Collections.Generic;

public class SpecialOffer
{
	public string id;
	public string product;
	public float countFactor;
	public float priceFactor;
	public DateTime finishedAt;
	public string payload;
	public bool redeemable;
	public Dictionary<string, object> customValues;
}

public class GameOfWhales
{
	public static GameOfWhales Instance { get; private set; }

	/// <summary>
	/// Neither event is ever raised here, so no offer appears.
	/// </summary>
	public event Action<SpecialOffer> OnSpecialOfferAppeared;
	public event Action<SpecialOffer> OnSpecialOfferedDisappeared;

	public static void Init(string store)
	{
		Instance = new GameOfWhales();
	}

	public void SetPushNotificationsEnable(bool enable)
	{
	}

	public void UpdateToken(string token, string provider)
	{
	}

	public void Acquire(string currency, long amount, string source, long number, string place)
	{
	}

	public void Consume(string currency, long number, string sink, long amount, string place)
	{
	}

	public void InAppPurchased(string sku, double price, string currency, string transactionID, string receipt)
	{
	}

	public void Profile(Dictionary<string, object> parameters)
	{
	}
}
