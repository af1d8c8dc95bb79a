using LanviVio.Views.Layout;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanviVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class About : ContentPage
    {
        public About()
        {
            InitializeComponent();

            // InitializeComponent must run first, because versionName is a XAML-declared element
            // and is null until then; the label gets the app's current version from
            // Xamarin.Essentials.
            versionName.Text =VersionTracking.CurrentVersion;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Runs the shared PopToRoot_OnDis helper each time this page leaves the screen, after
            // the base handler.
            LanviVio.Code.COM.PopToRoot_OnDis();
        }
        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            // The handler is async void, so a failed push is not reported to the toolbar that
            // raised it.
            await Navigation.PushAsync(new Layout.privacy());
        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            await LanviVio.Code.COM.OpenQQByNumber("10000001");
        }

        private void DragGestureRecognizer_DragStarting(object sender, DragStartingEventArgs e)
        {
            // Passes only the event name to ShowTips; the drag event data is not used.
            LanviVio.Code.COM.HUD.ShowTips("DragGestureRecognizer_DragStarting");
        }
    }
}
