/*
 * Wraps the Facebook SDK for the game. Init loads the default and bot avatars, seeds the player
 * and the friend list, then starts or activates the SDK. FullLoginCoroutine logs in only when
 * needed, then fetches the player profile, then the friend list, waiting on each callback in turn.
 * Results are stored in Player and FriendsDictionary, and listeners are told through the four
 * events. After each friend rebuild, logout or failed fetch, the list again holds the bot friend.
 * Init must run before any other member, because it creates the dictionary and the default avatar
 * that the rest use.
 */
using Boomlagoon.JSON;
using Facebook.Unity;
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using DG.Tweening;
using ScottGarland;


public class FBCustomWrapper : MonoBehaviour, IFBWrapper {

    private const string PUBLIC_PROFILE_PERMISSION = "public_profile";
    private const string USER_FRIENDS_PERMISSION = "user_friends";

    /// <summary>
    /// The same bot instance is re-added, keyed by its ID, every time the friend list is rebuilt or
    /// reset.
    /// </summary>
    private FBUser _botFriend;
    private Texture2D _defaultAvatarTexture;
    /// <summary>
    /// Set while a login dialog is pending, so a second Login call answers false at once instead of
    /// opening another request.
    /// </summary>
    private bool     _isLoggingIn;

    public event Action OnInitCompleted      = delegate {};
    public event Action OnLoginStatusChanged = delegate {};
    public event Action OnPlayerChanged      = delegate {};
    public event Action OnFriendsChanged     = delegate {};

    public bool                     IsSupported      => true;
    public bool                     IsInitialized    => FB.IsInitialized;
    public bool                     IsLoggedIn       => FB.IsLoggedIn;
    public FBUser                   Player           { get; private set; }
    public Dictionary<string,FBUser> FriendsDictionary   { get; private set; }

    /// <summary>
    /// The dictionary must exist before AddBotFriends runs, and the SDK check comes last so that
    /// any SDK callback finds the state ready.
    /// </summary>
    public void Init() {
        _defaultAvatarTexture = Resources.Load<Texture2D>("Avatars/defaultAvatar");
        _isLoggingIn     = false;
        Player           = new FBUser(_defaultAvatarTexture);
        _botFriend       = new FBUser(-1, Resources.Load<Texture2D>("Avatars/bot1"));
        FriendsDictionary    = new Dictionary<string,FBUser>();
        AddBotFriends();

        CheckInitializationAndActivateApp();
    }

    /// <summary>
    /// OnInitCompleted fires only through the first branch, because InitCompleted is the callback
    /// passed to FB.Init.
    /// </summary>
    public void CheckInitializationAndActivateApp() {
        if( !FB.IsInitialized ) {
            FB.Init(InitCompleted);
        } else {
            FB.ActivateApp();
        }
    }

    /// <summary>
    /// Each stage polls in 50 ms real-time steps until its callback clears the flag, so it keeps
    /// working while Time.timeScale is 0. Later stages still run after an earlier one fails; they
    /// then answer false and reset to defaults.
    /// </summary>
    public IEnumerator FullLoginCoroutine() {
        var waitingForResult = true;

        // Login is skipped only when a live, unexpired token already holds both permissions.
        if( !IsLoggedIn ||
             AccessTokenIsExpired()               ||
            !AcessTokenContainsPermission(PUBLIC_PROFILE_PERMISSION) ||
            !AcessTokenContainsPermission(USER_FRIENDS_PERMISSION)      ) {
            Login( (result) => waitingForResult = false );
            while( waitingForResult ) {
                yield return new WaitForSecondsRealtime(0.05f);
            }
            // The flag is reset so that the next wait loop blocks again.
            waitingForResult = true;
        }

        UpdatePlayer( (result) => waitingForResult = false );
        while( waitingForResult ) {
            yield return new WaitForSecondsRealtime(0.05f);
        }
        waitingForResult = true;

        UpdateFriends( (result) => waitingForResult = false );
        while( waitingForResult ) {
            yield return new WaitForSecondsRealtime(0.05f);
        }
    }

