/*
 * Starts the Epic Online Services SDK, logs a user in, keeps the SDK ticking and makes the
 * signed-in account available to other code. Awake keeps the first instance. Start on that
 * instance initializes the SDK, creates the platform handle, builds login credentials and begins
 * an asynchronous login. The login callback sets the static UserId and Initialized. Update ticks
 * the platform so pending callbacks can run. GetUserInfo needs the handle and a UserId from a
 * successful login, and OnApplicationQuit releases the handle and shuts the SDK down.
 */
using Epic.OnlineServices;
using Epic.OnlineServices.Auth;
using Epic.OnlineServices.Logging;
using Epic.OnlineServices.Platform;
using Epic.OnlineServices.UserInfo;
using UnityEngine;

public class EpicGamesManager : MonoBehaviour
{
    /// <summary>
    /// Seconds between platform ticks; Update calls Tick at most once per interval instead of every
    /// frame.
    /// </summary>
    private const float c_PlatformTickInterval = 0.1f;
    /// <summary>
    /// Set by the first Awake; any later instance compares against it and stays inactive.
    /// </summary>
    private static EpicGamesManager _instance;
    /// <summary>
    /// Shared platform handle: null until Start creates it and null again after OnApplicationQuit.
    /// Update and OnApplicationQuit check it for null; GetUserInfo does not.
    /// </summary>
    private static PlatformInterface s_PlatformInterface;
    
    /// <summary>
    /// Set true only by a successful login callback, and reset to false when a login finishes with
    /// a failure.
    /// </summary>
    public static bool Initialized { get; private set; } = false;
    public static EpicAccountId UserId { get; private set; } = null;
    public static string UserName { get; } = null;
    public string m_ProductName = "MyUnityApplication";
    public string m_ProductVersion = "1.0";
    public string m_ProductId = "";
    public string m_SandboxId = "";
    public string m_DeploymentId = "";
    public string m_ClientId = "";
    public string m_ClientSecret = "";

    /// <summary>
    /// Chooses how Start builds credentials: ExchangeCode takes the token from the command line,
    /// and every other type uses the Id and Token fields below.
    /// </summary>
    public LoginCredentialType m_LoginCredentialType = LoginCredentialType.AccountPortal;
    public string m_LoginCredentialId = null;
    public string m_LoginCredentialToken = null;

    public static PlatformInterface PlatformInterface
    {
        get
        {
            return s_PlatformInterface;
        }
    }

    public static bool PlatformLoaded { get; private set; } = false;

    /// <summary>
    /// Time gathered since the last Tick.
    /// </summary>
    private float m_PlatformTickTimer = 0.0f;

    private void Awake()
    {
        // A duplicate removes only this component, not its GameObject.
        if (_instance != null)
        {
            Destroy(this);
            return;
        }

        _instance = this;
    }

