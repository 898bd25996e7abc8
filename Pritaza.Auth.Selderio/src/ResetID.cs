/*
 * Drives the password-reset email screen. Open runs Setup, shows the first child panel and
 * subscribes to the Cancel and Submit input actions, while Close hides the panel, clears the form
 * and unsubscribes. The OTP button is enabled only for text that Helper.IsValidatedMail accepts,
 * and pressing it, directly or through Submit, runs ResetId. ResetId sends the address to
 * api.ResetPasswordWithOtp. It routes the result to an inline message, the network-error screen,
 * the login callback, or ResetIDConfirmMenu, with the request id stored in
 * SELDERIOID.ResetrequestId.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using UnityEngine.InputSystem;

namespace Pritaza.Auth.Selderio
{
    public class ResetID : MonoBehaviour
    {
        [SerializeField] private InputField EmailField;
        [SerializeField] private Button GetotpButton;
        [SerializeField] private Button BackButton;
        [SerializeField] private Button XButton;
        [SerializeField] private Text StatusText;
        [SerializeField] private Text Title;
        [SerializeField] private Text EmailPlaceHolder;
        [SerializeField] private Text OTPReqBtnText;
        [SerializeField] private Text Cancel;

        /// <summary>
        /// Rebuilds every listener from scratch, emptying each list first, so repeated Opens leave
        /// one handler per event.
        /// </summary>
        public void Setup()
        {
            Helper.ClearInputField(EmailField);
            Helper.SetStatusText(StatusText,string.Empty);

            GetotpButton.onClick.RemoveAllListeners();
            GetotpButton.onClick.AddListener(()=>ResetId());


            XButton.onClick.RemoveAllListeners();
            XButton.onClick.AddListener(()=>{
                // Cancel ends the whole login flow: it reports "cancel" to the caller and destroys
                // the SELDERIOID object, whereas Back only returns to LoginWithOTPMenu.
                SELDERIOID.LoginResult result = new SELDERIOID.LoginResult("cancel",null,0,null);
                SELDERIOID.GetInstance().LoginCallback(result);
                Close();
                Destroy(SELDERIOID.GetInstance().gameObject);
            });

            BackButton.onClick.RemoveAllListeners();
            BackButton.onClick.AddListener(()=>{
                Close();
                SELDERIOID.GetInstance().LoginWithOTPMenu.Open(null);
            });

            
            // Starts disabled because the field was just cleared; each edit re-evaluates it
            // through Helper.IsValidatedMail.
            GetotpButton.interactable = false;
            EmailField.onValueChanged.RemoveAllListeners();
            EmailField.onValueChanged.AddListener((string value)=>{
                GetotpButton.interactable = Helper.IsValidatedMail(value);
            });
            // Cleared first, so every Setup keeps one end-edit listener that trims and lower-cases.
            EmailField.onEndEdit.RemoveAllListeners();
            EmailField.onEndEdit.AddListener((string val)=>{
                EmailField.text = EmailField.text.Trim();
                EmailField.text = EmailField.text.ToLowerInvariant();
            });

            Title.text = SELDERIOID.CurrentMessage.ResetText;
            EmailPlaceHolder.text = SELDERIOID.CurrentMessage.EmailPlaceHolder;
            OTPReqBtnText.text = SELDERIOID.CurrentMessage.RequestOTP;
            Cancel.text = SELDERIOID.CurrentMessage.CancelText;

        }

        /// <summary>
        /// Disabled before the request so a click or Submit can't resend it while the callback is
        /// pending; only a later field edit enables it again.
        /// </summary>
        private void ResetId()
        {
            GetotpButton.interactable = false;
            SELDERIOID.GetInstance().api.ResetPasswordWithOtp(EmailField.text,(API.OtpRequestResult r)=>{
                // Close runs first so this screen's input subscriptions are gone before the
                // network-error screen opens.
                if(r.status == "network error")
                {
                    Close();
                    SELDERIOID.GetInstance().Internetresult.Open(null,null,null);
                    return;
                }
                if(r.status != "ok")
                {
                    // Both address problems keep the user on this screen with an inline message,
                    // so the email can be corrected and sent again.
                    if(r.status == "email required")
                    {
                        Helper.SetStatusText(StatusText,SELDERIOID.CurrentMessage.EmailRequired);
                        return;
                    }
                    else if(r.status == "email not exists")
                    {
                        Helper.SetStatusText(StatusText,SELDERIOID.CurrentMessage.EmailNotExists);
                        return;
                    }
                    else
                    {
                        // Any other failure is passed to the login caller with its raw status, and
                        // the SELDERIOID object is destroyed.
                        SELDERIOID.LoginResult result = new SELDERIOID.LoginResult(r.status,null,0,null);
                        SELDERIOID.GetInstance().LoginCallback(result);
                        Close();
                        Destroy(SELDERIOID.GetInstance().gameObject);
                        return;
                    }
                }

                // Stored statically for ResetIDConfirm, which uses it for both its description and
                // the confirm call. The confirm screen receives EmailField.text before Close
                // clears the field, so this order matters.
                SELDERIOID.ResetrequestId = r.requestId;
                SELDERIOID.GetInstance().ResetIDConfirmMenu.Open(EmailField.text);
                Close();
            });
        }


        public void Close()
        {
            transform.GetChild(0).gameObject.SetActive(false);
            Helper.ClearInputField(EmailField);
            Helper.SetStatusText(StatusText,string.Empty);

            SELDERIOID.GetInstance().PlayerInput.actions.FindAction("Cancel").performed -= CancelPerformed;
            SELDERIOID.GetInstance().PlayerInput.actions.FindAction("Submit").performed -= SubmitPerformed;
        }


        /// <summary>
        /// Presses the OTP button only when no Button has focus and the button is enabled; with a
        /// Button focused, this handler does nothing.
        /// </summary>
        private void SubmitPerformed(InputAction.CallbackContext context)
        {
            Button button;
            GameObject selected = EventSystem.current.currentSelectedGameObject;
            if(selected == null || !selected.TryGetComponent<Button>(out button))
            {
                if(GetotpButton.interactable)
                    GetotpButton.onClick.Invoke();
            }          
        }

        private void CancelPerformed(InputAction.CallbackContext context)
        {
            // Cancel behaves like Back.
            BackButton.onClick.Invoke();
        }

        public void Open(string stat = null)
        {
            Setup();
            transform.GetChild(0).gameObject.SetActive(true);
            // Only a null stat is skipped; ResetIDConfirm passes messages such as Tryagain or
            // ExpiredOTP here when it sends the user back.
            if(stat != null)
                Helper.SetStatusText(StatusText,stat);


            // Added on every Open and removed by Close, so the two must alternate or each key
            // press runs the handler twice.
            SELDERIOID.GetInstance().PlayerInput.actions.FindAction("Cancel").performed += CancelPerformed;
            SELDERIOID.GetInstance().PlayerInput.actions.FindAction("Submit").performed += SubmitPerformed;
        }
    }
}
