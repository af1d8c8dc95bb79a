// Stand-in for the Android API (Mono.Android) that the head uses: activities started by intents,
// bundles, URIs, the attributes and enums, toasts, and a placeholder type in each namespace the
// head imports without using. AndroidSystem plays the system's part: it knows the package's
// activities and starts them on the phone's main thread.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.StandIn;

namespace Android.StandIn
{
    /// <summary>The system side: the installed package and its running activities.</summary>
    public static class AndroidSystem
    {
        public static string PackageName { get; set; }
        public static string VersionName { get; set; } = "1.0.0";
        /// <summary>Activity class names (as in the manifest) to their types.</summary>
        public static Dictionary<string, Type> Activities { get; } = new Dictionary<string, Type>();
        public static Android.App.Application Application { get; } = new Android.App.Application();
        public static List<Android.App.Activity> Running { get; } = new List<Android.App.Activity>();
        public static bool Closed { get; set; }

        /// <summary>The front activity: the last one started that has not finished.</summary>
        public static Android.App.Activity Front => Running.LastOrDefault();

        /// <summary>
        /// Starts the activity the intent names, after the work already queued on the main thread,
        /// in Android's order: the front one pauses, the new one is created, started and resumed
        /// (unless it finished in OnCreate), then the one it covers stops.
        /// </summary>
        public static void StartActivity(Intent intent)
        {
            var type = intent.Component ?? (Activities.TryGetValue(intent.ClassName ?? "", out var t) ? t : null);
            if (type == null)
                throw new InvalidOperationException("ActivityNotFoundException: " + intent.ClassName);
            Phone.Current.Looper.Post(() =>
            {
                var below = Front;
                below?.PerformPause();
                var activity = (Android.App.Activity)Activator.CreateInstance(type);
                activity.Intent = intent;
                Running.Add(activity);
                activity.PerformCreate(null);
                if (Front != activity) return;
                activity.PerformResume();
                below?.PerformStop();
            });
        }

        /// <summary>Another app (the home screen, WeChat) comes to the front: the front activity pauses and stops.</summary>
        public static void ToBackground()
        {
            Front?.PerformPause();
            Front?.PerformStop();
        }
    }
}

namespace Android.App
{
    public class Application : Context { }

    public class Activity : Context
    {
        public Intent Intent { get; set; }
        public Application Application => AndroidSystem.Application;

        enum State { Created, Resumed, Paused, Stopped, Destroyed }
        State state;

        internal void PerformCreate(Bundle bundle) => OnCreate(bundle);

        /// <summary>Brings it to the front: restarted and started if it was stopped, then resumed.</summary>
        internal void PerformResume()
        {
            if (state == State.Resumed || state == State.Destroyed) return;
            if (state == State.Stopped) OnRestart();
            if (state != State.Paused) OnStart();
            state = State.Resumed;
            OnResume();
        }

        internal void PerformPause()
        {
            if (state != State.Resumed) return;
            state = State.Paused;
            OnPause();
        }

        internal void PerformStop()
        {
            if (state != State.Paused) return;
            state = State.Stopped;
            OnStop();
        }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        public virtual void StartActivity(Intent intent) => AndroidSystem.StartActivity(intent);

        /// <summary>Closes it; the one below comes back to the front.</summary>
        public virtual void Finish()
        {
            var front = AndroidSystem.Front == this;
            PerformPause();
            PerformStop();
            state = State.Destroyed;
            AndroidSystem.Running.Remove(this);
            if (front) AndroidSystem.Front?.PerformResume();
        }

        /// <summary>Closes this activity and those under it: the app is closed.</summary>
        public virtual void FinishAffinity()
        {
            foreach (var a in AndroidSystem.Running.ToList()) a.Finish();
            AndroidSystem.Closed = true;
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public bool Exported { get; set; }
        public string Theme { get; set; }
        public string Name { get; set; }
        public string Label { get; set; }
        public string Icon { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public LaunchMode LaunchMode { get; set; }
    }

    /// <summary>A modal spinner with a message, as the HUD shows while loading.</summary>
    public class ProgressDialog
    {
        public string Message { get; private set; }

        public static ProgressDialog Show(Context context, string title, string message)
        {
            var dialog = new ProgressDialog { Message = message };
            Phone.Current.Progress = dialog;
            return dialog;
        }

        public void Dismiss()
        {
            if (Phone.Current.Progress == this) Phone.Current.Progress = null;
        }
    }
}

namespace Android.Content
{
    public class Context { }

    public class Intent
    {
        public Intent() { }
        public Intent(Context packageContext, Type type) { Component = type; }
        public Type Component { get; private set; }
        public string ClassName { get; private set; }
        public Android.Net.Uri Data { get; set; }
        readonly Dictionary<string, string> extras = new Dictionary<string, string>();

        public Intent SetClassName(string packageName, string className)
        {
            ClassName = className;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            extras[name] = value;
            return this;
        }

        public string GetStringExtra(string name) => extras.TryGetValue(name, out var v) ? v : null;
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Keyboard = 0x10, Orientation = 0x80, ScreenSize = 0x400 }
    public enum LaunchMode { Multiple, SingleTop, SingleTask, SingleInstance }
    public enum Permission { Denied = -1, Granted = 0 }
}

namespace Android.OS
{
    public class Bundle { }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }
}

namespace Android.Net
{
    /// <summary>scheme:scheme-specific-part#fragment, the query decoded.</summary>
    public class Uri
    {
        readonly string text;
        Uri(string text) { this.text = text; }
        public static Uri Parse(string uriString) => new Uri(uriString);

        public string Scheme => text.Contains(':') ? text.Substring(0, text.IndexOf(':')) : null;

        public string SchemeSpecificPart
        {
            get
            {
                var part = Scheme == null ? text : text.Substring(Scheme.Length + 1);
                var hash = part.IndexOf('#');
                return System.Uri.UnescapeDataString(hash >= 0 ? part.Substring(0, hash) : part);
            }
        }

        public string Query
        {
            get
            {
                var q = text.IndexOf('?');
                if (q < 0) return null;
                var query = text.Substring(q + 1);
                var hash = query.IndexOf('#');
                return System.Uri.UnescapeDataString(hash >= 0 ? query.Substring(0, hash) : query);
            }
        }

        public override string ToString() => text;
    }
}

namespace Android.Widget
{
    public enum ToastLength { Short, Long }

    /// <summary>A short message over the screen; the phone shows it once.</summary>
    public class Toast
    {
        string text;
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text };
        public void Show() => Phone.Current.Toasts.Add(text);
    }
}

namespace Android.Views { public class View { } }
namespace Android.Graphics { public class Bitmap { } }
namespace Android.Nfc { public class NfcAdapter { } }
namespace Android.Nfc.CardEmulators { public class HostApduService { } }
namespace Android.Support.V4.Content { public class FileProvider { } }