    private void Start()
    {
        // Only the instance kept by Awake goes on to set up the SDK.
        if (_instance != this)
        {
            return;
        }

        var initializeOptions = new InitializeOptions()
        {
            ProductName = m_ProductName,
            ProductVersion = m_ProductVersion
        };
        // Initialize must come before Create. PlatformLoaded is set before the result is checked.
        // A failure throws here and leaves the handle null, so Update never ticks.
        Result initializeResult = PlatformInterface.Initialize(ref initializeOptions);
        PlatformLoaded = true;
        if (initializeResult != Result.Success)
        {
            throw new System.Exception("Failed to initialize platform: " + initializeResult);
        }

        // SDK logging is turned off for all categories; the callback sends any message that still
        // arrives to the Unity console.
        LoggingInterface.SetLogLevel(LogCategory.AllCategories, LogLevel.Off);
        LoggingInterface.SetCallback((ref LogMessage logMessage) =>
        {
            UnityEngine.Debug.Log(logMessage.Message);
        });

        var options = new Options()
        {
            ProductId = m_ProductId,
            SandboxId = m_SandboxId,
            DeploymentId = m_DeploymentId,
            ClientCredentials = new ClientCredentials()
            {
                ClientId = m_ClientId,
                ClientSecret = m_ClientSecret
            }
        };
        s_PlatformInterface = PlatformInterface.Create(ref options);
        if (s_PlatformInterface == null)
        {
            throw new System.Exception("Failed to create platform");
        }

        // programmer - set m_LoginCredentialId with login id and m_LoginCredentialToken with log in token before calling start     
        LoginOptions loginOptions; 
        if (m_LoginCredentialType == LoginCredentialType.ExchangeCode)
        {            
            string exchangeCode = "";
            // See if we passed the token by command line
            var commandLineArgs = System.Environment.GetCommandLineArgs();
            for (int i = 0; i < commandLineArgs.Length; ++i)
            {
                // Every argument is scanned and the last match wins; removing the prefix leaves
                // the value, so "-AUTH_PASSWORD=abc" gives "abc".
                if (commandLineArgs[i].Contains("-AUTH_PASSWORD"))
                {
                    exchangeCode = commandLineArgs[i].Replace("-AUTH_PASSWORD=", "");
                }
            }
            
            loginOptions = new LoginOptions()
            {
                Credentials = new Credentials()
                {
                    Type = m_LoginCredentialType,
                    Token = exchangeCode
                }
            };
        }
        else
        {
            loginOptions = new LoginOptions()
            {
                Credentials = new Credentials()
                {
                    Type = m_LoginCredentialType,
                    Id = m_LoginCredentialId,
                    Token = m_LoginCredentialToken
                }
            };
        }
        
        // Login is asynchronous. The callback runs later during a Tick from Update, so UserId and
        // Initialized keep their defaults until then.
        s_PlatformInterface.GetAuthInterface().Login(ref loginOptions, null, (ref LoginCallbackInfo loginCallbackInfo) =>
        {
            if (loginCallbackInfo.ResultCode == Result.Success)
            {
                Debug.Log("Login succeeded");
                UserId = loginCallbackInfo.LocalUserId;
                Initialized = true;
            }
            else if (Common.IsOperationComplete(loginCallbackInfo.ResultCode))
            {
                Debug.Log("Login failed: " + loginCallbackInfo.ResultCode);
                UserId = null;
                Initialized = false;
            }
        });       
    }

    private void Update()
    {
        if (s_PlatformInterface != null)
        {
            m_PlatformTickTimer += Time.deltaTime;
            if (m_PlatformTickTimer >= c_PlatformTickInterval)
            {
                // Resetting to zero instead of subtracting drops any overshoot; with 0.06 s frames
                // the timer reaches 0.12, ticks, then starts again from zero.
                m_PlatformTickTimer = 0.0f;
                s_PlatformInterface.Tick();
            }
        }
    }

    private void OnApplicationQuit()
    {
        if (s_PlatformInterface != null)
        {
            // The handle is released before Shutdown and set to null so Update stops ticking it.
            s_PlatformInterface.Release();
            s_PlatformInterface = null;
            PlatformInterface.Shutdown();
        }
    }

    /// <summary>
    /// Queries the signed-in user's own info and passes null to the callback when the query fails;
    /// otherwise it copies the cached data and passes that on.
    /// </summary>
    public static void GetUserInfo(System.Action<UserInfoData?> callback)
    {
        var queryUserInfoOptions = new QueryUserInfoOptions()
        {
            LocalUserId = UserId,
            TargetUserId = UserId
        };
            
        s_PlatformInterface.GetUserInfoInterface().QueryUserInfo(
            ref queryUserInfoOptions, 
            null, 
            delegate(ref QueryUserInfoCallbackInfo infoCallback)
            {
                if (infoCallback.ResultCode != Result.Success)
                {
                    callback?.Invoke(null);
                    return;
                }
            
                var copyUserInfoOptions = new CopyUserInfoOptions()
                {
                    LocalUserId = UserId,
                    TargetUserId = UserId
                };

                // Reads from the SDK's local cache, which the successful query has just filled.
                s_PlatformInterface.GetUserInfoInterface().CopyUserInfo(ref copyUserInfoOptions, out UserInfoData? userInfoData);
        
                callback?.Invoke(userInfoData);
            });
    }
}
