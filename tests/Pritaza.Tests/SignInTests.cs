/*
 * Drives the sign-in overlay as a game opens it and a player uses it, against a SignInServer that
 * knows the app id "test". SignUp creates an account straight through API, taking the mailed code
 * from server.LastCode, so login tests start from an existing account. The helpers type, click and
 * press keys by object name and Settle after each step. results collects every LoginResult the
 * overlay calls back with, so a test can check both the screen and how the flow ended. Messages
 * are compared in their ThaiFontAdjuster.Adjust form, which is what the overlay's Text shows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Pritaza.Auth.Selderio;
using StandIn;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Pritaza.Tests
{
    /// <summary>The overlay as a game opens it and a player uses it, against a sign-in server on a free loopback port.</summary>
    public class SignInTests : SceneTest, IDisposable
    {
        const string Email = "player@example.com";
        /// <summary>
        /// Every LoginResult passed back by Login or Register, in order.
        /// </summary>
        readonly List<SELDERIOID.LoginResult> results = new List<SELDERIOID.LoginResult>();
        SignInServer server;

        public SignInTests()
        {
            // The EventSystem carries the clicks, focus and keys. The request ids are static on
            // SELDERIOID, so they are set to null to keep an earlier test's ids from carrying
            // over.
            new GameObject("EventSystem", typeof(EventSystem));
            server = StartServer(null);
            SELDERIOID.LoginrequestId = SELDERIOID.RegisterrequestId = SELDERIOID.ResetrequestId = null;
        }

        /// <summary>
        /// xUnit calls Dispose after each test, which frees the port.
        /// </summary>
        public void Dispose() { server.Stop(); }

        static SignInServer StartServer(TimeSpan? codeLifetime)
        {
            // Port 0 lets the system pick a free port. The probe stops before the server binds
            // that port. BaseUrl is static and is set before the server and any API call use it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            API.BaseUrl = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            // codeLifetime is passed straight through, and the expired-code test gives one second.
            // TextWriter.Null discards the server's log.
            SignInServer server = new SignInServer(API.BaseUrl, new[] { "test" }, codeLifetime, TextWriter.Null);
            server.Start();
            return server;
        }

        void SignUp(string email, string password)
        {
            API api = new API("test");
            string id = null;
            api.Register(email, r => id = r.requestId);
            Player.Settle();
            // RegisterConfirm needs the request id that Register's callback set during Settle,
            // plus the code the server recorded for the email.
            api.RegisterConfirm(id, server.LastCode(email), password, r => Assert.Equal("ok", r.status));
            Player.Settle();
        }

        void Login(string appId = "test")
        {
            SELDERIOID.Login(appId, results.Add);
            Player.Settle();
        }

        static void Click(string name)
        {
            Player.Click(name);
            Player.Settle();
        }

        static void Type(string name, string text)
        {
            Player.Type(name, text);
            Player.Settle();
        }

        void RequestCode(string email)
        {
            Type("EmailField", email);
            Click("RequestOTPButton");
        }

        /// <summary>
        /// A menu counts as open while its Panel child exists.
        /// </summary>
        static bool IsOpen(string menu) { return Player.Find(menu + "/Panel") != null; }

        /// <summary>
        /// Returns null when no object has that name.
        /// </summary>
        static string Shown(string name) { return Player.Find(name)?.GetComponent<Text>().text; }

        static string Said(string message) { return ThaiFontAdjuster.Adjust(message); }

        static bool OverlayGone() { return Player.Find("SELDERIOID(Clone)") == null; }

        void AssertLoggedIn(string email)
        {
            SELDERIOID.LoginResult result = Assert.Single(results);
            // There must be exactly one result, with status "ok", the email and a token. Its
            // expiry must fall between 6.9 and 7 days from now.
            Assert.Equal(("ok", email, true), (result.status, result.email, result.accessToken != null));
            Assert.InRange(result.expiresIn, DateTime.UtcNow.AddDays(6.9), DateTime.UtcNow.AddDays(7));
            Assert.True(SELDERIOID.IsLoggedIn());
            Assert.True(OverlayGone());
        }

        [Fact]
        public void Register_takes_email_code_and_password_then_leads_to_the_code_login()
        {
            SELDERIOID.Register("test", results.Add);
            Player.Settle();
            // The email is typed with spaces and capitals, yet the code the server recorded for
            // the lower-case Email works. That code is typed lower-cased with an extra "X", and
            // confirm still succeeds. Register makes no callback on success.
            Type("EmailField", " Player@Example.com ");
            Click("GetOTPButton");
            Assert.True(IsOpen("RegisterConfirmMenu"));
            Type("OTPField", server.LastCode(Email).ToLower() + "X");
            Type("PasswordField", "Abcdefg1");
            Type("ConfirmPasswordField", "Abcdefg1");
            Click("ConfirmButton");
            Assert.Equal(Said(SELDERIOID.CurrentMessage.RegistrationSuccess), Shown("Registersuccessresult/Panel/Title"));
            Click("GotoLoginButton");
            Assert.True(IsOpen("LoginWithOTPMenu"));
            Assert.Empty(results);
        }

        [Fact]
        public void Login_by_code_calls_back_with_the_token_and_saves_the_session()
        {
            SignUp(Email, "Abcdefg1");
            Login();
            RequestCode(Email);
            // Requesting a code moves focus to the code field.
            Assert.Same(Player.Find("OTPField"), EventSystem.current.currentSelectedGameObject);
            Type("OTPField", server.LastCode(Email));
            Click("LoginButton");
            AssertLoggedIn(Email);
        }

        [Fact]
        public void Login_by_password_calls_back_with_the_token()
        {
            SignUp(Email, "Abcdefg1");
            Login();
            Click("LoginPasswordButton");
            Type("EmailField", Email);
            Type("PasswordField", "Abcdefg1");
            Click("LoginButton");
            AssertLoggedIn(Email);
        }

        [Fact]
        public void Reset_sets_a_new_password_to_log_in_with()
        {
            SignUp(Email, "Abcdefg1");
            Login();
            Click("LoginPasswordButton");
            Click("ForgetPasswordButton");
            Type("EmailField", Email);
            Click("GetOTPButton");
            Type("OTPField", server.LastCode(Email));
            Type("PasswordField", "Newpass12");
            Type("ConfirmPasswordField", "Newpass12");
            Click("ConfirmButton");
            Assert.Equal(Said(SELDERIOID.CurrentMessage.ResetSuccess), Shown("Registersuccessresult/Panel/Title"));
            Click("GotoLoginButton");
            Click("LoginPasswordButton");
            Type("EmailField", Email);
            Type("PasswordField", "Newpass12");
            Click("LoginButton");
            AssertLoggedIn(Email);
        }

        [Fact]
        public void X_and_Escape_end_the_flow_with_cancel()
        {
            Login();
            Click("XButton");
            Assert.True(OverlayGone());
            Login();
            Player.Key("escape");
            Player.Settle();
            Assert.True(OverlayGone());
            // Both the X button and Escape end the flow with status "cancel".
            Assert.Equal(new[] { "cancel", "cancel" }, results.ConvertAll(r => r.status));
        }

        [Fact]
        public void The_overlay_hidden_and_shown_again_stays_and_answers_keys()
        {
            Login();
            GameObject overlay = SELDERIOID.GetInstance().gameObject;
            // Deactivating and reactivating the overlay leaves it on the same menu, still
            // answering Escape.
            overlay.SetActive(false);
            overlay.SetActive(true);
            Player.Settle();
            Assert.True(IsOpen("LoginWithOTPMenu"));
            Player.Key("escape");
            Player.Settle();
            Assert.True(OverlayGone());
            Assert.Equal("cancel", Assert.Single(results).status);
        }

        [Fact]
        public void Back_and_Escape_on_the_register_menus_return_to_the_code_login()
        {
            SELDERIOID.Register("test", results.Add);
            Player.Settle();
            // Back leads to the code login. Escape from the confirm menu does the same and closes
            // that menu's panel.
            Click("BackButton");
            Assert.True(IsOpen("LoginWithOTPMenu"));
            Click("RegisterButton");
            Type("EmailField", Email);
            Click("GetOTPButton");
            Player.Key("escape");
            Player.Settle();
            Assert.True(IsOpen("LoginWithOTPMenu"));
            Assert.False(IsOpen("RegisterConfirmMenu"));
            Assert.Empty(results);
        }

        [Fact]
        public void Server_down_opens_the_connection_alert_whose_retry_returns_to_the_code_login()
        {
            SignUp(Email, "Abcdefg1");
            // With the server stopped, a code request opens the connection alert. Once the server
            // is back, GotoLoginButton returns to the code login, and a new request shows the
            // sent-to email.
            server.Stop();
            Login();
            RequestCode(Email);
            Assert.Equal(Said(SELDERIOID.CurrentMessage.CannotConnect), Shown("Internetresult/Panel/Title"));
            server.Start();
            Click("GotoLoginButton");
            RequestCode(Email);
            Assert.NotNull(Player.Find("LoginWithOTPMenu/Panel/Sent/EmailText"));
            Assert.Empty(results);
        }

        [Fact]
        public void A_saved_session_calls_back_at_once_until_Logout()
        {
            SignUp(Email, "Abcdefg1");
            Login();
            RequestCode(Email);
            Type("OTPField", server.LastCode(Email));
            Click("LoginButton");
            // The saved session answers this Login at once, without opening the overlay. After
            // Logout the overlay opens again, and Escape ends with a null email.
            Login();
            Assert.Equal(new[] { Email, Email }, results.ConvertAll(r => r.email));
            Assert.True(OverlayGone());

            SELDERIOID.Logout();
            Assert.False(SELDERIOID.IsLoggedIn());
            Login();
            Assert.True(IsOpen("LoginWithOTPMenu"));
            Player.Key("escape");
            Assert.Equal(new[] { Email, Email, null }, results.ConvertAll(r => r.email));
        }

        [Fact]
        public void Enter_submits_only_what_can_be_submitted()
        {
            SignUp(Email, "Abcdefg1");
            Login();
            RequestCode(Email);
            // Enter with the code field empty leaves the menu open. On the password menu with both
            // fields filled, Enter logs in.
            Player.Key("enter");
            Player.Settle();
            Assert.True(IsOpen("LoginWithOTPMenu"));
            Assert.Empty(results);
            Click("LoginPasswordButton");
            Type("EmailField", Email);
            Type("PasswordField", "Abcdefg1");
            Player.Key("enter");
            Player.Settle();
            AssertLoggedIn(Email);
        }

        [Fact]
        public void The_code_login_shows_wrong_and_expired_codes_in_place()
        {
            SignUp(Email, "Abcdefg1");
            Login();
            RequestCode(Email);
            string code = server.LastCode(Email);
            // Only the first character changes, so the code keeps its length but is wrong.
            Type("OTPField", (code[0] == 'A' ? "B" : "A") + code.Substring(1));
            Click("LoginButton");
            Assert.Equal(Said(SELDERIOID.CurrentMessage.IncorrectOTP), Shown("PasswordStatusText"));

            server.Stop();
            // A second server with one-second codes replaces the first, so the account is created
            // again on it. Wait(30) lets the resend wait started by the first request run out.
            server = StartServer(TimeSpan.FromSeconds(1));
            SignUp(Email, "Abcdefg1");
            Player.Wait(30);
            RequestCode(Email);
            Type("OTPField", server.LastCode(Email));
            // This is a real-time sleep, so the server's one-second lifetime has passed before
            // submitting. The expired code also clears the email field and the login request id.
            Thread.Sleep(1100);
            Click("LoginButton");
            Assert.Equal(Said(SELDERIOID.CurrentMessage.ExpiredOTP), Shown("PasswordStatusText"));
            Assert.Equal("", Player.Find("EmailField").GetComponent<InputField>().text);
            Assert.Null(SELDERIOID.LoginrequestId);
            Assert.Empty(results);
        }

        [Fact]
        public void Unknown_and_existing_emails_are_shown_in_place()
        {
            SignUp(Email, "Abcdefg1");
            Login();
            RequestCode("nobody@example.com");
            Assert.Equal(Said(SELDERIOID.CurrentMessage.EmailNotExists), Shown("EmailStatusText"));
            Click("LoginPasswordButton");
            Type("EmailField", "nobody@example.com");
            Type("PasswordField", "Abcdefg1");
            Click("LoginButton");
            Assert.Equal(Said(SELDERIOID.CurrentMessage.IncorrectEmailorPassword), Shown("PasswordStatusText"));
            Click("ForgetPasswordButton");
            Type("EmailField", "nobody@example.com");
            Click("GetOTPButton");
            Assert.Equal(Said(SELDERIOID.CurrentMessage.EmailNotExists), Shown("StatusText"));
            Click("BackButton");
            Click("RegisterButton");
            Type("EmailField", Email);
            Click("GetOTPButton");
            Assert.Equal(Said(SELDERIOID.CurrentMessage.EmailExists), Shown("EmailStatusText"));
            Assert.Empty(results);
        }

        [Fact]
        public void Weak_and_mismatched_passwords_keep_confirm_disabled()
        {
            SELDERIOID.Register("test", results.Add);
            Player.Settle();
            Type("EmailField", Email);
            Click("GetOTPButton");
            Type("OTPField", server.LastCode(Email));
            Type("PasswordField", "abcdefg1");
            // A password without a capital is rejected as simple, and a mismatch shows under the
            // confirm field. Clicking the confirm button then throws, which the test name ties to
            // the button being disabled.
            Assert.Equal(Said(SELDERIOID.CurrentMessage.SimplePassword), Shown("PasswordStatusText"));
            Type("PasswordField", "Abcdefg1");
            Type("ConfirmPasswordField", "Abcdefg2");
            Assert.Equal(Said(SELDERIOID.CurrentMessage.PasswordNotthesame), Shown("ConfirmStatusText"));
            Assert.Throws<InvalidOperationException>(() => Player.Click("ConfirmButton"));
        }

        [Fact]
        public void The_code_button_waits_30_seconds_before_a_resend()
        {
            SignUp(Email, "Abcdefg1");
            Login();
            RequestCode(Email);
            string first = SELDERIOID.LoginrequestId;
            // Right after a request the button counts down from 29. It still refuses a click after
            // 28.5 s and offers a resend after 29.5 s. The resend gets a new request id.
            Assert.Equal(Said(string.Format(SELDERIOID.CurrentMessage.RequestOTPCD, 29)), Shown("RequestOTPButton"));
            Player.Wait(28.5f);
            Assert.Throws<InvalidOperationException>(() => Player.Click("RequestOTPButton"));
            Player.Wait(1);
            Assert.Equal(Said(SELDERIOID.CurrentMessage.RequestOTPAgain), Shown("RequestOTPButton"));
            Click("RequestOTPButton");
            Assert.NotEqual(first, SELDERIOID.LoginrequestId);
        }

        [Fact]
        public void An_unknown_app_id_ends_the_flow_with_the_server_status()
        {
            // The server doesn't know "nope", so its status "game not define" ends the flow and
            // closes the overlay.
            Login("nope");
            RequestCode(Email);
            Assert.Equal("game not define", Assert.Single(results).status);
            Assert.True(OverlayGone());
        }

        [Fact]
        public void Helper_checks_passwords_and_addresses()
        {
            // "Abcdef1", one character shorter, is rejected, and so is "abcdefg1", which has no
            // capital. An address without '@' and an empty address are rejected too.
            Assert.True(Helper.IsValidatedPassword("Abcdefg1"));
            Assert.False(Helper.IsValidatedPassword("Abcdef1"));
            Assert.False(Helper.IsValidatedPassword("abcdefg1"));
            Assert.True(Helper.IsValidatedMail("a@b.co"));
            Assert.False(Helper.IsValidatedMail("a.b.co"));
            Assert.False(Helper.IsValidatedMail(""));
        }
    }
}
