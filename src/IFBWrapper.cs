/*
 * Contract for a social login wrapper that exposes whether it is supported, initialized and logged
 * in, the player, and a friends dictionary keyed by string. It also offers a login coroutine,
 * sharing a BigInteger total rating with a completion callback, and logout, and raises events as
 * these change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ScottGarland;

// Defines the interface for the FBWrapper
public interface IFBWrapper
{
  event Action OnInitCompleted;
  event Action OnLoginStatusChanged;
  event Action OnPlayerChanged;
  event Action OnFriendsChanged;

  bool IsSupported { get; }
  bool IsInitialized { get; }
  bool IsLoggedIn { get; }
  FBUser Player { get; }
  Dictionary<string, FBUser> FriendsDictionary { get; }

  void Init();
  void CheckInitializationAndActivateApp();
  IEnumerator FullLoginCoroutine();
  void Share(Action<bool> onComplete, BigInteger totalRating);
  void Logout();
}
