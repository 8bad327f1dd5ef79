/*
 * Keeps the authentication StorageModel as JSON under one fixed SecureStorage key, blocking on
 * each asynchronous storage call.
 */
using System;
using HttpLibs.Authentications;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace ObviVik.Controls.Services
{
    public class TokenStorageService : IUserStorageService
    {
        private const string KEY = "TokenStorageKey";

        public void Store(StorageModel detail)
        {
            var json = JsonConvert.SerializeObject(detail);
            SecureStorage.SetAsync(KEY, json).GetAwaiter().GetResult();
        }

        public bool Has()
        {
            // Only checks that a value exists, so Has can return true while Get returns null for
            // text that no longer parses.
            return SecureStorage.GetAsync(KEY).GetAwaiter().GetResult() != null;
        }

        public StorageModel Get()
        {
            var json = SecureStorage.GetAsync(KEY).GetAwaiter().GetResult();
            // A missing key and unparsable JSON both end up as null.
            if (json == null) return null;

            try
            {
                return JsonConvert.DeserializeObject<StorageModel>(json);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void Delete()
        {
            SecureStorage.Remove(KEY);
        }
    }
}
