/*
 * Stand-in for an app's OAuth2 back end: a small HTTP server on 127.0.0.1.
 *   POST /token    JSON {"grant_type":"password","username","password"} with the user and password
 *                  that it was started with, or {"grant_type":"refresh_token","refresh_token"} with
 *                  a refresh token that it issued and has not taken back, answers
 *                  {"access_token","refresh_token","expires_in"}; anything else answers
 *                  {"error":"invalid_grant"}, with status 200 so that the app's configuration reads it.
 *   GET /profile   with "Authorization: Bearer <access token>" that it issued and that has not
 *                  expired answers {"user","message","targetHost"}; otherwise 401.
 * Settings: OBVIVIK_TOKEN_SERVER_PORT (default 5080), OBVIVIK_TOKEN_LIFETIME in seconds (default 60).
 * Start: dotnet run --project stubs/TokenServer -- USER PASSWORD
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace TokenServer
{
    public sealed class TokenServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _user;
        private readonly string _password;
        private readonly TimeSpan _lifetime;
        private readonly Dictionary<string, DateTime> _accessTokens = new Dictionary<string, DateTime>();
        private readonly HashSet<string> _refreshTokens = new HashSet<string>();

        public TokenServer(int port, string user, string password, TimeSpan lifetime)
        {
            _user = user;
            _password = password;
            _lifetime = lifetime;
            Url = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            _ = Loop();
        }

        public string Url { get; }

        /// <summary>How many token pairs it has issued.</summary>
        public int Issued { get; private set; }

        public static async Task Main(string[] args)
        {
            var port = int.Parse(Environment.GetEnvironmentVariable("OBVIVIK_TOKEN_SERVER_PORT") ?? "5080");
            var lifetime = TimeSpan.FromSeconds(double.Parse(Environment.GetEnvironmentVariable("OBVIVIK_TOKEN_LIFETIME") ?? "60"));
            using (var server = new TokenServer(port, args[0], args[1], lifetime))
            {
                Console.WriteLine($"Token server on {server.Url} for {args[0]}, access tokens last {lifetime.TotalSeconds} s");
                await Task.Delay(-1);
            }
        }

        private async Task Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }

                var request = context.Request;
                var body = await new StreamReader(request.InputStream).ReadToEndAsync();
                var (status, answer) = Answer(request, body);
                Console.WriteLine($"{request.HttpMethod} {request.Url.AbsolutePath} -> {status}");

                var bytes = Encoding.UTF8.GetBytes(answer.ToString());
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private (int, JObject) Answer(HttpListenerRequest request, string body)
        {
            lock (_refreshTokens)
            {
                switch (request.HttpMethod + " " + request.Url.AbsolutePath)
                {
                    case "POST /token":
                        var grant = JObject.Parse(body);
                        // Any grant type other than these two also gets invalid_grant here, where
                        // OAuth2 names that case unsupported_grant_type.
                        var granted = (string)grant["grant_type"] == "password"
                            ? (string)grant["username"] == _user && (string)grant["password"] == _password
                            : (string)grant["grant_type"] == "refresh_token" && _refreshTokens.Remove((string)grant["refresh_token"] ?? "");
                        return (200, granted ? Issue() : new JObject { ["error"] = "invalid_grant" });

                    case "GET /profile":
                        var token = request.Headers["Authorization"]?.Replace("Bearer ", "") ?? "";
                        if (_accessTokens.TryGetValue(token, out var expiry) && expiry > DateTime.UtcNow)
                            return (200, new JObject { ["user"] = _user, ["message"] = $"Bonjour {_user}", ["targetHost"] = request.Headers["TARGET-HOST"] });
                        // A missing, unknown or expired token gets 401 with only a JSON body,
                        // where an OAuth2 bearer-token server also sends a WWW-Authenticate
                        // header.
                        return (401, new JObject { ["error"] = "invalid_token" });

                    default:
                        return (404, new JObject { ["error"] = "not_found" });
                }
            }
        }

        private JObject Issue()
        {
            var access = Guid.NewGuid().ToString("N");
            var refresh = Guid.NewGuid().ToString("N");
            _accessTokens[access] = DateTime.UtcNow + _lifetime;
            _refreshTokens.Add(refresh);
            Issued++;
            return new JObject { ["access_token"] = access, ["refresh_token"] = refresh, ["expires_in"] = (int)_lifetime.TotalSeconds };
        }

        public void Dispose() => _listener.Close();
    }
}
