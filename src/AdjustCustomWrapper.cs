/*
 * Sends analytics events through the Adjust SDK. Init must run before either Track overload,
 * because it creates the event cache and starts the SDK with event buffering on. Plain events are
 * built once per name and then reused. A purchase always gets a fresh event that carries its
 * revenue and transaction id.
 */
using System.Collections.Generic;
using com.adjust.sdk;
using UnityEngine;

public class AdjustCustomWrapper : MonoBehaviour, IAdjustWrapper
{
	public void Init()
	{
		_cachedEventsDictionary = new Dictionary<string, AdjustEvent>();
		
		AdjustConfig adjustConfig = new AdjustConfig("YOUR_ADJUST_APP_TOKEN", AdjustEnvironment.Production);
		adjustConfig.setEventBufferingEnabled(true);
		Adjust.start(adjustConfig);
	}
	
	public void Track(string eventName)
	{
		// The first call for a name creates its event and caches it; later calls for that name
		// resend the same instance.
		if (!_cachedEventsDictionary.ContainsKey(eventName))
			_cachedEventsDictionary.Add(eventName, new AdjustEvent(eventName));

		Adjust.trackEvent(_cachedEventsDictionary[eventName]);
	}

	public void Track(string eventName, double price, string currency, string transactionIdentifier)
	{
		AdjustEvent adjustEvent = new AdjustEvent("YOUR_PURCHASE_EVENT_TOKEN");
		adjustEvent.setRevenue(price, currency);
		adjustEvent.setTransactionId(transactionIdentifier);
		Adjust.trackEvent(adjustEvent);
	}

	private Dictionary<string, AdjustEvent> _cachedEventsDictionary;
}
