/*
 * Backs a tabbed order list in which each tab maps to an order status. OnTabIndexChanged swaps in
 * a fresh PItems collection, resets paging and loads the first page of 15. ListLoadMore shares the
 * global COM.IsBusy flag, so a call made while any load runs does nothing. Paging lives in
 * searchReq, whose PageIndex counts the pages asked for and whose TotalAmount holds the server
 * total. RemainingItems and NoMore tell the view whether to keep asking.
 */
using LanviVio.Code;
using MyModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace LanviVio.ViewModels
{
    public class OrderPageViewModel : INotifyPropertyChanged
    {

        #region "属性集合"
        //订单集合
        public ObservableCollection<PayOrder> PItems { get; set; } = new ObservableCollection<PayOrder>();

        bool _NoMore;
        bool _ShowBottomReTryNetWork;
        string _EmptyView = "";

        /// <summary>
        /// Reused across tabs; each load sets QueryParameter from CurrentIndex, and a tab change
        /// resets PageIndex.
        /// </summary>
        SearchReq searchReq { get; set; } = new SearchReq();
        int _RemainingItems = 3;
        #endregion

        public string EmptyView 
        {

            get { return _EmptyView; }
            set
            {
                _EmptyView = value;
                OnPropertyChanged(nameof(EmptyView));
            }
        }
        public int CurrentIndex { get; set; } = 0;

        public OrderPageViewModel()
        {
            searchReq.PageSize = 15;
            // COM.User must already be set when this is built, since its OpenId is copied only
            // once here.
            searchReq.OpenId =COM.User.OpenId;
        }

        #region 属性通知
        public bool NoMore
        {

            get { return _NoMore; }
            set
            {
                _NoMore = value;
                OnPropertyChanged(nameof(NoMore));
            }
        }

        public int RemainingItems
        {
            get { return _RemainingItems; }
            set
            {
                _RemainingItems = value;
                OnPropertyChanged(nameof(RemainingItems));
            }
        }

        public bool ShowBottomReTryNetWork
        {
            get { return _ShowBottomReTryNetWork; }
            set
            {
                _ShowBottomReTryNetWork = value;
                OnPropertyChanged(nameof(ShowBottomReTryNetWork));
            }
        }
        #endregion
        #region 加载更多
        public ICommand loadMoreCommonds
        {
            get
            {
                return new Command(async () =>
                {
                    await ListLoadMore();
                });
            }
        }
        #endregion
        #region 当标签栏切换后更新内吃
        public async Task OnTabIndexChanged(int currentIndex)
        {
            // Tab positions above 3 skip one status value: position 4 queries status 5, while
            // positions 0 to 3 are used as they are.
            CurrentIndex = currentIndex > 3 ? (currentIndex + 1) : currentIndex;
            // Restores the threshold that SetNoMore set to -1 on the previous tab.
            RemainingItems = 3;
            // A new collection is made instead of clearing the old one, so a ListLoadMore still
            // awaiting its response can tell by reference that the tab changed.
            PItems = new ObservableCollection<PayOrder>(); searchReq.PageIndex = 0;
            await ListLoadMore();
            // PItems raises no notification of its own, so the view is told here once the new
            // collection has been loaded.
            OnPropertyChanged(nameof(PItems));
        }
        #endregion
        #region 加载内容
        public async Task ListLoadMore()
        {
            if (!Code.COM.IsBusy)
            {
                Code.COM.IsBusy = true;
                if (!Code.COM.IsConnectedNetWork)
                {
                    SetNoMore(false);
                    ShowBottomReTryNetWork = true;
                    // Clears the not-found text so the retry prompt is shown instead.
                    EmptyView = null;
                }
                else
                {
                    ShowBottomReTryNetWork = false;
                    Code.COM.HUD.ShowStatusMessage(""); 
                    // Snapshot of the collection this load belongs to, compared after the await
                    // and in the catch.
                    var items = PItems;
                    try {
                    if (searchReq.PageIndex == 0 || searchReq.TotalAmount > PItems.Count)
                    {
                        searchReq.QueryParameter = CurrentIndex.ToString();
                        searchReq.PageIndex++;
                        var r = await new LanviVio.Code.HttpHelper().PayOrder_SearchOrderByStatu(searchReq);
                        // The tab changed while this page was loading, and the new tab's load was
                        // dropped: the answer is for the old tab, so the new tab is loaded instead.
                        if (items != PItems) { Code.COM.IsBusy = false; await ListLoadMore(); return; }
                        if (r.ItemList != null)
                        {
                            PItems.AddRange(r.ItemList);
                            searchReq.TotalAmount = r.TotalAmount;
                        }
                        else EmptyView = $"找不到相关定单";
                        // Loading stops when the count reaches the server total or a page comes
                        // back empty. With a total of 32, pages of 15, 15 and 2 reach 32 after the
                        // third call.
                        if (searchReq.TotalAmount == PItems.Count || r.ItemList == null || r.ItemList.Count==0) SetNoMore(true);
                    }
                    else SetNoMore(true);
                    }
                    catch (Exception ex)
                    {
                        // Errors are mailed and not rethrown, so the list keeps what it had
                        // loaded; the page that failed is asked for again by the next load.
                        if (items == PItems) searchReq.PageIndex--;
                        GlobalClass.SendMail("加载订单出错", ex.ToString());
                    }
                    finally { Code.COM.HUD.Dismiss();  }
                    }
                Code.COM.IsBusy = false;
            }
        }
        #endregion

        #region 刷新统一方法

        /// <summary>
        /// RemainingItems of -1 ends further threshold loads. Passing false leaves NoMore false, so
        /// the view can show the retry prompt rather than an end marker.
        /// </summary>
        public void SetNoMore(bool hasNetWork = true)
        {
                RemainingItems = -1;
                NoMore = hasNetWork;
        }
        #endregion





        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
