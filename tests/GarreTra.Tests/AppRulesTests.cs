/*
 * Checks the app's service and helper rules without a device. It covers HttpTaskHandler's mapping
 * of exceptions to messages, retry buttons and policies, ResponseHandler's reading of the JSON
 * envelope, BasicAuthHandler's headers, AccountHelper's stored login and the entry validator
 * behaviors. xUnit builds a new instance for each test, so the constructor sets the shared temp
 * DataFolder and clears Settings before every test. Exceptions and behaviors are built from a Type
 * with Activator where the theory data picks them, and also for an exception looked up by name.
 */
using AsyncAwaitBestPractices.MVVM;
using GarreTra.Mobile.CustomRenderers;
using GarreTra.Mobile.Helpers;
using GarreTra.Mobile.Models;
using GarreTra.Mobile.Services;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace GarreTra.Tests
{
    /// <summary>
    /// The app's own rules that its jobs rest on: failure messages and policies, the response
    /// envelope, auth headers, the stored login and the entry validators.
    /// </summary>
    public class AppRulesTests
    {
        /// <summary>
        /// Static, so one folder is made per run and shared by every test in this class.
        /// </summary>
        static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "garretra-rules-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Reports CanSeek false, so the reply body can only be read forward, as a network stream
        /// would be.
        /// </summary>
        class OneWayStream : MemoryStream
        {
            public OneWayStream(byte[] bytes) : base(bytes) { }
            public override bool CanSeek => false;
        }

        /// <summary>
        /// Every test starts with this folder chosen and the settings emptied; the AccountHelper
        /// test relies on starting logged out.
        /// </summary>
        public AppRulesTests()
        {
            DeviceState.DataFolder = DataFolder;
            Settings.ClearAllData();
        }

        /// <summary>
        /// Each row gives an exception type, the message the user must see and whether a Retry
        /// button is offered. FileNotFoundException shares SocketException's lost-connection text
        /// but, unlike it, offers a retry.
        /// </summary>
        [Theory]
        [InlineData(typeof(JsonReaderException), "Uh-oh! Something went wrong with the response from the server. Please try again.", false)]
        [InlineData(typeof(TimeoutException), "Uh-oh! The request took too long to process. Please try again.", true)]
        [InlineData(typeof(TaskCanceledException), "Uh-oh! Something went wrong. Please try again.", true)]
        [InlineData(typeof(HttpRequestException), "Uh-oh! We can't connect to our server. Please check your internet connection, and try again.", false)]
        [InlineData(typeof(SocketException), "Uh-oh! It looks you lost your internet connection. Please check your internet connection, and try again.", false)]
        [InlineData(typeof(FileNotFoundException), "Uh-oh! It looks you lost your internet connection. Please check your internet connection, and try again.", true)]
        [InlineData(typeof(InternetException), "You don't have an internet connection. Please check your connection, and try again.", true)]
        [InlineData(typeof(ArgumentException), "Uh-oh! Something went wrong. Please try again.", false)]
        public void HandleException_maps_each_failure_to_its_message_and_retry_button(Type type, string message, bool retry)
        {
            // A no-op command, passed only so its identity can be checked as the retry action.
            var command = new AsyncCommand(() => Task.CompletedTask);
            // The exception is built with its parameterless constructor, so the mapping rests on
            // its type alone and not on a message.
            var response = new HttpTaskHandler().HandleException((Exception)Activator.CreateInstance(type), command);
            Assert.Equal((message, retry), (response.ErrorMessage, response.HasAction));
            // Without a retry, ActionText and Action must both be null. With one, Action must be
            // the very command passed in.
            Assert.Equal(retry ? "Retry." : null, response.ActionText);
            Assert.Same(retry ? command : null, response.Action);
        }

        [Fact]
        public void HandleException_offers_login_again_for_a_refused_login()
        {
            // The refused-login exception is looked up by its full name in the services assembly
            // and built by reflection.
            var refused = (Exception)Activator.CreateInstance(typeof(BasicAuthHandler).Assembly.GetType("GarreTra.Mobile.Services.HTTPAuthenticationException"));
            var response = new HttpTaskHandler().HandleException(refused, null);
            Assert.Equal(("Uh-Oh! Username and Password are incorrect!", true, "Login Now"), (response.ErrorMessage, response.HasAction, response.ActionText));
        }

        [Fact]
        public async Task Process_returns_the_result_or_default_with_the_failure_message()
        {
            // On success the result passes through (5 in, 5 out) and the response is null.
            var (result, response) = await new HttpTaskHandler().Process(() => Task.FromResult(5));
            Assert.Equal(5, result);
            Assert.Null(response);
            (result, response) = await new HttpTaskHandler().Process<int>(() => throw new TimeoutException());
            Assert.Equal((0, "Uh-oh! The request took too long to process. Please try again."), (result, response.ErrorMessage));
        }

        [Fact]
        public async Task Policies_hide_the_alert_or_its_button_and_retry_only_with_a_retry_count()
        {
            // Read by this test as the show-alert and show-button flags: false, true gives no
            // response at all.
            var hidden = await new HttpTaskHandler().SetPolicy(new ExceptionPolicy(typeof(InternetException), RetryAction.No_Retry, false, true))
                .Process<int>(() => throw new InternetException());
            Assert.Null(hidden.Item2);
            // true, false gives a response that has no action.
            var noButton = await new HttpTaskHandler().SetPolicy(new ExceptionPolicy(typeof(InternetException), RetryAction.No_Retry, true, false))
                .Process<int>(() => throw new InternetException());
            Assert.False(noButton.Item2.HasAction);

            int attempts = 0;
            Func<Task<int>> failing = () => { attempts++; throw new InternetException(); };
            // A 1 ms delay with a count of 2 gives one first call plus two retries, which is 3
            // attempts. The last failure still ends in a response rather than an exception from
            // the await.
            await new HttpTaskHandler().SetPolicy(new ExceptionPolicy(typeof(InternetException), RetryAction.Delayed_Retry, TimeSpan.FromMilliseconds(1), 2)).Process(failing);
            Assert.Equal(3, attempts);
            attempts = 0;
            // With no retry count, Delayed_Retry makes only the single first call.
            await new HttpTaskHandler().SetPolicy(new ExceptionPolicy(typeof(InternetException), RetryAction.Delayed_Retry)).Process(failing);
            Assert.Equal(1, attempts);
        }

        [Fact]
        public void GetPolicy_matches_the_exact_exception_type_and_the_first_added_wins()
        {
            var first = new ExceptionPolicy(typeof(IOException), RetryAction.No_Retry);
            var policies = new[] { first, new ExceptionPolicy(typeof(IOException), RetryAction.Delayed_Retry) };
            // Both policies match IOException exactly, and the first one added is returned.
            Assert.Same(first, ExceptionPolicy.GetPolicy(new IOException(), policies));
            // The subclass FileNotFoundException matches neither policy, because matching is by
            // exact type. A null policy list gives null.
            Assert.Null(ExceptionPolicy.GetPolicy(new FileNotFoundException(), policies));
            Assert.Null(ExceptionPolicy.GetPolicy(new IOException(), null));
        }

        [Fact]
        public async Task ResponseHandler_reads_the_envelope_from_a_stream_and_gives_null_for_an_empty_body()
        {
            // A 200 reply whose body is the given text, behind the one-way stream.
            static HttpResponseMessage Reply(string body) =>
                new HttpResponseMessage(HttpStatusCode.OK) { Content = new StreamContent(new OneWayStream(Encoding.UTF8.GetBytes(body))) };

            var model = await ResponseHandler.Handle<UserModel>(Reply("{\"statusCode\":\"x\",\"data\":{\"id\":7,\"name\":\"Ann\"},\"message\":\"hi\",\"totalCount\":3}"), null);
            // The JSON's statusCode is "x", yet the model reports "OK", so StatusCode follows the
            // HTTP status. Ids and counts come out as long.
            Assert.Equal(("OK", 7L, "Ann", "hi", 3L), (model.StatusCode, model.Data.Id, model.Data.Name, model.Message, model.TotalCount));
            // An empty body gives null, not a model or a parse error.
            Assert.Null(await ResponseHandler.Handle<UserModel>(Reply(""), null));
        }

        [Fact]
        public void BasicAuthHandler_sends_the_api_key_and_the_stored_token_only_when_auth_is_required()
        {
            Settings.AccessToken = "t1";
            // A null inner handler is enough because only the headers are built here.
            var handler = new BasicAuthHandler(null);
            // Without auth, only the API key header is sent.
            Assert.Equal(new[] { "HOMEVIDEO-API-KEY" }, handler.GetHeaders(false).Keys);
            var headers = handler.GetHeaders(true);
            Assert.Equal((BaseFactory.GetApiKey(), "Bearer t1"), (headers["HOMEVIDEO-API-KEY"], headers["Authorization"]));
        }

        [Fact]
        public void AccountHelper_stores_the_user_and_a_user_without_token_keeps_the_stored_one()
        {
            // Logged out at the start because the constructor cleared Settings.
            Assert.False(AccountHelper.IsLoggedIn());
            Assert.True(AccountHelper.StoreAccount(new UserModel { Id = 7, Name = "Ann", ProfilePicture = "p.png", AccessToken = "t1" }));
            Assert.True(AccountHelper.IsLoggedIn());
            // This user has no token, so the stored t1 stays. Id and name are replaced, and the
            // missing picture overwrites p.png with null.
            AccountHelper.StoreAccount(new UserModel { Id = 8, Name = "Bo" });
            Assert.Equal(("t1", 8L, "Bo", (string)null), (Settings.AccessToken, Settings.UserID, Settings.UserProfileName, Settings.UserProfilePicture));
            // Even with t1 still stored, an Id of 0 leaves IsLoggedIn false.
            AccountHelper.StoreAccount(new UserModel { Id = 0 });
            Assert.False(AccountHelper.IsLoggedIn());
        }

        /// <summary>
        /// Whitespace alone counts as empty. The email row passes only with ".com" after the host.
        /// The mobile rows pass at 10 digits and fail at 9 and 14.
        /// </summary>
        [Theory]
        [InlineData(typeof(EmptyEntryValidatorBehavior), "   ", false)]
        [InlineData(typeof(EmptyEntryValidatorBehavior), "Ann", true)]
        [InlineData(typeof(EmailEntryValidatorBehavior), "ann@example", false)]
        [InlineData(typeof(EmailEntryValidatorBehavior), "ann@example.com", true)]
        [InlineData(typeof(MobileEntryValidatorBehavior), "012345678", false)]
        [InlineData(typeof(MobileEntryValidatorBehavior), "0123456789", true)]
        [InlineData(typeof(MobileEntryValidatorBehavior), "01234567890123", false)]
        public void Validators_turn_the_placeholder_red_while_invalid_and_restore_it_once_valid(Type behavior, string text, bool valid)
        {
            var entry = new BorderlessEntry { PlaceholderColor = Color.Gray };
            var validator = (Behavior)Activator.CreateInstance(behavior);
            entry.Behaviors.Add(validator);
            // Setting empty text first runs the validator and must turn the placeholder Red, which
            // proves the invalid state before the row's text is tried.
            entry.Text = "";
            Assert.Equal(Color.Red, entry.PlaceholderColor);
            entry.Text = text;
            // The behavior is held as Behavior, which has no IsValid, so it is read through
            // dynamic. Valid text must bring back the original Gray.
            Assert.Equal((valid, valid ? Color.Gray : Color.Red), ((bool)((dynamic)validator).IsValid, entry.PlaceholderColor));
        }
    }
}
