/*
 * Reusable content view whose title can only be set: assigning TitleText copies the value into the
 * XAML label titleText.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using LanviVio;
using LanviVio.Code;
using MyModels;
using Rg.Plugins.Popup.Extensions;

namespace LanviVio.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CVLike : ContentView
	{
		public CVLike ()
		{
            InitializeComponent();
		}

        /// <summary>
        /// There is no getter, so callers cannot read the title back.
        /// </summary>
        public string TitleText {
            set
            {
                titleText.Text = value;
            }
        }
    }
}
