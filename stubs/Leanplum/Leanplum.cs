// Leanplum SDK (Leanplum, LeanplumFactory, LeanplumNative, LeanplumAndroid): plain stand-in; Start reports that Leanplum could not start, and tracking and attributes are ignored.
using System;
using System.Collections.Generic;

namespace LeanplumSDK
{
	public abstract class LeanplumSDKObject
	{
	}

	public class LeanplumNative : LeanplumSDKObject
	{
	}

	public class LeanplumAndroid : LeanplumSDKObject
	{
	}

	public static class LeanplumFactory
	{
		public static LeanplumSDKObject SDK { get; set; }
	}

	public static class Leanplum
	{
		public static event Action<bool> Started;
		public static event Action VariablesChanged;

		public static bool HasStarted
		{
			get { return false; }
		}

		public static void SetAppVersion(string version)
		{
		}

		public static void SetAppIdForDevelopmentMode(string appId, string accessKey)
		{
		}

		public static void SetAppIdForProductionMode(string appId, string accessKey)
		{
		}

		/// <summary>
		/// Started is raised before Start returns. The real SDK raises it later, after its server
		/// has answered.
		/// </summary>
		public static void Start()
		{
			Started?.Invoke(false);
		}

		public static void Track(string eventName, IDictionary<string, object> parameters)
		{
		}

		public static void Track(string eventName, string info)
		{
		}

		public static void SetUserAttributes(IDictionary<string, object> attributes)
		{
		}
	}
}
