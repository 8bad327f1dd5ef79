/*
 * Token record kept by the storage service; any non-null record is enough to allow a refresh-token
 * login.
 */
using System;

namespace HttpLibs.Authentications
{
    public class StorageModel
    {
        public string RefreshToken { get; set; }
        public string AccessToken { get; set; }
        public DateTime ExpireDate { get; set; }
    }
}
