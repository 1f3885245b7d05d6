/*
 * Checks profile-page flows end to end: each test does some steps on the phone and some as direct
 * server calls. Call sends requests the way the app does, and NewUser uses it to sign up a fresh
 * account, so tests that change data don't share a user. OpenProfile signs in and opens the
 * profile, waiting until the page's view model has loaded its videos. Server calls made after the
 * phone steps confirm that the change reached the server. ViewModel and Shown read the page's
 * state on the main thread and from the log lines of a "show" step.
 */
using AndroidDevice;
using GarreTra.Mobile.Helpers;
using GarreTra.Mobile.ViewModels.Profile;
using Newtonsoft.Json.Linq;
using Plugin.PushNotification;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Xamarin.Essentials;
using Xunit;
using XPlatform = Xamarin.Forms.Platform.Android.Platform;

namespace GarreTra.Tests
{
    /// <summary>
    /// The profile page and what its settings sheet leads to, as a signed-in user does them on the phone.
    /// </summary>
    public class ProfileJobTests : DeviceTest
    {
        /// <summary>
        /// One client is shared by every Call in the class.
        /// </summary>
        static readonly HttpClient _http = new HttpClient();

        /// <summary>
        /// Calls the server as the app does (the API key, and the user's token when given).
        /// </summary>
        static (HttpStatusCode, JToken) Call(HttpMethod method, string path, object body = null, string token = null)
        {
            // The path is appended to TestServer.Url as given, so callers pass it without a
            // leading slash.
            var request = new HttpRequestMessage(method, TestServer.Url + path);
            request.Headers.Add("HOMEVIDEO-API-KEY", "YOUR_API_KEY");
            if (token != null)
            {
                request.Headers.Add("Authorization", "Bearer " + token);
            }
            if (body != null)
            {
                // JObject.FromObject lets callers pass anonymous objects; their property names
                // become the JSON keys.
                request.Content = new StringContent(JObject.FromObject(body).ToString(), Encoding.UTF8, "application/json");
            }
            // Blocks on the result, so Call is synchronous for the tests.
            var response = _http.SendAsync(request).Result;
            // Only the body's "data" member is returned, or null if the body has none; a body that
            // isn't a JSON object makes JObject.Parse throw.
            return (response.StatusCode, JObject.Parse(response.Content.ReadAsStringAsync().Result)["data"]);
        }

        /// <summary>
        /// A user of this test alone, signed up on the server; returns the username (password "secret12") and token.
        /// </summary>
        static (string, string) NewUser()
        {
            // "p" followed by the first eight hex digits of a new Guid, which gives a
            // nine-character name unlikely to exist already.
            var username = "p" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The status code is ignored; the token is read from the signup response's data.
            var (_, user) = Call(HttpMethod.Post, "user/signup", new { username, password = "secret12", name = "Pat " + username, email = username + "@example.test", mobile = "0612345678", countryId = 1 });
            return (username, (string)user["accessToken"]);
        }

        T ViewModel<T>() where T : class
        {
            // Stays null when the shown page's BindingContext is not a T.
            T vm = null;
            Phone.OnMain(() => vm = XPlatform.ShownPage.BindingContext as T);
            return vm;
        }

        string[] Shown()
        {
            // Only log lines written after this count come from the "show" step, and they are
            // returned trimmed.
            var seen = Phone.Log.Count;
            Do("show");
            return Phone.Log.Skip(seen).Select(l => l.Trim()).ToArray();
        }

        void OpenProfile(string username, string password = "secret12")
        {
            LogIn(username, password);
            Do("tap Avatar");
            AssertScreen("ProfilePage");
            // MyVideos stays null until the page has loaded the list, so tests don't look at the
            // page before that.
            Assert.True(Phone.WaitFor(() => ViewModel<ProfilePageViewModel>().MyVideos != null));
        }

