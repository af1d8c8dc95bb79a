// Stand-in for the C#-only plug-ins NuGet does not serve here: Plugin.Permissions,
// Xam.Plugin.Media, Stormlion.PhotoBrowser and Plugin.XF.AppInstallHelper. What a phone would
// show is written as one line on standard output; a photo asked of the camera or the gallery
// waits until the phone hands one over (Plugin.Media.MediaImplementation.Answer).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using Plugin.Permissions.Abstractions;
using Plugin.XF.AppInstallHelper.Abstractions;
using Xamarin.Forms;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission { Unknown, Calendar, Camera, Contacts, Location, Microphone, Phone, Photos, Reminders, Sensors, Sms, Storage }
    public enum PermissionStatus { Denied, Disabled, Granted, Restricted, Unknown }
}

namespace Plugin.Permissions
{
    /// <summary>The phone grants every permission.</summary>
    public class CrossPermissions
    {
        public static CrossPermissions Current { get; } = new CrossPermissions();

        /// <summary>
        /// Always Granted without asking, and each requested permission comes back Granted; the
        /// plug-in asks the OS.
        /// </summary>
        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) => Task.FromResult(PermissionStatus.Granted);

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions) =>
            Task.FromResult(permissions.ToDictionary(p => p, p => PermissionStatus.Granted));

        /// <summary>
        /// Prints a line and returns true rather than opening the settings screen.
        /// </summary>
        public bool OpenAppSettings()
        {
            Console.WriteLine("[设置] 打开应用设置");
            return true;
        }
    }
}

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize { Small, Medium, Large, Full }

    public class StoreCameraMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
        public bool RotateImage { get; set; }
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
        public bool RotateImage { get; set; }
    }

    public class MediaFile : IDisposable
    {
        readonly string path;
        public MediaFile(string path) { this.path = path; }
        public Stream GetStream() => File.OpenRead(path);
        public void Dispose() { }
    }
}

namespace Plugin.Media
{
    public class CrossMedia
    {
        public static MediaImplementation Current { get; } = new MediaImplementation();
    }

    public class MediaImplementation
    {
        static TaskCompletionSource<MediaFile> pending;

        public bool IsCameraAvailable => true;
        public bool IsTakePhotoSupported => true;
        public bool IsPickPhotoSupported => true;

        public Task<bool> Initialize() => Task.FromResult(true);
        /// <summary>
        /// Options are ignored, and no camera or gallery opens: the task waits until Answer is
        /// called.
        /// </summary>
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => Ask("[相机] 等待拍照");
        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options) => Ask("[相册] 等待选择照片");

        Task<MediaFile> Ask(string line)
        {
            Console.WriteLine(line);
            pending = new TaskCompletionSource<MediaFile>();
            return pending.Task;
        }

        /// <summary>The phone hands over a picture (null: the user cancelled).</summary>
        public static bool Answer(string file)
        {
            var p = pending;
            pending = null;
            p?.SetResult(string.IsNullOrEmpty(file) ? null : new MediaFile(file));
            return p != null;
        }
    }
}

namespace Stormlion.PhotoBrowser
{
    public class Photo
    {
        public string URL { get; set; }
        public string Title { get; set; }
    }

    public class PhotoBrowser
    {
        public List<Photo> Photos { get; set; } = new List<Photo>();
        public bool EnableGrid { get; set; }
        public int StartIndex { get; set; }
        public Color BackgroundColor { get; set; }
        public bool iOS_ZoomPhotosToFill = true;

        /// <summary>Shows the photos, the start one first.</summary>
        public void Show()
        {
            // Prints one line per photo instead of opening a viewer; EnableGrid and
            // BackgroundColor are not used.
            var start = Math.Max(0, Math.Min(StartIndex, Photos.Count - 1));
            foreach (var p in Photos.Skip(start).Concat(Photos.Take(start)))
                Console.WriteLine($"[图片浏览] {p.Title} {p.URL}");
        }
    }
}

namespace Plugin.XF.AppInstallHelper.Abstractions
{
    public enum InstallMode { OutOfAppStore, AppStore, AskUser }

    public interface IHelper
    {
        void Init(string fileProviderAuthorities);
        Task<bool> AskForRequiredPermission();
        Task<bool> InstallApp(string path, InstallMode mode);
    }
}

namespace Plugin.XF.AppInstallHelper
{
    public class CrossInstallHelper
    {
        public static IHelper Current { get; } = new InstallHelper();

        class InstallHelper : IHelper
        {
            public void Init(string fileProviderAuthorities) { }
            public Task<bool> AskForRequiredPermission() => Task.FromResult(true);
            /// <summary>
            /// Prints the path and reports true without installing anything; Init ignores its
            /// argument.
            /// </summary>
            public Task<bool> InstallApp(string path, InstallMode mode)
            {
                Console.WriteLine($"[安装] {path}");
                return Task.FromResult(true);
            }
        }
    }
}
