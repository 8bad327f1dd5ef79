/*
 * Stand-in for the phone platform that Xamarin.Forms runs on (a host, with no screen here). Init
 * installs Device.PlatformServices and an ISystemResourcesProvider, so that applications, pages,
 * navigation, bindings, layout and animations run in a plain process. Main-thread calls run at
 * once on the calling thread; a timer drives the animation Ticker; native sizes are estimated from
 * the text of labels and buttons. OBVIVIK_PLATFORM names the runtime platform (default: Android).
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FormsPlatform
{
    public static class StubPlatform
    {
        private static bool _isInitialized;

        public static void Init()
        {
            if (_isInitialized)
                return;

            _isInitialized = true;
            Device.PlatformServices = new Services();
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
        }

        private class SystemResources : ISystemResourcesProvider
        {
            /// <summary>
            /// Gives an empty dictionary here, so the Device.Styles keys find no system styles,
            /// unlike a device platform's provider, which supplies them.
            /// </summary>
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        private class TimerTicker : Ticker
        {
            private Timer _timer;

            protected override void EnableTimer()
            {
                _timer = new Timer(_ => SendSignals(), null, 0, 16);
            }

            protected override void DisableTimer()
            {
                _timer?.Dispose();
                _timer = null;
            }
        }

        private class Services : IPlatformServices
        {
            public bool IsInvokeRequired => false;

            /// <summary>
            /// Fixed at Light here, where a device platform reports the theme the person has set.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public string RuntimePlatform => Environment.GetEnvironmentVariable("OBVIVIK_PLATFORM") is string name && name.Length > 0 ? name : Device.Android;

            public void BeginInvokeOnMainThread(Action action) => action();

            public Ticker CreateTicker() => new TimerTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input)
            {
                using (var md5 = MD5.Create())
                    return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }

            /// <summary>
            /// Sizes are fixed here whatever targetElementType and useOldSizes say, where a device
            /// platform picks them per element type and scales them with the device's font
            /// settings.
            /// </summary>
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: case NamedSize.Caption: return 12;
                    case NamedSize.Medium: case NamedSize.Body: case NamedSize.Subtitle: return 16;
                    case NamedSize.Large: return 20;
                    case NamedSize.Title: return 24;
                    default: return 14;
                }
            }

            public Color GetNamedColor(string name) => Color.Default;

            public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            {
                using (var client = new HttpClient())
                    return new MemoryStream(await client.GetByteArrayAsync(uri));
            }

            /// <summary>
            /// Throws here, where a device platform returns the app's isolated storage.
            /// </summary>
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

            public void OpenUriAction(Uri uri) => Console.WriteLine($"open {uri}");

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ =>
                {
                    if (!callback())
                        timer.Dispose();
                }, null, interval, interval);
            }

            public void QuitApplication()
            {
            }

            /// <summary>Text takes half its font size in width a character, and 1.2 times it in height.</summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            {
                switch (view)
                {
                    case Label label:
                        return TextSize(label.Text, label.FontSize, 0);
                    case Button button:
                        return TextSize(button.Text, button.FontSize, 16);
                    default:
                        return new SizeRequest(Size.Zero);
                }
            }

            private static SizeRequest TextSize(string text, double fontSize, double padding) =>
                new SizeRequest(new Size((text?.Length ?? 0) * fontSize / 2 + padding, fontSize * 1.2 + padding));
        }
    }
}
