/*
 * Lists items from a view model that is created once and bound as the page's context. Items load
 * when the page appears with an empty list, and the retry handler loads again once the network is
 * back. Tapping an item opens an add-to-cart overlay and hides the scroll-to-top button until the
 * overlay closes.
 */
#pragma warning disable 1591

using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanviVio.Views {
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class HOT : global::Xamarin.Forms.ContentPage {
        
        private global::LanviVio.ViewModels.HOTViewModel vm;

        public HOT() {
            InitializeComponent();
            // On iPad the grid shows three columns; the retry handler picks 3 or 2 the same way.
            if (Code.COM.IsiPAD)
            {
                GridItemsLayoutSpan.Span = 3;
            }
            // Kept in a field so the event handlers can reach the view model's paging state and
            // loader.
            this.BindingContext = vm = new ViewModels.HOTViewModel();
            if (Code.COM.IsiPAD)
            {
                hot.HeightRequest = 200;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Code.COM.PopToRoot_OnDis();
        }

        async void ReTry_Clicked(System.Object sender, System.EventArgs e)
        {
            if (Code.COM.IsConnectedNetWork)
            {
                vm.ShowBottomReTryNetWork = false;
                // With no known total or no loaded items, paging restarts at index 0, so the retry
                // fetches from the beginning.
                if (vm.searchReq.TotalAmount == 0 || vm.Items.Count == 0)
                {
                    vm.searchReq.PageIndex = 0;
                }
                vm.RemainingItems = 3;
                await vm.ListLoadMore();
                if (vm.Items.Count > 0)
                {
                    GridItemsLayoutSpan.Span = Code.COM.IsiPAD ? 3: 2;
                }
            }
            else
            {
                Code.COM.ShowTipsNoNetWork();
            }
        }

        async Task onAppearing()
        {
            try
            {
                // Loading only when the list is empty keeps a return to this page from fetching
                // the items again.
                if (vm.Items.Count == 0)
                {
                    await vm.ListLoadMore();
                    vm.ItemsPropertyChanged();
                }
            }
            catch (Exception ex)
            {
                // The error is mailed with the page type name because it would otherwise escape
                // the async void OnAppearing.
                MyModels.GlobalClass.SendMail(this.GetType().FullName, ex.ToString());
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await onAppearing();
        }

        void GoToTop_Clicked(object sender, EventArgs e)
        {
            MyCollect.ScrollTo(0, position: ScrollToPosition.Start);
        }

        void OnAddCart(object sender, EventArgs e)
        {
            // Assumes the event comes from a tap gesture whose parameter is the item.
            var item = (e as TappedEventArgs).Parameter as MyModels.Item;
            
            AddCartBox.CurrentItem = item;
            AddCartBox.IsVisible = true;
            GoToTop.IsVisible = false;
            Code.COM.FB.FeedbackMedium();
        }

        void AddCartBox_OnCloseCartBox(System.Object sender, System.EventArgs e)
        {
            // Restores the button hidden when the overlay opened.
            GoToTop.IsVisible = true;
        }

        async void Search_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new Search(null));
        }
    }
}
