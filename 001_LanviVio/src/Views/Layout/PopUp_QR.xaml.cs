/*
 * Popup showing a QR image from a URL with a caption; the caption falls back to a default prompt
 * when omitted.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanviVio.Views.Layout
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUp_QR : Rg.Plugins.Popup.Pages.PopupPage
    {
        public PopUp_QR(string qrurl, string text = "请配送员扫码开始配送")
        {
            InitializeComponent();
            QR.Source = qrurl;
            tipstext.Text = text;
        }
    }
}
