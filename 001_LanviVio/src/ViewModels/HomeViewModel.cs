/*
 * Pages the home item list into the inherited Items collection. It also exposes banner images and
 * heights that are static, so every HomeViewModel instance shares them. ListLoadMore follows the
 * same offline, fetch and end-of-list steps as the other BaseViewModel subclasses, guarded by the
 * app-wide COM.IsBusy flag.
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
    public class HomeViewModel : BaseViewModel
    {
        private static List<ImageSource> bannerImg;
        public ICommand loadMoreCommonds
        {
            get { return new Command(async () => await ListLoadMore());}
        }
     
        public HomeViewModel()
        {
            // The HotHeight == 100 check means the iPad enlargement happens once per process. The
            // first instance takes HotHeight from 100 to 200 and BannerHeight from 150 to 250;
            // later instances see 200 and skip it.
            if (COM.IsiPAD&&HotHeight == 100)
            {
                HotHeight += 100;
                BannerHeight += 100;
            }
        }

        public static List<ImageSource> BannerImg
        {
            get
            {
                // The list is built lazily on first read from four embedded resources and then
                // reused. Assigning through the setter replaces the shared list, and assigning
                // null makes the next read rebuild it.
                if (bannerImg == null)
                {
                    bannerImg = new List<ImageSource>();
                   
                    bannerImg.Add(ImageSource.FromResource("LanviVio.Images.home.banner1.jpg"));
                    bannerImg.Add(ImageSource.FromResource("LanviVio.Images.home.banner2.jpg"));
                    bannerImg.Add(ImageSource.FromResource("LanviVio.Images.home.banner3.jpg"));
                    bannerImg.Add(ImageSource.FromResource("LanviVio.Images.home.banner4.jpg"));

                    
                }
                return bannerImg;
            }
            set { bannerImg = value; }
        }

        public static int BannerHeight { get; set; }=150;

        public static int HotHeight { get; set; }=100;

        public async Task ListLoadMore()
        {

            if (COM.IsBusy)
                return;
            COM.IsBusy = true;

           
            if (!COM.IsConnectedNetWork)
            {
                SetNoMore( false);
                ShowBottomReTryNetWork = true;
            }
            else if (searchReq.PageIndex == 0 || searchReq.TotalAmount > Items.Count)
            {
                searchReq.PageIndex += 1;
                // No QueryParameter is set here, so whatever searchReq already holds is sent with
                // each page.
                SearchResp<Item> resp = await new HttpHelper().ItemsApi_LoadMore(searchReq, true);

                if (resp.ItemList != null&& resp.ItemList.Count > 0)
                {
                    Items.AddRange(resp.ItemList);
                    searchReq.TotalAmount = resp.TotalAmount;
                    PageCurrent = searchReq.PageIndex;
                    PageTotalAmount = resp.TotalPage;
                }
                if (searchReq.TotalAmount == Items.Count||resp.ItemList==null||resp.ItemList.Count==0)
                    SetNoMore( true);

                
            }
            else
            {
                SetNoMore(true);

            }

            COM.IsBusy = false;
        }

        public void ItemsPropertyChanged()
        {
            OnPropertyChanged("Items");
        }
    }
}
