/*
 * Contract for leaderboard login with an optional success callback, score submission and display.
 */
using System;

public interface ILeaderboardsWrapper
{
  void LoginToLeaderboard(Action onSuccess = null);

  void SendLeaderboardProgress(ScottGarland.BigInteger totalRating);

  void ShowLeaderboard();
}
