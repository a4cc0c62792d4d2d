// VoxelBusters.NativePlugins NPBinding and NPSettings: plain stand-in giving one instance of each service (billing, cloud, notifications, game services, native UI); no billing products are configured.
namespace VoxelBusters.NativePlugins
{
	public static class NPBinding
	{
		public static Billing Billing { get; private set; } = new Billing();
		public static CloudServices CloudServices { get; private set; } = new CloudServices();
		public static NotificationService NotificationService { get; private set; } = new NotificationService();
		public static GameServices GameServices { get; private set; } = new GameServices();
		public static UI UI { get; private set; } = new UI();
	}

	public static class NPSettings
	{
		public static BillingSettings Billing { get; private set; } = new BillingSettings();
	}

	public class BillingSettings
	{
		public BillingProduct[] Products { get; set; } = new BillingProduct[0];
	}
}
