using System;
using Boomlagoon.JSON;
using ScottGarland;

// Diamonds a Facebook friend yields over time: REWARD_AMOUNT for every full REWARD_INTERVAL_HOURS
// since LastRewardDate (UTC), gathered in AccumulatedReward until taken.
public class FBFriendRewardData : IDuplicatable<FBFriendRewardData>
{
	private const double REWARD_INTERVAL_HOURS = 4;
	private const int REWARD_AMOUNT = 1;

	public event Action<FBFriendRewardData> OnRewardUpdated = delegate { };

	public string ID { get; private set; }
	public BigInteger AccumulatedReward { get; private set; }
	public DateTime LastRewardDate { get; private set; }

	public FBFriendRewardData(string id, BigInteger accumulatedReward, DateTime lastRewardDate)
	{
		ID = id;
		AccumulatedReward = accumulatedReward;
		LastRewardDate = lastRewardDate;
	}

	// Keys "r" and "d" must match GetSerializedJSON; the date is an OLE Automation double.
	public FBFriendRewardData(string id, JSONObject serializedJSON)
	{
		ID = id;
		AccumulatedReward = new BigInteger(serializedJSON.GetString("r"));
		LastRewardDate = DateTime.FromOADate(serializedJSON.GetNumber("d"));
	}

	public JSONObject GetSerializedJSON()
	{
		return new JSONObject
		{
			{ "r", AccumulatedReward.ToString() },
			{ "d", LastRewardDate.ToOADate() }
		};
	}

	// Share of the current interval already passed, 0 to 1.
	public float GetCurrentRewardPercentage()
	{
		return (float)Math.Min(1.0, DateTime.UtcNow.Subtract(LastRewardDate).TotalHours / REWARD_INTERVAL_HOURS);
	}

	// Credits every full interval passed; raised on each call so the progress shown follows time.
	public void UpdateReward()
	{
		int intervals = (int)Math.Floor(DateTime.UtcNow.Subtract(LastRewardDate).TotalHours / REWARD_INTERVAL_HOURS);
		if (intervals > 0)
		{
			AccumulatedReward += REWARD_AMOUNT * intervals;
			LastRewardDate = LastRewardDate.AddHours(intervals * REWARD_INTERVAL_HOURS);
		}
		OnRewardUpdated(this);
	}

	public void TakeReward()
	{
		AccumulatedReward = 0;
		OnRewardUpdated(this);
	}

	public FBFriendRewardData Copy()
	{
		return new FBFriendRewardData(ID, AccumulatedReward, LastRewardDate);
	}
}
