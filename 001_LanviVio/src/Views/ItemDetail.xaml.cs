/*
 * Shows one product's detail page, built from a view model created with the product id. On first
 * appearance the detail is fetched, and each detail image becomes a cached, tappable image in the
 * DetailImgs layout. Tapping a carousel or detail image opens a full-screen photo browser. Other
 * handlers share the item by WeChat, open the add-to-cart box in cart or buy-now mode, and push
 * the cart, search, seller, related-item or home pages.
 */
using Stormlion.PhotoBrowser;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LanviVio.Code;
using MyModels;
using LanviVio.ViewModels;
using FFImageLoading.Forms;

namespace LanviVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemDetail : ContentPage
    {
        /// <summary>
        /// Set once in the constructor and also used as the binding context, so every handler reads
        /// the same loaded item through it.
        /// </summary>
        public ItemDetailViewModel vm;
        public ItemDetail(int id)
        {
            InitializeComponent();
            // Related items are laid out three per row on iPad, and otherwise at the span set in
            // XAML.
            if (COM.IsiPAD)
            {
                GridItemsLayoutSpan.Span = 3;
            }
            BindingContext = this.vm = new ItemDetailViewModel(id);
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            COM.PopToRoot_OnDis();
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Because this is async void, errors that escape onAppearing are not seen by the
            // caller; most are caught inside it.
            await onAppearing();
        }

        async Task onAppearing()
        {
            try
            {
                // OnAppearing fires again when returning from a pushed page; an item without an
                // ID is the sign the detail has not been loaded yet, so images and related items
                // are not fetched or added twice, even for an item without images.
                if (vm.ItemDetail.ID == 0)
                {
                    // The status HUD is dismissed in the finally block, so it goes away even when
                    // loading fails.
                    COM.HUD.ShowStatusMessage("");
                    await vm.GetItemDetail();
                    foreach (var m in vm.IMGS)
                    {
                        // For example "a_x.jpg" becomes "a.jpg_400w.jpg", and a URL without
                        // "_x.jpg" just gets "_400w.jpg" appended.
                        string ImgUrl = $"{m.ImgUrl.Replace("_x.jpg", ".jpg") + "_400w.jpg"}";
                        var img = new CachedImage { Source = ImgUrl };
                        img.Success += CachedImage_Success;
                        var tgr = new TapGestureRecognizer();
                        // The image's Index is stored on its tap, and DetailImgTap_Clicked passes
                        // it to the photo browser as the start position in IMGS.
                        tgr.CommandParameter = m.Index;
                        tgr.Tapped += DetailImgTap_Clicked;
                        img.GestureRecognizers.Add(tgr);
                        DetailImgs.Children.Add(img);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception text and this page's type name are mailed instead of being
                // rethrown, so the page stays open partly filled.
                GlobalClass.SendMail(GetType().FullName, ex.ToString());
            }
            finally
            {
                COM.HUD.Dismiss();
            }
            // Runs after the try block, even on failure, and makes the carousel square: its height
            // equals the screen width.
            carouselView.HeightRequest = COM.ScreenWidth;
        }
        private void GoHome(object sender, EventArgs e)
        {
            Navigation.PopToRootAsync();
        }
        private async void GoToShare_Tapped(object sender, EventArgs e)
        {
            string ss = "发送给朋友,分享到朋友圈,收藏";

            string[] aa = ss.Split(',');
            string result = await DisplayActionSheet("分享到...", "取消", null, aa);
            if (await COM.IsInstalledWX())
            {
                // Cancel or tapping outside returns something not in the list, or null, so
                // nothing is shared.
                if (result != null && ss.IndexOf(result) != -1)
                {
                    // The first option maps to "Chat", the second to "Friends", and any other
                    // listed option to "Favorite".
                    var wxScene = result == "发送给朋友" ? "Chat" : result == "分享到朋友圈" ? "Friends" : "Favorite";
                    IWeChat iwc = DependencyService.Get<IWeChat>();
                    string url = string.Format(COM.ShareUrl_item, vm.ItemDetail.ID);
                    string title = vm.ItemDetail.Title;
                    string desc = "果蔬|生鲜|百货半小时配送到家【优鲜购】";
                    // The share thumbnail asks for the "_200w" variant of the item's main image.
                    string imgUrl = vm.ItemDetail.Image + "_200w";
                    iwc.ShareWebPage(url, title, desc, wxScene, imgUrl);
                }
            }
            else
            {
                COM.HUD.ShowTips("本机没有安装微信");
            }
        }
        private void GoToTop_Clicked(object sender, EventArgs e)
        {
            myScrollView.ScrollToAsync(0, 0, true);
        }
        private void CachedImage_Success(object sender, FFImageLoading.Forms.CachedImageEvents.SuccessEventArgs e)
        {
            CachedImage img = sender as CachedImage;
            //获取加载图像的实际大小
            double imgWidthSource = e.ImageInformation.CurrentWidth;
            double imgHeightSource = e.ImageInformation.CurrentHeight;
            if (imgWidthSource > 0 && imgHeightSource > 0)
            {
                //调整图片的大小
                double imgHeight = Width / (imgWidthSource / imgHeightSource);
                img.HeightRequest = imgHeight;
            }
        }
        private async void GoToItemDetail_Tapped(object sender, EventArgs e)
        {
            // The tap parameter must be a numeric id; a non-numeric value makes int.Parse throw.
            int id = int.Parse(((TappedEventArgs)e).Parameter.ToString());
            await Navigation.PushAsync(new ItemDetail(id));
        }
        private void DetailImgTap_Clicked(object sender, EventArgs e)
        {
            int id = int.Parse((e as TappedEventArgs).Parameter.ToString());
            showImagesBrowser(vm.IMGS.ToList(), id);
        }
        private async void Search_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new Search(null));
        }
        private void CarouseImg_Tapped(object sender, EventArgs e)
        {
            // Opens at the carousel's current position within the item's DetailImages.
            showImagesBrowser(vm.ItemDetail.DetailImages, carouselView.Position);
        }
        public void showImagesBrowser(List<DetailImg> imgs, int currentPosition)
        {
            List<Photo> photos = new List<Photo>();

            for (int i = 0; i < imgs.Count; i++)
            {
                Photo p = new Photo();
                p.URL = imgs[i].ImgUrl;
                // Titles count from one, for example "1/3", "2/3", "3/3" for three images.
                p.Title = (i + 1).ToString() + "/" + imgs.Count.ToString();
                photos.Add(p);
            }

            var browser = new PhotoBrowser
            {
                Photos = photos,
                EnableGrid = true,
                StartIndex = currentPosition,
                BackgroundColor = Color.Black,
                iOS_ZoomPhotosToFill = false,
            };
            browser.Show();
        }
        private void GotoCart_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new GroupedCart(false));
        }
        private void Add_Tapped(object sender, EventArgs e)
        {
            // Only an explicit true blocks the add; any other value opens the box.
            if (vm.ItemDetail.SoldOut == true)
            {
                COM.HUD.ShowTips("当前商品已被抢光，暂无库存，请等待重新上架。");
                return;
            }
            ShowAddCartBox(false);
        }
        /// <summary>
        /// The mode flag and the item are set before the box is made visible, so it shows the right
        /// item and button.
        /// </summary>
        public void ShowAddCartBox(bool isBuyNow)
        {
            this.AddCartBox.isBuynowBtn = isBuyNow;
            this.AddCartBox.CurrentItem = vm.ItemDetail;
            this.AddCartBox.IsVisible = true;
        }
        /// <summary>
        /// Used for other items on the page: the tapped Item comes from the tap parameter and
        /// always opens in add-to-cart mode, with medium haptic feedback.
        /// </summary>
        private void OnAddCart(object sender, EventArgs e)
        {
            Item item = ((TappedEventArgs)e).Parameter as Item;
            this.AddCartBox.isBuynowBtn = false;
            this.AddCartBox.CurrentItem = item;
            this.AddCartBox.IsVisible = true;
            COM.FB.FeedbackMedium();
        }
        private void GoToPay_Tapped(object sender, EventArgs e)
        {
            if (vm.ItemDetail.SoldOut == true)
            {
                // Same check as Add_Tapped, but the tip uses an extra argument of 3, and a buy-now
                // box opens when the item is available.
                COM.HUD.ShowTips("当前商品已被抢光，暂无库存，请等待重新上架。", 3);
                return;
            }
            ShowAddCartBox(true);
        }
        private async void GoToShop_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new SellerPage(vm.ItemDetail.Seller));
        }
        private async void GoToKF_Tapped(object sender, EventArgs e)
        {
            // The tap parameter's text is passed as the number to open.
            await COM.OpenQQByNumber(((TappedEventArgs)e).Parameter.ToString());
        }
    }
}
