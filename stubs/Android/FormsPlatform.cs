// Stand-in for the Xamarin.Forms Android platform (FormsAppCompatActivity, Forms.Init/SetFlags)
// and for the Android sides of the plug-ins the head initialises. Forms.Init gives Xamarin.Forms
// the phone's platform services: its main thread and timers, the app's assemblies for
// DependencyService, an isolated store, and the system resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.StandIn;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        static string[] flags = new string[0];
        public static bool IsInitialized { get; private set; }

        public static void SetFlags(params string[] flags)
        {
            if (IsInitialized) throw new InvalidOperationException("SetFlags must be called before Init");
            Forms.flags = flags;
        }

        /// <summary>
        /// Ignores the activity and the bundle: unlike the Android Forms.Init, it registers no
        /// renderers and reads no display, and hands Xamarin.Forms fixed phone values and the
        /// looper-backed services below.
        /// </summary>
        public static void Init(Context activity, Bundle bundle)
        {
            Device.PlatformServices = new PhonePlatformServices();
            Device.Info = new PhoneDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlags(flags);
            DependencyService.Register<ISystemResourcesProvider, PhoneSystemResources>();
            IsInitialized = true;
        }
    }

    class PhoneDeviceInfo : Xamarin.Forms.Internals.DeviceInfo
    {
        /// <summary>
        /// Fixed sizes and scale in this stub, where the Android platform reads them from the
        /// device's display.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 2340);
        public override Size ScaledScreenSize => new Size(392, 851);
        public override double ScalingFactor => 2.75;
    }

    public class PhoneSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    class PhonePlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => !Phone.Current.Looper.IsMainThread;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// Always light in this stub, whatever the system's night mode, which the Android platform
        /// reads.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public void BeginInvokeOnMainThread(Action action) => Phone.Current.Looper.Post(action);
        public void StartTimer(TimeSpan interval, Func<bool> callback) => Phone.Current.Looper.StartTimer(interval, callback);
        public Ticker CreateTicker() => new PhoneTicker();

        /// <summary>The app's assemblies, for [assembly: Dependency] and ExportRenderer.</summary>
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies()
            .Where(a => System.Runtime.Loader.AssemblyLoadContext.GetLoadContext(a) == System.Runtime.Loader.AssemblyLoadContext.GetLoadContext(typeof(Forms).Assembly)).ToArray();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) =>
            size switch { NamedSize.Micro => 10, NamedSize.Small => 12, NamedSize.Large => 20, _ => 14 };

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new System.Net.Http.HttpClient())
                return new MemoryStream(await client.GetByteArrayAsync(uri, cancellationToken));
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new PhoneStorage();
        /// <summary>
        /// Only prints the address as an event line, where the Android platform starts an activity
        /// to view it.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine($"[打开] {uri}");
        public void QuitApplication() => AndroidSystem.Closed = true;
        /// <summary>
        /// Always a zero size here, as no native view exists to measure.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));
    }

    /// <summary>Drives animations from the phone's timers.</summary>
    class PhoneTicker : Ticker
    {
        bool enabled;

        protected override void EnableTimer()
        {
            enabled = true;
            Phone.Current.Looper.StartTimer(TimeSpan.FromMilliseconds(16), () => { if (enabled) SendSignals(); return enabled; });
        }

        protected override void DisableTimer() => enabled = false;
    }

    /// <summary>The app's isolated store, a folder in its data folder.</summary>
    class PhoneStorage : IIsolatedStorageFile
    {
        static string Full(string path)
        {
            var root = Path.Combine(Xamarin.Essentials.Preferences.DataFolder, "isolated");
            Directory.CreateDirectory(root);
            return Path.Combine(root, path);
        }

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTime(Full(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(File.Open(Full(path), mode, access));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(File.Open(Full(path), mode, access, share));
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Hosts the app and passes Android's lifecycle on to it, as Xamarin.Forms does: the app
    /// starts on the first start, sleeps on stop and resumes on restart; the current page
    /// disappears on pause and appears on resume.
    /// </summary>
    public class FormsAppCompatActivity : Activity
    {
        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }
        Xamarin.Forms.Application application;
        bool started;

        protected override void OnCreate(Bundle savedInstanceState) => base.OnCreate(savedInstanceState);

        /// <summary>Makes the app current and shows its main page on the phone.</summary>
        protected void LoadApplication(Xamarin.Forms.Application application)
        {
            this.application = application;
            Xamarin.Forms.Application.Current = application;
            Phone.Current.App = application;
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (!started) application?.SendStart();
            started = true;
        }

        protected override void OnRestart()
        {
            base.OnRestart();
            application?.SendResume();
        }

        protected override void OnResume()
        {
            base.OnResume();
            application?.MainPage?.SendAppearing();
        }

        protected override void OnPause()
        {
            base.OnPause();
            application?.MainPage?.SendDisappearing();
        }

        protected override void OnStop()
        {
            base.OnStop();
            application?.SendSleep();
        }
    }
}

namespace Xamarin.Forms.Platform.Android.FastRenderers { public class ButtonRenderer { } }

namespace FFImageLoading.Forms.Platform
{
    public class CachedImageRenderer
    {
        public static void Init(bool? enableFastRenderer) { }
    }
}

namespace ZXing.Net.Mobile.Forms.Android
{
    public static class Platform
    {
        public static void Init() { }
    }
}

namespace ZXing.Mobile
{
    /// <summary>The camera's scanner: the phone answers with the text of the code it sees (scan TEXT).</summary>
    public class MobileBarcodeScanner
    {
        public static void Initialize(Android.App.Application app) { }

        /// <summary>
        /// Opens no camera, unlike ZXing, which starts a scanning activity: the task is left
        /// pending until the phone's scan command completes it and clears Scanner.
        /// </summary>
        public Task<ZXing.Result> Scan()
        {
            var pending = new TaskCompletionSource<ZXing.Result>();
            Phone.Current.Scanner = pending;
            return pending.Task;
        }
    }
}

namespace CarouselView.FormsPlugin.Android
{
    public class CarouselViewRenderer
    {
        public static void Init() { }
    }
}

namespace Plugin.CurrentActivity
{
    public class CrossCurrentActivity
    {
        public static CrossCurrentActivity Current { get; } = new CrossCurrentActivity();
        public Activity Activity { get; private set; }
        /// <summary>
        /// Only keeps the activity; the plug-in's Init also follows the application's activity
        /// lifecycle to keep the current one up to date.
        /// </summary>
        public void Init(Activity activity, Bundle bundle) => Activity = activity;
    }
}

namespace Stormlion.PhotoBrowser.Droid
{
    public class Platform
    {
        public static Context Context { get; private set; }
        public static void Init(Context context) => Context = context;
    }
}

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        public static bool IsInitialized { get; private set; }
        public static void Init(Context context, Bundle bundle) => IsInitialized = true;
    }
}

namespace Xamarin.Essentials
{
    public static class Platform
    {
        /// <summary>The installed version is the package's versionName.</summary>
        public static void Init(Activity activity, Bundle bundle) => VersionTracking.CurrentVersion = AndroidSystem.VersionName;

        /// <summary>
        /// Does nothing in this stub, so permission answers reach no waiting Essentials request.
        /// </summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults) { }
    }
}
