/*
 * Static UI helpers used by the sign-in menus. They show or hide status labels together with their
 * text, clear input fields, move focus, and toggle password visibility. They also save the login
 * result to PlayerPrefs and validate passwords and email addresses. No method keeps state of its
 * own; each acts on the components passed in or on the EventSystem's current selection.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;

namespace Pritaza.Auth.Selderio
{
public class Helper : MonoBehaviour
{
    /// <summary>
    /// The label's parent is shown only when stat is non-empty, so passing string.Empty clears the
    /// text and also hides the whole status row.
    /// </summary>
    public static void SetStatusText(Text text, string stat)
    {
        text.transform.parent.gameObject.SetActive(!string.IsNullOrEmpty(stat));
        text.text = stat;
    }

    /// <summary>
    /// The field is selected before it is emptied, so focus lands on the cleared field.
    /// </summary>
    public static void ClearInputField(InputField inputfield)
    {
        inputfield.Select();
        inputfield.text = string.Empty;
    }

    /// <summary>
    /// Stores the result under USER_LOGIN and replaces any earlier entry. SELDERIOID.IsLoggedIn and
    /// GetCurrentUserLogin read it back with Serialize.Decode, passing the same second argument.
    /// </summary>
    public static void SaveLoginData(SELDERIOID.LoginResult data)
    {
        if (PlayerPrefs.HasKey(SELDERIOID.USER_LOGIN))
        {
            PlayerPrefs.DeleteKey(SELDERIOID.USER_LOGIN);
        }
        PlayerPrefs.SetString(SELDERIOID.USER_LOGIN, Serialize.Encode(data, true));
    }


    /// <summary>
    /// Follows Unity's navigation downward from the selected Selectable and skips non-interactable
    /// ones. The selection is cleared instead if nothing is selected, if the selected object has no
    /// Selectable, or if no interactable Selectable lies below.
    /// </summary>
    public static void SelectNextInputfield()
    {
        Selectable nextSelectable = null;
        if (EventSystem.current.currentSelectedGameObject && EventSystem.current.currentSelectedGameObject.TryGetComponent<Selectable>(out Selectable selectable))
        {
            nextSelectable = selectable.FindSelectableOnDown();
            while (nextSelectable != null && !nextSelectable.interactable)
            {
                nextSelectable = nextSelectable.FindSelectableOnDown();
            }
        }
        if (nextSelectable == null)
        {
            EventSystem.current.SetSelectedGameObject(null);
            return;
        }
        EventSystem.current.SetSelectedGameObject(nextSelectable.gameObject);
    }

    /// <summary>
    /// Same walk as SelectNextInputfield, but upward through FindSelectableOnUp.
    /// </summary>
    public static void SelectPreviousInputfield()
    {
        Selectable nextSelectable = null;
        if (EventSystem.current.currentSelectedGameObject && EventSystem.current.currentSelectedGameObject.TryGetComponent<Selectable>(out Selectable selectable))
        {
            nextSelectable = selectable.FindSelectableOnUp();
            while (nextSelectable != null && !nextSelectable.interactable)
            {
                nextSelectable = nextSelectable.FindSelectableOnUp();
            }
        }
        if (nextSelectable == null)
        {
            EventSystem.current.SetSelectedGameObject(null);
            return;
        }
        EventSystem.current.SetSelectedGameObject(nextSelectable.gameObject);
    }

    /// <summary>
    /// Once a flag is true it is no longer rechecked, so a later character cannot reset it. For
    /// "Abc1", upper is set at 'A', lower at 'b' and digit at '1', giving true. "abc1" gives false,
    /// and an empty string gives false.
    /// </summary>
    public static bool HasUpperLowerDigit(string text)
    {
        bool upper = false;
        bool lower = false;
        bool digit = false;
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (!upper)
            {
                upper = char.IsUpper(c);
            }
            if (!lower)
            {
                lower = char.IsLower(c);
            }
            if (!digit)
            {
                digit = char.IsDigit(c);
            }
        }
        return upper && lower && digit;
    }

    /// <summary>
    /// "Passw0rd" has 8 characters and all three classes, so it passes; "Pass0rd" fails on length.
    /// The password must not be null.
    /// </summary>
    public static bool IsValidatedPassword(string password)
    {
        return password.Length >= 8 && HasUpperLowerDigit(password);
    }

    /// <summary>
    /// The selection is cleared only when the selected object carries an InputField; other selected
    /// controls keep focus. currentui is not read.
    /// </summary>
    public static void DeselectcurrntInputfield(GameObject currentui)
    {
        if (EventSystem.current.currentSelectedGameObject && EventSystem.current.currentSelectedGameObject.TryGetComponent<Selectable>(out Selectable selectable))
        {
            if(selectable.TryGetComponent<InputField>(out InputField inputfield))
            {
                inputfield.DeactivateInputField();
                EventSystem.current.SetSelectedGameObject(null);
            }
        }
    }

    /// <summary>
    /// Selects the field and then activates it, so it takes focus and starts editing straight away.
    /// currentui is not read.
    /// </summary>
    public static void selectInputfield(GameObject currentui, InputField field)
    {
        field.Select();
        field.ActivateInputField();
    }

    /// <summary>
    /// value true masks the text; false shows it as typed. ForceLabelUpdate redraws the displayed
    /// text with the new content type at once.
    /// </summary>
    public static void ToggleShowPassword(bool value, InputField inputField)
    {
        if (value)
        {
            inputField.contentType = InputField.ContentType.Password;
        }
        else
        {
            inputField.contentType = InputField.ContentType.Standard;
        }
        inputField.ForceLabelUpdate();
    }

    public static bool IsValidatedMail(string mail)
    {
        // Only FormatException is caught below, while MailAddress throws other exception types for
        // null or empty input, so those cases are rejected here first.
        if (string.IsNullOrEmpty(mail))
            return false;

        try
        {
            // Only parseability by MailAddress is checked, and display-name forms may be accepted
            // too.
            new System.Net.Mail.MailAddress(mail);
            return true;
        }
        catch (System.FormatException)
        {
            //nothing to with this exception
            return false;
        }
    }
    
}
}
