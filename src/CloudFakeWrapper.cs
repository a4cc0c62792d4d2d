/*
 * Cloud wrapper that does no storage: Init reports failure at once through OnInitCompleted, reads
 * return an empty string, and writes, sync and removal do nothing.
 */
using UnityEngine;
using System;

public class CloudFakeWrapper : ICloudWrapper
{
	public event Action<bool> OnInitCompleted = delegate{};
	public event Action OnValuesChangedExternally = delegate{};

	public void Init()
	{
		OnInitCompleted(false);
	}
	
	public string GetString(string key)
	{
		return string.Empty;
	}
	
	public void SetString(string key, string data)
	{
		
	}

	public void SynchronizeManually()
	{
		
	}

	public void Nuke()
	{
		
	}
}
