using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanviVio.Code
{
    /// <summary>
    /// 调用图片的扩展
    /// </summary>
    [ContentProperty("Source")]
    public class ImgResourceExtension : IMarkupExtension
    {
        public string Source { get; set; }

        /// <summary>
        /// Lets XAML write {Code:ImgResource name}, resolving an embedded resource name into an
        /// image source.
        /// </summary>
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return PortableImageSource.FromResource(Source);
        }
    }
}
