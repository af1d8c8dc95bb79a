// Stand-in for Xamarin.Essentials (the served netstandard build throws for every platform call):
// the members the app calls, on this machine. Preferences live in a file in the app's data folder
// (LANVIVIO_DATA, default the user's local application data); the location comes from
// LANVIVIO_LOCATION ("lat,lon"; unset, location is off and asking for it throws); what a phone
// would do visibly (open a link, dial, copy) is written as one line on standard output, where the
// phone's screen goes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly object gate = new object();

        public static string DataFolder
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("LANVIVIO_DATA");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LanviVio");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        static string FilePath => Path.Combine(DataFolder, "preferences.txt");

        static Dictionary<string, string> Load()
        {
            var d = new Dictionary<string, string>();
            if (File.Exists(FilePath))
                foreach (var line in File.ReadAllLines(FilePath))
                {
                    var i = line.IndexOf('\t');
                    if (i > 0) d[line.Substring(0, i)] = Encoding.UTF8.GetString(Convert.FromBase64String(line.Substring(i + 1)));
                }
            return d;
        }

        static void Save(Dictionary<string, string> d) =>
            File.WriteAllLines(FilePath, d.Select(kv => kv.Key + "\t" + Convert.ToBase64String(Encoding.UTF8.GetBytes(kv.Value))));

        public static string Get(string key, string defaultValue)
        {
            lock (gate) return Load().TryGetValue(key, out var v) ? v : defaultValue;
        }

        public static bool Get(string key, bool defaultValue) => bool.TryParse(Get(key, (string)null), out var b) ? b : defaultValue;

        public static void Set(string key, string value)
        {
            lock (gate)
            {
                var d = Load();
                if (value == null) d.Remove(key); else d[key] = value;
                Save(d);
            }
        }

        public static void Set(string key, bool value) => Set(key, value.ToString());

        public static void Remove(string key) => Set(key, (string)null);
    }

    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    /// <summary>
    /// Unlike Xamarin.Essentials, whose NetworkAccess is read-only and follows the device's
    /// connection, this one is a settable property that stays Internet until something assigns it.
    /// </summary>
    public static class Connectivity
    {
        /// <summary>The phone switches the network on and off.</summary>
        public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
    }

    public static class VersionTracking
    {
        /// <summary>The installed version; the phone sets it from the app's manifest.</summary>
        public static string CurrentVersion { get; set; } = "1.0.0";
    }

    public static class Clipboard
    {
        public static string Text { get; private set; }

        public static Task SetTextAsync(string text)
        {
            Text = text;
            Console.WriteLine($"[剪贴板] {text}");
            return Task.CompletedTask;
        }
    }

    public static class Launcher
    {
        /// <summary>
        /// Always answers true without looking at the URI, whereas Xamarin.Essentials reports
        /// whether the device can open it.
        /// </summary>
        public static Task<bool> CanOpenAsync(string uri) => Task.FromResult(true);

        public static Task OpenAsync(string uri)
        {
            Console.WriteLine($"[打开] {uri}");
            return Task.CompletedTask;
        }
    }

    public static class PhoneDialer
    {
        public static void Open(string number) => Console.WriteLine($"[拨号] {number}");
    }

    public enum DeviceIdiom { Unknown, Phone, Tablet }
    public enum DeviceType { Unknown, Physical, Virtual }

    /// <summary>
    /// Fixed values here; Xamarin.Essentials reports the idiom, type and model of the device the
    /// app runs on.
    /// </summary>
    public static class DeviceInfo
    {
        public static DeviceIdiom Idiom => DeviceIdiom.Phone;
        public static DeviceType DeviceType => DeviceType.Physical;
        public static string Model => "LanviVio Phone";
    }

    public class DisplayInfo
    {
        public double Width { get; set; }
        public double Height { get; set; }
        public double Density { get; set; }
    }

    /// <summary>
    /// A fixed 1080 by 2340 display at density 2.75; Xamarin.Essentials reads the metrics of the
    /// real screen.
    /// </summary>
    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo { get; } = new DisplayInfo { Width = 1080, Height = 2340, Density = 2.75 };
    }

    public enum GeolocationAccuracy { Default, Lowest, Low, Medium, High, Best }
    public enum DistanceUnits { Kilometers, Miles }

    public class GeolocationRequest
    {
        public GeolocationAccuracy DesiredAccuracy { get; set; }
        public TimeSpan Timeout { get; set; }
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }

        public static double CalculateDistance(Location a, Location b, DistanceUnits units)
        {
            double rad(double d) => d * Math.PI / 180;
            var h = Math.Pow(Math.Sin(rad(b.Latitude - a.Latitude) / 2), 2)
                + Math.Cos(rad(a.Latitude)) * Math.Cos(rad(b.Latitude)) * Math.Pow(Math.Sin(rad(b.Longitude - a.Longitude) / 2), 2);
            var km = 2 * 6371 * Math.Asin(Math.Sqrt(h));
            return units == DistanceUnits.Kilometers ? km : km / 1.609344;
        }
    }

    public static class Geolocation
    {
        /// <summary>
        /// The request's accuracy and timeout are ignored here; Xamarin.Essentials passes them to
        /// the platform's location service.
        /// </summary>
        public static Task<Location> GetLocationAsync(GeolocationRequest request)
        {
            var parts = (Environment.GetEnvironmentVariable("LANVIVIO_LOCATION") ?? "").Split(',');
            if (parts.Length == 2 && double.TryParse(parts[0], out var lat) && double.TryParse(parts[1], out var lon))
                return Task.FromResult(new Location(lat, lon));
            throw new FeatureNotEnabledException("Location services are not enabled on device.");
        }
    }

    public class FeatureNotEnabledException : InvalidOperationException
    {
        public FeatureNotEnabledException(string message) : base(message) { }
    }
}

namespace Xamarin.Essentials
{
    public enum HapticFeedbackType { Click, LongPress }

    /// <summary>The phone's vibration: nothing to see on a screen.</summary>
    public static class HapticFeedback
    {
        public static void Perform(HapticFeedbackType type = HapticFeedbackType.Click) { }
    }
}
