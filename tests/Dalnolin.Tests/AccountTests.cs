/*
 * Drives the login, registration and main-menu screens through a Play session, which runs scenes,
 * performs scripted taps, typing and key presses, and records UI changes and opened links.
 * Accounts and heroes are created directly on the game server through Play.Account and Play.Api,
 * so each test decides whether a user already exists and already has a hero. Assertions read the
 * current scene, the text of named UI elements, the newest popup message, the focused field and
 * what UserStorage and PlayerPrefs hold afterwards.
 */
using System.Linq;
using Dalnolin.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Dalnolin.Tests
{
    public class AccountTests
    {
        /// <summary>
        /// Takes the newest recorded change to a Text_Popup element, so each assertion sees the
        /// message from the latest tap; it is null if no popup was shown.
        /// </summary>
        private static string Popup(Play play) => play.Changes.LastOrDefault(c => c.Contains("/Text_Popup:"));
        /// <summary>
        /// Name of the object the Unity EventSystem has focused, or null when nothing is selected.
        /// </summary>
        private static string Selected => EventSystem.current.currentSelectedGameObject?.name;

        private static Play AtLogin()
        {
            var play = new Play();
            // Every navigation in these tests is followed by a short wait before the scene is
            // checked.
            play.Open("TapToStart").Do("tap GotoLogin").Do("wait 0.1");
            return play;
        }

        [Fact]
        public void LogInChecksTheFieldsThenStoresTheSessionAndOpensSelectClass()
        {
            using var play = AtLogin();
            // The account exists on the server, but the form is still empty, so this first tap
            // must fail client-side validation.
            play.Account("loginner");
            play.Do("tap LoginUser");
            Assert.EndsWith("Please fill in all the fields.", Popup(play));
            // The button label must not be left at "..." after a rejected form.
            Assert.NotEqual("...", play.Text("LoginButton/Text"));
            // Tab moves focus from Email to Password, and Shift+Tab moves it back.
            play.Do("type Email loginner@example.com").Do("key Tab");
            Assert.Equal("Password", Selected);
            play.Do("type Password secret12!").Do("key LeftShift+Tab");
            Assert.Equal("Email", Selected);
            play.Do("tap LoginUser").Do("wait 0.1");
            Assert.Equal("SelectClass", play.Scene);
            // A successful login saves the user info, a token expiry later than now and a
            // non-empty clan list.
            Assert.Equal("loginner", new UserStorage().RetrieveUserInfo().username);
            Assert.True(new UserStorage().RetrieveTokenExpiration() > Dalnolin.Utils.Time.Now());
            Assert.NotEqual("", PlayerPrefs.GetString("Clans"));
        }

        [Fact]
        public void LogInRejectsAWrongPasswordAndSendsAUserWithAHeroToTheMainMenu()
        {
            using var play = AtLogin();
            string token = play.Account("veteran");
            // Giving this account a hero makes a successful login open MainMenu instead of
            // SelectClass.
            play.Api("POST", "/characters", new { name = "Old Hand", classId = "cls-ranger", skin = "0" }, token);
            // The password differs from the real one only in its last character.
            play.Do("type Email veteran@example.com").Do("type Password secret12?").Do("tap LoginUser");
            Assert.EndsWith("Wrong username or password.", Popup(play));
            Assert.Equal("Login", play.Scene);
            play.Do("type Password secret12!").Do("tap LoginUser").Do("wait 0.1");
            Assert.Equal("MainMenu", play.Scene);
        }

        [Fact]
        public void LoginLinksOpenRecoveryAndRegister()
        {
            using var play = AtLogin();
            // Said checks the recorded output; the recovery and policy links are matched by a
            // fragment of their text.
            play.Do("click ForgotPassword");
            Assert.True(play.Said("recover_password"));
            play.Do("tap GoToRegister").Do("wait 0.1");
            Assert.Equal("Register", play.Scene);
            play.Do("tap OpenTerms");
            Assert.True(play.Said("/policy"));
            play.Do("tap GoBack").Do("wait 0.1");
            Assert.Equal("Login", play.Scene);
        }

        private static Play AtRegister()
        {
            var play = AtLogin();
            play.Do("tap GoToRegister").Do("wait 0.1");
            return play;
        }

        private static void Fill(Play play, string email, string username, string password, string repeat)
        {
            play.Do("type Email " + email).Do("type Username " + username).Do("type Password " + password).Do("type RepeatPassword " + repeat);
        }

        [Fact]
        public void RegisterWithTheTermsTickedStoresTheSessionAndOpensSelectClass()
        {
            using var play = AtRegister();
            Assert.Equal("E-mail", play.Text("email"));
            Assert.Equal("REGISTER", play.Text("register"));
            // Both password fields match and every value is valid, so only the terms checkbox
            // stands between the form and a successful registration.
            Fill(play, "fresh@example.com", "fresh_one", "secret12!", "secret12!");
            play.Do("click ActiveCheckbox").Do("tap RegisterUser").Do("wait 0.1");
            Assert.Equal("SelectClass", play.Scene);
            Assert.Equal("fresh_one", new UserStorage().RetrieveUserInfo().username);
            Assert.NotEqual("", new UserStorage().RetrieveToken());
        }

        [Fact]
        public void RegisterChecksTermsFieldsMatchUsernamePasswordEmailInThatOrder()
        {
            using var play = AtRegister();
            // Each step mends the failure before and leaves every later one in place.
            var steps = new (System.Action fix, string message)[]
            {
                (() => Fill(play, "", "ab", "short", "other"), "You must accept the privacy policy."),
                (() => play.Do("click ActiveCheckbox"), "Please fill in all the fields."),
                (() => play.Do("type Email bad@mail"), "The passwords do not match."),
                (() => play.Do("type RepeatPassword short"), "The username must have"),
                (() => play.Do("type Username ab-c_1"), "The password needs"),
                (() => play.Do("type Password secret12!").Do("type RepeatPassword secret12!"), "This e-mail address is not valid."),
            };
            // The array order is the order the client runs its checks: each fix clears one
            // failure, and the tap must then report the next one.
            foreach (var (fix, message) in steps)
            {
                fix();
                play.Do("tap RegisterUser");
                Assert.Contains(message, Popup(play));
                Assert.NotEqual("...", play.Text("RegisterButton/Text"));
            }
            // The click unticks the terms box with every field now valid, so the terms check shows
            // up again as the first failure.
            play.Do("click ActiveCheckbox").Do("type Email good@mail.com").Do("tap RegisterUser");
            Assert.Contains("You must accept the privacy policy.", Popup(play));
            Assert.Equal("Register", play.Scene);
        }

        [Fact]
        public void RegisterReportsATakenUsernameOrEmailAndARejectedForm()
        {
            using var play = AtRegister();
            play.Account("taken");
            play.Do("click ActiveCheckbox");
            // The upper-case "TAKEN" is still reported as taken, so the username comparison
            // ignores case.
            Fill(play, "other@example.com", "TAKEN", "secret12!", "secret12!");
            play.Do("tap RegisterUser");
            Assert.Contains("username is already", Popup(play));
            Fill(play, "taken@example.com", "untaken", "secret12!", "secret12!");
            play.Do("tap RegisterUser");
            Assert.Contains("e-mail address is already", Popup(play));
            // \d in the client's pattern takes any script's digits; the server takes 0-9 only.
            Fill(play, "digits@example.com", "user\u0661\u0662", "secret12!", "secret12!");
            play.Do("tap RegisterUser");
            // The client accepts the form, and the server's rejection comes back as this generic
            // message.
            Assert.EndsWith("Some of the data you entered is not valid.", Popup(play));
            Assert.Equal("Register", play.Scene);
        }

        [Fact]
        public void RegisterTabMovesUsernamePasswordRepeat()
        {
            using var play = AtRegister();
            // On the registration form, Tab goes from Username to Password and then to
            // RepeatPassword.
            play.Do("type Username someone").Do("key Tab");
            Assert.Equal("Password", Selected);
            play.Do("key Tab");
            Assert.Equal("RepeatPassword", Selected);
        }

        [Fact]
        public void APopupSitsUnderTheCanvasUntilItsYesButtonIsClicked()
        {
            using var play = AtLogin();
            // Tapping with empty fields creates a PopupConfirm clone under Canvas titled "ERROR".
            play.Do("tap LoginUser");
            Assert.Equal("ERROR", play.Text("Canvas/PopupConfirm(Clone)/Panel_Content/Text_Popup_Title"));
            play.Do("click Canvas/PopupConfirm(Clone)/Yes Button");
            // Once Yes is clicked, the popup's text element can no longer be found.
            Assert.Null(play.Text("Canvas/PopupConfirm(Clone)/Panel_Content/Text_Popup"));
        }

        [Fact]
        public void MainMenuPopupsStartHiddenAndWalletAndCreditsShowTheirScreens()
        {
            using var play = new Play();
            string token = play.Account("menuer");
            play.Api("POST", "/characters", new { name = "Menu Hero", classId = "cls-druid", skin = "0" }, token);
            // SignIn stores the session before the first scene opens, so GotoLogin skips the login
            // form and goes straight to MainMenu.
            play.SignIn(token);
            play.Open("TapToStart").Do("tap GotoLogin").Do("wait 0.1");
            Assert.Equal("MainMenu", play.Scene);
            // The confirm popups' texts are set while both popups start hidden.
            Assert.Equal("Are you sure?", play.Text("popupmessage"));
            Assert.Equal("Yes", play.Text("popupyes"));
            Assert.True(play.Said("active PopupConfirmCancel: hidden"));
            Assert.True(play.Said("active PopupConfirm: hidden"));
            play.Do("tap GoToWallet").Do("wait 0.1");
            Assert.Equal("Public address", play.Text("PublicAddressTitle"));
            Assert.Equal("Decrypt seed", play.Text("DecryptSeedTitle"));
            // Opening Credits and pressing GoBack returns to MainMenu.
            play.Open("Credits").Do("tap GoBack").Do("wait 0.1");
            Assert.Equal("MainMenu", play.Scene);
        }
    }
}