        [Fact]
        public void ProfileShowsMyDetailsAndVideosInAnyStateAndOpensOneInUserMode()
        {
            // The existing demo account, whose videos include approved and pending ones.
            OpenProfile("demo", "demo1234");

            var shown = Shown();
            Assert.Contains("label: demo", shown);
            Assert.Contains("label: My living-room moonwalk", shown);
            Assert.Contains("label: Approved", shown);
            Assert.Contains("label: Pending Approval", shown);
            Do("tap My living-room moonwalk");
            AssertScreen("VideoView");
            // The delete action appears only when the video is opened in user mode.
            Assert.Contains("label: Delete Video", Shown());
        }

        [Fact]
        public void DeletingMyVideoAsksFirstThenRemovesIt()
        {
            var (username, token) = NewUser();
            // The files URL is the server URL with "v1/" swapped for "files/".
            var files = TestServer.Url.Replace("v1/", "files/");
            // One video is submitted straight to the server, so the new user's profile starts with
            // exactly one.
            Call(HttpMethod.Post, "Videos/submit", new { challengeId = 1, video = files + "seed-clip0.mp4", image = files + "seed-clip0.jpg", caption = "Delete me " + username }, token);
            OpenProfile(username);

            Do("tap Delete me " + username);
            AssertScreen("VideoView");
            Do("tap Delete Video");
            AssertLog("alert: Warning | Are you sure you want to delete this video? | Delete | Cancel");
            Do("answer Cancel");
            // After Cancel the server still lists that single video.
            Assert.Single(Call(HttpMethod.Get, "Videos/my-videos/0/0", token: token).Item2);

            Do("tap Delete Video", "answer Delete");
            AssertLog("alert: Success | Video Deleted successfully | Okay");
            Do("answer Okay");
            AssertScreen("ProfilePage");
            // A null list gives null, not false, so the wait ends only once the list is loaded and
            // empty.
            Assert.True(Phone.WaitFor(() => ViewModel<ProfilePageViewModel>().MyVideos?.Any() == false));
            Assert.Empty(Call(HttpMethod.Get, "Videos/my-videos/0/0", token: token).Item2);
        }

