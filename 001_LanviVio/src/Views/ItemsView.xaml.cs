/*
 * Shows a list of items from ItemsViewModel, loading the first page when the page appears and the
 * list is empty. Taps open the search page, an item's detail page, or an add-to-cart box, which
 * hides the go-to-top button until the box closes. A retry button reloads data when the network is
 * connected.
 */
using LanviVio.Code;
using LanviVio.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanviVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemsView : ContentPage
    {
        ItemsViewModel vm;

        public ItemsView()
        {
            InitializeComponent();
            // On tablets the grid shows three items per row; other devices keep the span set in
            // XAML.
            if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
            {

                GridItemsLayoutSpan.Span = 3;
            }
            BindingContext = vm = new ItemsViewModel();
        }
        private async Task onAppearing()
        {
            try
            {
                // When this flag is set, the navigation stack is popped to its root first; the
                // flag is not reset here.
                if (COM.PopToRoot_iOSNav)
                {
                    await Navigation.PopToRootAsync();
                }
                // Data loads only while Items is empty, so returning to the page keeps the list
                // already loaded.
                if (vm.Items.Count == 0)
                {
                    await vm.LoadMoreData();
                    vm.ItemsPropertyChanged();
                }

            }
            catch (Exception ex)
            {
                // Exceptions are reported with the page's type name instead of escaping the async
                // void OnAppearing.
                MyModels.GlobalClass.SendMail(this.GetType().FullName, ex.ToString());
            }
        }

        /// <summary>
        /// 分类
        /// </summary>
        public string Category { set { vm.Category = value; } }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await onAppearing();
        }
        private async void ReTry_Clicked(object sender, EventArgs e)
        {
            if (COM.IsConnectedNetWork)
            {
                vm.ShowBottomReTryNetWork = false;
                // If nothing has loaded yet, the page index resets to 0 so a retry starts from the
                // first page.
                if (vm.searchReq.TotalAmount == 0 || vm.Items.Count == 0)
                {
                    vm.searchReq.PageIndex = 0;
                }
                vm.RemainingItems = 3;
                await vm.ListLoadMore();
            }
            else
            {
                COM.ShowTipsNoNetWork();
            }
        }
        private async void Search_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new Search(null));
        }
        private async void GoToItemDetail_Tapped(object sender, EventArgs e)
        {

            // The tap parameter must be an integer item ID; int.Parse throws on any other text.
            int ItemID = int.Parse(((TappedEventArgs)e).Parameter.ToString());
            await Navigation.PushAsync(new ItemDetail(ItemID));
        }
        /// <summary>
        /// 添加购物车
        /// </summary>
        private void OnAddCart(object sender, EventArgs e)
        {
            MyModels.Item item = ((TappedEventArgs)e).Parameter as MyModels.Item;
            AddCartBox.CurrentItem = item;
            AddCartBox.IsVisible = true;
            GoToTop.IsVisible = false;
            COM.FB.FeedbackMedium();
        }
        private void GoToTop_Clicked(object sender, EventArgs e)
        {
            this.MyCollect.ScrollTo(0);
        }

        private void AddCartBox_OnCloseCartBox(object sender, EventArgs e)
        {
            GoToTop.IsVisible = true;
        }
    }
}