    /// <summary>
    /// onComplete gets true only when the share was neither cancelled nor failed. If the SDK is not
    /// initialized, it gets false at once and nothing is posted.
    /// </summary>
    public void Share(Action<bool> onComplete, BigInteger totalRating) {
        if (IsInitialized) {

            var message   = string.Empty;
            var linkToPost = new System.Uri(MainManager.Instance.DynamicBalanceData.FBShareRedirectLink);
            // The caption is the localized rating-share text, filled in with the total rating.
            var captionText = MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.RatingShare, totalRating.ToString());
            var promoImageUrl = MainManager.Instance.DynamicBalanceData.FBSharePromoImgLink;

            FB.FeedShare(
                message,
                linkToPost,
                captionText,
                string.Empty,
                string.Empty,
                null, 
                promoImageUrl,
                delegate(IShareResult result) {
                    onComplete.Invoke( (result.Cancelled == false) &&
                        string.IsNullOrEmpty(result.Error)   );
                }
            );

        } else {
            onComplete.Invoke(false);
        }
    }

    /// <summary>
    /// Local state is reset whether or not the SDK was logged in, so listeners always see the
    /// default player and a list holding only the bot.
    /// </summary>
    public void Logout() {
        Player        = new FBUser(_defaultAvatarTexture);
        FriendsDictionary.Clear();
        AddBotFriends();

        if( IsInitialized && IsLoggedIn ) {
            FB.LogOut(); 
        }

        OnLoginStatusChanged();
        OnFriendsChanged();
    }

    /// <summary>
    /// OnInitCompleted is raised even when initialization failed, so code that waits on it is not
    /// left hanging.
    /// </summary>
    private void InitCompleted() {
        if( FB.IsInitialized ) {
            FB.ActivateApp();
        }

        OnInitCompleted();
    }

    /// <summary>
    /// The callback reports the SDK's IsLoggedIn state after the dialog closes, not the contents of
    /// the login result.
    /// </summary>
    private void Login(Action<bool> onComplete) {
        
        if( IsInitialized && !_isLoggingIn ) {
            _isLoggingIn = true;

            FB.LogInWithReadPermissions( new []{ PUBLIC_PROFILE_PERMISSION,
                                                 USER_FRIENDS_PERMISSION }, 
                                delegate(ILoginResult result) {
                                    _isLoggingIn = false;
                                    onComplete(IsLoggedIn);
                                    OnLoginStatusChanged();
                                } );
        } else {
            onComplete(false);
        }
    }

    private void UpdatePlayer(Action<bool> onComplete) {
        if( IsInitialized && 
            IsLoggedIn    &&
            AcessTokenContainsPermission(PUBLIC_PROFILE_PERMISSION)) {

            // redirect(false) makes the picture field return JSON holding the image URL instead of
            // the image itself, at 128 px width.
            FB.API( "/me?fields=id,name,first_name,picture.width(128).redirect(false)", HttpMethod.GET, 
                delegate(IGraphResult result) {
                    bool success = false;
                    if( (result.Cancelled == false) &&
                        string.IsNullOrEmpty(result.Error) ) {
                        try {

                            var data = JSONObject.Parse(result.RawResult);
                            Player = new FBUser( data["id"].Str,
                                                 data["first_name"].Str,
                                                 data["name"].Str,
                                                 _defaultAvatarTexture);
                            // The avatar loads as a coroutine on this component, so Player shows
                            // the default texture until it finishes. Backslashes are stripped from
                            // the URL first.
                            StartCoroutine(Player.LoadAvatarCoroutine(
                                           data["picture"].Obj["data"].Obj["url"].Str.Replace("\\","") ));
                            success = true;
                        } catch(Exception ex) {
                            Debug.LogError("FB user error! : " + ex.Message);
                        }
                    } 
                    // On any failure the player is reset to a default user, so stale data from an
                    // earlier login is not shown.
                    if( !success ){
                        Player = new FBUser(_defaultAvatarTexture);
                    }   
                    OnPlayerChanged();
                    onComplete(success);
                }
            );
        } else {
            onComplete(false);
        }
    }

    private void UpdateFriends(Action<bool> onComplete) {
        if( IsInitialized && 
            IsLoggedIn    &&
            AcessTokenContainsPermission(USER_FRIENDS_PERMISSION)) {

            // Only this single response of up to 100 friends is read, and no further pages are
            // requested.
            FB.API( "/me/friends?fields=id,name,first_name,picture.width(128).redirect(false)&limit=100", HttpMethod.GET, 
                delegate(IGraphResult result) {
                    var success = false;
                    if( (result.Cancelled == false) &&
                        string.IsNullOrEmpty(result.Error) ) {
                        try {

                            var data    = JSONObject.Parse(result.RawResult);
                            var dataArr = data["data"].Array;
                            FriendsDictionary.Clear();
                            foreach( var item in dataArr ) {
                                var friend = new FBUser( item.Obj["id"].Str,
                                                       item.Obj["first_name"].Str,
                                                       item.Obj["name"].Str,
                                                       _defaultAvatarTexture);
                                StartCoroutine(friend.LoadAvatarCoroutine( item.Obj["picture"].Obj["data"].Obj["url"].Str.Replace("\\","") ));
                                // Add throws on a duplicate friend ID. The catch below then turns
                                // that into a failure, which resets the list to the bot only.
                                FriendsDictionary.Add(friend.ID, friend);
                            }
                            AddBotFriends();
                            success = true;
                        } catch(Exception ex) {
                            Debug.LogError("FB friends error! : " + ex.Message);
                        }
                    }
                    if( !success ){
                        FriendsDictionary.Clear();
                        AddBotFriends();
                    }   
                    OnFriendsChanged();
                    onComplete(success);
                }
            );
        } else {
            onComplete(false);
        }
    }

    /// <summary>
    /// Compares the permission name exactly and case-sensitively against each permission granted to
    /// the current token.
    /// </summary>
    private bool AcessTokenContainsPermission(string permission) {
        foreach( var perm in AccessToken.CurrentAccessToken.Permissions ) {
            if( string.Equals(permission, perm) ) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// A token whose expiry equals the current UTC time already counts as expired.
    /// </summary>
    private bool AccessTokenIsExpired() {
        return (AccessToken.CurrentAccessToken.ExpirationTime <= DateTime.UtcNow);
    }

    /// <summary>
    /// Add throws if the bot's ID is already present, which is why every caller clears the
    /// dictionary or creates a new one first.
    /// </summary>
    private void AddBotFriends() {
        FriendsDictionary.Add(_botFriend.ID, _botFriend);
    }
}
