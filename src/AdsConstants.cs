/*
 * Enums for an ad's loading state and for the events an ad reports.
 */
using UnityEngine;

public class AdsConstants
{
	public enum EStates
	{
		Null,
		Caching,
		Ready,
		Showing
	}

	public enum EEvents
	{
		Opened,
		Closed,
		Reward,
		Error
	}
}
