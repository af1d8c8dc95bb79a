/*
 * Shows one payment order and lets the user pay it, cancel, delete or rebuy it, ask for a refund,
 * or contact the seller. The constructor wraps the order in an OrderDetailViewModel and sets which
 * controls are visible from its pay status. OnAppearing loads the seller for the chat and call
 * handlers and, for an unpaid order, starts a one-second countdown. The onruning flag is set in
 * the constructor and on appearing and cleared on disappearing, so the countdown can stop once the
 * page is gone. Cancel, delete and rebuy all go through HandleOrder, which confirms, calls the
 * server and then navigates.
 */
using System;
using System.Collections.Generic;
using LanviVio.ViewModels;
using MyModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;

namespace LanviVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderDetail : ContentPage
    {
        public OrderDetailViewModel vm;
        /// <summary>
        /// Returned by the countdown callback while time remains, so the timer repeats only while
        /// this is true.
        /// </summary>
        bool onruning;
        public OrderDetail(PayOrder p)
        {
            onruning = true;
            InitializeComponent();
            BindingContext = vm = new OrderDetailViewModel(p);
            setLayOut();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            onruning = false;
            Code.COM.PopToRoot_OnDis();
        }
        /// <summary>
        /// Static, so it is shared by every instance of this page. It is only replaced when the
        /// order has a positive SellerId, and otherwise keeps the previous seller or the empty new
        /// Seller.
        /// </summary>
        public static Seller seller = new Seller();

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            var sellerid = vm.Order.SellerId;
            if (sellerid > 0)
            {
                // Awaited, so the visibility and countdown setup below run only after the seller
                // request finishes.
                seller = await new Code.HttpHelper().ItemsApi_GetSellerId(sellerid);
            }

            HasFreight.IsVisible = vm.Order.Freight > 0;
            if (vm.Order.PayStatus == (int)OrderStatus.待支付)
            {
                // Set again because OnDisappearing cleared it, so each time an unpaid order
                // reappears it gets a running countdown.
                onruning = true;
                StartTimeing()
                    ;
            }
            else
            {
                // Each status uses its own embedded image, for example status 2 loads
                // LanviVio.Images.order2.png.
                StatuImages.Source = ImageSource.FromResource("LanviVio.Images.order" + vm.Order.PayStatus + ".png");
                if (vm.Order.PayStatus == (int)OrderStatus.退款中)
                {
                    vm.RemainTime = ("需要卖家确认后才会退款到您帐户上！");
                    rTimeLabel.IsVisible = (true);
                }
            }
        }

        private async void ApplyReFund_Tapped(object sender, EventArgs e)
        {
            PayOrder o = (e as TappedEventArgs).Parameter as PayOrder;
            // TimeSpan.Days counts whole days only: an order 3 days and 23 hours old gives 3 and
            // still passes, while one 4 days old is refused.
            if ((DateTime.Now - o.CreateTime).Days > 3)
            {
                Code.COM.HUD.ShowTips("超过3天的订单不支持退款!");
                return;
            }
            await Navigation.PushAsync(new ApplyReFund(o));
        }
        private async void ChatQQ_Tapped(object sender, EventArgs e)
        {
            // Uses the static seller that OnAppearing loaded, not a fresh lookup.
            await LanviVio.Code.COM.OpenQQByNumber(seller.QQ.ToString());
        }
        private void Call_Tapped(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(seller.Phone))
                LanviVio.Code.COM.CallANumber(seller.Phone);
        }
        /// <summary>
        /// An unpaid order shows the pay panel and countdown label. Every other status shows rebuy,
        /// and 待发货 also shows delete. Controls are only switched on here, never off.
        /// </summary>
        public void setLayOut()
        {
            if (vm.Order.PayStatus == (int)OrderStatus.待支付)
            {
                stacklayout0.IsVisible = (true);
                rTimeLabel.IsVisible = (true);
            }
            else
            {
                rebuyBtn.IsVisible = (true);
                if (vm.Order.PayStatus == (int)OrderStatus.待发货)
                {
                    deleteBtn.IsVisible = (true);
                }
            }
        }

        private async void ToToItemDetail_Tapped(object sender, System.EventArgs e)
        {
            // The parameter's string form is parsed as an int, so a non-numeric parameter throws a
            // FormatException.
            var itemid = int.Parse((e as TappedEventArgs).Parameter.ToString());
            await Navigation.PushAsync(new ItemDetail(itemid));
        }

        public void StartTimeing(int seconds = 1)
        {
            Device.StartTimer(TimeSpan.FromSeconds(1/*单位为秒*/ ), () =>
            {
                // Counts down to vm.CreateTime. For example, a target 1h 2m 5s ahead shows
                // "1小时2分5秒…". Hours is only the hours component, so a span longer than a day drops
                // its days.
                TimeSpan RTime = (vm.CreateTime - DateTime.Now);
                Device.BeginInvokeOnMainThread(() =>
                 {
                     if (RTime.TotalSeconds > 0)
                     {
                         vm.RemainTime = (string.Format("{0}小时{1}分{2}秒后订单将自动关闭!", RTime.Hours, RTime.Minutes, RTime.Seconds));
                     }
                 });
                // While time remains the timer keeps ticking as long as the page is shown, and
                // stops quietly once it has left (OnAppearing starts it again). When time is up,
                // the code below runs once and the timer stops by returning false.
                if (RTime.TotalSeconds > 0)
                    return onruning;
                // Reached once, on the first tick after time runs out. It refreshes the order
                // through the view model, then switches the page to its closed state: it hides the
                // pay panel and shows rebuy and delete.
                vm.SetOrderProterty();
                vm.RemainTime = ("已超时或取消!");
                stacklayout0.IsVisible = (false);
                rebuyBtn.IsVisible = (true);
                deleteBtn.IsVisible = (true);
                return false;
            });
        }

        private async void GoToPayTapped(object sender, System.EventArgs e)
        {
            if (!Code.COM.IsConnectedNetWork)
            {
                Code.COM.ShowTipsNoNetWork();
                return;
            }
            List<PayOrder> orders = new List<PayOrder>() { vm.Order };
            // CurrentPage doubles as the MessagingCenter message name. The handler is subscribed
            // before the payment call so that the success message is caught.
            Code.MCHelper.CurrentPage = "OrderDetail";
            MessagingCenter.Subscribe<Code.MCHelper>(this, Code.MCHelper.CurrentPage, async (se) =>
            {
                // Unsubscribing first makes the handler run at most once per payment attempt.
                MessagingCenter.Unsubscribe<Code.MCHelper>(this, Code.MCHelper.CurrentPage);
                OrderPage.OrderStatuChanged = true;
                await DisplayAlert("", "支付成功", "OK");
                await Navigation.PopAsync();
            });
            // The payment result arrives later through the MessagingCenter handler above; this
            // awaited call only reports a request that failed.
            string status = await new Code.MCHelper().WeChatPayByList(orders);
            if (status != "success")
                await DisplayAlert("失败", "原因:" + status, "好的");
        }

        private async void ReBuy_Tapped(object sender, EventArgs e)
        {
            if (vm.Order.CartItemList.Count > 0)
            {
                await HandleOrder(HandleType.重购);
            }
        }

        private async void CancelOrder_Tapped(object sender, EventArgs e)
        {
            await HandleOrder(HandleType.取消);
        }

        private async void DeleteOrder_Tapped(object sender, EventArgs e)
        {
            await HandleOrder(HandleType.删除);
        }

        /// <summary>
        /// Rebuy skips the confirmation. Cancel and delete prompt using the enum name. The network
        /// check comes after the prompt, so an offline user is still asked first.
        /// </summary>
        public async Task HandleOrder(HandleType type)
        {
            // The enum member's name is the Chinese verb put into the prompt and the result
            // messages, for example "取消定单成功!".
            var HandleText = type.ToString();
            var OKToDelete = true;
            if (type != HandleType.重购)
                OKToDelete = await DisplayAlert("您确定要" + HandleText + "该订单?", "", "确定", "算了");
            if (!Code.COM.IsConnectedNetWork)
            {
                Code.COM.ShowTipsNoNetWork();
                return;
            }
            if (OKToDelete)
            {
                Boolean success = false;
                // Any exception from the request is swallowed and leaves success false, so the
                // user sees the failure message.
                try
                {
                    Code.COM.HUD.ShowStatusMessage("");
                    switch (type)
                    {
                        case HandleType.删除:
                            {
                                success = await new Code.HttpHelper().PayOrder_DeleteOrderById(vm.Order.ID);
                            }
                            break;
                        case HandleType.取消:
                            {
                                success = await new Code.HttpHelper().PayOrder_CancelOrderById(vm.Order.ID);
                            }
                            break;
                        case HandleType.重购:
                            {
                                success = await new Code.HttpHelper().Cart_AddToCartByList(vm.Order.CartItemList);
                            }
                            break;
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    // The finally block always dismisses the busy HUD, whether the request
                    // succeeded, failed or threw.
                    Code.COM.HUD.Dismiss();
                    if (success)
                    {
                        Code.COM.HUD.ShowSuccess(HandleText + "定单成功!");
                        if (success)
                        {
                            if (type == HandleType.重购)
                            {
                                // A successful rebuy opens the cart and leaves this page on the
                                // navigation stack.
                                await Navigation.PushAsync(new GroupedCart(false));
                            }
                            else
                            {
                                // After a cancel or delete, OrderPage.OrderStatuChanged is flagged
                                // and vm.Order is replaced with an empty PayOrder before the page
                                // pops.
                                OrderPage.OrderStatuChanged = true;
                                vm.Order = new PayOrder();
                                await Navigation.PopAsync();
                            }
                        }
                    }
                    else
                    {
                        Code.COM.HUD.ShowError(HandleText + "定单失败!");
                    }
                }
            }
        }

        private async void GoToShop_Tapped(object sender, System.EventArgs e)
        {
            // Fetches the seller afresh by the order's SellerId instead of using the static seller
            // field.
            var se = await new Code.HttpHelper().ItemsApi_GetSellerId(vm.Order.SellerId);
            await Navigation.PushAsync(new SellerPage(se));
        }

        private void CopyText_Tapped(object sender, System.EventArgs e)
        {
            // SetTextAsync is not awaited, so the "copied" tip shows right away.
            Xamarin.Essentials.Clipboard.SetTextAsync((e as TappedEventArgs).Parameter as string);
            Code.COM.HUD.ShowTips("复制成功!", 1);
        }

        /// <summary>
        /// The member names are shown to the user through ToString in HandleOrder, so renaming them
        /// changes the on-screen text.
        /// </summary>
        public enum HandleType
        {
            删除,
            取消,
            重购
        }
    }
}
