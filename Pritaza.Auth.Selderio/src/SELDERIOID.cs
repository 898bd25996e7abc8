/*
 * Singleton host and entry point for the sign-in UI. Login and Register create or reuse the
 * SELDERIOID prefab, build the API client for the app id, store the caller's callback, push a font
 * to every child, and open one menu. The menus reach back through GetInstance for the API, the
 * callback, the other menus, and the PlayerInput that OnEnable configures. A saved login lives in
 * PlayerPrefs under USER_LOGIN. While it is more than 25 hours from expiry, the callback fires
 * immediately and the UI is destroyed.
 */
using System;
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Pritaza.Auth.Selderio
{
public class SELDERIOID : MonoBehaviour
{
    public const string StatusOK = "ok";
    public const string StatusCancel = "cancel";
    public const string StatusAppIdRequired = "appid required";

    public const string USER_LOGIN = "userlogin";

    /// <summary>
    /// Assigned in OnEnable; read by the menus through GetInstance.
    /// </summary>
    private static SELDERIOID Instance;
    /// <summary>
    /// Overwritten by every Login or Register call.
    /// </summary>
    public string app_id= "test";

    public API api;


    //login result callback action
    public Action<LoginResult> LoginCallback;

    [System.Serializable]
    public class LoginResult
    {
        public string accessToken;
        public DateTime expiresIn;
        public string status;
        public string email;
        /// <summary>
        /// expiresIn is seconds from now and is stored as an absolute UTC time: 3600 gives now plus
        /// one hour, and the default 0 gives the current time.
        /// </summary>
        public LoginResult(string status, string accessToken = null, long expiresIn = 0, string email = null)
        {
            this.status = status;
            this.accessToken = accessToken;
            this.expiresIn = DateTime.Now.ToUniversalTime().AddSeconds(expiresIn);
            this.email = email;
        }
    }

    [System.Serializable]
    struct LinkPair
    {
        public Button button;
        public GameObject target;

        public void SetLink(Button btn, GameObject obj)
        {
            button = btn;
            target = obj;
        }
    }

    /// <summary>
    /// Static, so the values outlive a destroyed instance. LoginWithOTP sets LoginrequestId after a
    /// code request and clears it when the code expires.
    /// </summary>
    public static string LoginrequestId,RegisterrequestId,ResetrequestId;

    //menu

    //register menu
    [SerializeField]
    public RegisterID RegisterMenu;

    //register confirm menu
    [SerializeField]
    public RegisterConfirm RegisterConfirmMenu;

    //login password menu
    [SerializeField]
    public LoginWithPassword LoginPasswordMenu;
    
    //request otp menu
    [SerializeField]
    public LoginWithOTP LoginWithOTPMenu;

    //result alerts
    [SerializeField]
    public ResultAlert Internetresult;
    [SerializeField]
    public ResultAlert Successresult;
    [SerializeField]
    public ResultAlert Registersuccessresult;

    //reset menu
    [SerializeField]
    public ResetID ResetIDMenu;

    //reset confirm menu
    [SerializeField]
    public ResetIDConfirm ResetIDConfirmMenu;

    [SerializeField]
    public GameObject Logo;




    [HideInInspector]
    public static Message CurrentMessage = Dialogue.MessageTh;

    [HideInInspector]
    public PlayerInput PlayerInput;

    public static SELDERIOID GetInstance()
    {
        return Instance;
    }

    /// <summary>
    /// A second instance destroys itself so Instance keeps pointing at the first; the input actions
    /// are only wired for the surviving one, and enabled again each time it is re-enabled.
    /// </summary>
    private void OnEnable()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        if (PlayerInput == null) PlayerInput = gameObject.AddComponent<PlayerInput>();
        PlayerInput.actions = Resources.Load<InputActionAsset>("SelderioIdInputAction");
        PlayerInput.notificationBehavior = PlayerNotifications.InvokeCSharpEvents;
        PlayerInput.camera = Camera.main;
        PlayerInput.actions.Enable();
    }

    private void Update()
    {
    }

    public static void SetMessage(Message message)
    {
        CurrentMessage = message;
    }


    /// <summary>
    /// All menus are opened before BroadcastMessage because Unity does not deliver messages to
    /// inactive objects. Opening them first lets every panel receive the font; they are then
    /// closed, and only the login menu is reopened.
    /// </summary>
    public static void Login(string appId, Action<LoginResult> cb, Font font = null)
    {
        SELDERIOID selderioidInstance = null ;
        if (!CheckSelderioIdOBJ())
        {
            selderioidInstance = CreateMenu().GetComponent<SELDERIOID>();
        }
        else
        {
            selderioidInstance = GetInstance();
        }

        selderioidInstance.OpenAllMenu();

        selderioidInstance.app_id = appId;
        selderioidInstance.api = new API(appId);
        selderioidInstance.LoginCallback = cb;

        selderioidInstance.gameObject.BroadcastMessage("OnReceiveUpdateFont", font != null ? font : Resources.GetBuiltinResource<Font>("Arial.ttf"), SendMessageOptions.DontRequireReceiver);

        selderioidInstance.CloseAllMenu();
        selderioidInstance.OpenLoginWithOTPMenu();

        // In landscape orientation the logo is hidden.
        if (Screen.width > Screen.height)
        {
            selderioidInstance.Logo.SetActive(false);
        }

        // A saved, unexpired login is delivered at once, and the UI that was just opened is closed
        // and destroyed.
        if (IsLoggedIn())
        {
            LoginResult login = GetCurrentUserLogin();
            cb(login);
            selderioidInstance.LoginWithOTPMenu.Close();
            Destroy(GetInstance().gameObject);
        }
    }

    /// <summary>
    /// Follows the same sequence as Login, but opens the register menu.
    /// </summary>
    public static void Register(string appId, Action<LoginResult> cb, Font font = null)
    {
        SELDERIOID selderioidInstance = null;
        if (!CheckSelderioIdOBJ())
        {
            selderioidInstance = CreateMenu().GetComponent<SELDERIOID>();
        }
        else
        {
            selderioidInstance = GetInstance();
        }

        selderioidInstance.OpenAllMenu();

        selderioidInstance.app_id = appId;
        selderioidInstance.api = new API(appId);
        selderioidInstance.LoginCallback = cb;
        
        selderioidInstance.gameObject.BroadcastMessage("OnReceiveUpdateFont", font != null ? font : Resources.GetBuiltinResource<Font>("Arial.ttf"), SendMessageOptions.DontRequireReceiver);

        selderioidInstance.CloseAllMenu();
        selderioidInstance.OpenRegisterMenu();

        if (Screen.width > Screen.height)
        {
            selderioidInstance.Logo.SetActive(false);
        }

        if (IsLoggedIn())
        {
            LoginResult login = GetCurrentUserLogin();
            cb(login);
            selderioidInstance.RegisterMenu.Close();
            Destroy(GetInstance().gameObject);
        }
    }

    static GameObject CreateMenu()
    {
        // Requires a prefab named "SELDERIOID" under Resources whose root carries this component.
        return Instantiate(Resources.Load("SELDERIOID") as GameObject);
    }


    void OpenRegisterMenu()
    {
        RegisterMenu.Open();
    }

    void OpenLoginWithOTPMenu()
    {
        LoginWithOTPMenu.Open();
    }

    void CloseAllMenu()
    {
        // Each child of Content/RootContent is a menu whose first child is its visible panel. This
        // is the same child the menus' own Open and Close methods toggle.
        for (int i = 0; i < gameObject.transform.Find("Content").Find("RootContent").childCount; i++)
        {
            gameObject.transform.Find("Content").Find("RootContent").GetChild(i).gameObject.transform.GetChild(0).gameObject.SetActive(false);
        }
      
    }

    void OpenAllMenu()
    {
        for (int i = 0; i < gameObject.transform.Find("Content").Find("RootContent").childCount; i++)
        {
            gameObject.transform.Find("Content").Find("RootContent").GetChild(i).gameObject.transform.GetChild(0).gameObject.SetActive(true);
        }
    }

    static bool CheckSelderioIdOBJ()
    {
        // A destroyed Unity object converts to false, so a destroyed instance counts as absent and
        // Login creates a new one.
        return GetInstance() ? true : false;
    }

    public static void Logout()
    {
        if(PlayerPrefs.HasKey(USER_LOGIN))
        {
            PlayerPrefs.DeleteKey(USER_LOGIN);
        }
    }

    public static bool IsLoggedIn()
    {
        bool isExpired = false;
        if (PlayerPrefs.HasKey(USER_LOGIN))
        {
            LoginResult login = Serialize.Decode(PlayerPrefs.GetString(USER_LOGIN), true) as LoginResult;
            // A login counts as expired from one day and one hour before its stored expiry. For
            // example, with an expiry at 10:00 UTC on day 2, it is treated as expired from 09:00
            // UTC on day 1.
            isExpired = DateTime.Now.ToUniversalTime() >= login.expiresIn.AddDays(-1).AddHours(-1);
        }
        return PlayerPrefs.HasKey(USER_LOGIN) && !isExpired;
    }

    static LoginResult GetCurrentUserLogin()
    {
        // With nothing saved, this returns an ok status with a null token. Login and Register call
        // it only after IsLoggedIn.
        LoginResult loginResult = new LoginResult(StatusOK, null);
        if (PlayerPrefs.HasKey(USER_LOGIN))
        {
            loginResult = Serialize.Decode(PlayerPrefs.GetString(USER_LOGIN), true) as LoginResult;
        }
        return loginResult;
    }

    /// <summary>
    /// Subtracts the frame time each frame and passes the truncated whole seconds to callback. From
    /// 30 the first call usually gets 29, and a final call always passes 0.
    /// </summary>
    public IEnumerator OTPBtnCountDown(Action<int> callback, float cdtime)
    {
        while (cdtime > 0)
        {
            cdtime -= Time.deltaTime;
            callback((int)cdtime);
            yield return null;
        }
        callback(0);
    }

    public bool CancelCooldownOTP(Button otpbtn)
    {
        // Resets the button label to the request text, then returns true in every case.
        otpbtn.transform.GetComponentInChildren<Text>().text = CurrentMessage.RequestOTP;   
        return true;
    }
}
}
