/*
 * Placeholder page for an item id with a retry tap. If the network is connected, the tap pushes
 * ItemDetail for that id and then removes this page from the stack; otherwise it shows a tip.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using LanviVio;
using MyModels;
using LanviVio.Code;

namespace LanviVio.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EmptyPage : ContentPage
	{
        /// <summary>
        /// Static, so all instances share one value, and each new page overwrites it.
        /// </summary>
        public static int ItemId = 0;
		public EmptyPage (int id)
		{
            InitializeComponent();
            ItemId = id;
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            COM.PopToRoot_OnDis();
        }
        async void CallParentReTry_Tapped(object sender, EventArgs e)
        {
            if (COM.IsConnectedNetWork)
            {
                var tab = this;
                await Navigation.PushAsync(new ItemDetail(ItemId));
                // Removed only after the push completes, so going back from the detail skips this
                // page.
                Navigation.RemovePage(tab);
                return;
            }
            else
            {
                COM.HUD.ShowTips("还是检测不到网络!");
            }
        }
    }
}
