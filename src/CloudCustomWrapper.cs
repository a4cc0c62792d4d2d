/*
 * Passes key-value cloud storage calls straight to the native plugin's cloud services. Init
 * subscribes to the plugin's initialise and external-change events and then starts initialisation.
 * Those events are forwarded as OnInitCompleted with the success flag and as
 * OnValuesChangedExternally, which drops the change reason and the changed keys.
 */
using UnityEngine;
using System;
using VoxelBusters.NativePlugins;

public class CloudCustomWrapper : ICloudWrapper 
{
	public event Action<bool> OnInitCompleted = delegate{};
	public event Action OnValuesChangedExternally = delegate{};

	public void Init()
	{
		// Handlers are attached before Initialise is called, so an initialise result raised during
		// that call still reaches them.
		VoxelBusters.NativePlugins.CloudServices.KeyValueStoreDidInitialiseEvent += NPCloudInited;
		VoxelBusters.NativePlugins.CloudServices.KeyValueStoreDidChangeExternallyEvent += NPCloudChangedExternally;
		NPBinding.CloudServices.Initialise();
	}

	public string GetString(string key)
	{
		return NPBinding.CloudServices.GetString(key);
	}

	public void SetString(string key, string data)
	{
		NPBinding.CloudServices.SetString(key, data);
	}

	public void SynchronizeManually()
	{
		NPBinding.CloudServices.Synchronise();
	}

	public void Nuke()
	{
		NPBinding.CloudServices.RemoveAllKeys();
	}

	private void NPCloudInited(bool success)
	{
		OnInitCompleted(success);
	}
	
	private void NPCloudChangedExternally(eCloudDataStoreValueChangeReason reason, string[] changedKeys)
	{
		OnValuesChangedExternally();
	}
}
