/*
 * Stand-in for Xamarin.Essentials (its netstandard build throws NotImplementedInReferenceAssembly
 * off a device). Settings of the environment play the device:
 *   OBVIVIK_APP_DATA            the app's data folder (default: ObviVik under the user's local data folder)
 *   OBVIVIK_PLATFORM            the device platform (default: Android)
 *   OBVIVIK_PERMISSION_<NAME>   the person's answer to a permission request, e.g. OBVIVIK_PERMISSION_CAMERA=Granted
 *                               (default: Denied)
 * SecureStorage stands in for the device's keystore or keychain, which is not rebuilt: its values
 * are kept unencrypted as JSON in securestorage.json in the app's data folder, read once and then
 * kept in memory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string AppDataDirectory
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("OBVIVIK_APP_DATA");
                if (string.IsNullOrEmpty(folder))
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "ObviVik");

                Directory.CreateDirectory(folder);
                return folder;
            }
        }
    }

    public static class SecureStorage
    {
        private static readonly object _lock = new object();
        private static string _loadedPath;
        private static Dictionary<string, string> _values;

        private static string FilePath => Path.Combine(FileSystem.AppDataDirectory, "securestorage.json");

        public static Task<string> GetAsync(string key) =>
            Task.FromResult(Edit(values => values.TryGetValue(key, out var value) ? value : null, false));

        public static Task SetAsync(string key, string value) => Task.FromResult(Edit(values => values[key] = value, true));

        public static bool Remove(string key) => Edit(values => values.Remove(key), true);

        private static T Edit<T>(Func<Dictionary<string, string>, T> action, bool save)
        {
            lock (_lock)
            {
                // The file is read once for each data folder, then kept in memory.
                var path = FilePath;
                if (path != _loadedPath)
                {
                    _values = File.Exists(path)
                        ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path))
                        : new Dictionary<string, string>();
                    _loadedPath = path;
                }

                var result = action(_values);
                if (save)
                    File.WriteAllText(path, JsonConvert.SerializeObject(_values));
                return result;
            }
        }
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        private readonly string _name;

        private DevicePlatform(string name) => _name = name;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public static DevicePlatform Create(string name) => new DevicePlatform(name);

        public bool Equals(DevicePlatform other) => string.Equals(_name, other._name, StringComparison.OrdinalIgnoreCase);
        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);
        public override int GetHashCode() => (_name ?? "").ToLowerInvariant().GetHashCode();
        public override string ToString() => _name ?? "";

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);
        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform =>
            DevicePlatform.Create(Environment.GetEnvironmentVariable("OBVIVIK_PLATFORM") is { Length: > 0 } name ? name : "Android");
    }

    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Granted
    }

    public static class Permissions
    {
        private static readonly Dictionary<Type, PermissionStatus> _answers = new Dictionary<Type, PermissionStatus>();

        public abstract class BasePermission
        {
        }

        public class Camera : BasePermission
        {
        }

        public class StorageRead : BasePermission
        {
        }

        /// <summary>The last answer that the person gave to a request in this run, else Unknown.</summary>
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
        {
            lock (_answers)
                return Task.FromResult(_answers.TryGetValue(typeof(TPermission), out var status) ? status : PermissionStatus.Unknown);
        }

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
        {
            var setting = Environment.GetEnvironmentVariable("OBVIVIK_PERMISSION_" + typeof(TPermission).Name.ToUpperInvariant());
            var status = Enum.TryParse(setting, true, out PermissionStatus answer) ? answer : PermissionStatus.Denied;
            lock (_answers)
                _answers[typeof(TPermission)] = status;
            return Task.FromResult(status);
        }
    }
}
