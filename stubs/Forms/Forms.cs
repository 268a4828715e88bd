// Stand-in for Xamarin.Forms.Forms of Xamarin.Forms.Platform.Android: Forms.Init sets up the platform services
// (main-thread dispatch, timers, named sizes, opened links) and the device styles on the stand-in device.
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {

        public static void Init(Android.Content.Context activity, Android.OS.Bundle bundle)
        {
            Device.PlatformServices = new AndroidPlatformServices();
            // Fixed to Phone here, whereas Xamarin.Forms chooses Phone or Tablet from the real
            // screen's smallest width.
            Device.SetIdiom(TargetIdiom.Phone);
            Device.info = new AndroidDeviceInfo();
            DependencyService.Register<ISystemResourcesProvider, AndroidSystemResources>();
            PdfSharp.Fonts.GlobalFontSettings.FontResolver ??= new Stubs.Fonts();
        }

        class AndroidDeviceInfo : DeviceInfo
        {
            // The stand-in screen that Android's DisplayMetrics gives, too.
            public override Size PixelScreenSize => new Size(Stubs.StandInScreen.WidthPixels, Stubs.StandInScreen.HeightPixels);
            public override Size ScaledScreenSize => new Size(Stubs.StandInScreen.WidthPixels / Stubs.StandInScreen.Density, Stubs.StandInScreen.HeightPixels / Stubs.StandInScreen.Density);
            public override double ScalingFactor => Stubs.StandInScreen.Density;
        }

        /// <summary>No frames are drawn: each tick moves the running animations on by a second, so they end at once.</summary>
        class FastTicker : Ticker
        {
            Timer _timer;
            protected override void EnableTimer() => _timer = new Timer(_ => Stubs.StandInDevice.Post(() => { if (_timer != null) SendSignals(1000); }), null, 16, 16);
            protected override void DisableTimer() { _timer?.Dispose(); _timer = null; }
        }

        class AndroidPlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => !Stubs.StandInDevice.IsMainThread;
            public string RuntimePlatform => Device.Android;
            /// <summary>
            /// Always Light here; Xamarin.Forms reads the system's night mode.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action) => Stubs.StandInDevice.Post(action);
            public void StartTimer(TimeSpan interval, Func<bool> callback) => Stubs.StandInDevice.StartTimer(interval, callback);
            public void OpenUriAction(Uri uri) => global::Android.App.Activity.ShowOtherApp("open: " + uri);
            /// <summary>
            /// Only an event line here; Xamarin.Forms finishes the activity.
            /// </summary>
            public void QuitApplication() => Stubs.StandInDevice.Show("quit");
            public Ticker CreateTicker() => new FastTicker();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => GetMD5Hash(input);
            public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
            public Color GetNamedColor(string name) => Color.Default;
            /// <summary>
            /// Throws here for every uri, while Xamarin.Forms downloads the stream over HTTP.
            /// </summary>
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new System.Net.Http.HttpRequestException("no network on this device");
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
            /// <summary>
            /// A fixed 100 by 20 for every view and constraint here; Xamarin.Forms measures the
            /// native view.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 14;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    case NamedSize.Body: return 16;
                    case NamedSize.Caption: return 12;
                    case NamedSize.Header: return 96;
                    case NamedSize.Title: return 24;
                    case NamedSize.Subtitle: return 16;
                    default: return 14;
                }
            }
        }

        /// <summary>The device styles behind {DynamicResource CaptionStyle} and the other Device.Styles keys.</summary>
        class AndroidSystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources()
            {
                var dic = new ResourceDictionary();
                void Add(string sKey, double dSize) => dic.Add(sKey, new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = dSize } } });
                Add(Device.Styles.TitleStyleKey, 24);
                Add(Device.Styles.SubtitleStyleKey, 16);
                Add(Device.Styles.BodyStyleKey, 14);
                Add(Device.Styles.CaptionStyleKey, 12);
                Add(Device.Styles.ListItemTextStyleKey, 16);
                Add(Device.Styles.ListItemDetailTextStyleKey, 14);
                return dic;
            }
        }
    }
}
