/*
 * Drives the second reset step, where the user enters a four-character OTP and a new password
 * twice. Open runs Setup, which clears the fields, rebuilds listeners and labels and marks the
 * resend button ready. Open then starts a resend countdown, shows the panel, writes the
 * description from SELDERIOID.ResetrequestId and the email, and subscribes to Cancel and Submit.
 * The field listeners keep ConfirmButton enabled only while CheckingInputField passes.
 * ResetIdConfirm sends the request id, OTP and password to the API, and ResetId requests a new OTP
 * for the stored Email and restarts the countdown.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using UnityEngine.InputSystem;

namespace Pritaza.Auth.Selderio
{
    public class ResetIDConfirm : MonoBehaviour
    {
        [SerializeField] private InputField OTPField;
        [SerializeField] private InputField PasswordField;
        [SerializeField] private InputField ConfirmPasswordField;
        [SerializeField] private Button ConfirmButton;
        [SerializeField] private Button BackButton;
        [SerializeField] private Button XButton;
        /// <summary>
        /// Index 0 holds OTP messages, 1 password messages and 2 confirmation messages, so the
        /// array needs at least three entries; clearing loops reset every entry.
        /// </summary>
        [SerializeField] private Text[] StatusText;
        [SerializeField] private Text EmailText;
        [SerializeField] private Toggle PasswordToggle;
        [SerializeField] private Toggle PasswordConfirmToggle;
        [SerializeField] private Button GetOTPButton;
        [SerializeField] private Text Title;
        [SerializeField] private Text OTPPlaceHolder;
        [SerializeField] private Text PasswordPlaceHolder;
        [SerializeField] private Text ConfirmPWPlaceHolder;
        [SerializeField] private Text ResetrBtnText;
        [SerializeField] private Text CancelText;
        
        /// <summary>
        /// Found in Setup as the first Text under GetOTPButton; DisplayCDOTPBtn writes to it, so
        /// Setup has to run before any countdown starts.
        /// </summary>
        private Text OTPBtnText;
        private bool OTPBtnIsReady;

        /// <summary>
        /// Set by Open and reused by ResetId, so a resend needs no email field on this screen.
        /// </summary>
        private string Email;
       
        public void Setup()
        {
            Helper.ClearInputField(OTPField);
            Helper.ClearInputField(PasswordField);
            Helper.ClearInputField(ConfirmPasswordField);
            foreach(Text text in StatusText)
            {
                Helper.SetStatusText(text,string.Empty);
            }

            ConfirmButton.onClick.RemoveAllListeners();
            ConfirmButton.onClick.AddListener(()=>ResetIdConfirm());

            BackButton.onClick.RemoveAllListeners();
            BackButton.onClick.AddListener(()=>{
                // Stops the countdown before leaving, so it stops updating the OTP button once the
                // screen closes.
                this.StopAllCoroutines();
                OTPBtnIsReady = SELDERIOID.GetInstance().CancelCooldownOTP(GetOTPButton);
                Close();
                SELDERIOID.GetInstance().LoginWithOTPMenu.Open(null);
            });

            XButton.onClick.RemoveAllListeners();
            XButton.onClick.AddListener(()=>{
                SELDERIOID.LoginResult result = new SELDERIOID.LoginResult("cancel",null,0,null);
                SELDERIOID.GetInstance().LoginCallback(result);
                Close();
                Destroy(SELDERIOID.GetInstance().gameObject);
            });

            ConfirmButton.interactable = false;

            // Assigned, not added, so each Setup replaces the validator instead of stacking another.
            OTPField.onValidateInput = delegate(string s, int i, char c){
                if(s.Length < 4)
                    return char.ToUpper(c);
                return '\0';
            };

            OTPField.onValueChanged.RemoveAllListeners();
            // Each of the three field listeners re-runs CheckingInputField with the new value of
            // the field that changed and the current text of the other two.
            OTPField.onValueChanged.AddListener((string value)=>{
                CheckingInputField(value,PasswordField.text,ConfirmPasswordField.text);
            });

            
            
            PasswordField.onValueChanged.RemoveAllListeners();
            PasswordField.onValueChanged.AddListener((string value)=>{
                CheckingInputField(OTPField.text,value,ConfirmPasswordField.text);

                // Gives live feedback in slot 1 whenever the password fails
                // Helper.IsValidatedPassword.
                if(!Helper.IsValidatedPassword(value))
                    Helper.SetStatusText(StatusText[1],SELDERIOID.CurrentMessage.SimplePassword);
                else
                    Helper.SetStatusText(StatusText[1],string.Empty);
            });

            ConfirmPasswordField.onValueChanged.RemoveAllListeners();
            ConfirmPasswordField.onValueChanged.AddListener((string value)=>{
                CheckingInputField(OTPField.text,PasswordField.text,value);

                // Compares against the password field on each edit of the confirmation and shows
                // the mismatch in slot 2.
                if(!string.Equals(PasswordField.text, value))
                    Helper.SetStatusText(StatusText[2],SELDERIOID.CurrentMessage.PasswordNotthesame);
                else
                    Helper.SetStatusText(StatusText[2],string.Empty);
            });


            PasswordToggle.onValueChanged.RemoveAllListeners();
            PasswordToggle.onValueChanged.AddListener((bool val)=>{
                // Each toggle switches password visibility for its own field only.
                Helper.ToggleShowPassword(val,PasswordField);
            });
            PasswordConfirmToggle.onValueChanged.RemoveAllListeners();
            PasswordConfirmToggle.onValueChanged.AddListener((bool val)=>{
                Helper.ToggleShowPassword(val,ConfirmPasswordField);
            });

            GetOTPButton.onClick.RemoveAllListeners();
            GetOTPButton.onClick.AddListener(()=>ResetId());
            OTPBtnText = GetOTPButton.transform.GetComponentInChildren<Text>();
            // The button text is reset here because a previous countdown may have left the
            // countdown text on it.
            OTPBtnText.text = SELDERIOID.CurrentMessage.RequestOTP;

            OTPBtnIsReady = true;

            Title.text = SELDERIOID.CurrentMessage.ResetText;
            OTPPlaceHolder.text = SELDERIOID.CurrentMessage.OTPPlaceHolder;
            PasswordPlaceHolder.text = SELDERIOID.CurrentMessage.PasswordPlaceHolder;
            ConfirmPWPlaceHolder.text = SELDERIOID.CurrentMessage.ConfirmPWPlaceHolder;
            ResetrBtnText.text =SELDERIOID.CurrentMessage.ConfirmResetText;

            CancelText.text = SELDERIOID.CurrentMessage.CancelText;
        }


        /// <summary>
        /// Resends the OTP for the stored Email. Because this screen has no email field, "email
        /// required" and "email not exists" return the user to ResetIDMenu with Tryagain instead of
        /// showing an inline message.
        /// </summary>
        private void ResetId()
        {
            SELDERIOID.GetInstance().api.ResetPasswordWithOtp(Email,(API.OtpRequestResult result)=>{
                if(result.status == "network error")
                {
                    Close();
                    SELDERIOID.GetInstance().Internetresult.Open(null,null,null);
                    return;
                }
                if(result.status != "ok")
                {
                    if(result.status == "email required")
                    {
                        Close();
                        SELDERIOID.GetInstance().ResetIDMenu.Open(SELDERIOID.CurrentMessage.Tryagain);
                        return;
                    }

                    if(result.status == "email not exists")
                    {
                        Close();
                        SELDERIOID.GetInstance().ResetIDMenu.Open(SELDERIOID.CurrentMessage.Tryagain);
                        return;
                    }

                    SELDERIOID.LoginResult r = new SELDERIOID.LoginResult(result.status, null,0,null);
                    SELDERIOID.GetInstance().LoginCallback.Invoke(r);
                    Close();
                    Destroy(SELDERIOID.GetInstance().gameObject);
                    return;
                }
                // On success, the new request id replaces the old one, focus moves on through
                // Helper.SelectNextInputfield, the countdown restarts, and the description is
                // rewritten with the new id.
                SELDERIOID.ResetrequestId = result.requestId;
                Helper.SelectNextInputfield();
                DoCountDownOTP();
                SetDesText(result.requestId,Email);
            });
        }

        /// <summary>
        /// Requires all three conditions: an OTP of exactly 4 characters, a password that passes
        /// Helper.IsValidatedPassword, and an identical confirmation. For example, "AB12" plus a
        /// passing password typed twice enables the button, while "AB1" keeps it off.
        /// </summary>
        private void CheckingInputField(string otpfieldtext, string passwordtext,string passwordconfirmtext)
        {
            ConfirmButton.interactable =  otpfieldtext.Length == 4 && Helper.IsValidatedPassword(passwordtext) && string.Equals(passwordtext,passwordconfirmtext);
        }

        private void ResetIdConfirm()
        {
            // Disabled so a pending request can't be sent again; after an inline error it stays
            // off until an edit re-runs CheckingInputField.
            ConfirmButton.interactable = false;
            foreach(Text text in StatusText)
            {
                Helper.SetStatusText(text,string.Empty);
            }

            if(PasswordField.text != ConfirmPasswordField.text)
            {
                Helper.SetStatusText(StatusText[2],SELDERIOID.CurrentMessage.PasswordNotthesame);
                return;
            }
            // Sends the request id held in SELDERIOID.ResetrequestId, set by ResetID or by a later
            // resend, together with the OTP and the new password.
            SELDERIOID.GetInstance().api.ResetPasswordWithOtpConfirm(SELDERIOID.ResetrequestId,OTPField.text,PasswordField.text,(API.NullResult result)=>{
                if(result.status == "network error")
                {
                    Close();
                    SELDERIOID.GetInstance().Internetresult.Open(null,null,null);
                    return;
                }
                if(result.status != "ok")
                {
                    // OTP problems are shown in slot 0 so the user can retype; an expired OTP or a
                    // missing id instead sends the user back to ResetIDMenu.
                    if(result.status == "incorrect otp")
                    {
                        Helper.SetStatusText(StatusText[0],SELDERIOID.CurrentMessage.IncorrectOTP);
                        return;
                    }
                    else if(result.status == "otp required")
                    {
                        Helper.SetStatusText(StatusText[0],SELDERIOID.CurrentMessage.OTPRequired);
                        return;
                    }
                    else if(result.status == "otp expired")
                    {
                        // Close runs before the next screen opens, so this screen's input
                        // subscriptions are removed first; the stored request id is then set to
                        // null.
                        Close();
                        SELDERIOID.GetInstance().ResetIDMenu.Open(SELDERIOID.CurrentMessage.ExpiredOTP);
                        SELDERIOID.ResetrequestId = null;
                        return;
                    }
                    else if(result.status == "id required")
                    {                        
                        Close();
                        SELDERIOID.GetInstance().ResetIDMenu.Open(SELDERIOID.CurrentMessage.Tryagain);
                        SELDERIOID.ResetrequestId = null;
                        return;
                    }
                    else if(result.status == "password required")
                    {
                        // Password problems reported by the server are shown in slot 1, next to
                        // the password field.
                        Helper.SetStatusText(StatusText[1],SELDERIOID.CurrentMessage.PasswordRequired);
                        return;
                    }
                    else if(result.status == "simple password")
                    {
                        Helper.SetStatusText(StatusText[1],SELDERIOID.CurrentMessage.SimplePassword);
                        return;
                    }
                    else if(result.status == "short password")
                    {
                        Helper.SetStatusText(StatusText[1],SELDERIOID.CurrentMessage.ShortPassword);
                        return;
                    }
                    else
                    {
                        // Any other status goes to the login caller unchanged, and the SELDERIOID
                        // object is destroyed.
                        SELDERIOID.LoginResult r = new SELDERIOID.LoginResult(result.status, null,0,null);
                        SELDERIOID.GetInstance().LoginCallback(r);
                        Close();
                        Destroy(SELDERIOID.GetInstance().gameObject);
                        return;
                    }
                }
                // Success opens the result screen with the reset texts, then this screen closes.
                SELDERIOID.GetInstance().Registersuccessresult.Open(SELDERIOID.CurrentMessage.ResetSuccess,SELDERIOID.CurrentMessage.GotoLoginDesc,SELDERIOID.CurrentMessage.GotoLoginText);
                Close();
            });
        }


        public void Close()
        {
            // Hides the panel and clears all fields and messages, so the next Open starts empty.
            transform.GetChild(0).gameObject.SetActive(false);
            Helper.ClearInputField(OTPField);
            Helper.ClearInputField(PasswordField);
            Helper.ClearInputField(ConfirmPasswordField);
            foreach(Text text in StatusText)
            {
                Helper.SetStatusText(text,string.Empty);
            }

            // Removes the handlers that Open added; Open and Close must alternate or each key
            // press runs them twice.
            SELDERIOID.GetInstance().PlayerInput.actions.FindAction("Cancel").performed -= CancelPerformed;
            SELDERIOID.GetInstance().PlayerInput.actions.FindAction("Submit").performed -= SubmitPerformed;
        }

        private void SubmitPerformed(InputAction.CallbackContext context)
        {
            Button button;
            GameObject selected = EventSystem.current.currentSelectedGameObject;
            // Triggers Confirm only when no Button has focus and the button is enabled; with a
            // Button focused, this handler does nothing.
            if(selected == null || !selected.TryGetComponent<Button>(out button))
            {
                if(ConfirmButton.interactable)
                    ConfirmButton.onClick.Invoke();
            }          
        }

        private void CancelPerformed(InputAction.CallbackContext context)
        {
            // Cancel goes through the Back handler, so it also stops the countdown before leaving.
            BackButton.onClick.Invoke();
        }


        public void Open(string email)
        {
            // Setup must come first: it sets OTPBtnText, which the countdown started next writes
            // to.
            Setup();
            DoCountDownOTP();
            
            transform.GetChild(0).gameObject.SetActive(true);
            // Uses the request id stored by ResetID; Email is saved for later resends.
            SetDesText(SELDERIOID.ResetrequestId,email);
            Email = email;

            SELDERIOID.GetInstance().PlayerInput.actions.FindAction("Cancel").performed += CancelPerformed;
            SELDERIOID.GetInstance().PlayerInput.actions.FindAction("Submit").performed += SubmitPerformed;
        }

        private void SetDesText(string requestId,string email)
        {
            // The format string receives the email as argument 0 and the request id as argument 1.
            EmailText.text = string.Format( SELDERIOID.CurrentMessage.OTPSentDesc,email,requestId);
        }
        public void DoCountDownOTP()
        {
            // Stops any earlier countdown first, so a reopened screen or a resend leaves only one
            // updating the button.
            StopAllCoroutines();
            // Each value the coroutine reports is passed to DisplayCDOTPBtn, which sets the
            // button's text and state from it.
            StartCoroutine(SELDERIOID.GetInstance().OTPBtnCountDown((int remain)=>{
                DisplayCDOTPBtn(remain);
            }, 30f));
        }

        /// <summary>
        /// A positive time shows RequestOTPCD formatted with the count and locks the button; zero
        /// or less shows RequestOTPAgain and unlocks it. For example, 12 shows the countdown text
        /// with 12, while 0 allows a resend.
        /// </summary>
        private void DisplayCDOTPBtn(int time)
        {
            if(time > 0)
            {
                OTPBtnText.text = string.Format(SELDERIOID.CurrentMessage.RequestOTPCD,time);
                GetOTPButton.interactable = false;
                OTPBtnIsReady = false;
                return;
            }
            OTPBtnText.text = SELDERIOID.CurrentMessage.RequestOTPAgain;
            GetOTPButton.interactable = true;
            OTPBtnIsReady = true;
        }
    }
}
