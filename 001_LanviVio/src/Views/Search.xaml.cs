/*
 * Runs a product search page. On appearing, it either reruns the search already in the search bar
 * or shows the hot and history keyword tabs and focuses the bar. A search resets the view model's
 * paging state, swaps the tab area for the result layout, has the view model load a page, then
 * adjusts the grid's column count. The add-to-cart box and the go-to-top button hide and restore
 * each other.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using MyModels;
using LanviVio.Code;
using LanviVio.ViewModels;

namespace LanviVio.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Search : Xamarin.Forms.ContentPage
	{
		public SearchViewModel vm;
		/// <summary>
		/// A non-empty key is put in the search bar, so the first OnAppearing runs a search for it
		/// instead of showing the keyword tabs.
		/// </summary>
		public Search(string key=null)
		{
			InitializeComponent();
            BindingContext = vm = new SearchViewModel();
            if (COM.IsiPAD)
            {
                this.GridItemsLayoutSpan.Span = 3;
            }
            if (!string.IsNullOrEmpty(key))
            {
                mySearchBar.Text = key;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            COM.PopToRoot_OnDis();
        }

        async Task onAppearing()
        {
            try
            {
                if (vm.Items.Count == 0)
                {
                    vm.ItemsPropertyChanged();
                }
                if (!string.IsNullOrEmpty(mySearchBar.Text))
                {
                    // Searching only when the list is empty means a return visit that still holds
                    // results, such as coming back from ItemDetail, keeps them and their scroll
                    // state.
                    if (vm.Items.Count == 0)
                    {
                        await SearchByKey();
                    }
                }
                else
                {
                    BindSearchKeyList(true);
                    //进入页面自动弹出键盘
                    await Task.Delay(10);
                    mySearchBar.Focus();
                }
            }
            catch (Exception e)
            {
                GlobalClass.SendMail(this.GetType().FullName, e.ToString());
            }
        }

        protected override async void OnAppearing()
		{
			base.OnAppearing();
            await onAppearing();
		}

        async void ReTry_Clicked(object sender, EventArgs e)
        {
            if (COM.IsConnectedNetWork)
            {
                vm.ShowBottomReTryNetWork = false;
                // Retry sets the same RemainingItems value as a fresh search before loading more,
                // so the next page follows the pages already shown.
                vm.RemainingItems = 3;
                await vm.ListLoadMore();
                reSetSpan();
            }
            else
            {
                COM.ShowTipsNoNetWork();
            }
        }

        void reSetSpan()
        {
            if (!COM.IsConnectedNetWork)
            {
                // Offline with no items the grid drops to one column; offline with items, or
                // online after a one-column state, it returns to 3 on iPad or 2 elsewhere. For
                // example, offline with 0 items gives 1, and a later online load gives 2 on a
                // phone.
                GridItemsLayoutSpan.Span = vm.Items.Count == 0 ? 1 : (COM.IsiPAD ? 3 : 2);
            }
            else if (GridItemsLayoutSpan.Span == 1)
            {
                GridItemsLayoutSpan.Span = COM.IsiPAD ? 3 : 2;
            }
        }

        async void SearchBar_SearchButtonPressed(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(mySearchBar.Text))
            {
                // Pressing search again with the same text while its results are shown does
                // nothing, so the loaded pages are not reset and fetched twice.
                if (mySearchBar.Text != vm.searchReq.QueryParameter || !SearchResultLayout.IsVisible || vm.Items.Count == 0)
                {
                    // Only searches started from the search button are recorded in history.
                    // Searches from a history tab or the constructor key are not recorded.
                    COM.HistoryKeyAdd(mySearchBar.Text);
                    await SearchByKey();
                }
            }
            else
            {
                await DisplayAlert("缺少关键词", "关键词是必填项!", "OK");
            }
        }

        async Task SearchByKey()
        {
            try
            {
                // The old results are cleared and a new request starting at page 0 replaces the
                // previous one, so paging never mixes two queries.
                vm.Items.Clear();
                vm.searchReq = new SearchReq()
                {
                    QueryParameter = mySearchBar.Text,
                    PageIndex = 0,
                };
                vm.RemainingItems = 3;
                vm.NoMore = false;
                vm.EmptyView = string.Empty;
                vm.PageCurrent = 0;
                vm.PageTotalAmount = 0;
                GoToTop.IsVisible = true;

                SearchResultLayout.IsVisible = true;
                TabLayout.IsVisible = false;
                mySearchBar.Unfocus();

                //加载页面数据
                await vm.ListLoadMore();
                reSetSpan();
            }
            catch (Exception e)
            {
                GlobalClass.SendMail(this.GetType().FullName, e.ToString());
            }
        }

        void BindSearchKeyList(bool ShowTabs)
        {
            TabLayout.IsVisible = ShowTabs;
            HotLayout.IsVisible = COM.HotSearchKey.Count > 0;
            HistoryLayout.IsVisible = COM.HistorySearchKey.Count > 0;
        }

        void mySearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only an exactly empty text brings the tabs back. Partial edits leave the current
            // results on screen until the next search.
            if (mySearchBar.Text == "")
            {
                SearchResultLayout.IsVisible = false;
                BindSearchKeyList(true);
            }
        }

        void OnAddCart(object sender, EventArgs e)
        {
            // If the tap parameter is not an Item, the box opens with a null CurrentItem.
            var _item = ((TappedEventArgs)e).Parameter as Item;
            AddCartBox.CurrentItem = _item;
            AddCartBox.IsVisible = true;
            COM.FB.FeedbackMedium();
            // The go-to-top button stays hidden while the cart box is open and is shown again in
            // AddCartBox_OnCloseCartBox.
            GoToTop.IsVisible = false;
        }

        async void GoToItemDetail_Tapped(object sender, EventArgs e)
        {
            // The parameter must be a numeric item ID; int.Parse throws otherwise, and nothing
            // here catches it.
            int ItemID = int.Parse(((TappedEventArgs)e).Parameter.ToString());
            await this.Navigation.PushAsync(new ItemDetail(ItemID));
        }

        async void SearchHistoryTab_Tapped(object sender, EventArgs e)
        {
            string key = ((TappedEventArgs)e).Parameter.ToString();
            mySearchBar.Text = key;
            await SearchByKey();
        }

        async void DeleteHistory_Tapped(object sender, EventArgs e)
        {
            if (await this.DisplayAlert("", "确认删除搜索记录?", "确定", "取消"))
            {
                // The collection is cleared in place, since the history FlexLayout is bound to it
                // once through x:Static; the emptied section is hidden.
                COM.HistorySearchKey.Clear();
                HistoryLayout.IsVisible = false;
            }
        }

        void AddCartBox_OnCloseCartBox(object sender, EventArgs e)
        {
            GoToTop.IsVisible = true;
        }

        void GoToTop_Clicked(object sender, EventArgs e)
        {
            // Scrolls to the item at index 0, aligning it to the top of the collection.
            MyCollect.ScrollTo(0, position: ScrollToPosition.Start);
        }
    }
}
