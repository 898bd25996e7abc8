/*
 * Shows a modal alert whose content sits under the object's first child, with connection-failure
 * texts as defaults that callers may override. Open rewires the buttons through Setup, sets the
 * texts and subscribes to the input system's Cancel and Submit actions. Close unsubscribes from
 * them and hides the child. OK, X and Cancel destroy the whole SELDERIOID object, while
 * Go-to-login switches to the one-time-code login menu. UIText is a Text that passes every string
 * it shows through ThaiFontAdjuster.Adjust.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Pritaza.Auth.Selderio
{

    public class ResultAlert : MonoBehaviour {

        [SerializeField] Button OKButton;
        [SerializeField] Button GotoLoginButton;
        [SerializeField] Button XButton;

        [SerializeField] Text Title;
        [SerializeField] Text Desc;
        [SerializeField] Text BtnText;

        /// <summary>
        /// Listeners are cleared before adding, so calling Setup on every Open never stacks
        /// duplicate handlers. Buttons may be unassigned, but the three Text fields must be set.
        /// </summary>
        public void Setup()
        {
            if (OKButton != null)
            {
                OKButton.onClick.RemoveAllListeners();
                OKButton.onClick.AddListener(() => {
                    Close();
                    // Closing or dismissing tears down the whole SELDERIOID instance, not just
                    // this alert.
                    Destroy(SELDERIOID.GetInstance().gameObject);
                });
            }
            if (XButton != null) {
                XButton.onClick.RemoveAllListeners();
                XButton.onClick.AddListener(() => {
                    Close();
                    Destroy(SELDERIOID.GetInstance().gameObject);
                });
            }
            if (GotoLoginButton != null)
            {
                GotoLoginButton.onClick.RemoveAllListeners();
                GotoLoginButton.onClick.AddListener(() => {
                    Close();
                    SELDERIOID.GetInstance().LoginWithOTPMenu.Open(null);
                });
            }
            Title.text = SELDERIOID.CurrentMessage.CannotConnect;
            Desc.text = SELDERIOID.CurrentMessage.ConnectWarning;
            BtnText.text = SELDERIOID.CurrentMessage.Tryagain;
        }
        public void Open(string title = null, string desc = null, string btnText = null)
        {
            Setup();
            // Visibility is toggled on child 0 rather than on this object, so the object needs at
            // least one child.
            gameObject.transform.GetChild(0).gameObject.SetActive(true);

            // Defaults are restored on every open so that custom text from an earlier call does
            // not linger.
            Title.text = SELDERIOID.CurrentMessage.CannotConnect;
            Desc.text = SELDERIOID.CurrentMessage.ConnectWarning;
            BtnText.text = SELDERIOID.CurrentMessage.Tryagain;

            // A null or empty argument keeps the default; for example, Open(null, "x") shows the
            // CannotConnect title with description "x".
            if (!string.IsNullOrEmpty(title)) { Title.text = title; }
            if (!string.IsNullOrEmpty(desc)) { Desc.text = desc; }
            if (!string.IsNullOrEmpty(btnText)) { BtnText.text = btnText; }

            // Removed before being added, so opening twice without closing still leaves one
            // handler each for Close to remove.
            SELDERIOID.GetInstance().PlayerInput.actions.FindAction("Cancel").performed -= CancelPerformed;
            SELDERIOID.GetInstance().PlayerInput.actions.FindAction("Submit").performed -= SubmitPerformed;
            SELDERIOID.GetInstance().PlayerInput.actions.FindAction("Cancel").performed += CancelPerformed;
            SELDERIOID.GetInstance().PlayerInput.actions.FindAction("Submit").performed += SubmitPerformed;
        }

        /// <summary>
        /// Submit triggers Go-to-login only when nothing is selected or the selection has no
        /// Button, and only if that button is interactable. Otherwise this handler does nothing.
        /// </summary>
        void SubmitPerformed(InputAction.CallbackContext context)
        {
            var selected = EventSystem.current.currentSelectedGameObject;
            if (selected == null || selected.TryGetComponent<Button>(out var button) == false)
            {
                if (GotoLoginButton.interactable) { GotoLoginButton.onClick.Invoke(); }
            }
        }
        void CancelPerformed(InputAction.CallbackContext context)
        {
            // Cancel behaves like the X button, destroying the SELDERIOID object.
            XButton.onClick.Invoke();
        }
        /// <summary>
        /// Each button handler calls Close first. If the alert is hidden another way, the input
        /// handlers stay subscribed.
        /// </summary>
        public void Close()
        {
            SELDERIOID.GetInstance().PlayerInput.actions.FindAction("Cancel").performed -= CancelPerformed;
            SELDERIOID.GetInstance().PlayerInput.actions.FindAction("Submit").performed -= SubmitPerformed;
            gameObject.transform.GetChild(0).gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Adds the component to the UI menu as "UIText", at order 10.
    /// </summary>
    [AddComponentMenu("UI/UIText", 10)]
    public class UIText : Text
    {
        protected override void Awake()
        {
            base.Awake();
            // Assigning here runs the text loaded with the component through the overridden
            // setter.
            text = global::ThaiFontAdjuster.Adjust(text);
        }

        public override string text {
            get => base.text;
            // Every assignment, including those from ResultAlert, is stored in adjusted form.
            set {
                base.text = global::ThaiFontAdjuster.Adjust(value);
            }
        }

        /// <summary>
        /// Re-adjusts the text for the new font, then rebuilds the layout at once so sizes match
        /// within the same frame.
        /// </summary>
        public void OnReceiveUpdateFont(Font font)
        {

            this.font = font;
            text = global::ThaiFontAdjuster.Adjust(text);

            if (TryGetComponent<RectTransform>(out var rect))
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(rect);
            }
            
        }
    }
}
