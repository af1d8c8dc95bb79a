/*
 * Pages through the current user's items for a list view: each call to ListLoadMore asks the
 * server for the next page with QueryParameter "ME" and appends it to the inherited Items. A
 * shared COM.IsBusy flag makes overlapping calls return at once. searchReq keeps the page index
 * and the server total between calls.
 */
using LanviVio.Code;
using MyModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace LanviVio.ViewModels
{
    public class MEViewModel : BaseViewModel
    {

        public MEViewModel()
        {

        }

        #region 加载更多
        public async Task ListLoadMore()
        {
            if (!Code.COM.IsBusy)
            {
                Code.COM.IsBusy = true;
                if (!Code.COM.IsConnectedNetWork)
                {
                    SetNoMore(false);
                    ShowBottomReTryNetWork = true;

                }
                else if (searchReq.PageIndex == 0 || searchReq.TotalAmount > Items.Count)
                {
                    // The end is only found on the call after the last page. With a total of 20
                    // and 20 items held, the next call takes the else branch and sets NoMore. An
                    // empty first page leaves TotalAmount at 0, so the second call ends there too.
                    searchReq.PageIndex++;
                    searchReq.QueryParameter = "ME";
                    SearchResp<Item> r = await new LanviVio.Code.HttpHelper().ItemsApi_LoadMore(searchReq, true);
                    if (r.ItemList != null && r.ItemList.Count > 0)
                    {
                        Items.AddRange(r.ItemList);
                        searchReq.TotalAmount = r.TotalAmount;
                        PageCurrent = searchReq.PageIndex;
                        PageTotalAmount = r.TotalPage;
                    }

                }
                else
                {
                    SetNoMore(true);
                }

                Code.COM.IsBusy = false;
            }
        }

        #endregion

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
        public void ItemsPropertyChanged()
        {
            OnPropertyChanged("Items");
        }
        
    }
}
