// VoxelBusters.NativePlugins cloud key-value store: plain stand-in; the player is not signed in, so initialising reports failure and nothing is stored.
using System;

namespace VoxelBusters.NativePlugins
{
	public enum eCloudDataStoreValueChangeReason
	{
	}

	public class CloudServices
	{
		public static event Action<bool> KeyValueStoreDidInitialiseEvent;
		public static event Action<eCloudDataStoreValueChangeReason, string[]> KeyValueStoreDidChangeExternallyEvent;

		public void Initialise()
		{
			KeyValueStoreDidInitialiseEvent?.Invoke(false);
		}

		public string GetString(string key)
		{
			return null;
		}

		public void SetString(string key, string value)
		{
		}

		public void Synchronise()
		{
		}

		public void RemoveAllKeys()
		{
		}
	}
}
