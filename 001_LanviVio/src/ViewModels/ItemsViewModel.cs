/*
 * Pages the items of one category into the inherited Items collection. LoadMoreData is the guarded
 * entry point: it checks the app-wide COM.IsBusy flag and the network before calling ListLoadMore.
 * ListLoadMore fetches the next page with Category as the query parameter and stops paging through
 * SetNoMore.
 */
using MyModels;
using System;
using System.Collections.Generic;

namespace LanviVio.ViewModels
{
   public class ItemsViewModel:BaseViewModel
    {

       
        public ItemsViewModel()
        { }

        /// <summary>
        /// 个数发生变化
        /// </summary>
        public void ItemsPropertyChanged()
        {
            OnPropertyChanged("Items");
        }


        private string _Category;
        /// <summary>
        /// The setter raises no change notification; a new Category takes effect on the next page
        /// request.
        /// </summary>
        public string Category { get { return _Category; } set { _Category = value; } }


        public string CurrentCateroty { get; set; }

      

        public System.Windows.Input.ICommand loadMoreCommonds
        {
            get => new Xamarin.Forms.Command(async () => await LoadMoreData());
        }

        public async System.Threading.Tasks.Task LoadMoreData()
        {
            if (Code.COM.IsBusy)
                return;
            Code.COM.IsBusy = true;
            if (!Code.COM.IsConnectedNetWork)
            {
                SetNoMore(false);
                ShowBottomReTryNetWork = true;
            }
            else
            {
                // ListLoadMore itself checks neither IsBusy nor connectivity, so callers that skip
                // LoadMoreData bypass both guards.
                await  ListLoadMore();
            }
            Code.COM.IsBusy = false;

        }
        public async System.Threading.Tasks.Task ListLoadMore()
        {
           
                // Paging continues while PageIndex is 0 or fewer items are loaded than the
                // server's TotalAmount; an empty page or a full count ends it.
                if (searchReq.PageIndex == 0 || searchReq.TotalAmount > Items.Count)
                {
                  
                    searchReq.QueryParameter = Category;
                
                    searchReq.PageIndex += 1;
                    SearchResp<Item> resp = await new Code.HttpHelper().ItemsApi_LoadMore(searchReq, true);
                    if (resp.ItemList != null && resp.ItemList.Count > 0)
                    {

                        Items.AddRange(resp.ItemList);
                        searchReq.TotalAmount = resp.TotalAmount;
                        PageCurrent = searchReq.PageIndex;
                        PageTotalAmount = resp.TotalPage;

                    }
                    if (searchReq.TotalAmount == Items.Count||resp.ItemList==null||resp.ItemList.Count==0)
                        SetNoMore(true);
                }
                else
                {

                    SetNoMore(true);

                }
        }
    }
}
