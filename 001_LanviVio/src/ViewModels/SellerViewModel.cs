/*
 * Lists one seller's items. The constructor fixes searchReq.SellerId and the title from the given
 * seller. While COM.IsBusy is clear, each call to ListLoadMore appends the next page of that
 * seller's items.
 */
using LanviVio.Code;
using MyModels;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace LanviVio.ViewModels
{
    public class SellerViewModel : BaseViewModel
    {
        public Seller seller { get; set; }

        public string Title { get; set; }


        public SellerViewModel(Seller _seller)
        {
            // The seller must be non-null, since its ID and name are read at once.
            this.seller = _seller;
            searchReq.SellerId = seller.ID;
            Title = seller.SellerName;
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
                    searchReq.PageIndex++;
                    SearchResp<Item> r = await new LanviVio.Code.HttpHelper().ItemsApi_LoadMore(searchReq, true);
                    if (r.ItemList != null && r.ItemList.Count > 0)
                    {
                        Items.AddRange(r.ItemList);
                        searchReq.TotalAmount = r.TotalAmount;
                        PageCurrent = searchReq.PageIndex;
                        PageTotalAmount = r.TotalPage;
                    }
                    // Ends paging once the count meets the server total. With a total of 25
                    // returned as 20 and then 5, the second call matches. An empty first page
                    // leaves TotalAmount at 0 against 0 items, which ends it as well.
                    if (searchReq.TotalAmount == Items.Count) { SetNoMore(true); }
                }
                else { SetNoMore(true); }
                Code.COM.IsBusy = false;
            }
        }

        #endregion

        /// <summary>
        /// Each read builds a new Command that runs ListLoadMore, so loads from the view pass
        /// through the same busy check.
        /// </summary>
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
