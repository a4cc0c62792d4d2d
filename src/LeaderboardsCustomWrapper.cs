/*
 * Reports and shows a single leaderboard named "Total Rating" through the native game services
 * plugin. Every method does nothing when the services are unavailable. Scores are converted from
 * BigInteger to long before they are sent.
 */
using System;
using VoxelBusters.NativePlugins;
using ScottGarland;


public class LeaderboardsCustomWrapper : ILeaderboardsWrapper {
    
    public LeaderboardsCustomWrapper() {
    }

    /// <summary>
    /// Authentication is attempted only when the user is not yet authenticated. If the user already
    /// is, onSuccess is never called.
    /// </summary>
    public void LoginToLeaderboard(Action onSuccess = null) {
        if( NPBinding.GameServices.IsAvailable() && !NPBinding.GameServices.LocalUser.IsAuthenticated ) {
            NPBinding.GameServices.LocalUser.Authenticate((success, error) => { if (success && onSuccess != null) { onSuccess(); } });
        }
    }

    public void SendLeaderboardProgress(BigInteger totalRating) {
        if( NPBinding.GameServices.IsAvailable() && NPBinding.GameServices.LocalUser.IsAuthenticated ) {
            long score = Utils.ConvertBigIntegerToLong(totalRating);
            NPBinding.GameServices.ReportScoreWithGlobalID("Total Rating", score, null);
        }
    }

    public void ShowLeaderboard() {
        if( NPBinding.GameServices.IsAvailable() ) {
            if( NPBinding.GameServices.LocalUser.IsAuthenticated ) {
                NPBinding.GameServices.ShowLeaderboardUIWithGlobalID("Total Rating", eLeaderboardTimeScope.ALL_TIME, null);
            } else {
                // The leaderboard opens only if the login reports success.
                LoginToLeaderboard(() => NPBinding.GameServices.ShowLeaderboardUIWithGlobalID("Total Rating", eLeaderboardTimeScope.ALL_TIME, null));
            }
        }
    }

}
