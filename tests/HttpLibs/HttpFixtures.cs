/*
 * Builds a standalone service provider for the HTTP tests. It wires a named api client with the
 * mobile and OAuth2 policies, the request service on that client, in-memory token storage and the
 * Example project's token server configuration.
 */
using System;
using System.Net.Http;
using Example;
using HttpLibs;
using HttpLibs.Authentications;
using Microsoft.Extensions.DependencyInjection;

namespace Tests.HttpLibs
{
    /// <summary>
    /// Keeps the token record in a field so tests can store and read tokens without secure storage.
    /// Has is true whenever a record is held, and Delete clears it.
    /// </summary>
    public class MemoryUserStorage : IUserStorageService
    {
        private StorageModel _model;

        public void Store(StorageModel detail) => _model = detail;
        public bool Has() => _model != null;
        public StorageModel Get() => _model;
        public void Delete() => _model = null;
    }

    public static class HttpFixtures
    {
        /// <summary>The services joined as BaseStartup joins them, on a client named "api".</summary>
        public static ServiceProvider Services(string baseUrl)
        {
            var services = new ServiceCollection();
            // The policies go on the client named api, and that is the name RequestService is
            // given next.
            services.AddHttpClient("api", c => c.BaseAddress = new Uri(baseUrl)).AddMobilePolicies().AddOAuth2Policy();
            services.AddSingleton<IRequestService>(s => new RequestService(s.GetService<IHttpClientFactory>(), "api"));
            services.AddSingleton<IUserStorageService, MemoryUserStorage>();
            services.AddSingleton<IOAuth2Configuration, TokenServerConfiguration>();
            services.AddSingleton<IAuthenticationService, AuthenticationService>();
            return services.BuildServiceProvider();
        }
    }
}
