/*
 * Keeps a UI frame delta that ignores game time scaling. Init seeds the last real time, and each
 * Update works out the delta since the previous call. It uses real elapsed time when the game is
 * paused and otherwise divides the scaled frame delta back by the scale.
 */
using UnityEngine;
public static class tk2dUITime
{
  public static float deltaTime
  {
    get
    {
      return _deltaTime;
    }
  }
  /// <summary>
  /// Holds one 60 Hz frame until Init or Update first runs.
  /// </summary>
  private static float _deltaTime = 1.0f / 60.0f;
  private static double lastRealTime;
  public static void Init()
  {
    lastRealTime = Time.realtimeSinceStartup;
    // Until the first Update, deltaTime equals Unity's largest allowed frame delta.
    _deltaTime = Time.maximumDeltaTime;
  }
  public static void Update()
  {
    float currentRealTime = Time.realtimeSinceStartup;
    // At a near-zero scale, dividing by it would blow up, so real elapsed time is used, capped at
    // 1/15 s; for example, a 0.5 s gap gives about 0.0667.
    if (Time.timeScale < 0.001f)
    {
      _deltaTime = Mathf.Min(1.0f / 15.0f, (float)(currentRealTime - lastRealTime));
    }
    else
    {
      // Undoes the scaling: at timeScale 0.5, a Time.deltaTime of 0.008 gives 0.016.
      _deltaTime = Time.deltaTime / Time.timeScale;
    }
    // Set in both branches so a later paused frame measures only the gap since this call.
    lastRealTime = currentRealTime;
  }
}
