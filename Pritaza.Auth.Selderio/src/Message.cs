/*
 * Holds the set of user-facing texts for the sign-in, registration, password-reset and
 * one-time-code screens: error and success messages, button labels and input placeholders. Other
 * code reads them through SELDERIOID.CurrentMessage. The serializable attribute lets Unity store
 * the public fields, so a whole set of texts can be kept with a component or asset.
 */
using UnityEngine;
using UnityEngine.Networking;
using System;

using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace Pritaza.Auth.Selderio
{
    [System.Serializable]
    public struct Message
    {
        public string EmailRequired;
        public string PasswordRequired;
        public string SimplePassword;
        public string ShortPassword;
        public string EmailExists;
        public string EmailNotExists;
        public string IncorrectEmailorPassword;
        public string OTPRequired;
        public string IncorrectOTP;
        public string ExpiredOTP;
        public string Tryagain;
        public string RegistrationSuccess;
        public string LoginSuccess;
        public string InternetProblem;
        public string PasswordNotthesame;
        public string ResetSuccess;
        public string GotoLoginDesc;
        public string RequestOTP;
        public string RequestOTPAgain;
        public string RequestOTPCD;
        public string OTPSentDesc;
        public string SignInWithSelderio;
        public string SignUpWithSelderio;
        public string EmailPlaceHolder;
        public string OTPPlaceHolder;
        public string PasswordPlaceHolder;
        public string LoginButtonText;
        public string LoginWithPWText;
        public string RegisterText;
        public string LoginWithOtpText;
        public string ResetText;
        public string CancelText;
        public string ConfirmPWPlaceHolder;
        public string ConfirmRegisterText;
        public string ConfirmResetText;
        public string GotoLoginText;

        /// <summary>
        /// ResultAlert uses these two, together with Tryagain, as its default title, description
        /// and button label.
        /// </summary>
        public string CannotConnect;
        public string ConnectWarning;

        public string ForgetPassword;
    }

}
