/*
 * Stand-in for Akavache (not served here): the members that ObviVik's KeyValueStorageService calls.
 * EnsureInitialized registers a file-system provider with Splat's Locator; the cache folder is
 * named after ApplicationName under the user's local data folder (XDG_DATA_HOME on Linux).
 */
using System;
using System.IO;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using Splat;

namespace Akavache
{
    public static class BlobCache
    {
        public static string ApplicationName { get; set; }

        public static IScheduler TaskpoolScheduler { get; set; } = System.Reactive.Concurrency.TaskPoolScheduler.Default;

        public static void EnsureInitialized()
        {
            if (Locator.Current.GetService<IFilesystemProvider>() == null)
                Locator.CurrentMutable.RegisterConstant(new FilesystemProvider(), typeof(IFilesystemProvider));
        }
    }

    public interface IFilesystemProvider
    {
        IObservable<Unit> CreateRecursive(string path);
        string GetDefaultLocalMachineCacheDirectory();
    }

    public class FilesystemProvider : IFilesystemProvider
    {
        public IObservable<Unit> CreateRecursive(string path) =>
            Observable.Start(() => { Directory.CreateDirectory(path); }, BlobCache.TaskpoolScheduler);

        public string GetDefaultLocalMachineCacheDirectory() =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), BlobCache.ApplicationName);
    }

    public interface IBlobCache : IDisposable
    {
        IObservable<Unit> InsertObject<T>(string key, T value, TimeSpan? expiration = null);
        /// <summary>Fails with KeyNotFoundException for a key that is missing or expired.</summary>
        IObservable<T> GetObject<T>(string key);
        IObservable<Unit> Invalidate(string key);
        IObservable<Unit> InvalidateAll();
        IObservable<Unit> Flush();
    }
}
