// Adjust SDK (Adjust, AdjustConfig, AdjustEvent; AdjustEnvironment stays in src): plain stand-in; starting and tracking are ignored.
namespace com.adjust.sdk
{
	public static class Adjust
	{
		public static void start(AdjustConfig adjustConfig)
		{
		}

		public static void trackEvent(AdjustEvent adjustEvent)
		{
		}
	}

	public class AdjustConfig
	{
		public AdjustConfig(string appToken, AdjustEnvironment environment)
		{
		}

		public void setEventBufferingEnabled(bool eventBufferingEnabled)
		{
		}
	}

	public class AdjustEvent
	{
		public AdjustEvent(string eventToken)
		{
		}

		public void setRevenue(double amount, string currency)
		{
		}

		public void setTransactionId(string transactionId)
		{
		}
	}
}
