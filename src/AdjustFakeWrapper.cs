/*
 * Implements the tracking wrapper with empty methods, so initialising and tracking events do
 * nothing.
 */
using UnityEngine;

public class AdjustFakeWrapper : MonoBehaviour, IAdjustWrapper
{
	public void Init()
	{
		
	}
	
	public void Track(string eventName)
	{
		
	}
	
	public void Track(string eventName, double price, string currency, string transactionIdentifier)
	{
		
	}
}
