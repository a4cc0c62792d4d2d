// Fabric and Crashlytics (FabricInit, CrashlyticsInit, Crashlytics): plain stand-in; the init components do nothing and reports, logs and Crash are ignored.
using UnityEngine;

namespace Fabric.Crashlytics
{
	public static class Crashlytics
	{
		public static void RecordCustomException(string name, string reason, string stackTraceString)
		{
		}

		public static void Crash()
		{
		}

		public static void Log(string message)
		{
		}
	}
}

namespace Fabric.Internal
{
	public class FabricInit : MonoBehaviour
	{
	}
}

namespace Fabric.Internal.Crashlytics
{
	public class CrashlyticsInit : MonoBehaviour
	{
	}
}
