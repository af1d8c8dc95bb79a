/*
 * Pages items sorted under the SearchItemsBySales query into the inherited Items collection, one
 * page per ListLoadMore call. It uses the paging fields and SetNoMore from BaseViewModel.
 */
using LanviVio.Code;
using MyModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace LanviVio.ViewModels
{
    public class HOTViewModel : BaseViewModel
    {
        public HOTViewModel()
        {


        }
        public void ItemsPropertyChanged()
        {
            OnPropertyChanged("Items");
        }

        public   ICommand loadMoreCommonds
        {
            get { return new Command(async () => await ListLoadMore()); }
        }




        public  async Task ListLoadMore()
        {

            // COM.IsBusy is static and shared app-wide, so while it is set the call returns
            // without loading.
            if (COM.IsBusy)
                return;
            COM.IsBusy = true;


            if (!COM.IsConnectedNetWork)
            {
                // When offline, no request is made; paging stops with NoMore false and the retry
                // prompt shown.
                SetNoMore( false);
                ShowBottomReTryNetWork = true;
            }
            else if (searchReq.PageIndex == 0 || searchReq.TotalAmount > Items.Count)
            {
                searchReq.PageIndex += 1;
                searchReq.QueryParameter = "SearchItemsBySales";
                SearchResp<Item> resp = await new HttpHelper().ItemsApi_LoadMore(searchReq, true);

                if (resp.ItemList != null && resp.ItemList.Count > 0)
                {
                    Items.AddRange(resp.ItemList);
                    searchReq.TotalAmount = resp.TotalAmount;
                    PageCurrent = searchReq.PageIndex;
                    PageTotalAmount = resp.TotalPage;
                }
                // A missing or empty page also ends paging, so a TotalAmount that never matches
                // cannot cause repeated requests.
                if (searchReq.TotalAmount == Items.Count || resp.ItemList == null || resp.ItemList.Count == 0)
                    SetNoMore( true);


            }
            else
            {
                SetNoMore( true);

            }

            COM.IsBusy = false;
        }
    }
}
