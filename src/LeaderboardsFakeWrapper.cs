/*
 * Implements ILeaderboardsWrapper with empty methods, so login, score reports and showing the
 * leaderboard all do nothing.
 */
using System;
using ScottGarland;

public class LeaderboardsFakeWrapper : ILeaderboardsWrapper {
    
    public LeaderboardsFakeWrapper() {
    }

    public void LoginToLeaderboard(Action onSuccess = null) {
    }

    public void SendLeaderboardProgress(BigInteger totalRating) {
    }

    public void ShowLeaderboard() {
    }

}
