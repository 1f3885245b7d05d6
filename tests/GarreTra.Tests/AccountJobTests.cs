/*
 * Drives the app's account flows on the simulated phone: the welcome screen, sign in, the
 * three-step sign-up and an expired session. Each test starts the app, with Phone.Launch or, in
 * one test, with LogIn. It then sends text commands through Do, such as "tap", "type", "pick",
 * "date", "answer", "stage", "back" and "offline", and checks log lines, the name of the page on
 * screen, the shown page's view model or the values kept in Settings. Phone.WaitFor polls wherever
 * a value arrives later, such as the country list, an upload or the username check.
 */
using AndroidDevice;
using GarreTra.Mobile.Helpers;
using GarreTra.Mobile.Services;
using GarreTra.Mobile.ViewModels.Onboarding;
using System;
using System.IO;
using System.Linq;
using Xamarin.Essentials;
using Xunit;
using XPlatform = Xamarin.Forms.Platform.Android.Platform;

namespace GarreTra.Tests
{
    /// <summary>
    /// Sign in, sign up and the session, as a user does them on the phone.
    /// </summary>
    public class AccountJobTests : DeviceTest
    {
        /// <summary>
        /// The lines a "show" lists now.
        /// </summary>
        string[] Shown()
        {
            // Takes the log length before the command so that only the lines this "show" appends
            // are returned; they are trimmed, so indentation never breaks the Contains checks.
            var seen = Phone.Log.Count;
            Do("show");
            return Phone.Log.Skip(seen).Select(l => l.Trim()).ToArray();
        }

        T ViewModel<T>() where T : class
        {
            T vm = null;
            // Reads the page on the main thread through Phone.OnMain, because Platform.Refresh
            // sets ShownPage there; the "as" cast gives null when the shown page's BindingContext
            // is not a T.
            Phone.OnMain(() => vm = XPlatform.ShownPage.BindingContext as T);
            return vm;
        }

        [Fact]
        public void WelcomeOpensSignInAndForgotPasswordAndBackReturns()
        {
            Phone.Launch();
            AssertScreen("PreLoginPage");
            Do("tap Sign in to your account", "tap Forgot Password?");
            AssertScreen("ForgotPassword");
            Assert.True(Feed.Shows(Phone, $"web: {BaseFactory.GetForgotPassword()}"));

            Do("back");
            AssertScreen("LoginPage");
            Do("back");
            AssertScreen("PreLoginPage");
        }

        [Fact]
        public void LogInGreetsTheSeededUserAndKeepsTheSession()
        {
            LogIn();

            Assert.Contains("label: Hi Demo User", Shown());
            Assert.Equal(1, Settings.UserID);
            Assert.False(string.IsNullOrEmpty(Settings.AccessToken));
        }

        [Fact]
        public void LoginAsksForBothFieldsShowsTheServersMessageAndTogglesThePassword()
        {
            Phone.Launch();
            Do("tap Sign in to your account", "type Username demo", "tap Login");
            // Only the username was typed, so the empty password field makes the app refuse the
            // login with this alert.
            AssertLog("alert: Error | Required field | OK");

            // The open alert is answered before anything else is typed; the masked entry then
            // shows six bullets, one per character of "wrong1".
            Do("answer OK", "type Password wrong1");
            Assert.Contains("entry:  | Password | ••••••", Shown());
            // Tapping the eye icon shows the same entry with the password in clear text.
            Do("tap eye");
            Assert.Contains("entry:  | Password | wrong1", Shown());
            Do("tap Login");
            AssertLog("alert: Error | Invalid username or password | OK");
            AssertScreen("LoginPage");
            // A refused login leaves no access token in Settings.
            Assert.Null(Settings.AccessToken);
        }

        [Fact]
        public void OfflineLoginShowsNothingAndSendsNothing()
        {
            Phone.Launch();
            // "offline" comes before typing, so the login runs without network: it expects an
            // InternetException crash line, the loading indicator hidden, no alert and no stored
            // token.
            Do("tap Sign in to your account", "offline", "type Username demo", "type Password demo1234", "tap Login");

            AssertLog("crash: InternetException");
            AssertLog("loading: hidden");
            Assert.DoesNotContain(Phone.Log, l => l.StartsWith("alert:"));
            AssertScreen("LoginPage");
            Assert.Null(Settings.AccessToken);
        }

