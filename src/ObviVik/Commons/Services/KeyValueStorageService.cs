/*
 * Persists objects by key in an Akavache SQLite blob cache, stored in the default local machine
 * cache directory. The cache is created lazily, on the first call that awaits _cache.Value, after
 * the constructor has named and initialized Akavache. Every operation awaits that value first and
 * then awaits the cache's own observable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Akavache;
using Akavache.Sqlite3;
using Splat;

namespace ObviVik.Commons.Services
{
    public class KeyValueStorageService : IStorageService
    {
        private AsyncLazy<IBlobCache> _cache;

        public KeyValueStorageService()
        {
            _cache = new AsyncLazy<IBlobCache>(NewBlobCache);

            // These run in the constructor, before any operation can trigger the lazy factory,
            // which reads the filesystem provider from Locator.
            BlobCache.ApplicationName = "ObviVik";
            BlobCache.EnsureInitialized();
        }

        private IBlobCache NewBlobCache()
        {
            var fs = Locator.Current.GetService<IFilesystemProvider>();
            if (fs is null)
                throw new Exception("Failed to initialize Akavache properly. Do you have a reference to Akavache.dll?");

            // Blocks until the cache directory exists, so the database file can be opened straight
            // after.
            fs.CreateRecursive(fs.GetDefaultLocalMachineCacheDirectory()).SubscribeOn(BlobCache.TaskpoolScheduler).Wait();

            return new SqlRawPersistentBlobCache(Path.Combine(fs.GetDefaultLocalMachineCacheDirectory(), "obvivik.db"),
                BlobCache.TaskpoolScheduler);
        }

        public async Task Store<T>(string key, T data, TimeSpan cacheTime)
        {
            await (await _cache.Value).InsertObject(key, data, cacheTime);
        }

        public async Task Store<T>(string key, T data)
        {
            await (await _cache.Value).InsertObject(key, data);
        }

        /// <summary>
        /// A missing key yields default(T), such as null or 0, instead of throwing.
        /// </summary>
        public async Task<T> Get<T>(string key) =>
            await (await _cache.Value).GetObject<T>(key)
                .Catch<T, KeyNotFoundException>(_ => Observable.Return<T>(default));

        public async Task Remove(string key)
        {
            await (await _cache.Value).Invalidate(key);
        }

        public async Task Clear()
        {
            await (await _cache.Value).InvalidateAll();
        }

        public async Task Shutdown()
        {
            // Skipped when the cache was never created, so shutting down does not create the
            // database just to flush it.
            if (_cache.IsValueCreated)
                await (await _cache.Value).Flush();
        }
    }
}
