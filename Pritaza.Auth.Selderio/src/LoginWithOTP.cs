/*
 * Runs the one-time-code sign-in panel: the user enters an email, requests a code, then types the
 * four-character code to log in. Open calls Setup, which rewires every listener and localized
 * text, then shows the panel and subscribes to the Cancel and Submit actions; Close hides the
 * panel, clears the fields and unsubscribes. DoLoginWithOTP stores the API's request id in the
 * static SELDERIOID.LoginrequestId, and LoginWithOTPConfirm sends that id back with the code. On
 * success the result goes to LoginCallback, is saved, and the SELDERIOID object is destroyed.
 * Between code requests a 30-second countdown blocks resending.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Pritaza.Auth.Selderio
{
public class LoginWithOTP : MonoBehaviour
{
    [SerializeField]
    InputField EmailField;
    [SerializeField]
    InputField OTPField;
    [SerializeField]
    Text EmailStatusText;
    [SerializeField]
    Text PasswordStatusText;
    [SerializeField]
    private Button XButton;
    [SerializeField]
    private Button RegisterButton;
    [SerializeField]
    private Button LoginPasswordButton;
    [SerializeField]
    private Button LoginButton;
    [SerializeField]
    private Button RequestOTPButton;  
    [SerializeField]
    private Text EmailText;
    /// <summary>
    /// Not serialized. Setup sets it to the first Text under RequestOTPButton, so it is null until
    /// Setup has run.
    /// </summary>
    private Text OTPBtnText;
    [SerializeField]
    private Text Title;
    [SerializeField]
    private Text EmailPlaceHolder;
    [SerializeField]
    private Text OTPPlaceHolder;
    [SerializeField]
    private Text LoginButtonText;
    [SerializeField]
    private Text LoginWithPWText;
    [SerializeField]
    private Text RegisterText;

    /// <summary>
    /// False while the resend countdown runs. The email listener combines it with email validity to
    /// decide whether RequestOTPButton is enabled.
    /// </summary>
    private bool OTPBtnIsReady = false;

    /// <summary>
    /// Layout root that Setup rebuilds after changing the localized texts.
    /// </summary>
    [SerializeField] private RectTransform rect;

    /// <summary>
    /// Each listener is removed before it is added, so calling Open repeatedly does not stack
    /// handlers. Both action buttons start disabled until the field listeners enable them.
    /// </summary>
    public void Setup()
    {
        Helper.SetStatusText(EmailStatusText, string.Empty);
        Helper.SetStatusText(PasswordStatusText, string.Empty);

        LoginButton.interactable = false;
        LoginButton.onClick.RemoveAllListeners();
        LoginButton.onClick.AddListener(LoginWithOTPConfirm);


        XButton.onClick.RemoveAllListeners();
        // Reports StatusCancel to the caller before the panel closes and the whole SELDERIOID
        // object is destroyed.
        XButton.onClick.AddListener(delegate {
            SELDERIOID.LoginResult loginresult = new SELDERIOID.LoginResult(SELDERIOID.StatusCancel);
            SELDERIOID.GetInstance().LoginCallback(loginresult);
            Close();
            Destroy(SELDERIOID.GetInstance().gameObject);
        });

        RegisterButton.onClick.RemoveAllListeners();
        RegisterButton.onClick.AddListener(delegate {
            Close();
            SELDERIOID.GetInstance().RegisterMenu.Open();
        });

        RequestOTPButton.interactable = false;
        RequestOTPButton.onClick.RemoveAllListeners();
        RequestOTPButton.onClick.AddListener(DoLoginWithOTP);

        EmailField.onValueChanged.RemoveAllListeners();
        EmailField.onValueChanged.AddListener(delegate (string value)
        {
            // Requesting a code needs a parseable email and no running countdown. Logging in also
            // needs exactly four code characters and a request id from an earlier successful
            // request. For example, a valid email with code "AB12" but a null LoginrequestId keeps
            // login disabled.
            RequestOTPButton.interactable = Helper.IsValidatedMail(value) && OTPBtnIsReady;
            LoginButton.interactable = OTPField.text.Length == 4 && Helper.IsValidatedMail(value) && !String.IsNullOrEmpty(SELDERIOID.LoginrequestId);
        });

        OTPField.onValueChanged.RemoveAllListeners();
        OTPField.onValueChanged.AddListener(delegate (string value)
        {
            // Re-evaluates the same login rule whenever the code changes.
            LoginButton.interactable = Helper.IsValidatedMail(EmailField.text) && value.Length == 4 && !String.IsNullOrEmpty(SELDERIOID.LoginrequestId);
        });

        // Uppercases input and rejects characters after the fourth; assigned, not added, so each
        // Setup replaces it.
        OTPField.onValidateInput = (string s, int i, char c) => {
            // s is the text before the new character. With s = "AB1", typing 'x' yields 'X'; with
            // s = "AB1X", the next character is dropped because '\0' rejects it.
            if(s.Length < 4)
                return System.Char.ToUpper(c);
            return '\0';
        };

        EmailField.onEndEdit.RemoveAllListeners();
        EmailField.onEndEdit.AddListener(delegate {
            // Trims and lowercases the email when editing ends. Assigning text fires
            // onValueChanged, so both buttons are re-evaluated against the normalized address.
            EmailField.text = EmailField.text.Trim();
            EmailField.text = EmailField.text.ToLowerInvariant();
        });

        //login password button
        LoginPasswordButton.onClick.RemoveAllListeners();
        LoginPasswordButton.onClick.AddListener(delegate {
            Close();
            SELDERIOID.GetInstance().LoginPasswordMenu.Open();
        });


        // Setup leaves the request button ready, so it enables as soon as a valid email is typed.
        OTPBtnText = RequestOTPButton.transform.GetComponentInChildren<Text>();
        OTPBtnText.text = SELDERIOID.CurrentMessage.RequestOTP;
        OTPBtnIsReady = true;

        // The "code sent" description stays hidden until SetDesText shows it after a successful
        // request.
        EmailText.transform.parent.gameObject.SetActive(false);
        Title.text = SELDERIOID.CurrentMessage.SignInWithSelderio;
        EmailPlaceHolder.text = SELDERIOID.CurrentMessage.EmailPlaceHolder;
        OTPPlaceHolder.text = SELDERIOID.CurrentMessage.OTPPlaceHolder;
        LoginButtonText.text = SELDERIOID.CurrentMessage.LoginButtonText;
        LoginWithPWText.text = SELDERIOID.CurrentMessage.LoginWithPWText;
        RegisterText.text = SELDERIOID.CurrentMessage.RegisterText;

        // Rebuilds the layout in this frame so the new text lengths take effect at once.
        UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(rect);
    }

    /// <summary>
    /// Submit triggers Login only when login is enabled and no Button is selected, so pressing
    /// Submit on a focused button leaves that button to act.
    /// </summary>
    void SubmitPerformed(InputAction.CallbackContext context)
    {
        GameObject selected = EventSystem.current.currentSelectedGameObject;
        if ((selected == null || !selected.TryGetComponent<Button>(out _)) && LoginButton.interactable)
            LoginButton.onClick.Invoke();
    }

    /// <summary>
    /// The Cancel action behaves exactly like pressing the X button.
    /// </summary>
    void CancelPerformed(InputAction.CallbackContext context)
    {
        XButton.onClick.Invoke();
    }

    void DoLoginWithOTP()
    {
        Helper.SetStatusText(EmailStatusText, string.Empty);
        Helper.SetStatusText(PasswordStatusText, string.Empty);

        SELDERIOID.GetInstance().api.LoginWithOtp(EmailField.text, delegate (API.OtpRequestResult r) {
            // Statuses are compared as literal strings. A network error replaces this panel with
            // the Internetresult alert.
            if (r.status == "network error")
            {
                Close();
                SELDERIOID.GetInstance().Internetresult.Open();
                return;
            }
            if (r.status != SELDERIOID.StatusOK)
            {
                // Email problems keep the panel open and show a message under the email field.
                if (r.status == "email required")
                {
                    Helper.SetStatusText(EmailStatusText, SELDERIOID.CurrentMessage.EmailRequired);
                    return;
                }
                if (r.status == "email not exists")
                {
                    Helper.SetStatusText(EmailStatusText,SELDERIOID.CurrentMessage.EmailNotExists);
                    return;
                }
                // A bad app id logs a warning, then reports the raw status to the caller and tears
                // down the UI.
                if (r.status == "app_id required" || r.status == "game not define")
                {
                    Debug.LogWarning("SelderioID: App id is incorrect");
                    SELDERIOID.LoginResult loginresult = new SELDERIOID.LoginResult(r.status);
                    SELDERIOID.GetInstance().LoginCallback(loginresult);
                    Close();
                    Destroy(SELDERIOID.GetInstance().gameObject);
                    return;
                }
                // Matched by substring, so any status containing this text shows the
                // email-required message.
                if (r.status.Contains("invalid address"))
                {
                    Helper.SetStatusText(EmailStatusText, SELDERIOID.CurrentMessage.EmailRequired);
                    return;
                }

                // Any other failure status is passed to the caller and ends the flow.
                SELDERIOID.LoginResult loginresult2 = new SELDERIOID.LoginResult(r.status);
                SELDERIOID.GetInstance().LoginCallback(loginresult2);
                Close();
                Destroy(SELDERIOID.GetInstance().gameObject);
                return;
            }

            // On success, the description is shown, the request id is kept for the confirm step,
            // and focus moves down. The 30-second countdown then runs as a coroutine on the
            // SELDERIOID instance, calling DisplayCDOTPBtn every frame.
            SetDesText(r.requestId, EmailField.text);
            SELDERIOID.LoginrequestId = r.requestId;
            Helper.SelectNextInputfield();
            StartCoroutine(SELDERIOID.GetInstance().OTPBtnCountDown(delegate (int remaintime) {
                DisplayCDOTPBtn(remaintime);
            }, 30));
        });
    }

    void LoginWithOTPConfirm()
    {
        // Disabled for the whole request. The callback never re-enables it; only the field
        // listeners do, once a field changes.
        LoginButton.interactable = false;
        SELDERIOID.GetInstance().api.LoginWithOtpConfirm(SELDERIOID.LoginrequestId, OTPField.text, delegate (API.LoginTokenResult r) {
            if (r.status == "network error")
            {
                Close();
                SELDERIOID.GetInstance().Internetresult.Open();
                return;
            }
            if (r.status != SELDERIOID.StatusOK)
            {
                // A wrong or missing code shows a message and keeps both fields, so the user can
                // retype.
                if (r.status == "incorrect otp")
                {
                    Helper.SetStatusText(PasswordStatusText, SELDERIOID.CurrentMessage.IncorrectOTP);
                    return;
                }
                if (r.status == "otp required")
                {
                    Helper.SetStatusText(PasswordStatusText, SELDERIOID.CurrentMessage.OTPRequired);
                    return;
                }
                // An expired code clears both fields and drops the request id, so login stays
                // disabled until a new code is requested.
                if (r.status == "otp expired")
                {
                    Helper.ClearInputField(EmailField);
                    Helper.ClearInputField(OTPField);
                    Helper.SetStatusText(EmailStatusText, string.Empty);
                    Helper.SetStatusText(PasswordStatusText, SELDERIOID.CurrentMessage.ExpiredOTP);
                    SELDERIOID.LoginrequestId = null;
                    return;
                }
                // Handled like an expired code, but with the try-again message.
                if (r.status == "id required")
                {
                    Helper.ClearInputField(EmailField);
                    Helper.ClearInputField(OTPField);
                    Helper.SetStatusText(EmailStatusText, string.Empty);
                    Helper.SetStatusText(PasswordStatusText, SELDERIOID.CurrentMessage.Tryagain);
                    SELDERIOID.LoginrequestId = null;
                    return;
                }

                // Other failures go to the caller and close the flow.
                SELDERIOID.LoginResult loginresult = new SELDERIOID.LoginResult(r.status);
                SELDERIOID.GetInstance().LoginCallback(loginresult);
                Close();
                Destroy(SELDERIOID.GetInstance().gameObject);
                return;
            }

            // The callback receives the result before it is saved. The LoginResult constructor
            // turns expiresIn, given in seconds, into an absolute UTC time.
            SELDERIOID.LoginResult data = new SELDERIOID.LoginResult(r.status, r.accessToken, r.expiresIn, EmailField.text);
            SELDERIOID.GetInstance().LoginCallback(data);

            Helper.SaveLoginData(data);
            Helper.ClearInputField(EmailField);
            Helper.ClearInputField(OTPField);
            Close();
            Destroy(SELDERIOID.GetInstance().gameObject);
        });
    }

    /// <summary>
    /// Every Open reruns Setup. A non-null stat is shown in the lower status label. Each Open must
    /// be paired with one Close, because every call adds the action handlers again.
    /// </summary>
    public void Open(string stat =null)
    {
        Setup();
        // The first child is the visible panel that Close hides again.
        gameObject.transform.GetChild(0).gameObject.SetActive(true);

        if (stat != null)
        {
            Helper.SetStatusText(PasswordStatusText, stat);
        }

        // subscribe input event
        SELDERIOID.GetInstance().PlayerInput.actions.FindAction("Cancel").performed += CancelPerformed;
        SELDERIOID.GetInstance().PlayerInput.actions.FindAction("Submit").performed += SubmitPerformed;
    }

    public void Close()
    {
        gameObject.transform.GetChild(0).gameObject.SetActive(false);
        Helper.SetStatusText(EmailStatusText, string.Empty);
        Helper.SetStatusText(PasswordStatusText, string.Empty);
        Helper.ClearInputField(EmailField);
        Helper.ClearInputField(OTPField);

        // unsubscribe input event
        SELDERIOID.GetInstance().PlayerInput.actions.FindAction("Cancel").performed -= CancelPerformed;
        SELDERIOID.GetInstance().PlayerInput.actions.FindAction("Submit").performed -= SubmitPerformed;

    }

    /// <summary>
    /// For time &gt; 0, RequestOTPCD is formatted with the seconds as {0}, and resending stays
    /// blocked. The first frame of a 30-second countdown typically shows 29. At 0 the button
    /// re-enables if the email field is non-empty; only its length is checked, not its validity.
    /// </summary>
    void DisplayCDOTPBtn(int time)
    {
        if (time > 0)
        {
            OTPBtnText.text = string.Format(SELDERIOID.CurrentMessage.RequestOTPCD,time) ;
            RequestOTPButton.interactable = false;
            OTPBtnIsReady = false;
        }
        else
        {
            OTPBtnText.text = SELDERIOID.CurrentMessage.RequestOTPAgain ;
            RequestOTPButton.interactable = EmailField.text.Length > 0;
            OTPBtnIsReady = true;
        }
    }

    /// <summary>
    /// OTPSentDesc receives the email as {0} and the request id as {1}.
    /// </summary>
    void SetDesText(string requestId, string email)
    {
        EmailText.transform.parent.gameObject.SetActive(true);
        EmailText.text = String.Format(SELDERIOID.CurrentMessage.OTPSentDesc, email, requestId);
    }
}
}
