/*
 * Shows a user's orders in a tab control and reloads the selected tab through the view model's
 * OnTabIndexChanged, both when the tab changes and when the page reappears. The chosen index is
 * kept on the view model so that reloads on appearance use the current tab. Tap handlers read an
 * order or an ID from the gesture parameter. They then open the detail, seller, cart or payment
 * flow, or delete the order on the server and remove it from PItems. A public static flag, cleared
 * here once it is used, asks for one reload on the next appearance.
 */
using LanviVio.Code;
using LanviVio.ViewModels;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MyModels;
using Xam.Plugin.TabView;

namespace LanviVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderPage : ContentPage
    {
       
        public OrderPage(int index = 0)
        {
            InitializeComponent();
            BindingContext = vm = new OrderPageViewModel();
            // The same index goes to both the control and the view model, so OrderPage(2) opens on
            // the third tab and later reloads also use tab 2.
            TabViewCtrl.SelectedTabIndex = vm.CurrentIndex = index;
        }
        public OrderPageViewModel vm;

        public static bool OrderStatuChanged { get; set; }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await onAppearing();
        }
        /// <summary>
        /// Reloads when the flag is set, or otherwise only on iOS with the first tab showing.
        /// Exceptions are mailed with the page's full type name and not rethrown, because
        /// OnAppearing is async void.
        /// </summary>
        async Task onAppearing()
        {
            try
            {
                if (OrderStatuChanged)
                {
                    // Reset before reloading so that one change triggers only one reload.
                    OrderStatuChanged = false;
                    await vm.OnTabIndexChanged(vm.CurrentIndex);
                }
                else if (vm.CurrentIndex == 0 && COM.IsiOS)
                {
                    await vm.OnTabIndexChanged(vm.CurrentIndex);
                }
            }
            catch (Exception ex)
            {
                GlobalClass.SendMail(GetType().FullName, ex.ToString());
            }
        }
        /// <summary>
        /// Reads the index from the control, not from the event args.
        /// </summary>
        private async void TabViewCtrl_PositionChanged(object sender, Xam.Plugin.TabView.PositionChangedEventArgs e)
        {
            await vm.OnTabIndexChanged(TabViewCtrl.SelectedTabIndex);
        }

        /// <summary>
        /// Users who are not logged in get a login popup instead of the order detail.
        /// </summary>
        private async void GoToOrderDetail_Tapped(object sender, EventArgs e)
        {
            if (!COM.IsLogined)
            {
                PopUp_Login lPopUp = new PopUp_Login ();
                await Navigation.PushPopupAsync(lPopUp);
            }
            else
            {
                PayOrder payOrder = (e as TappedEventArgs).Parameter as PayOrder;
                await Navigation.PushAsync(new OrderDetail(payOrder));
            }
        }
        private async void GoToShop_Tapped(object sender, EventArgs e)
        {
            // The parameter is parsed from its string form, so a non-numeric value throws
            // FormatException.
            int sellerId = int.Parse((e as TappedEventArgs).Parameter.ToString());
            Seller seller = await new LanviVio.Code.HttpHelper().ItemsApi_GetSellerId(sellerId);
            await Navigation.PushAsync(new SellerPage(seller));
        }
        private async void ReTry_Clicked(object sender, EventArgs e)
        {
            if (COM.IsConnectedNetWork)
            {
                // Hides the retry bar before asking the view model for the next batch.
                vm.ShowBottomReTryNetWork = false;
                vm.RemainingItems = 3;
                 await vm.ListLoadMore();
            }
            else
            {
                COM.ShowTipsNoNetWork();
            }
        }
        private async void Delete_Tapped(object sender, EventArgs e)
        {
            if (!COM.IsConnectedNetWork)
            {
                COM.ShowTipsNoNetWork();
                return;
            }
            int ID = int.Parse((e as TappedEventArgs).Parameter.ToString());
            // The result is true only when the first button is chosen.
            var result = await this.DisplayAlert("您确定要删除该订单?", ""
                , "我确定",
                "算了");
            if (result)
            {
                var TF = await new LanviVio.Code.HttpHelper().PayOrder_DeleteOrderById(ID);
                if (TF)
                {
                    // The order is removed locally only after the server reports success.
                    var removeO = vm.PItems.FirstOrDefault(x => x.ID == ID);
                    vm.PItems.Remove(removeO);
                    COM.HUD.ShowSuccess("删除成功");
                }
                else
                {
                    COM.HUD.ShowTips("删除失败");
                }
            }
        }
        private async void ReBuy_Tapped(object sender, EventArgs e)
        {
            if (!COM.IsConnectedNetWork)
            {
                COM.ShowTipsNoNetWork();
                return;
            }
            int ID = int.Parse((e as TappedEventArgs).Parameter.ToString());
            var res = vm.PItems.FirstOrDefault(x => x.ID == ID);
            // An order that is missing or has an empty cart list is ignored without any message.
            if (res != null && res.CartItemList.Count > 0)
            {
                var TF = await new LanviVio.Code.HttpHelper().Cart_AddToCartByList(res.CartItemList);
                if (TF)
                {
                    COM.NeedRefurbishCart =true;
                    await Navigation.PushAsync(new GroupedCart(false));
                }
                else
                {
                    COM.HUD.ShowTips("重新加购失败!");
                }
            }
        }
        private async void GoToPay_Tapped(object sender, EventArgs e)
        {
            if (!COM.IsConnectedNetWork)
            {
                COM.ShowTipsNoNetWork();
                return;
            }
            PayOrder payOrder = (e as TappedEventArgs).Parameter as PayOrder;
            if (payOrder != null)
            {
                MCHelper.CurrentPage = "OrderPage";
                // The subscription is made before payment starts, using "OrderPage" as its key.
                // The handler unsubscribes first so it runs once, then shows an alert and pops
                // this page.
                MessagingCenter.Subscribe<MCHelper>(this, MCHelper.CurrentPage, async (se) => {
                    MessagingCenter.Unsubscribe<MCHelper>(this, MCHelper.CurrentPage);
                    await DisplayAlert("", "支付成功", "OK");
                    await Navigation.PopAsync();
                });
                List<PayOrder> payOrderList = new List<PayOrder>() { payOrder };
                string status = await new MCHelper().WeChatPayByList(payOrderList);
                // Any status other than the literal "success" is shown as the failure reason.
                if (status != "success")
                    await DisplayAlert("失败", "原因:" + status, "好的");
            }
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Runs on every disappearance, including when a detail or cart page is pushed.
            COM.PopToRoot_OnDis();
        }
    }
}
