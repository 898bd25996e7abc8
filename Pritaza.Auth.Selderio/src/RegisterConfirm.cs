/*
 * Runs the last step of registration. Open(email) rebuilds listeners through Setup, starts the
 * 30-second resend countdown, shows the panel and fills the description with the email and
 * SELDERIOID.RegisterrequestId. Confirm stays disabled until the code has 4 characters, the
 * password passes Helper.IsValidatedPassword and both password entries match. Registerconfirm then
 * sends the request id, code and password through the api and routes the reply to an inline error,
 * back to the register panel, to a success panel, or to a LoginResult callback. The resend button
 * calls Register again with the stored email, replaces the shared request id and restarts the
 * countdown. The Cancel and Submit input actions are subscribed in Open and removed in Close.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Pritaza.Auth.Selderio;
using UnityEngine.InputSystem;

namespace Pritaza.Auth.Selderio
{
    /// <summary>
    /// Final registration step. The player enters the emailed 4-character code and a password,
    /// which is then confirmed against the request id in SELDERIOID.RegisterrequestId.
    /// </summary>
    public class RegisterConfirm : MonoBehaviour
    {
        [SerializeField]
        private InputField OTPField;
        [SerializeField]
        private InputField PasswordField;
        [SerializeField]
        private InputField ConfirmPasswordField;
        [SerializeField]
        private Button ConfirmButton;
        [SerializeField]
        private Button BackButton;
        [SerializeField]
        private Button XButton;
        /// <summary>
        /// Indexed by the handlers below: 0 for code messages, 1 for password messages, 2 for the
        /// confirmation mismatch. The array therefore needs at least three entries.
        /// </summary>
        [SerializeField]
        private Text[] StatusText;
        [SerializeField]
        private Text EmailText;
        [SerializeField]
        private Toggle PasswordToggle;
        [SerializeField]
        private Toggle PasswordConfirmToggle;
        [SerializeField]
        private Button GetOTPButton;
        /// <summary>
        /// Not serialized. Setup finds it among GetOTPButton's children, so DisplayCDOTPBtn needs
        /// Setup to have run first.
        /// </summary>
        private Text OTPBtnText;
        [SerializeField]
        private Text Title;
        [SerializeField]
        private Text OTPPlaceHolder;
        [SerializeField]
        private Text PasswordPlaceHolder;
        [SerializeField]
        private Text ConfirmPWPlaceHolder;
        [SerializeField]
        private Text RegisterBtnText;
        [SerializeField]
        private Text CancelText;

        /// <summary>
        /// Follows whether the resend button is usable. DisplayCDOTPBtn sets it, Setup sets it, and
        /// the Back handler sets it from CancelCooldownOTP.
        /// </summary>
        private bool OTPBtnIsReady;
        /// <summary>
        /// Set in Open and used by the resend handler to request a new code for the same address.
        /// </summary>
        string Email;        
        

        /// <summary>
        /// Clears the three fields and every status text, then rebinds each listener after removing
        /// the old ones, so repeated Opens keep one handler per event.
        /// </summary>
        public void Setup()
        {
            Helper.ClearInputField(OTPField);
            Helper.ClearInputField(PasswordField);
            Helper.ClearInputField(ConfirmPasswordField);
            foreach (var i in StatusText)
            {
                Helper.SetStatusText(i, string.Empty);
            }
            ConfirmButton.onClick.RemoveAllListeners();
            ConfirmButton.onClick.AddListener(Registerconfirm);
            BackButton.onClick.RemoveAllListeners();
            BackButton.onClick.AddListener(() =>
            {
                // Stops the running countdown before leaving, stores CancelCooldownOTP's result in
                // OTPBtnIsReady, then returns to the OTP-login panel.
                StopAllCoroutines();
                OTPBtnIsReady = SELDERIOID.GetInstance().CancelCooldownOTP(GetOTPButton);
                Close();
                SELDERIOID.GetInstance().LoginWithOTPMenu.Open();
            });
            XButton.onClick.RemoveAllListeners();
            XButton.onClick.AddListener(() =>
            {
                // Reports "cancel" with no token and destroys the SELDERIOID object, ending the
                // whole flow.
                var cb = new SELDERIOID.LoginResult("cancel", null, 0, null);
                SELDERIOID.GetInstance().LoginCallback(cb);
                Close();
                Destroy(SELDERIOID.GetInstance().gameObject);
            });
            // The fields were just cleared, so none of the three conditions in CheckingInputField
            // can hold yet.
            ConfirmButton.interactable = false;
            // Assigned, not added, so each Setup replaces the validator. It truncates to 4
            // characters and uppercases the input. Returning '\0' rejects the typed character.
            OTPField.onValidateInput = (s, i, c) =>
              {
                  if (s.Length >= 4)
                  {
                      return '\0';
                  }
                  return Char.ToUpper(c);
              };
            OTPField.onValueChanged.RemoveAllListeners();
            OTPField.onValueChanged.AddListener((string value) =>
            {
                // Each field handler passes its new value together with the other two fields'
                // current texts, so the button state always reflects the latest input.
                CheckingInputField(value, PasswordField.text, ConfirmPasswordField.text);
            });
            PasswordField.onValueChanged.RemoveAllListeners();
            PasswordField.onValueChanged.AddListener((string value) =>
            {
                CheckingInputField(OTPField.text, value, ConfirmPasswordField.text);
                // Updates the inline password message on every change. The button state was
                // already set by CheckingInputField above.
                if (!Helper.IsValidatedPassword(value))
                {
                    Helper.SetStatusText(StatusText[1], SELDERIOID.CurrentMessage.SimplePassword);
                }
                else
                {
                    Helper.SetStatusText(StatusText[1], string.Empty);
                }
            });
            ConfirmPasswordField.onValueChanged.RemoveAllListeners();
            ConfirmPasswordField.onValueChanged.AddListener((string value) =>
            {
                CheckingInputField(OTPField.text, PasswordField.text, value);
                // String.Equals on two strings compares ordinally, so "Abc" and "abc" count as
                // different.
                if (!String.Equals(PasswordField.text, value)){
                    Helper.SetStatusText(StatusText[2], SELDERIOID.CurrentMessage.PasswordNotthesame);
                }
                else
                {
                    Helper.SetStatusText(StatusText[2], string.Empty);
                }
            });
            PasswordToggle.onValueChanged.RemoveAllListeners();
            PasswordToggle.onValueChanged.AddListener((bool val) =>
            {
                Helper.ToggleShowPassword(val, PasswordField);
            });
            PasswordConfirmToggle.onValueChanged.RemoveAllListeners();
            PasswordConfirmToggle.onValueChanged.AddListener((bool val) =>
            {
                Helper.ToggleShowPassword(val, ConfirmPasswordField);
            });
            GetOTPButton.onClick.RemoveAllListeners();
            GetOTPButton.onClick.AddListener(() =>
            {
                // Resends using the address stored by Open, not a field on this panel.
                SELDERIOID.GetInstance().api.Register(Email, r =>
                {
                    if (r.status == "network error")
                    {
                        Close();
                        SELDERIOID.GetInstance().Internetresult.Open();
                        return;
                    }
                    if (r.status != "ok")
                    {
                        // A missing or already registered email sends the player back to the
                        // register panel with the Tryagain message.
                        if (r.status == "email required")
                        {
                            Close();
                            SELDERIOID.GetInstance().RegisterMenu.Open(SELDERIOID.CurrentMessage.Tryagain);
                        }
                        else if (r.status == "email exists")
                        {
                            Close();
                            SELDERIOID.GetInstance().RegisterMenu.Open(SELDERIOID.CurrentMessage.Tryagain);
                        }
                        else
                        {
                            // Any other failure ends the flow and hands the status to the caller.
                            var cb = new SELDERIOID.LoginResult(r.status, null, 0, null);
                            SELDERIOID.GetInstance().LoginCallback(cb);
                            Close();
                            Destroy(SELDERIOID.GetInstance().gameObject);
                        }
                        return;
                    }
                    // Overwrites the shared request id, so the next confirm uses the newest
                    // request. Focus then moves on, the countdown restarts and the description
                    // shows the new id.
                    SELDERIOID.RegisterrequestId = r.requestId;
                    Helper.SelectNextInputfield();
                    DoCountDownOTP();
                    SetDesText(r.requestId, Email);
                });
            });
            OTPBtnText = GetOTPButton.transform.GetComponentInChildren<Text>();
            OTPBtnText.text = SELDERIOID.CurrentMessage.RequestOTP;
            OTPBtnIsReady = true;

            Title.text = SELDERIOID.CurrentMessage.SignUpWithSelderio;
            OTPPlaceHolder.text = SELDERIOID.CurrentMessage.OTPPlaceHolder;
            PasswordPlaceHolder.text = SELDERIOID.CurrentMessage.PasswordPlaceHolder;
            ConfirmPWPlaceHolder.text = SELDERIOID.CurrentMessage.ConfirmPWPlaceHolder;
            RegisterBtnText.text = SELDERIOID.CurrentMessage.ConfirmRegisterText;
            CancelText.text = SELDERIOID.CurrentMessage.CancelText;
        }
        private void CheckingInputField(string otpfieldtext, string passwordtext, string passwordconfirmtext)
        {
            // Example: "AB12" with the same accepted password typed twice enables the button;
            // "AB1" keeps it disabled whatever the passwords are. The validator never lets the
            // code exceed 4 characters, so Length == 4 means complete.
            ConfirmButton.interactable = (otpfieldtext.Length == 4 && Helper.IsValidatedPassword(passwordtext) && String.Equals(passwordtext, passwordconfirmtext));
        }
        private void Registerconfirm()
        {
            // Disabled before the request so clicks cannot send duplicates, and all old messages
            // are cleared first.
            ConfirmButton.interactable = false;
            foreach (var i in StatusText)
            {
                Helper.SetStatusText(i, string.Empty);
            }
            // Rechecks the match at submit time. On a mismatch it shows the message and returns,
            // and Confirm stays disabled until a field changes.
            if (PasswordField.text != ConfirmPasswordField.text)
            {
                Helper.SetStatusText(StatusText[2], SELDERIOID.CurrentMessage.PasswordNotthesame);
                return;
            }
            SELDERIOID.GetInstance().api.RegisterConfirm(SELDERIOID.RegisterrequestId, OTPField.text, PasswordField.text, r =>
            {
                if (r.status == "network error")
                {
                    Close();
                    SELDERIOID.GetInstance().Internetresult.Open();
                    return;
                }
                if (r.status != "ok")
                {
                    // Errors about the code show under the code field and keep the panel open, so
                    // the player can retry.
                    if (r.status == "incorrect otp")
                    {
                        Helper.SetStatusText(StatusText[0], SELDERIOID.CurrentMessage.IncorrectOTP);
                    }
                    else if (r.status == "otp required")
                    {
                        Helper.SetStatusText(StatusText[0], SELDERIOID.CurrentMessage.OTPRequired);
                    }
                    else if (r.status == "otp expired")
                    {
                        // An expired code sends the player back to the register panel and clears
                        // the stored request id, so that id cannot be confirmed again.
                        Close();
                        SELDERIOID.GetInstance().RegisterMenu.Open(SELDERIOID.CurrentMessage.ExpiredOTP);
                        SELDERIOID.RegisterrequestId = null;
                    }
                    else if (r.status == "id required")
                    {
                        // A missing id is handled like an expired one, but the register panel
                        // shows the Tryagain message instead.
                        Close();
                        SELDERIOID.GetInstance().RegisterMenu.Open(SELDERIOID.CurrentMessage.Tryagain);
                        SELDERIOID.RegisterrequestId = null;
                    }
                    else if (r.status == "password required")
                    {
                        // Password errors from the server show under the password field, index 1.
                        Helper.SetStatusText(StatusText[1], SELDERIOID.CurrentMessage.PasswordRequired);
                    }
                    else if (r.status == "simple password")
                    {
                        Helper.SetStatusText(StatusText[1], SELDERIOID.CurrentMessage.SimplePassword);
                    }
                    else if (r.status == "short password")
                    {
                        Helper.SetStatusText(StatusText[1], SELDERIOID.CurrentMessage.ShortPassword);
                    }
                    else
                    {
                        var cb = new SELDERIOID.LoginResult(r.status, null, 0, null);
                        SELDERIOID.GetInstance().LoginCallback(cb);
                        Close();
                        Destroy(SELDERIOID.GetInstance().gameObject);
                    }
                    return;
                }
                // On success, no LoginCallback is made. The success panel gets its title,
                // description and button text, and the player must then sign in separately.
                SELDERIOID.GetInstance().Registersuccessresult.Open(
                    SELDERIOID.CurrentMessage.RegistrationSuccess,
                    SELDERIOID.CurrentMessage.GotoLoginDesc,
                    SELDERIOID.CurrentMessage.GotoLoginText);
                Close();
                return;
            });
        }
        /// <summary>
        /// Hides only the first child and clears the input and messages. Removing the action
        /// subscriptions undoes exactly what Open added.
        /// </summary>
        public void Close()
        {
            gameObject.transform.GetChild(0).gameObject.SetActive(false);
            Helper.ClearInputField(OTPField);
            Helper.ClearInputField(PasswordField);
            Helper.ClearInputField(ConfirmPasswordField);
            foreach (var i in StatusText)
            {
                Helper.SetStatusText(i, string.Empty);
            }
            SELDERIOID.GetInstance().PlayerInput.actions.FindAction("Cancel").performed -= CancelPerformed;
            SELDERIOID.GetInstance().PlayerInput.actions.FindAction("Submit").performed -= SubmitPerformed;
        }
        /// <summary>
        /// With no Button selected, Submit triggers Confirm only if it is enabled. A selected
        /// button is left alone, so Confirm does not fire as well.
        /// </summary>
        private void SubmitPerformed(UnityEngine.InputSystem.InputAction.CallbackContext context)
        {
            Button button;
            var selected = EventSystem.current.currentSelectedGameObject;
            var result = selected != null && selected.TryGetComponent<Button>(out button);
            if (!result)
            {
                if (ConfirmButton.interactable) ConfirmButton.onClick.Invoke();
            }
        }
        /// <summary>
        /// Cancel maps to Back, not X. It returns to the OTP-login panel instead of ending the
        /// flow.
        /// </summary>
        private void CancelPerformed(UnityEngine.InputSystem.InputAction.CallbackContext context)
        {

            BackButton.onClick.Invoke();
        }
        /// <summary>
        /// Expects SELDERIOID.RegisterrequestId to have been set by the earlier register step.
        /// Setup must come before DoCountDownOTP because it assigns OTPBtnText. The resend button
        /// is locked for the first 30 seconds after opening.
        /// </summary>
        public void Open(string email)
        {
            Setup();
            DoCountDownOTP();
            gameObject.transform.GetChild(0).gameObject.SetActive(true);
            SetDesText(SELDERIOID.RegisterrequestId, email);
            Email = email;
            SELDERIOID.GetInstance().PlayerInput.actions.FindAction("Cancel").performed += CancelPerformed;
            SELDERIOID.GetInstance().PlayerInput.actions.FindAction("Submit").performed += SubmitPerformed;
        }
        private void SetDesText(string requestId, string email)
        {
            // The email fills placeholder {0} of OTPSentDesc and the request id fills {1}.
            EmailText.text = string.Format(SELDERIOID.CurrentMessage.OTPSentDesc, email, requestId);
            return;
        }

        /// <summary>
        /// For example, time 12 shows RequestOTPCD formatted with 12 and keeps the button disabled.
        /// Any value of 0 or less shows RequestOTPAgain and enables the button.
        /// </summary>
        private void DisplayCDOTPBtn(int time)
        {
            // Button will display disable until countdown complete
            if (time > 0)
            {
                OTPBtnText.text = String.Format(SELDERIOID.CurrentMessage.RequestOTPCD, time);
                GetOTPButton.interactable = false;
                OTPBtnIsReady = false;
            }
            // Button will active then countdown(30s) complete
            else
            {
                OTPBtnText.text = SELDERIOID.CurrentMessage.RequestOTPAgain;
                GetOTPButton.interactable = true;
                OTPBtnIsReady = true;
            }
        }
        /// <summary>
        /// Public, and also called after a successful resend to restart the lock.
        /// </summary>
        public void DoCountDownOTP()
        {
            // Counts down from 30 seconds, calling DisplayCDOTPBtn with the remaining seconds on
            // each tick; any earlier countdown is stopped first, so only one updates the button.
            StopAllCoroutines();
            StartCoroutine(SELDERIOID.GetInstance().OTPBtnCountDown(i => { DisplayCDOTPBtn(i); }, 30));
        }
    }
}
