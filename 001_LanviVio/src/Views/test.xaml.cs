/*
 * A page of manual trigger buttons. They open the login and seller-binding popups, prompt for a
 * password and show the outcome as a tip, open COM.AndroidPackageUrl through the system launcher,
 * and run the platform IScanner service.
 */
using LanviVio.Code;
using FFImageLoading.Work;
using MyModels;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Extensions;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanviVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class test : ContentPage
    {
        public test()
        {
            InitializeComponent();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }



        private async void Button_Clicked(object sender, EventArgs e)
        {
            await  Navigation.PushPopupAsync(new PopUp_Login(), true);
        }

        private async void Button_Clicked_1(object sender, EventArgs e)
        {

            string pwd = await DisplayPromptAsync("请输入密码","","OK","cancel","请输入密码",-1,null);
            COM.HUD.ShowTips(pwd == "121212" ? "success" : "fail");
        }

        private async void Button_Clicked_2(object sender, EventArgs e)
        {
        }

        private async void Button_Clicked_3(object sender, EventArgs e)
        {
            // Launcher passes the URL to the operating system, which opens whichever app handles
            // it.
            await Launcher.OpenAsync(COM.AndroidPackageUrl);

        }

        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            // GlobalInstance returns one shared IScanner implementation instead of a new instance
            // per call. The scanned text is shown as a tip once ScanAsync finishes.
            var result = await DependencyService.Get<IScanner>(DependencyFetchTarget.GlobalInstance).ScanAsync();

            COM.HUD.ShowTips(result);
        }

        private async void Button_Clicked_4(object sender, EventArgs e)
        {
            await Navigation.PushPopupAsync(new Views.Layout.PopUp_BindSeller(), true);
        }
    }
}
