// VoxelBusters.NativePlugins game services (GameServices, LocalUser): plain stand-in; the player is not signed in and signing in fails.
using System;

namespace VoxelBusters.NativePlugins
{
	public enum eLeaderboardTimeScope
	{
		ALL_TIME
	}

	public class LocalUser
	{
		public bool IsAuthenticated
		{
			get { return false; }
		}

		public void Authenticate(Action<bool, string> onCompletion)
		{
			onCompletion(false, "The player is not signed in");
		}
	}

	public class GameServices
	{
		public LocalUser LocalUser { get; private set; } = new LocalUser();

		public bool IsAvailable()
		{
			return true;
		}

		public void ReportScoreWithGlobalID(string globalID, long score, Action<bool, string> onCompletion)
		{
		}

		public void ShowLeaderboardUIWithGlobalID(string globalID, eLeaderboardTimeScope timeScope, Action<string> onCompletion)
		{
		}
	}
}
