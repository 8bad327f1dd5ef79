/*
 * An async key-value store for any type, with an optional lifetime per entry, removal, clearing
 * and shutdown.
 */
using System;
using System.Threading.Tasks;

namespace ObviVik.Commons.Services
{
    public interface IStorageService
    {
        Task Store<T>(string key, T data, TimeSpan cacheTime);
        Task Store<T>(string key, T data);
        Task<T> Get<T>(string key);
        Task Remove(string key);
        Task Clear();
        Task Shutdown();
    }
}
