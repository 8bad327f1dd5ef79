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
            Preferences.Set(KEY, json);
        }

        public bool Has()
        {
            return Preferences.ContainsKey(KEY);
        }

        public StorageModel Get()
        {
            var json = Preferences.Get(KEY, null);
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
            Preferences.Remove(KEY);
        }
    }
}
