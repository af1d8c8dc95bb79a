/*
 * Pages PayOrderNotify orders from the admin order-list endpoint into OItems for binding. The
 * constructor scopes requests to the current seller when the user has the 卖家 role, and to the
 * user's OpenId otherwise. ListLoadMore fetches one page per call, guarded by the app-wide
 * COM.IsBusy flag, and copies the running totals onto searchReq. research clears the list and
 * starts over from page one. NoMore, RemainingItems and ShowBottomReTryNetWork report end-of-list
 * and failure states to the view, and OnsearchReqChange adjusts the totals locally after one order
 * changes.
 */
using LanviVio.Code;
using LanviVio.Pages;
using MyModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace LanviVio.ViewModels
{


    public class AdminOrderListViewModel : INotifyPropertyChanged
    {
        bool isRefreshing;

        public bool IsRefreshing
        {
            get { return isRefreshing; }
            set
            {
                isRefreshing = value;
                OnPropertyChanged("IsRefreshing");
            }
        }

        /// <summary>
        /// IsRefreshing goes back to false once the first page has arrived.
        /// </summary>
        public async void PullDownLoadMore()

        {
            IsRefreshing = true;
            await this.research();

            IsRefreshing = false;
        }

        /// <summary>
        /// Restarts paging from scratch. PageIndex 0 forces ListLoadMore into its loading branch,
        /// and RemainingItems and NoMore go back to 3 and false to undo SetNoMore.
        /// </summary>
        public async  Task research()
        {
            OItems.Clear();
            searchReq.PageIndex = 0;
            RemainingItems = 3;
            NoMore = false;
            await ListLoadMore();
        }

        bool _NoMore;

        public bool NoMore
        {
            get { return _NoMore;}
            set { _NoMore = value; OnPropertyChanged("NoMore"); }
        }

        public ObservableCollection<PayOrderNotify> OItems { get; set; } = new ObservableCollection<PayOrderNotify>();

        int _RemainingItems = 3;

        public int RemainingItems
        {
            get
            {
                return _RemainingItems;
            }

            set
            {
                _RemainingItems = value;
                OnPropertyChanged("RemainingItems");
            }
        }

        bool _ShowBottomReTryNetWork;

        public bool ShowBottomReTryNetWork
        {
            get { return _ShowBottomReTryNetWork;}
            set { _ShowBottomReTryNetWork = value;OnPropertyChanged("ShowBottomReTryNetWork"); }
        }
        /// <summary>
        /// 列表展示
        /// </summary>
        public SearchReqDelivery searchReq { get; set; } = new SearchReqDelivery();
     


        public AdminOrderListViewModel()
        {
            // Each page holds ten orders. Only one of SellerId or OpenId is set here, depending on
            // the role.
            searchReq.PageSize = 10;
            if (COM.CurrentUserRole == UserRoleType.卖家.ToString())
                searchReq.SellerId = COM.CurrentSellerInfo.SellerId;
            else
                searchReq.OpenId = COM.User.OpenId;
        }





        public ICommand PullDownRefreshing
        {
            get { return new Command(() => PullDownLoadMore()); }
        }

        public   ICommand loadMoreCommonds
        {
            get { return new Command(async () => await ListLoadMore()); }
        }


       

        public  async Task ListLoadMore()
        {

            // COM.IsBusy is static and shared by other view models, so while any load is running
            // this call returns without fetching.
            if (COM.IsBusy)
                return;
            COM.IsBusy = true;

            COM.HUD.ShowStatusMessage("");
            try
            {
                // A page is fetched when starting over, while the server total exceeds what is
                // loaded, or during a pull refresh. Example: with TotalAmount 25 and 10-item
                // pages, pages 1, 2 and 3 are loaded; then OItems.Count equals 25 and
                // SetNoMore(true) ends paging.
                if (searchReq.PageIndex == 0 || searchReq.TotalAmount > OItems.Count||IsRefreshing)
                {

                    if (string.IsNullOrEmpty(searchReq.QueryParameter))
                        searchReq.QueryParameter = "0";
                    searchReq.PageIndex += 1;
                    SearchRespDelivery<PayOrderNotify> resp = await new HttpHelper().Admin_OrderList(searchReq);


                    if (resp.ItemList != null)
                    {
                        OItems.AddRange(resp.ItemList);
                        searchReq.TotalAmount = resp.TotalAmount;
                        searchReq.FinishedDelivery = resp.FinishedDelivery;
                        // The waiting count is derived rather than returned. For example, 25 total
                        // with 7 finished gives 18 waiting.
                        searchReq.WaitingDelivery = resp.TotalAmount - resp.FinishedDelivery;
                        OnPropertyChanged("searchReq");
                        OnPropertyChanged("OItems");
                    }
                    // A null or empty page also ends paging, so a total that never matches the
                    // loaded count cannot cause endless requests.
                    if (searchReq.TotalAmount == OItems.Count || resp.ItemList == null || resp.ItemList.Count == 0)
                    {
                        SetNoMore(true);
                        
                    }
                }
                else
                {
                    SetNoMore(true);
            
                }
            }
            catch
            {
                // The page that failed is asked for again on retry.
                searchReq.PageIndex -= 1;
                // With false, further loading stops (RemainingItems becomes -1) while NoMore stays
                // false, and the retry flag is raised instead.
                SetNoMore(false);
                ShowBottomReTryNetWork = true;
            }
            finally
            {
                COM.HUD.Dismiss();
            }

            // The catch swallows the exception, so this line also runs after a failed request and
            // releases the shared busy flag.
            COM.IsBusy = false;
        }

        /// <summary>
        /// With true, one order moves from waiting to finished, and waiting never drops below 0.
        /// With false, one order leaves both the total and the waiting count. For example, 25/7/18
        /// becomes 24/7/17.
        /// </summary>
        public void OnsearchReqChange(bool IsFinished)
        {
            if (IsFinished)
            {
                searchReq.FinishedDelivery += 1;
                if (searchReq.WaitingDelivery > 0)
                    searchReq.WaitingDelivery -= 1;
            }
            else
            {
                searchReq.TotalAmount -= 1;
                searchReq.WaitingDelivery -= 1;
            }
            OnPropertyChanged("searchReq");
        }

        public  void SetNoMore( bool hasNetWork = true)
        {
            // -1 is the value that research replaces with 3 when paging restarts.
            RemainingItems = -1;
            NoMore = hasNetWork;
        }

        public  event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
