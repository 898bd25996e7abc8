/*
 * Drives the sign-up email screen. Open runs Setup, which clears the form, rewires every button
 * and field listener and fills the localized labels. Open then shows the first child panel and
 * subscribes to the Cancel and Submit input actions, and Close unsubscribes them. The OTP request
 * button stays off until Helper.IsValidatedMail accepts the field's text. Pressing it sends the
 * address to api.Register, whose callback either shows an inline status, switches to the
 * network-error screen, ends the whole flow through LoginCallback, or stores the request id and
 * hands over to RegisterConfirmMenu.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using UnityEngine.InputSystem;

namespace Pritaza.Auth.Selderio
{
    public class RegisterID : MonoBehaviour
    {
        [SerializeField] private InputField EmailField;
        [SerializeField] private Button GetOTPButton;
        [SerializeField] private Button BackButton;
        [SerializeField] private Button XButton;
        [SerializeField] private Text EmailStatusText;
        [SerializeField] private Text Title;
        [SerializeField] private Text EmailPlaceHolder;
        [SerializeField] private Text OTPReqBtnText;
        [SerializeField] private Text CancelBtnText;


        /// <summary>
        /// Can run on every Open: each listener list is emptied before its handler is added, so
        /// reopening the screen leaves one handler per event instead of a growing stack.
        /// </summary>
        public void Setup()
        {
            Helper.ClearInputField(EmailField);
            Helper.SetStatusText(EmailStatusText,string.Empty);
            
            
            GetOTPButton.onClick.RemoveAllListeners();
            GetOTPButton.onClick.AddListener(()=>
            {
                // Disabled before the request, so a second click or Submit press can't send
                // another while the callback is pending; only the onValueChanged handler below
                // sets it again.
                GetOTPButton.interactable = false;
                SELDERIOID.GetInstance().api.Register(EmailField.text,(API.OtpRequestResult result)=>{
                    // Clears any earlier message first, so only the outcome of this request is
                    // shown.
                    Helper.SetStatusText(EmailStatusText,string.Empty);
                    if(result.status == "network error")
                    {
                        // Close runs before the network screen opens, so this screen's input
                        // subscriptions are removed before the next screen is shown.
                        Close();
                        SELDERIOID.GetInstance().Internetresult.Open(null,null,null);
                        return;
                    }

                    // The two email cases keep the screen open with an inline message so the user
                    // can correct the address; any other non-ok status falls through and ends the
                    // flow.
                    if(result.status != "ok")
                    {
                        if(result.status == "email required")
                        {
                            Helper.SetStatusText(EmailStatusText,SELDERIOID.CurrentMessage.EmailRequired);
                            return;
                        }
                        if(result.status == "email exists")
                        {
                            Helper.SetStatusText(EmailStatusText,SELDERIOID.CurrentMessage.EmailExists);
                            return;
                        }

                        // An unrecognized failure is reported to the caller with the raw status
                        // and empty remaining fields, and the SELDERIOID object is destroyed,
                        // which removes the whole login UI.
                        SELDERIOID.LoginResult r = new SELDERIOID.LoginResult(result.status, null,0,null);
                        SELDERIOID.GetInstance().LoginCallback.Invoke(r);
                        Close();
                        Destroy(SELDERIOID.GetInstance().gameObject);
                        return;
                    }
                    // Kept in a static on SELDERIOID for the confirm step.
                    // RegisterConfirmMenu.Open reads EmailField.text before Close clears the
                    // field, so these two calls must stay in this order.
                    SELDERIOID.RegisterrequestId = result.requestId;
                    SELDERIOID.GetInstance().RegisterConfirmMenu.Open(EmailField.text);
                    Close();
                });
            });

            XButton.onClick.RemoveAllListeners();
            XButton.onClick.AddListener(()=>{
                // Unlike Back, which only switches screens, this reports "cancel" to the login
                // caller and destroys the SELDERIOID object.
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

            // Starts disabled because Setup has just cleared the field; every later edit
            // re-evaluates it.
            GetOTPButton.interactable = false;
            EmailField.onValueChanged.RemoveAllListeners();
            EmailField.onValueChanged.AddListener((string value)=>{
               GetOTPButton.interactable = Helper.IsValidatedMail(value);
            });

            // Cleared first, so every Setup keeps one trim and lower-case handler.
            EmailField.onEndEdit.RemoveAllListeners();
            EmailField.onEndEdit.AddListener((string val)=>{
                EmailField.text = EmailField.text.Trim();
                EmailField.text = EmailField.text.ToLowerInvariant();
            });

            Title.text = SELDERIOID.CurrentMessage.SignUpWithSelderio;
            EmailPlaceHolder.text = SELDERIOID.CurrentMessage.EmailPlaceHolder;
            OTPReqBtnText.text = SELDERIOID.CurrentMessage.RequestOTP;
            CancelBtnText.text = SELDERIOID.CurrentMessage.CancelText;
        }


        public void Open(string stat = null)
        {
            Setup();
            transform.GetChild(0).gameObject.SetActive(true);
            // A null or empty stat leaves the status that Setup cleared; other screens pass a
            // message here when they send the user back.
            if(!string.IsNullOrEmpty(stat))
                Helper.SetStatusText(EmailStatusText,stat);

            
            // Added on every Open and removed in Close, so Open and Close must alternate or each
            // key press runs the handler twice.
            SELDERIOID.GetInstance().PlayerInput.actions.FindAction("Cancel").performed += CancelPerformed;
            SELDERIOID.GetInstance().PlayerInput.actions.FindAction("Submit").performed += SubmitPerformed;
        }
        /// <summary>
        /// Presses the OTP button only when focus is not on a Button (nothing selected, or the
        /// email field), and only while that button is enabled; with a Button focused, this handler
        /// does nothing.
        /// </summary>
        private void SubmitPerformed(InputAction.CallbackContext context)
        {
            Button button;
            GameObject selected = EventSystem.current.currentSelectedGameObject;
            if(selected == null || !selected.TryGetComponent<Button>(out button))
            {
                if(GetOTPButton.interactable)
                    GetOTPButton.onClick.Invoke();
            }          
        }

        private void CancelPerformed(InputAction.CallbackContext context)
        {
            // Cancel behaves like the Back button and returns to LoginWithOTPMenu.
            BackButton.onClick.Invoke();
        }

        public void Close()
        {
            // Hides the panel and resets the form, so the next Open starts empty.
            transform.GetChild(0).gameObject.SetActive(false);
            Helper.ClearInputField(EmailField);
            Helper.SetStatusText(EmailStatusText,string.Empty);

            SELDERIOID.GetInstance().PlayerInput.actions.FindAction("Cancel").performed -= CancelPerformed;
            SELDERIOID.GetInstance().PlayerInput.actions.FindAction("Submit").performed -= SubmitPerformed;
        }
    }
}
