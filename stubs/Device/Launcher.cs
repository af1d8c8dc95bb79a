// Stand-in for what Android does when an app is launched: it reads the head's AndroidManifest.xml
// and the head's [Activity] attributes, then starts the MainLauncher activity, or, given a link, the
// activity whose intent filter takes the link's scheme, with the link as the intent's data
// (like am start -d URI). The phone (stubs/Android) then shows the app.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.StandIn;

namespace LanviVio.Device
{
    public static class Launcher
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

        /// <summary>Installs the head and starts it; returns the phone.</summary>
        public static Phone Start(string link = null)
        {
            var head = Assembly.Load("LanviVio.Droid");
            var manifest = XDocument.Load(Path.Combine(Path.GetDirectoryName(typeof(Launcher).Assembly.Location), "AndroidManifest.xml")).Root;
            AndroidSystem.PackageName = (string)manifest.Attribute("package");
            AndroidSystem.VersionName = (string)manifest.Attribute(android + "versionName");
            string launcher = null;
            foreach (var type in head.GetTypes())
                if (type.GetCustomAttribute<ActivityAttribute>() is ActivityAttribute a)
                {
                    AndroidSystem.Activities[a.Name ?? type.FullName] = type;
                    if (a.MainLauncher) launcher = a.Name ?? type.FullName;
                }
            var phone = new Phone();
            if (link != null)
            {
                var scheme = Android.Net.Uri.Parse(link).Scheme;
                launcher = manifest.Descendants("activity").FirstOrDefault(act => act.Descendants("data").Any(d => (string)d.Attribute(android + "scheme") == scheme))
                    ?.Attribute(android + "name")?.Value;
            }
            if (launcher != null)
                phone.Looper.Post(() => AndroidSystem.StartActivity(new Intent { Data = link == null ? null : Android.Net.Uri.Parse(link) }
                    .SetClassName(AndroidSystem.PackageName, launcher)));
            else
                Console.WriteLine("[没有应用可以打开] " + link);
            return phone;
        }

        /// <summary>
        /// Starts the app on a phone of its own, as a new process would: a fresh load of the app and
        /// its libraries. Returns the phone's command line: a command in, the screen out.
        /// </summary>
        public static Func<string, string> Boot(string link = null)
        {
            var folder = Path.GetDirectoryName(typeof(Launcher).Assembly.Location);
            var context = new PhoneLoadContext(folder);
            var launcher = context.LoadFromAssemblyPath(typeof(Launcher).Assembly.Location).GetType(typeof(Launcher).FullName);
            var phone = (Func<string, string>)launcher.GetMethod(nameof(CommandLine), BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { link });
            return command =>
            {
                var screen = phone(command);
                if (command == "quit") context.Unload();
                return screen;
            };
        }

        static Func<string, string> CommandLine(string link)
        {
            var phone = Start(link);
            return command =>
            {
                if (command != "quit") return command == null ? phone.Screen() : phone.Do(command);
                phone.Quit();
                return "";
            };
        }

        class PhoneLoadContext : AssemblyLoadContext
        {
            readonly string folder;
            public PhoneLoadContext(string folder) : base(true) { this.folder = folder; }

            protected override Assembly Load(AssemblyName name)
            {
                var path = Path.Combine(folder, name.Name + ".dll");
                return File.Exists(path) ? LoadFromAssemblyPath(path) : null;
            }
        }
    }
}