        [Fact]
        public void EditProfileUploadsAPictureAndSavesTheDetails()
        {
            var (username, token) = NewUser();
            // A four-byte file in the phone's data folder serves as the gallery pick.
            var photo = Path.Combine(DeviceState.DataFolder, "new.jpg");
            Directory.CreateDirectory(DeviceState.DataFolder);
            File.WriteAllBytes(photo, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            OpenProfile(username);

            Do("tap Settings", "tap Edit Profile");
            AssertScreen("UpdateInfo");
            // Waits until the form's nationality has been filled in before editing it.
            Assert.True(Phone.WaitFor(() => ViewModel<UpdateInfoViewModel>().SelectedNationality != null));
            var before = Phone.Log.Count;
            // The first upload is tried offline; the check below passes when the last loading line
            // after it reports the indicator hidden.
            Do("offline", $"stage {photo}", "tap camera", "answer Gallery");
            Assert.True(Phone.WaitFor(() => Phone.Log.Skip(before).LastOrDefault(l => l.StartsWith("loading:")) == "loading: hidden"));
            // The photo is staged again before the online retry.
            Do("online", $"stage {photo}", "tap camera", "answer Gallery");
            // A picture URL under the server's files path shows the upload reached the server.
            Assert.True(Phone.WaitFor(() => ViewModel<UpdateInfoViewModel>().ProfilePicture?.StartsWith(TestServer.Url.Replace("v1/", "files/")) == true));
            var picture = ViewModel<UpdateInfoViewModel>().ProfilePicture;
            Do("type Full Name Pat Renamed", "date DatePickerCont 1988-02-03", "pick NationalityPicker Canada", "type Mobile Number 0699999999", "tap Save");
            AssertLog("alert: Successful | Profile Data updated! | OK");
            Do("answer OK");
            AssertScreen("ProfilePage");

            var user = Call(HttpMethod.Get, "User", token: token).Item2;
            // The server holds the typed name and number and the uploaded picture's URL.
            Assert.Equal(new[] { "Pat Renamed", "0699999999", picture }, new[] { (string)user["name"], (string)user["mobile"], (string)user["profilePicture"] });
            Assert.Equal(new DateTime(1988, 2, 3), ((DateTime)user["dob"]).Date);
            // On this server, picking Canada stores countryId 2.
            Assert.Equal(2, (long)user["countryId"]);
            Do("back");
            AssertScreen("HomePage");
            // The home page's greeting uses the new name.
            Assert.Contains("label: Hi Pat Renamed", Shown());
        }

        [Fact]
        public void ChangePasswordChecksTheFieldsAndTheNewOneLogsIn()
        {
            var (username, _) = NewUser();
            OpenProfile(username);
            Do("tap Settings", "tap Change Password");
            AssertScreen("UpdatePassword");

            // Only the old password is typed, so the empty-field check fires first.
            Do("type Old Password secret12", "tap Save");
            AssertLog("alert: Error | Passwords can't be empty | OK");
            // The new passwords differ by one character.
            Do("answer OK", "type New Password better34", "type Confirm New Password better35", "tap Save");
            AssertLog("alert: Error | Passwords do not match. Please try again | OK");
            // The two new passwords now match, but the old one is wrong.
            Do("answer OK", "type Old Password wrong", "type Confirm New Password better34", "tap Save");
            AssertLog("alert: Error | Old password is incorrect | OK");
            // The new and confirm fields keep their values from the steps before.
            Do("answer OK", "type Old Password secret12", "tap Save");
            AssertLog("alert: Successful | Password changed | OK");
            Do("answer OK");
            AssertScreen("ProfilePage");

            // Logging in with the old password returns null data.
            Assert.Equal(JTokenType.Null, Call(HttpMethod.Post, "user/login", new { username, password = "secret12" }).Item2.Type);
            Assert.NotNull(Call(HttpMethod.Post, "user/login", new { username, password = "better34" }).Item2["accessToken"]);
        }

        [Fact]
        public void LogoutUnregistersThePushEndpointClearsSettingsAndOpensLogin()
        {
            var (username, _) = NewUser();
            OpenProfile(username);
            // Kept so the server can be asked about it after logout.
            var token = Settings.AccessToken;
            // The app stores the push endpoint in SecureStorage after login; the test waits until
            // it is there.
            Assert.True(Phone.WaitFor(() => SecureStorage.GetAsync("EndPointArn").Result != null));
            var push = new { platform = "Android", token = CrossPushNotification.Current.Token, endpointArn = SecureStorage.GetAsync("EndPointArn").Result };
            // Registering the same endpoint again without a user token returns the signed-in
            // user's ID, which shows the server linked the endpoint to that user.
            Assert.Equal(Settings.UserID, (long?)Call(HttpMethod.Post, "Notification/Register", push).Item2["userID"]);

            Do("tap Settings", "tap Logout");
            Assert.Contains("label: Are you sure you want to logout?", Shown());
            // Go Back closes the sheet without logging out, so neither the question nor the
            // sheet's items stay shown.
            Do("tap Go Back");
            var shown = Shown();
            Assert.DoesNotContain("label: Are you sure you want to logout?", shown);
            Assert.DoesNotContain("label: Edit Profile", shown);

            // The second Logout tap answers the confirmation.
            Do("tap Settings", "tap Logout", "tap Logout");
            AssertScreen("LoginPage");
            Assert.Null(Settings.AccessToken);
            Assert.Equal(0, Settings.UserID);
            // The token from before logout is refused by the server.
            Assert.Equal(HttpStatusCode.Unauthorized, Call(HttpMethod.Get, "User", token: token).Item1);
            // The endpoint is no longer linked to any user.
            Assert.Null(Call(HttpMethod.Post, "Notification/Register", push).Item2["userID"]);
        }
    }
}
