/*
 * A XAML markup extension that turns its Source string into an image loaded from an embedded
 * resource in the assembly that contains this class. A null Source yields null.
 */
using System;
using System.Reflection;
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

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Source == null)
            {
                return null;
            }
            return ImageSource.FromResource(Source, typeof(ImgResourceExtension).GetTypeInfo().Assembly);
        }
    }
}
