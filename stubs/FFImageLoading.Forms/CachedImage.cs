// Stand-in for Xamarin.FFImageLoading.Forms (not served by NuGet here): the image view and its
// events. Decoding and drawing pictures is the renderer's part and is not rebuilt.
using System;
using System.Collections.Generic;
using FFImageLoading.Work;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(CachedImage));
        public static readonly BindableProperty AspectProperty = BindableProperty.Create(nameof(Aspect), typeof(Aspect), typeof(CachedImage), Aspect.AspectFit);

        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public Aspect Aspect { get => (Aspect)GetValue(AspectProperty); set => SetValue(AspectProperty, value); }
        public List<ITransformation> Transformations { get; set; } = new List<ITransformation>();

        /// <summary>
        /// Neither event is raised in this stub and Transformations is never read, whereas
        /// FFImageLoading applies the transformations and raises Success or Error after each load.
        /// </summary>
        public event EventHandler<CachedImageEvents.ErrorEventArgs> Error;
        public event EventHandler<CachedImageEvents.SuccessEventArgs> Success;
    }

    public static class CachedImageEvents
    {
        public class ErrorEventArgs : EventArgs
        {
        }

        public class SuccessEventArgs : EventArgs
        {
            public ImageInformation ImageInformation { get; set; }
        }
    }
}

namespace FFImageLoading.Work
{
    public interface ITransformation
    {
    }

    public class ImageInformation
    {
        public int CurrentWidth { get; set; }
        public int CurrentHeight { get; set; }
    }
}
