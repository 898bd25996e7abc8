/*
 * Drives the email-and-password sign-in panel. Open runs Setup to bind button, field and toggle
 * listeners, shows the panel's first child and subscribes the Cancel and Submit input actions;
 * Close hides it, clears fields and status texts and removes those subscriptions. Login sends the
 * credentials through SELDERIOID's api, and the reply either shows an inline error, switches to
 * the network-error panel, or reports a LoginResult through LoginCallback and destroys the
 * SELDERIOID object. The other buttons close this panel and open the register, reset or OTP-login
 * panels held by the shared SELDERIOID instance.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Pritaza.Auth.Selderio;
using UnityEngine.InputSystem;

namespace Pritaza.Auth.Selderio
{
    public class LoginWithPassword: MonoBehaviour
    {
        [SerializeField]
        private InputField EmailField;
        [SerializeField]
        private InputField passwordField;
        [SerializeField]
        private Button LoginButton;
        [SerializeField]
        private Button LoginwithOTPBtn;
        [SerializeField]
        private Button XButton;
        [SerializeField]
        private Button RegisterButton;
        [SerializeField]
        private Button ForgetPasswordButton;
        [SerializeField]
        private Text EmailStatusText;
        [SerializeField]
        private Text PasswordStatusText;
        [SerializeField]
        private Toggle ShowPwToggle;
        [SerializeField]
        private Text Title;
        [SerializeField]
        private Text EmailPlaceHolder;
        [SerializeField]
        private Text PasswordPlaceHolder;
        [SerializeField]
        private Text LoginBtnText;
        [SerializeField]
        private Text LoginWithOtpText;
        [SerializeField]
        private Text RegisterText;
        [SerializeField]
        private Text ResetText;
        [SerializeField]
        private RectTransform rect;

        /// <summary>
        /// Rebinds every handler after RemoveAllListeners, so repeated Open calls never stack
        /// duplicate handlers, then writes the localized labels from SELDERIOID.CurrentMessage.
        /// </summary>
        public void Setup()
        {
            Helper.SetStatusText(EmailStatusText, string.Empty);
            Helper.SetStatusText(PasswordStatusText, string.Empty);
            // Starts disabled because Close empties both fields; only the onValueChanged handlers
            // below can enable it.
            LoginButton.interactable = false;
            LoginButton.onClick.RemoveAllListeners();
            LoginButton.onClick.AddListener(Login);
            XButton.onClick.RemoveAllListeners();
            // Reports "cancel" with no token, expiry 0 and no email, then ends the whole flow. The
            // callback runs before Destroy, while GetInstance still returns the live object.
            XButton.onClick.AddListener(() =>
            {
                var cb = new SELDERIOID.LoginResult("cancel", null, 0, null);
                SELDERIOID.GetInstance().LoginCallback(cb);
                Close();
                Destroy(SELDERIOID.GetInstance().gameObject);
            });
            RegisterButton.onClick.RemoveAllListeners();
            RegisterButton.onClick.AddListener(() =>
            {
                Close();
                SELDERIOID.GetInstance().RegisterMenu.Open();
            });
            ForgetPasswordButton.onClick.RemoveAllListeners();
            ForgetPasswordButton.onClick.AddListener(() =>
            {
                Close();
                SELDERIOID.GetInstance().ResetIDMenu.Open();
            });
            EmailField.onValueChanged.RemoveAllListeners();
            EmailField.onValueChanged.AddListener((string value) => {
                LoginButton.interactable = (Helper.IsValidatedMail(value) && passwordField.text.Length>0);
                
            });
            passwordField.onValueChanged.RemoveAllListeners();
            passwordField.onValueChanged.AddListener((string value) =>
            {
                LoginButton.interactable = (Helper.IsValidatedMail(EmailField.text) && value.Length > 0);
            });
            ShowPwToggle.onValueChanged.RemoveAllListeners();
            ShowPwToggle.onValueChanged.AddListener((bool val) =>
             {
                 Helper.ToggleShowPassword(val, passwordField);
             });
            // Cleared first like the others, so every Open keeps one trim-and-lowercase handler.
            EmailField.onEndEdit.RemoveAllListeners();
            EmailField.onEndEdit.AddListener((string val) =>
            {
                EmailField.text = EmailField.text.Trim();
                EmailField.text = EmailField.text.ToLowerInvariant();
            });
            LoginwithOTPBtn.onClick.RemoveAllListeners();
            LoginwithOTPBtn.onClick.AddListener(() =>
            {
                Close();
                SELDERIOID.GetInstance().LoginWithOTPMenu.Open();
            });

            Title.text = SELDERIOID.CurrentMessage.SignInWithSelderio;
            EmailPlaceHolder.text = SELDERIOID.CurrentMessage.EmailPlaceHolder;
            PasswordPlaceHolder.text = SELDERIOID.CurrentMessage.PasswordPlaceHolder;
            RegisterText.text = SELDERIOID.CurrentMessage.RegisterText;
            LoginWithOtpText.text = SELDERIOID.CurrentMessage.LoginWithOtpText;
            ResetText.text = SELDERIOID.CurrentMessage.ForgetPassword;
            LoginBtnText.text = SELDERIOID.CurrentMessage.LoginButtonText;

            // Rebuilds the layout now, so the panel fits the new label lengths in this frame
            // instead of after the next layout pass.
            LayoutRebuilder.ForceRebuildLayoutImmediate(rect);

        }
        /// <summary>
        /// Runs only while this panel is open. If the selected object is a Button, nothing happens
        /// here, so Submit on that button does not also fire Login; otherwise Login fires only if
        /// the button is enabled.
        /// </summary>
        private void SubmitPerformed(UnityEngine.InputSystem.InputAction.CallbackContext context)
        {
            Button button;
            var selected = EventSystem.current.currentSelectedGameObject;
            var result = selected != null && selected.TryGetComponent<Button>(out button);
            if (!result)
            {
                if (LoginButton.interactable) LoginButton.onClick.Invoke();
            }
        }
        /// <summary>
        /// Cancel behaves like the X button: it reports "cancel" and destroys the SELDERIOID
        /// object.
        /// </summary>
        private void CancelPerformed(UnityEngine.InputSystem.InputAction.CallbackContext context)
        {

            XButton.onClick.Invoke();
        }
        private void Login()
        {
            // Disabled before the request so repeated clicks cannot send duplicates. After an
            // inline error it stays disabled until the player edits a field.
            LoginButton.interactable = false;
            SELDERIOID.GetInstance().api.LoginWithPassword(EmailField.text, passwordField.text, res =>
            {
                // Clears old messages, so only this reply's error is shown.
                Helper.SetStatusText(EmailStatusText, string.Empty);
                Helper.SetStatusText(PasswordStatusText, string.Empty);
                if (res.status == "network error")
                {
                    // No LoginCallback is made here; the flow continues in the network-error
                    // panel.
                    Close();
                    SELDERIOID.GetInstance().Internetresult.Open();
                    return;
                }
                if (res.status != "ok")
                {
                    // An unknown email and a wrong password show the same message, under the
                    // password field.
                    if (res.status == "email not exists" || res.status== "incorrect password")
                    {
                        Helper.SetStatusText(PasswordStatusText, SELDERIOID.CurrentMessage.IncorrectEmailorPassword);
                    }
                    else if (res.status == "email required")
                    {
                        Helper.SetStatusText(EmailStatusText, SELDERIOID.CurrentMessage.EmailRequired);
                    }
                    else if (res.status == "password required")
                    {
                        Helper.SetStatusText(PasswordStatusText, SELDERIOID.CurrentMessage.PasswordRequired);
                    }
                    else if (res.status == "app_id required" || res.status== "game not define")
                    {
                        // These statuses end the flow like any other unknown failure, but also log
                        // a warning.
                        Debug.LogWarning("SelderioID: App id is incorrect");
                        var cb = new SELDERIOID.LoginResult(res.status, null, 0, null);
                        SELDERIOID.GetInstance().LoginCallback(cb);
                        Close();
                        Destroy(SELDERIOID.GetInstance().gameObject); 
                        return;
                    }
                    else
                    {
                        // Any other non-ok status goes to the caller unchanged as the LoginResult
                        // status.
                        var cb = new SELDERIOID.LoginResult(res.status, null, 0, null);
                        SELDERIOID.GetInstance().LoginCallback(cb);
                        Close();
                        Destroy(SELDERIOID.GetInstance().gameObject);
                    }
                    return;
                }
                // The email is read from the field before Close, because Close clears it. The
                // result is saved only after the callback has run.
                var _result = new SELDERIOID.LoginResult("ok", res.accessToken, res.expiresIn, EmailField.text);
                SELDERIOID.GetInstance().LoginCallback(_result);
                Helper.SaveLoginData(_result);
                Close();
                Destroy(SELDERIOID.GetInstance().gameObject); 
                return;
            });

            return;
        }
        /// <summary>
        /// The optional stat is shown under the password field, so another panel can open this one
        /// with a message. Setup runs before the panel is shown. Close removes the action
        /// subscriptions, so each Open is paired with a Close.
        /// </summary>
        public void Open(string stat = null)
        {
            Setup();
            
            gameObject.transform.GetChild(0).gameObject.SetActive(true);
            if (stat != null)
            {
                Helper.SetStatusText(PasswordStatusText, stat);

            }
            SELDERIOID.GetInstance().PlayerInput.actions.FindAction("Cancel").performed += CancelPerformed;
            SELDERIOID.GetInstance().PlayerInput.actions.FindAction("Submit").performed += SubmitPerformed;
        }
        /// <summary>
        /// Hides only the first child, so this component stays active and can be reopened.
        /// </summary>
        public void Close()
        {
            gameObject.transform.GetChild(0).gameObject.SetActive(false);
            Helper.ClearInputField(EmailField);
            Helper.ClearInputField(passwordField);
            Helper.SetStatusText(EmailStatusText, string.Empty);
            Helper.SetStatusText(PasswordStatusText, string.Empty);
            SELDERIOID.GetInstance().PlayerInput.actions.FindAction("Cancel").performed -= CancelPerformed;
            SELDERIOID.GetInstance().PlayerInput.actions.FindAction("Submit").performed -= SubmitPerformed;
        }
    }
}
