using System;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanviVio.Code
{
    [ContentProperty(nameof(Source))]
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
