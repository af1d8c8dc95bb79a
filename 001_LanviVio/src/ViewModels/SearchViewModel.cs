/*
 * Runs a paged item search for the inherited Items list, taking the query and paging state from
 * searchReq and appending each page the server returns. Like the other lists, it skips calls while
 * COM.IsBusy is set and shows a retry prompt when offline.
 */
using LanviVio.Code;
using MyModels;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace LanviVio.ViewModels
{
    public class SearchViewModel : BaseViewModel
    {
        string _EmptyView = "";

        public string EmptyView
        {

            get { return _EmptyView; }
            set { _EmptyView = value; OnPropertyChanged(nameof(EmptyView)); }
        }

        public SearchViewModel()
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
                else
                {
                    ShowBottomReTryNetWork = false;

                    // PageIndex 0 means nothing has been asked for yet, so the first page is
                    // fetched even though TotalAmount and Items.Count are both 0.
                    if (searchReq.PageIndex == 0 || searchReq.TotalAmount > Items.Count)
                    {
                        searchReq.PageIndex++;
                        SearchResp<Item> r = await new LanviVio.Code.HttpHelper().ItemsApi_Search(searchReq);
                        if (r.ItemList != null && r.ItemList.Count > 0)
                        {
                            this.Items.AddRange(r.ItemList);
                            searchReq.TotalAmount = r.TotalAmount;
                            PageCurrent = searchReq.PageIndex;
                            PageTotalAmount = r.TotalPage;
                        }

                        // An empty first page leaves TotalAmount at 0. That shows a no-match
                        // message built from the query and keeps NoMore false, so the message
                        // appears instead of an end marker. Once the count reaches a non-zero
                        // total, loading stops.
                        if (searchReq.TotalAmount == 0)
                        {
                            EmptyView = $"没有找到与 {searchReq.QueryParameter} 匹配的！";
                            NoMore = false;

                        }
                        else if (searchReq.TotalAmount == Items.Count) { SetNoMore(true); }
                    }
                    else { SetNoMore(true); }
                }
                Code.COM.IsBusy = false;
            }
        }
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

        public void ItemsPropertyChanged()
        {
            OnPropertyChanged("Items");
        }
    }
}
