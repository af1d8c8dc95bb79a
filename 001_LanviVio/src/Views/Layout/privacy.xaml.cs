/*
 * Code-behind for a page whose content is defined entirely in its XAML; the constructor only loads
 * that markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanviVio.Views.Layout
{
    /// <summary>
    /// 用户协议和隐私政策
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class privacy : ContentPage
    {
        public privacy()
        {
            InitializeComponent();
        }
    }
}
