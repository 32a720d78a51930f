/*
 * Singleton that logs the player into PlayFab with a custom id taken from the Steam or Epic
 * account, then keeps the PlayFab display name matched to the platform name. Awake starts
 * InitializeCoroutine, which waits for either platform manager, runs Login and then
 * UpdatePlayerName in that order, and sets the static Initializing and Initialized flags. Each
 * step turns callback APIs into waits on a local requestEnded flag and reports failure through the
 * shared _error field. UpdatePlayerName relies on the _userInfo that a successful Login stores.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Epic.OnlineServices.UserInfo;
using UnityEngine;
using Steamworks;
using Object = UnityEngine.Object;
using PlayFab;
using PlayFab.ClientModels;

public class PlayFabManager : MonoBehaviour
{
    public static PlayFabManager Instance { get; private set; }

    private static bool _initializing;
    public static bool Initializing => _initializing;

    private static bool _initialized;
    public static bool Initialized => _initialized;

    private static UserAccountInfo _userInfo = null;

    private bool _error;

    private void Awake()
    {
        if (Instance != null)
        {
            // Destroy(this) removes only this component, not its GameObject, so the first instance
            // stays the singleton.
            Destroy(this);
            return;
        }

        Instance = this;
        StartCoroutine(InitializeCoroutine());
    }

    /// <summary>
    /// Lets callers retry after a failed attempt; it returns at once while a run is in progress or
    /// after success.
    /// </summary>
    public void Initialize()
    {
        if (_initialized || _initializing)
        {
            return;
        }

        StartCoroutine(InitializeCoroutine());
    }

    private IEnumerator InitializeCoroutine()
    {
        _initializing = true;

        // Waits until at least one platform SDK is ready, because both the id and the name come
        // from it.
        yield return new WaitUntil(() => SteamManager.Initialized || EpicGamesManager.Initialized);
        yield return Login();

        if (_error)
        {
            // Clearing both flags on failure lets Initialize start a new attempt.
            _initializing = false;
            _initialized = false;
            yield break;
        }

        yield return UpdatePlayerName();

        if (_error)
        {
            _initializing = false;
            _initialized = false;
            yield break;
        }

        _initializing = false;
        _initialized = true;
    }

    private IEnumerator Login()
    {
        string playerId = null;
        var requestEnded = false;

        GetPlayerId((string id) =>
        {
            playerId = id;
            requestEnded = true;
        });

        yield return new WaitUntil(() => requestEnded);

        // A null id means no platform supplied one, so login is not attempted.
        if (playerId == null)
        {
            _error = true;
            yield break;
        }

        // CreateAccount lets the first login create the PlayFab account, and GetUserAccountInfo
        // requests the account info that _userInfo keeps.
        var request = new LoginWithCustomIDRequest()
        {
            CreateAccount = true,
            InfoRequestParameters = new GetPlayerCombinedInfoRequestParams()
            {
                GetUserAccountInfo = true
            },
            CustomId = playerId
        };

        requestEnded = false;
        // Each callback sets requestEnded, so the wait below ends on success or on error.
        PlayFabClientAPI.LoginWithCustomID(request, (LoginResult loginResult) =>
        {
            _userInfo = loginResult.InfoResultPayload.AccountInfo;
            requestEnded = true;
            _error = false;
        }, (PlayFabError playFabError) =>
        {
            requestEnded = true;
            _error = true;
        });

        yield return new WaitUntil(() => requestEnded);
    }

    private IEnumerator UpdatePlayerName()
    {
        var requestEnded = false;
        string playerNewName = null;

        GetPlayerName((string playerName) =>
        {
            playerNewName = playerName;
            requestEnded = true;
        });

        yield return new WaitUntil(() => requestEnded);

        if (playerNewName == null)
        {
            _error = true;
            yield break;
        }
        
        // Skips the update request when the platform name already equals the PlayFab display name.
        if (playerNewName.Equals(_userInfo.TitleInfo.DisplayName))
        {
            _error = false;
            yield break;
        }

        var request = new UpdateUserTitleDisplayNameRequest();
        request.DisplayName = playerNewName;

        requestEnded = false;
        PlayFabClientAPI.UpdateUserTitleDisplayName(request, (UpdateUserTitleDisplayNameResult updateResult) =>
        {
            // Caches the name PlayFab returns so GetLoggedPlayerNickName reflects it without
            // another request.
            _userInfo.TitleInfo.DisplayName = updateResult.DisplayName;
            requestEnded = true;
            _error = false;
        }, (PlayFabError playFabError) =>
        {
            requestEnded = true;
            _error = true;
        });

        yield return new WaitUntil(() => requestEnded);
    }

    private void GetPlayerId(Action<string> callback)
    {
        if (SteamManager.Initialized)
        {
            // The platform prefix keeps Steam and Epic ids in separate custom-id spaces, e.g.
            // STEAM_ followed by the numeric SteamID.
            callback?.Invoke("STEAM_" + SteamUser.GetSteamID().ToString());
        }

        if (EpicGamesManager.Initialized)
        {
            callback?.Invoke($"EPIC_{EpicGamesManager.UserId}");
        }
    }

    private void GetPlayerName(Action<string> callback)
    {
        if (SteamManager.Initialized)
        {
            callback?.Invoke(SteamFriends.GetFriendPersonaName(SteamUser.GetSteamID()));
        }

        if (EpicGamesManager.Initialized)
        {
            EpicGamesManager.GetUserInfo((UserInfoData? userInfo) =>
            {
                string name = null;

                // Missing Epic user info still invokes the callback, with null, which
                // UpdatePlayerName treats as an error.
                if(userInfo.HasValue)
                {
                    name = userInfo.Value.DisplayNameSanitized;
                }
                
                callback?.Invoke(name);
            });
        }
    }

    public string GetLoggedPlayerId()
    {
        // Reads cached login data, so it needs a completed Login; _userInfo is null before that.
        return _userInfo.CustomIdInfo.CustomId;
    }

    public string GetLoggedPlayerNickName()
    {
        return _userInfo.TitleInfo.DisplayName;
    }
}
