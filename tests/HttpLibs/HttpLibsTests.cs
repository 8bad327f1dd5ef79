/*
 * Tests the HTTP library against TestServer instances on loopback: RestRequest building, the
 * request service's error mapping and retries, OAuth2 token handling, and the HttpContent helpers.
 * Most tests get their services from HttpFixtures.Services, so requests pass through the same
 * policies and the in-memory storage. The TokenServer helper logs each token call and each data
 * call to a queue, so the order of calls can be compared exactly.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using HttpLibs;
using HttpLibs.Authentications;
using HttpLibs.Exceptions;
using HttpLibs.Rests;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.HttpLibs
{
    public class HttpLibsTests
    {
        /// <summary>
        /// Matches the JSON keys that the first test's server writes. The keys are lower case and
        /// the properties are not; Json.NET matches them case-insensitively by default.
        /// </summary>
        private class Echo
        {
            public string Method { get; set; }
            public string Url { get; set; }
            public string Header { get; set; }
            public JObject Body { get; set; }
        }

        [Fact]
        public async Task RestCallSendsVerbSegmentsQueryHeadersAndBodyAndParsesTheAnswer()
        {
            // The handler echoes the method, raw URL, X-Test header and parsed body, so each part
            // of the request can be checked on the way back.
            using var server = new TestServer((c, body) => TestServer.Reply(c, 200, new JObject
            {
                ["method"] = c.Request.HttpMethod,
                ["url"] = c.Request.RawUrl,
                ["header"] = c.Request.Headers["X-Test"],
                ["body"] = JObject.Parse(body)
            }.ToString()));
            using var services = HttpFixtures.Services(server.Url);

            // Trace: the {id} segment becomes 42, the space in "a b" is sent as +, and 1.5 keeps
            // its dot, giving /items/42?q=a+b&n=1.5.
            var request = new RestRequest("items/{id}", Method.PUT)
                .AddUrlSegment("id", 42)
                .AddQueryParameter("q", "a b")
                .AddQueryParameter("n", 1.5)
                .AddHeader("X-Test", 7)
                .AddBody(new { name = "x" });
            // Execute<T> parses the body into Echo and also keeps the raw text in Content.
            var response = await services.GetService<IRequestService>().Execute<Echo>(request, CancellationToken.None);

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.True(response.IsSuccess);
            Assert.Equal("PUT", response.Data.Method);
            Assert.Equal("/items/42?q=a+b&n=1.5", response.Data.Url);
            Assert.Equal("7", response.Data.Header);
            Assert.Equal("x", (string)response.Data.Body["name"]);
            Assert.Contains("\"method\"", response.Content);
        }

        [Fact]
        public async Task FailuresComeOutAsAccessDataExceptionsAndOnlyTransientOnesAreRetried()
        {
            // Counts requests per status code, taken from the last URL segment. A retried status
            // is counted once per attempt.
            var attempts = new ConcurrentDictionary<int, int>();
            using var server = new TestServer((c, _) =>
            {
                var status = int.Parse(c.Request.Url.Segments.Last());
                attempts.AddOrUpdate(status, 1, (_, n) => n + 1);
                return TestServer.Reply(c, status, "{}");
            });
            using var services = HttpFixtures.Services(server.Url);
            // A provider pointed at a port with nothing listening, so the connection is refused.
            using var refused = HttpFixtures.Services($"http://127.0.0.1:{TestServer.FreePort()}/");

            // Each call skips authentication so that only the status handling is tested and no
            // token is involved.
            async Task<AccessDataException> Fail(ServiceProvider provider, string url) =>
                await Assert.ThrowsAsync<AccessDataException>(() => provider.GetService<IRequestService>()
                    .Execute(new RestRequest(url, Method.GET), CancellationToken.None, withAuthentication: false));

            // Each row holds the status the server answers, the error type expected and how many
            // requests should reach the server. 408 and 503 are retried three times after the
            // first try, so they count 4; every other status is sent once.
            var cases = new (int Status, AccessDataException.ErrorType Type, int Attempts)[]
            {
                (404, AccessDataException.ErrorType.NotFound, 1),
                (401, AccessDataException.ErrorType.UnAuthorized, 1),
                (403, AccessDataException.ErrorType.Forbidden, 1),
                (408, AccessDataException.ErrorType.Timeout, 4),
                (449, AccessDataException.ErrorType.InvalidAppVersion, 1),
                (400, AccessDataException.ErrorType.StatusCodeError, 1),
                (503, AccessDataException.ErrorType.ServerError, 4),
            };
            // All cases run at once, so the retry waits overlap and the total time reflects one
            // retry sequence rather than the sum of them.
            var watch = Stopwatch.StartNew();
            var refusedTask = Fail(refused, "anything");
            var errors = await Task.WhenAll(cases.Select(x => Fail(services, "status/" + x.Status)));
            var refusedError = await refusedTask;

            for (var i = 0; i < cases.Length; i++)
            {
                Assert.Equal(cases[i].Type, errors[i].Type);
                Assert.Equal(cases[i].Attempts, attempts[cases[i].Status]);
            }

            Assert.IsType<HttpRequestException>(errors.Last().InnerException);
            // A refused connection is reported as Timeout, like a 408. The 8.5 s floor sits half a
            // second under the 9 s that the three waits add up to, which leaves room for timer
            // slack.
            Assert.Equal(AccessDataException.ErrorType.Timeout, refusedError.Type);
            // Three retries wait 1, 3 and 5 seconds.
            Assert.True(watch.Elapsed >= TimeSpan.FromSeconds(8.5), watch.Elapsed.ToString());
        }

        /// <summary>
        /// The /token path logs the grant type and answers with whatever the token function returns
        /// for the request body. Every other path logs the Authorization header and answers 200
        /// only for Bearer with the given valid token, and 401 otherwise.
        /// </summary>
        private static TestServer TokenServer(ConcurrentQueue<string> log, Func<JObject, string> token, string validAccessToken)
        {
            return new TestServer((c, body) =>
            {
                if (c.Request.Url.AbsolutePath == "/token")
                {
                    log.Enqueue("token " + JObject.Parse(body)["grant_type"]);
                    return TestServer.Reply(c, 200, token(JObject.Parse(body)));
                }

                var auth = c.Request.Headers["Authorization"];
                log.Enqueue("data " + auth);
                return auth == "Bearer " + validAccessToken
                    ? TestServer.Reply(c, 200, "{\"value\":\"ok\"}")
                    : TestServer.Reply(c, 401, "{}");
            });
        }

        [Fact]
        public async Task OAuth2ClientSendsTheStoredTokenAndRefreshesOnceOnUnauthorized()
        {
            var log = new ConcurrentQueue<string>();
            // The token function issues new and r2 only for refresh token r1, and only access
            // token new is accepted.
            using var server = TokenServer(log,
                body => (string)body["refresh_token"] == "r1"
                    ? "{\"access_token\":\"new\",\"refresh_token\":\"r2\",\"expires_in\":60}"
                    : "{\"error\":\"invalid_grant\"}",
                "new");
            using var services = HttpFixtures.Services(server.Url);
            var storage = services.GetService<IUserStorageService>();
            storage.Store(new StorageModel { AccessToken = "old", RefreshToken = "r1" });

            // Expected order: the old token is refused, one refresh_token grant runs, and the
            // request is resent once with the new token, whose pair is then stored.
            var response = await services.GetService<IRequestService>()
                .Execute<JObject>(new RestRequest("data", Method.GET), CancellationToken.None);

            Assert.Equal("ok", (string)response.Data["value"]);
            Assert.Equal(new[] { "data Bearer old", "token refresh_token", "data Bearer new" }, log);
            Assert.Equal("new", storage.Get().AccessToken);
            Assert.Equal("r2", storage.Get().RefreshToken);
        }

        [Fact]
        public async Task AFailedRefreshFailsTheRequestAfterOneResend()
        {
            var log = new ConcurrentQueue<string>();
            // Every refresh fails, and no access token is ever accepted.
            using var server = TokenServer(log, _ => "{\"error\":\"invalid_grant\"}", "never");
            using var services = HttpFixtures.Services(server.Url);
            var storage = services.GetService<IUserStorageService>();
            storage.Store(new StorageModel { AccessToken = "old", RefreshToken = "r1" });

            // The log shows the request resent once with the old token after the failed refresh;
            // the error wraps a RefreshTokenException and the stored record is cleared.
            var error = await Assert.ThrowsAsync<AccessDataException>(() => services.GetService<IRequestService>()
                .Execute(new RestRequest("data", Method.GET), CancellationToken.None));

            Assert.IsType<RefreshTokenException>(error.InnerException);
            Assert.Equal(new[] { "data Bearer old", "token refresh_token", "data Bearer old" }, log);
            Assert.Null(storage.Get());
        }

        [Fact]
        public async Task AuthenticationServiceLogsInRefreshesAndLogsOut()
        {
            var log = new ConcurrentQueue<string>();
            // issued counts the tokens handed out. A refresh is accepted only when it presents the
            // latest refresh token, r followed by issued, so a stale token is refused.
            var issued = 0;
            using var server = TokenServer(log, body =>
            {
                var ok = (string)body["password"] == "secret" || (string)body["refresh_token"] == "r" + issued;
                if (!ok)
                    return "{\"error\":\"invalid_grant\"}";
                issued++;
                return $"{{\"access_token\":\"a{issued}\",\"refresh_token\":\"r{issued}\",\"expires_in\":60}}";
            }, "a1");
            using var services = HttpFixtures.Services(server.Url);
            var auth = services.GetService<IAuthenticationService>();
            var storage = services.GetService<IUserStorageService>();

            // With nothing stored, refresh login is unavailable and returns false without calling
            // the server; the final log has no entry for this call.
            Assert.False(auth.CanLoginWithRefreshToken());
            Assert.False(await auth.LoginWithRefreshToken());

            Assert.True(await auth.LoginWithCredentials("user", "secret"));
            Assert.Equal("a1", storage.Get().AccessToken);
            Assert.True(storage.Get().ExpireDate > DateTime.UtcNow);
            Assert.True(auth.CanLoginWithRefreshToken());

            // Trace: the login gave a1 and r1 with issued at 1, and this refresh sends r1 and gets
            // a2 and r2.
            Assert.True(await auth.LoginWithRefreshToken());
            Assert.Equal("a2", storage.Get().AccessToken);
            Assert.Equal("r2", storage.Get().RefreshToken);

            // concurrent refreshes each send the refresh token that the one before got
            Assert.Equal(new[] { true, true }, await Task.WhenAll(auth.LoginWithRefreshToken(), auth.LoginWithRefreshToken()));
            // Trace: one refresh sends r2 and gets a3/r3, and the other then sends r3 and gets
            // a4/r4. Had both sent r2, one would have been refused.
            Assert.Equal("r4", storage.Get().RefreshToken);

            // Logout removes the record, so refresh login is unavailable again.
            await auth.Logout();
            Assert.False(auth.CanLoginWithRefreshToken());
            Assert.Equal(new[] { "token password", "token refresh_token", "token refresh_token", "token refresh_token" }, log);
        }

        [Fact]
        public async Task InvalidCredentialsClearTheStoredTokensWhileOtherFailuresKeepThem()
        {
            // The token function captures error, so changing it later changes the server's next
            // answer.
            var error = "server_busy";
            using var server = TokenServer(new ConcurrentQueue<string>(), _ => $"{{\"error\":\"{error}\"}}", "none");
            using var services = HttpFixtures.Services(server.Url);
            var auth = services.GetService<IAuthenticationService>();
            var storage = services.GetService<IUserStorageService>();
            storage.Store(new StorageModel { AccessToken = "a", RefreshToken = "r" });

            // A failure other than invalid_grant keeps the stored tokens.
            Assert.False(await auth.LoginWithCredentials("user", "wrong"));
            Assert.Equal("a", storage.Get().AccessToken);

            // invalid_grant on a refresh clears the record.
            error = "invalid_grant";
            Assert.False(await auth.LoginWithRefreshToken());
            Assert.Null(storage.Get());
        }

        [Fact]
        public async Task HttpContentDeserializesAndCanBeReadAgainAfterRewind()
        {
            var content = new StringContent("{\"value\":3}", Encoding.UTF8, "application/json");

            // DeserializeAndRewind leaves the content readable, so Deserialize can parse the same
            // text a second time.
            var first = await content.DeserializeAndRewind<JObject>();
            var second = await content.Deserialize<JObject>();

            Assert.Equal(3, (int)first["value"]);
            Assert.Equal(3, (int)second["value"]);
        }

        [Fact]
        public async Task RestRequestCreateBuildsUrlAndPicksTheBody()
        {
            var id = Guid.NewGuid();
            // The request has both a file and a JSON body, and the test expects the JSON body to
            // be sent.
            var json = new RestRequest("a/{id}/{n}", Method.PATCH)
                .AddUrlSegment("id", id)
                .AddUrlSegment("n", 5L)
                .AddQueryParameter("k&", "é=")
                .AddQueryParameter("k&", 2)
                .AddFile("photo", new byte[] { 1 })
                .AddBody(new { a = 1 })
                .Create();

            Assert.Equal("PATCH", json.Method.Method);
            // Trace: the Guid goes in its D form and the long as 5. The query name and value are
            // escaped, with & as %26, é as its UTF-8 bytes %c3%a9 and = as %3d. The repeated name
            // appears twice, in the order added.
            Assert.Equal($"a/{id:D}/5?k%26=%c3%a9%3d&k%26=2", json.RequestUri.OriginalString);
            Assert.Equal("application/json", json.Content.Headers.ContentType.MediaType);
            Assert.Equal("{\"a\":1}", await json.Content.ReadAsStringAsync());

            // A file without a body gives multipart content with a single part whose file name is
            // the given name.
            var file = new RestRequest("upload", Method.POST).AddFile("photo", new byte[] { 1, 2, 3 }).Create();
            var part = Assert.Single((MultipartFormDataContent)file.Content);
            Assert.Equal("photo", part.Headers.ContentDisposition.FileName);
            Assert.Equal(new byte[] { 1, 2, 3 }, await part.ReadAsByteArrayAsync());

            // An empty file byte array yields no content at all.
            Assert.Null(new RestRequest("upload", Method.POST).AddFile("photo", new byte[0]).Create().Content);
        }
    }
}
