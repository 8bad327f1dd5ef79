/*
 * Runs the Example program against a local token server to check login, token refresh and failure
 * handling end to end. The server URL reaches the program through OBVIVIK_API_URL. The test then
 * reads BaseStartup.Services, as Main left it, for the client, the storage and the request
 * service. Main is expected to return 0 after a good login and 1 after a refused one.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using HttpLibs;
using HttpLibs.Authentications;
using HttpLibs.Rests;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using ObviVik.Controls;
using ObviVik.Controls.Services;
using Xunit;
using static Tests.Controls.Person;

namespace Tests.Example
{
    [Collection("Forms")]
    public class EndToEndTests
    {
        [Fact]
        public async Task ExampleLogsInThroughBaseStartupRefreshesAnExpiredTokenAndClearsOnWrongCredentials()
        {
            // Issued counts the tokens the server hands out; the one-second span given here is
            // outlasted by the wait below.
            using var server = new TokenServer.TokenServer(TestServer.FreePort(), "alice", "secret", TimeSpan.FromSeconds(1));
            Environment.SetEnvironmentVariable("OBVIVIK_API_URL", server.Url);
            try
            {
                Assert.Equal(0, await global::Example.Program.Main(new[] { "alice", "secret" }));
                var services = BaseStartup.Services;
                Assert.Equal(new Uri(server.Url), services.GetService<IHttpClientFactory>().CreateClient("example").BaseAddress);
                var storage = services.GetService<IUserStorageService>();
                Assert.IsType<TokenStorageService>(storage);
                var first = storage.Get();
                Assert.Equal(1, server.Issued);

                // Waiting 1.2 s outlasts the one-second span, so the profile request comes only
                // after a refresh: Issued goes from 1 to 2 and both stored tokens change.
                await Task.Delay(1200);
                var profile = await services.GetService<IRequestService>()
                    .Execute<JObject>(new RestRequest("profile", Method.GET), CancellationToken.None);
                Assert.Equal("alice", (string)profile.Data["user"]);
                // The targetHost value checks the host name that the Example client sends.
                Assert.Equal("example.obvivik", (string)profile.Data["targetHost"]);
                Assert.Equal(2, server.Issued);
                Assert.NotEqual(first.AccessToken, storage.Get().AccessToken);
                Assert.NotEqual(first.RefreshToken, storage.Get().RefreshToken);

                // Wrong credentials make Main return 1, clear the stored record and leave an error
                // popup open, which the tap closes for later tests.
                Assert.Equal(1, await global::Example.Program.Main(new[] { "alice", "wrong" }));
                Assert.Null(BaseStartup.Services.GetService<IUserStorageService>().Get());
                Assert.Equal("Erreur|Vous n'avez pas le droit d'accéder à cet élément|Ok", TopPopup.Texts());
                Tap("Ok");
            }
            finally
            {
                Environment.SetEnvironmentVariable("OBVIVIK_API_URL", null);
            }
        }
    }
}
