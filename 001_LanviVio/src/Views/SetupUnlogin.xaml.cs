/*
 * Settings page for signed-out users; its only action opens the About page, which is pushed onto
 * the current navigation stack when tapped.
 */
using System;
using LanviVio.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanviVio.Models
{
    /// <summary>
    /// 未登陆时的设置：只有关于我们
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetupUnlogin : ContentPage
    {
        public SetupUnlogin()
        {
            InitializeComponent();
        }

        async void About_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new About());
        }
    }
}