        [Fact]
        public void SignUpInThreeStepsReachesTheFeedAsTheNewUser()
        {
            // Builds a username that no other run has used: "new" plus the first 8 hex digits of a
            // GUID, e.g. "new1a2b3c4d". Sign-ups therefore never collide on a test server that
            // keeps accounts from earlier runs.
            var username = "new" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var photo = Path.Combine(DeviceState.DataFolder, "me.jpg");
            Directory.CreateDirectory(DeviceState.DataFolder);
            // Writes a small file into the device's data folder for the "stage" command to offer
            // as the picked photo.
            File.WriteAllBytes(photo, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            Phone.Launch();
            Do("tap Sign in to your account", "tap Signup");
            AssertScreen("SignupStep1");
            // The country list loads asynchronously; picking France before it arrives would find
            // nothing to pick.
            Assert.True(Phone.WaitFor(() => ViewModel<SignupStep1ViewModel>().Countries?.Any() == true));
            Do("date DatePickerCont 1995-06-01", "pick NationalityPicker France", "tap Next");
            AssertScreen("SignupStep2");

            Do($"stage {photo}", "tap camera", "answer Gallery");
            // Waits until the upload has set ProfilePicture to an address under the test server's
            // files folder, the server URL with "v1/" replaced by "files/".
            Assert.True(Phone.WaitFor(() => ViewModel<SignupStep2ViewModel>().ProfilePicture?.StartsWith(TestServer.Url.Replace("v1/", "files/")) == true));
            var first = ViewModel<SignupStep2ViewModel>().ProfilePicture;
            Do($"stage {photo}", "tap camera", "answer Gallery");
            // A second upload of the same photo must give a new address, so choosing again
            // replaces the picture rather than keeping the first one.
            Assert.True(Phone.WaitFor(() => ViewModel<SignupStep2ViewModel>().ProfilePicture is string p && p.StartsWith("http") && p != first));
            Do("type Full Name Ann Newcomer", $"type UserName {username}");
            // ShowTick turns true once the typed username has been checked as free; the tests wait
            // for it before going on.
            Assert.True(Phone.WaitFor(() => ViewModel<SignupStep2ViewModel>().ShowTick));
            Do("type Email ann@example.test", "type Mobile Number 0612345678", "tap Next");
            AssertScreen("SignupStep3");
            // Going back from step 3 and typing the taken name "demo" must clear the tick;
            // retyping the new name sets it again, and only then does Next reach step 3.
            Do("back", "type UserName demo");
            Assert.True(Phone.WaitFor(() => !ViewModel<SignupStep2ViewModel>().ShowTick));
            Do($"type UserName {username}");
            Assert.True(Phone.WaitFor(() => ViewModel<SignupStep2ViewModel>().ShowTick));
            Do("tap Next");
            AssertScreen("SignupStep3");

            // "secret1" is one character short of "secret12", so the mismatch message appears
            // under the fields.
            Do("type Password secret12", "type Confirm Password secret1");
            Assert.Contains("label: Passwords do not match. Please try again", Shown());
            Do("tap Terms & Conditions", "tap Privacy Policy", "type Confirm Password secret12", "tap Finish");
            // Both links are expected as "url:" log lines, the form the Launcher and OpenUriAction
            // stubs print.
            AssertLog("url: https://familyclips.example/terms");
            AssertLog("url: https://familyclips.example/privacypolicy");
            AssertScreen("AllSetPage");
            Do("tap Begin");
            AssertScreen("HomePage");

            Assert.Contains("label: Hi Ann Newcomer", Shown());
            // The uploaded picture's address is kept in Settings after sign-up.
            Assert.StartsWith(TestServer.Url.Replace("v1/", "files/"), Settings.UserProfilePicture);
        }

        [Fact]
        public void SignUpRefusesATakenUsernameAndABadEmail()
        {
            Phone.Launch();
            // No birth date is set here; picking a nationality is enough for step 1 to move on.
            Do("tap Sign in to your account", "tap Signup", "pick NationalityPicker France", "tap Next");
            AssertScreen("SignupStep2");

            Do("type Full Name Copy Cat", "type Email not-an-email", "type Mobile Number 0612345678", "type UserName free" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Assert.True(Phone.WaitFor(() => ViewModel<SignupStep2ViewModel>().ShowTick));
            Do("tap Next");
            // The email is checked on Next even though the username tick is showing.
            AssertLog("alert: Error | Invalid or Empty Email | OK");
            Do("answer OK", "type UserName demo");
            Assert.True(Phone.WaitFor(() => !ViewModel<SignupStep2ViewModel>().ShowTick));
            Do("tap Next");
            // "demo" is the seeded account's name, so the server refuses it and the app stays on
            // step 2.
            AssertLog("alert: Error | User Name already taken | OK");
            AssertScreen("SignupStep2");
        }

        [Fact]
        public void AnExpiredSessionShowsLoginExpiredAndOpensLoginWithSettingsCleared()
        {
            // The session is preset before launch with a user id and a token the test server does
            // not hold, so the app opens on HomePage. The first server call, made by tapping the
            // avatar, meets the expired-session alert.
            Settings.UserID = 1;
            Settings.AccessToken = "a-token-the-server-forgot";
            Phone.Launch();
            AssertScreen("HomePage");

            Do("tap Avatar");
            AssertLog("alert: Login Expired | Your authentication with our server is expired, please login in again. | Ok");
            Do("answer Ok");
            AssertScreen("LoginPage");
            // Answering the alert clears the session: the token becomes null and the user id goes
            // back to 0.
            Assert.Null(Settings.AccessToken);
            Assert.Equal(0, Settings.UserID);
        }
    }
}
