/*
 * Stand-in for Akavache.Sqlite3's SqlRawPersistentBlobCache (not served here): keeps objects as
 * JSON in one table of a SQLite file, with an optional expiry in UTC ticks. Every call runs on the
 * given scheduler; each statement commits at once, so Flush has nothing left to write.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;

namespace Akavache.Sqlite3
{
    public class SqlRawPersistentBlobCache : IBlobCache
    {
        private readonly SqliteConnection _connection;
        private readonly IScheduler _scheduler;
        private readonly object _lock = new object();

        public SqlRawPersistentBlobCache(string databaseFile, IScheduler scheduler = null)
        {
            _scheduler = scheduler ?? BlobCache.TaskpoolScheduler;
            _connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = databaseFile }.ToString());
            _connection.Open();
            Execute("CREATE TABLE IF NOT EXISTS CacheElement (Key TEXT PRIMARY KEY, Value TEXT NOT NULL, Expiration INTEGER)");
        }

        public IObservable<Unit> InsertObject<T>(string key, T value, TimeSpan? expiration = null) =>
            Run(() => Execute("INSERT OR REPLACE INTO CacheElement (Key, Value, Expiration) VALUES ($key, $value, $expiration)",
                ("$key", key),
                ("$value", JsonConvert.SerializeObject(value)),
                ("$expiration", expiration.HasValue ? (object)(DateTime.UtcNow + expiration.Value).Ticks : DBNull.Value)));

        public IObservable<T> GetObject<T>(string key) => Observable.Start(() =>
        {
            var json = (string)Execute("SELECT Value FROM CacheElement WHERE Key = $key AND (Expiration IS NULL OR Expiration > $now)",
                ("$key", key), ("$now", DateTime.UtcNow.Ticks));
            if (json == null)
                throw new KeyNotFoundException($"The given key '{key}' was not present in the cache.");

            return JsonConvert.DeserializeObject<T>(json);
        }, _scheduler);

        public IObservable<Unit> Invalidate(string key) =>
            Run(() => Execute("DELETE FROM CacheElement WHERE Key = $key", ("$key", key)));

        public IObservable<Unit> InvalidateAll() => Run(() => Execute("DELETE FROM CacheElement"));

        public IObservable<Unit> Flush() => Run(() => { });

        public void Dispose()
        {
            lock (_lock)
                _connection.Dispose();
        }

        private IObservable<Unit> Run(Action action) => Observable.Start(action, _scheduler);

        /// <summary>Runs one statement with its values as parameters and returns the first column of the first row.</summary>
        private object Execute(string sql, params (string Name, object Value)[] parameters)
        {
            lock (_lock)
            {
                using (var command = _connection.CreateCommand())
                {
                    command.CommandText = sql;
                    foreach (var (name, value) in parameters)
                        command.Parameters.AddWithValue(name, value);
                    return command.ExecuteScalar();
                }
            }
        }
    }
}
