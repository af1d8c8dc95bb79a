/*
 * Confirms an order for grouped cart items and starts its WeChat payment. On appearing, the page
 * shows the newest saved address, or asks the user to add one and otherwise leaves. Confirming
 * checks that WeChat is installed and the network is up. It then builds one PayOrder per group and
 * sends the list to WeChatPayByList only when the summed fees equal the view model's total. The
 * payment result arrives later as a MessagingCenter message keyed by the page name or by the error
 * or cancel type, and every handler closes the page.
 */
using LanviVio.Code;
using LanviVio.ViewModels;
using MyModels;
using Plugin.XF.AppInstallHelper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace LanviVio.Views
{
    public partial class OrderConfirm : ContentPage
    {
        /// <summary>
        /// Serves as the binding context and supplies the GroupedItems and OrderTotalFree that
        /// ConfirmPay reads.
        /// </summary>
        public OrderConFirmViewModel vm;
        /// <summary>
        /// Filled by onAppearing; ConfirmPay copies its Phone into every order.
        /// </summary>
        public AddRess CurrentAddress;

        public OrderConfirm(List<CartItemGroup> selected)
        {
            InitializeComponent();
            BindingContext = vm = new OrderConFirmViewModel(selected);
        }

        async Task onAppearing()
        {
            try
            {
                // When nobody is logged in, the address line stays empty and no prompt is shown.
                if (COM.IsLogined)
                {
                    //获取默认地址
                    if (COM.User.AddressList != null && COM.User.AddressList.Count > 0)
                    {
                        // The address with the latest ModifyTime wins. When the list is null or
                        // empty, CurrentAddress keeps whatever value it held before.
                        CurrentAddress = COM.User.AddressList.OrderByDescending(x => x.ModifyTime).FirstOrDefault();
                    }
                    if (CurrentAddress != null)
                    {
                        // This joined text is later reused as the delivery note on every order.
                        NamePhone.Text = CurrentAddress.NickName + " " + CurrentAddress.Phone + " " + CurrentAddress.Village + " " + CurrentAddress.AddDetail;
                        myhead.Source = COM.User.HeadImg;
                    }
                    else
                    {
                        //跳到地址管理中心
                        var r = await DisplayAlert("没有地址", "请先添加收货地址", "好的", "暂不");
                        // r is true for the first button and false for the second.
                        if (r)
                        {
                            await Navigation.PushAsync(new AddressManager(new AddRess()));
                        }
                        else
                        {
                            // Declining to add an address leaves this page.
                            await Navigation.PopAsync();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are mailed and not rethrown, because the async void OnAppearing caller
                // has nowhere to pass them.
                GlobalClass.SendMail(this.GetType().FullName, ex.ToString());
            }

        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // This runs again when the user returns from AddressManager or AddRessList, so the
            // address is re-read after it was edited or picked.
            await onAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Runs each time the page disappears, including when another page is pushed over it.
            COM.PopToRoot_OnDis();
        }

        private void AddRessList_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new AddRessList(true));
        }

        async Task ConfirmPay()
        {
            // Running sum of each PayOrder's TotalFee, compared against vm.OrderTotalFree before
            // paying.
            decimal catutotalfree = 0;
            if (!await COM.IsInstalledWX())
            {
                COM.HUD.ShowError("请先安装微信！");
                return;
            }
            else
            {
                if (!COM.IsConnectedNetWork)
                {
                    COM.ShowTipsNoNetWork();
                    return;
                }
                // With no groups, the method returns silently and shows no status.
                if (vm.GroupedItems.Count > 0)
                {
                    try
                    {
                        COM.HUD.ShowStatusMessage("");

                        var note = NamePhone.Text ?? "";
                        // The note is capped at 300 characters, so a 350-character line keeps only
                        // its first 300.
                        note = note.Length > 300 ? note.Substring(0, 300) : note;
                        List<PayOrder> Orders = new List<PayOrder>();
                        foreach (var item in vm.GroupedItems)
                        {
                            PayOrder PayOrderInfo = COM.GetPayOrder(item);
                            catutotalfree += PayOrderInfo.TotalFee;
                            PayOrderInfo.AddRess = note;
                            PayOrderInfo.Phone = CurrentAddress.Phone;
                            Orders.Add(PayOrderInfo);
                        }
                        // The decimal comparison is exact. Groups of 10.50 and 5.00 must total
                        // exactly 15.50, or no payment request is sent.
                        if (catutotalfree == vm.OrderTotalFree)
                        {

                            // This is set before paying because the success subscription below
                            // uses the same value as its message name.
                            MCHelper.CurrentPage = "OrderConfirm";
                            string status = await new MCHelper().WeChatPayByList(Orders);
                            if (status == "success")
                            {
                                // Handlers are attached only after WeChatPayByList reports
                                // "success", so a failed request leaves no listeners behind; the
                                // first answer unsubscribes all three, so a later payment's message
                                // cannot fire them.
                                MessagingCenter.Subscribe<MCHelper>(this, MCHelper.CurrentPage, async (se) =>
                                {
                                    MessagingCenter.Unsubscribe<MCHelper>(this, MCHelper.CurrentPage);
                                    MessagingCenter.Unsubscribe<MCHelper>(this, MCHelper.MCtype.OnPayError.ToString());
                                    MessagingCenter.Unsubscribe<MCHelper>(this, MCHelper.MCtype.OnPayCancel.ToString());
                                    await DisplayAlert("", "支付成功", "OK");
                                    await Navigation.PopAsync();
                                });
                                MessagingCenter.Subscribe<MCHelper>(this, MCHelper.MCtype.OnPayError.ToString(), (se) =>
                                {
                                    MessagingCenter.Unsubscribe<MCHelper>(this, MCHelper.MCtype.OnPayError.ToString());
                                    MessagingCenter.Unsubscribe<MCHelper>(this, MCHelper.MCtype.OnPayCancel.ToString());
                                    MessagingCenter.Unsubscribe<MCHelper>(this, MCHelper.CurrentPage);
                                    COM.HUD.ShowTips("支付失败");
                                    Navigation.PopAsync();
                                });
                                MessagingCenter.Subscribe<MCHelper>(this, MCHelper.MCtype.OnPayCancel.ToString(), (se) =>
                                {
                                    MessagingCenter.Unsubscribe<MCHelper>(this, MCHelper.MCtype.OnPayCancel.ToString());
                                    MessagingCenter.Unsubscribe<MCHelper>(this, MCHelper.MCtype.OnPayError.ToString());
                                    MessagingCenter.Unsubscribe<MCHelper>(this, MCHelper.CurrentPage);
                                    COM.HUD.ShowTips("支付取消");
                                    Navigation.PopAsync();
                                });
                            }
                            else
                            {
                                // A status containing "已抢光" tells the user to remove that item and
                                // resubmit.
                                if (status.Contains("已抢光"))
                                {
                                    await DisplayAlert("失败", status + ",无法下单，请去掉此商品再提交！", "好的");
                                }
                                else
                                {
                                    await DisplayAlert("失败", "原因:" + status, "好的");
                                }

                            }
                        }
                        else
                        {
                            COM.HUD.ShowTips("核对金额不匹配");
                        }
                    }
                    catch (Exception ex)
                    {
                        GlobalClass.SendMail("支付确认失败", ex.ToString());
                        await DisplayAlert("失败", "原因:" + ex.Message, "好的");
                    }
                    finally
                    {
                        // The status display is dismissed on every exit from the try block. This
                        // includes the success path, where the result message arrives later.
                        COM.HUD.Dismiss();
                    }
                }

            }
        }

        private async void ConfirmPay(object sender, EventArgs e)
        {
            await ConfirmPay();
        }

        private async void GoToShop_Tapped(object sender, EventArgs e)
        {
            // The tap parameter must be an integer string; otherwise int.Parse throws inside this
            // async void handler.
            int sellerid = int.Parse(((TappedEventArgs)e).Parameter.ToString());
            var seller = await new HttpHelper().ItemsApi_GetSellerId(sellerid);
            await Navigation.PushAsync(new SellerPage(seller));
        }
    }
}
