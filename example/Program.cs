/*
 * An app on the libraries, doing an app's part and no more: it starts Xamarin.Forms on the platform
 * stand-in, subclasses BaseStartup, hands in its first page and its OAuth2 configuration, logs in
 * with the user and password on its command line, fetches the protected profile and prints it.
 * A failure goes through ErrorHandler, and the example prints the popup that it shows.
 * OBVIVIK_API_URL points it at the token server (default http://127.0.0.1:5080/).
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FormsPlatform;
using HttpLibs;
using HttpLibs.Authentications;
using HttpLibs.Exceptions;
using HttpLibs.Rests;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using ObviVik.Controls;
using ObviVik.Controls.Errors;
using ObviVik.Controls.Services;
using ObviVik.Controls.ViewModels.Popups;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Example
{
    /// <summary>
    /// Each setting is an expression-bodied property, so it is worked out again on every read, and
    /// BaseUrl looks at the environment each time.
    /// </summary>
    public class ExampleStartup : BaseStartup
    {
        protected override string Environment => "Example";
        protected override string HttpClientName => "example";
        /// <summary>
        /// A set OBVIVIK_API_URL is used as it stands; unset, the address is the one TokenServer
        /// listens on with its default port 5080.
        /// </summary>
        protected override string BaseUrl => System.Environment.GetEnvironmentVariable("OBVIVIK_API_URL") ?? "http://127.0.0.1:5080/";
        protected override string TargetHost => "example.obvivik";
        protected override bool IsAlpha => true;
    }

    public class FirstViewService : IFirstViewService
    {
        public Page FirstPage(bool isAppStarting) => new ContentPage { Title = "Example" };
    }

    /// <summary>
    /// Holds either kind of token server answer: on an error answer the token fields stay null and
    /// ExpiresIn stays 0, and on success Error stays null, which HandleAuthResult checks first.
    /// </summary>
    public class TokenAnswer
    {
        [JsonProperty("access_token")] public string AccessToken { get; set; }
        [JsonProperty("refresh_token")] public string RefreshToken { get; set; }
        [JsonProperty("expires_in")] public int ExpiresIn { get; set; }
        [JsonProperty("error")] public string Error { get; set; }
    }

    /// <summary>The token server's JSON: "invalid_grant" is a wrong user, password or refresh token.</summary>
    public class TokenServerConfiguration : OAuth2ConfigurationBase<TokenAnswer>
    {
        /// <summary>
        /// The members grant_type, username and password are the keys TokenServer looks up in the
        /// body, so renaming any of them makes every login fail; password takes its name from the
        /// parameter.
        /// </summary>
        public override RestRequest CreateLoginRequest(string login, string password) =>
            new RestRequest("token", Method.POST).AddBody(new { grant_type = "password", username = login, password });

        public override RestRequest CreateRefreshRequest(string refreshToken) =>
            new RestRequest("token", Method.POST).AddBody(new { grant_type = "refresh_token", refresh_token = refreshToken });

        /// <summary>
        /// An error field wins over anything else in the answer: "invalid_grant" gives
        /// InvalidCredentials and any other text gives ServerError, with the text kept as the
        /// message. On success ExpiresAt is the UTC time now plus expires_in seconds, so
        /// TokenServer's default of 60 puts it one minute ahead.
        /// </summary>
        protected override OAuth2AuthResult HandleAuthResult(TokenAnswer answer)
        {
            if (answer.Error != null)
            {
                var reason = answer.Error == "invalid_grant" ? AuthErrorReason.InvalidCredentials : AuthErrorReason.ServerError;
                return new OAuth2AuthResult { ErrorReason = reason, ErrorMessage = answer.Error };
            }

            return new OAuth2AuthResult
            {
                IsSuccess = true,
                AccessToken = answer.AccessToken,
                RefreshToken = answer.RefreshToken,
                ExpiresAt = DateTime.UtcNow.AddSeconds(answer.ExpiresIn)
            };
        }
    }

    public class Profile
    {
        public string User { get; set; }
        public string Message { get; set; }
    }

    public static class Program
    {
        public static void Start()
        {
            // Installs the platform services first, so they are in place before the Application
            // and the pages below are made.
            StubPlatform.Init();
            var application = Application.Current ?? new Application();

            // Both registrations are singletons, so the container makes one FirstViewService and
            // one TokenServerConfiguration for its whole life.
            new ExampleStartup().Init((context, services) =>
            {
                services.AddSingleton<IFirstViewService, FirstViewService>();
                services.AddSingleton<IOAuth2Configuration, TokenServerConfiguration>();
            });
            application.MainPage = BaseStartup.Services.GetService<NavigationPage>();
        }

        public static async Task<int> Main(string[] args)
        {
            Start();
            var services = BaseStartup.Services;

            await ErrorHandler.With(async () =>
            {
                // A refused login becomes an UnAuthorized AccessDataException, so it goes to
                // ErrorHandler and the profile request is never sent.
                if (!await services.GetService<IAuthenticationService>().LoginWithCredentials(args[0], args[1]))
                    throw new AccessDataException(AccessDataException.ErrorType.UnAuthorized);

                Console.WriteLine($"Logged in as {args[0]}");
                // withAuthentication keeps its default of true, so this request is sent as the
                // logged-in user.
                var profile = await services.GetService<IRequestService>()
                    .Execute<Profile>(new RestRequest("profile", Method.GET), CancellationToken.None);
                Console.WriteLine($"Profile of {profile.Data.User}: {profile.Data.Message}");
            }).Execute();

            // Only the topmost popup counts, and only when its binding context is a
            // ClassicPopupViewModel; an empty stack gives null, so the run returns 0.
            if (PopupNavigation.Instance.PopupStack.LastOrDefault()?.BindingContext is ClassicPopupViewModel popup)
            {
                Console.WriteLine($"Popup \"{popup.Title}\": {popup.Message}");
                return 1;
            }

            return 0;
        }
    }
}
