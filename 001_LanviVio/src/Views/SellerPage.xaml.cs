/*
 * Shows one seller's shop page through a SellerViewModel, which both the bindings and the handlers
 * share. From it the user can share the shop to WeChat, open an add-to-cart box, open an item's
 * detail page, contact the seller by QQ, or scroll back to the top. When the page appears with no
 * items loaded, it fills the list. Leaving the page calls COM.PopToRoot_OnDis.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MyModels;
using Xamarin.Essentials;
using LanviVio.ViewModels;
using Rg.Plugins.Popup.Extensions;
using LanviVio.Code;
using System.Threading.Tasks;


namespace LanviVio.Views
{
   [XamlCompilation(XamlCompilationOptions.Compile)]
   public partial class SellerPage : ContentPage
   {

      SellerViewModel vm;
      public SellerPage(Seller seller)
      {

         InitializeComponent();
         // On iPad the item grid shows three columns.
         if (COM.IsiPAD)
            GridItemsLayoutSpan.Span = 3;

         BindingContext = vm = new SellerViewModel(seller);

      }

      async void share_Clicked(object sender, EventArgs e)
      {
          string s = "发送给朋友,分享到朋友圈,收藏";
          var subs = s.Split(',');

          var result = await DisplayActionSheet("分享到...", "取消", null, subs);

          if ( await Code.COM.IsInstalledWX() )
          {
             // A dismissed sheet returns null. The cancel label is not part of s, so IndexOf
             // returns -1 and nothing is shared.
             if (result != null && s.IndexOf(result) != -1)
             {
                 // The first label maps to Chat and the second to Friends. Any other option in s
                 // maps to Favorite.
                 string type = result == "发送给朋友" ? "Chat" :
                             result == "分享到朋友圈" ? "Friends" : "Favorite";

                 var wechat = DependencyService.Get<IWeChat>();
                 // ShareUrl_shop and ServiceUrl are format strings that take the seller ID and the
                 // logo.
                 var weburl = string.Format(COM.ShareUrl_shop, vm.seller.ID);
                 var sDesc = vm.seller.Description;
                 var title = "【" + vm.seller.SellerName + "】-发现好店";
                 var pic = string.Format(COM.ServiceUrl, vm.seller.Logo);

                 wechat.ShareWebPage(weburl, title, sDesc, type, pic);


             }
          }else
          {
             COM.HUD.ShowTips("本机没有安装微信");

          }




      }

      private void AddCartBox_OnCloseCartBox(object sender, EventArgs e)
      {
         GoToTop.IsVisible = true;
      }

      private void GoToTop_Clicked(object sender, EventArgs e)
      {
         MyCollect.ScrollTo(0);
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
            // The list loads only when it is empty, so returning to the page keeps the loaded
            // items.
            if (vm.Items.Count == 0)
            {
               // Only iOS awaits ListLoadMore here. Other platforms just raise
               // ItemsPropertyChanged.
               if (COM.IsiOS)
                  await vm.ListLoadMore();

               vm.ItemsPropertyChanged();

            }

         }
         catch (Exception ie)
         {
            // Errors are mailed with the page's type name instead of being rethrown.
            GlobalClass.SendMail(GetType().FullName, ie.ToString());

         }


      }

      protected override async void OnAppearing()
      {
         base.OnAppearing();
         await onAppearing();
      }

      async void ReTry_Clicked(object sender, EventArgs e)
      {
         await ReTry();
      }

      async Task ReTry()
      {
         if (COM.IsConnectedNetWork)
         {
            vm.ShowBottomReTryNetWork = false;
            vm.RemainingItems = 3;
            await vm.ListLoadMore();

         }
         else
         {
            COM.ShowTipsNoNetWork();
         }
      }

      void OnAddCart(object sender, EventArgs e)
      {
         var _item = (e as TappedEventArgs).Parameter as Item;
         AddCartBox.CurrentItem = _item;
         AddCartBox.IsVisible = true;
         COM.FB.FeedbackMedium();
         // The go-to-top button stays hidden while the cart box is open. AddCartBox_OnCloseCartBox
         // shows it again.
         GoToTop.IsVisible = false;
      }

      async void GoToItemDetail_Tapped(object sender, EventArgs e)
      {

         // A tap parameter whose text is not an integer makes int.Parse throw.
         var id = int.Parse((e as TappedEventArgs).Parameter.ToString());
         await Navigation.PushAsync(new ItemDetail(id)); ;

      }

      async void ToolbarItem_Clicked(object sender, EventArgs e)
      {
         await COM.OpenQQByNumber(vm.seller.QQ.ToString());
      }
   }
}
