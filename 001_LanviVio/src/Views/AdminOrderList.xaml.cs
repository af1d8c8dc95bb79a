/*
 * Code-behind for an order list page used by a courier or a seller, bound to an
 * AdminOrderListViewModel that holds the orders and the search request. Tap handlers read the
 * order number or phone from the gesture's parameter, call HttpHelper for refund, start, cancel or
 * finish shipping, and then update the view model's list in place or reload it. Scanning a QR code
 * branches on its prefix: "OID=" finishes delivery, possibly after a confirmation round trip, and
 * "OTN=" takes the order. The date picker and day buttons set the search request's QueryParameter
 * to a number of days and call research.
 */
using LanviVio.ViewModels;
using LanviVio.Code;
using System;
using System.Collections.Generic;
using System.Linq;
using MyModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Text.RegularExpressions;
using Xamarin.Essentials;
using FFImageLoading.Transformations;
using Rg.Plugins.Popup.Extensions;
using LanviVio.Views.Layout;

namespace LanviVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminOrderList : ContentPage
    {
        /// <summary>
        /// The same instance is set as BindingContext, so changes the handlers make to OItems or
        /// searchReq show up in the bound list.
        /// </summary>
        AdminOrderListViewModel vm;

        public AdminOrderList()
        {
            InitializeComponent();
            BindingContext = vm=new AdminOrderListViewModel();
            // Blocking future dates keeps the day count computed in myDatePicker_DateSelected from
            // going negative.
            myDatePicker.MaximumDate = DateTime.Now;
        }

        private async void AllowRefund_Tapped(object sender, EventArgs e)
        {
            // The parameter is the order's trade number; ToString throws if the gesture carries no
            // parameter.
            string outTradeNo = ((TappedEventArgs)e).Parameter.ToString();
            var httpHandle = new HttpHelper();
            var errorMsg = await httpHandle.ApplyRefund_APP(outTradeNo);
            // Any reply containing "error" counts as a failure and is shown as is; any other text
            // is reported as a successful refund.
            if (errorMsg.Contains("error"))
            {
                await DisplayAlert("退款失败", errorMsg, "OK");
            }
            else
            {
                await DisplayAlert("退款成功", "退款成功,金额已原路实时退回买家帐号！", "OK");
            }
        }
        /// <summary>
        /// Sellers are stopped before the scanner opens; everyone else scans and the handler
        /// branches on the scanned text's prefix.
        /// </summary>
        private async void Scanner_Clicked(object sender, EventArgs e)
        {
            if(COM.CurrentUserRole==UserRoleType.Seller.ToString())
            {
                var info = "您当前绑定身份是卖家：" + COM.CurrentSellerInfo.SellerName + "！不能扫码配送";
                await DisplayAlert("提示", info, "OK");
                return;
            }

            // An empty result fails every prefix test and the final non-empty check, so a
            // cancelled scan shows nothing.
            var result = await DependencyService.Get<IScanner>().ScanAsync();
            if(result.StartsWith("OID="))
            {
                //表示订单确认扫码
                string outTradNo = result.Replace("OID=", "");
                var http = new HttpHelper();
                // The first call passes false. The reply is "SUCCESS", a "TIDS=" list of the
                // buyer's orders to confirm, an "ERROR=" message, or other text shown as is.
                var res = await http.Admin_EndShipping_ByScanner(outTradNo, false);
                if (res == "SUCCESS")
                {
                    await DisplayAlert("", "订单已成功配送！", "OK");

                }
                else if(res.Contains("TIDS="))
                {                    
                    // For example "TIDS=A1,B2" splits to ["A1","B2"] and builds the message
                    // "\n1.A1\n2.B2\n".
                    var outTradNoList = res.Replace("TIDS=", "").Split(',');
                    string msg = string.Empty;
                    for(int i=0;i<outTradNoList.Length;i++)
                    {
                        msg += "\n"+(i+1)+"."+ outTradNoList[i];
                    }
                    msg += "\n";
                    var isSubmit= await DisplayAlert("订单确认", "此用户的" + outTradNoList.Length+ "个订单正在由您进行配送，请确认以下单号"+msg+"无误，确定将正式提交", "确认", "取消");
                    if(isSubmit)
                    {
                        // Only after the user confirms is the same order number sent again with
                        // true; choosing cancel sends nothing more.
                        res = await http.Admin_EndShipping_ByScanner(outTradNo,true);
                        if (res == "SUCCESS")
                        {
                            COM.HUD.ShowTips( "订单已成功配送");
                        }
                        else
                        {
                            await DisplayAlert("失败", res, "OK");
                        }
                    }
                }
                else if(res.Contains("ERROR="))
                {
                    await DisplayAlert("失败", res.Replace("ERROR=",""), "OK");
                }
                else
                {
                    await DisplayAlert("", res, "OK");
                }
            }else if(result.StartsWith("OTN="))
            {
                //表示配送员确认
                string outTradNo = result.Replace("OTN=", "");
                var http = new HttpHelper();
                // Only the exact reply "true" counts as success; any other text is shown as the
                // reason.
                var res = await http.Admin_StartShipping(outTradNo);
                if (res=="true")
                {
                    // Reloads the list so the newly taken order appears.
                    vm.PullDownLoadMore();
                    COM.HUD.ShowTips("接单成功，开始配送!");
                }
                else
                {
                    await DisplayAlert("失败", "接单失败，原因：" + res, "知道了");
                }
            } else if(!string.IsNullOrEmpty(result))
            {
                //无效二维码
                await DisplayAlert("扫码失败", "不是有效的用户收货二维码："+result, "OK");
            }
        }

        /// <summary>
        /// Role and seller info are cleared before popping, so the page left behind sees no bound
        /// identity.
        /// </summary>
        private async void LogOut_Clicked(object sender, EventArgs e)
        {
            String info = "您当前绑定身份是配送员！";
            if(COM.CurrentUserRole== UserRoleType.Seller.ToString())
            {
                info = "您当前绑定身份是卖家，帐号为：" + COM.CurrentSellerInfo.SellerName + "！是否退出?";
            }
            bool isBack = await DisplayAlert("退出绑定", info, "退出", "算了");
            if (isBack)
            {
                COM.CurrentUserRole = string.Empty;
                COM.CurrentSellerInfo = null;
                await Navigation.PopAsync();
            }
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Loads only when the list is empty, so coming back to the page keeps the orders
            // already loaded.
            if(vm.OItems.Count==0)
            {
                await vm.ListLoadMore();
            }
        }

        private void Call_Tapped(object sender, EventArgs e)
        {
            // Using "as" turns a non-string parameter into null, which is then ignored.
            string phone = ((TappedEventArgs)e).Parameter as string;
            if(!string.IsNullOrEmpty(phone))
            {
                COM.CallANumber(phone);
            }
        }

        private void CopyText_Tapped(object sender, EventArgs e)
        {
            string o= ((TappedEventArgs)e).Parameter as string;
             Clipboard.SetTextAsync(o);
            COM.HUD.ShowTips("订单号复制成功!",1);
        }

        private async void Cancel_Tapped(object sender, EventArgs e)
        {
            string OutTradeNo = ((TappedEventArgs)e).Parameter.ToString();

            bool IsConfirm= await DisplayAlert("确认", "确定要取消配送该订单，取消将会移除此订单，需要重新扫码接单！", "确认", "算了");
            if(IsConfirm)
            {
                // On success the order is removed from the local list instead of reloading it; an
                // order not found locally is skipped.
                var ret = await new HttpHelper().Admin_CancelShipping_ByButton(OutTradeNo);
                if (ret)
                {
                    var o = vm.OItems.FirstOrDefault(x => x.OutTradeNo == OutTradeNo);
                    if (o != null)
                    {
                        vm.OItems.Remove(o);
                        vm.OnsearchReqChange(false);
                    }

                    COM.HUD.ShowTips("成功取消配送！");
                }
                else
                {
                    await DisplayAlert("操作失败", "请联系管理员，手机13900000000", "确认", "取消");
                }
            }

            
        }

      

        private async void ShowQRcode_Tapped(object sender, EventArgs e)
        {
            string OutTradeNo = ((TappedEventArgs)e).Parameter.ToString();
            // Builds a 200-wide QR image for the order number and shows it in a popup for the
            // courier to scan.
            string BarCode = GlobalClass.GetQrcode(GlobalClass.Type.OrderTradeNo, OutTradeNo, GlobalClass.Size.Width200);
            await Navigation.PushPopupAsync(new LanviVio.Views.Layout.PopUp_QR(BarCode, "请配送员扫码开始配送"));
        }

        private async void Finished_Tapped(object sender, EventArgs e)
        {
            string OutTradeNo = ((TappedEventArgs)e).Parameter.ToString();
            //判断是否要发消息通知用户
            string action = await DisplayActionSheet("确认完成配送！", "取消", null,
                   "确认完成,确认并发信息通知买家".Split(','));

            // Both real choices contain "确认", and "取消" or a dismissed sheet (null) does not.
            // Only the second choice contains "发信息", which asks the server to notify the buyer.
            if (action != null && action.Contains("确认"))
            {
                // Only the "notify buyer" choice contains "发信息", so only it asks the server to
                // message the buyer.
                var isPushBuyer = action.Contains("发信息") ? true : false;
                var ret = await new HttpHelper().Admin_EndShipping_ByButton(OutTradeNo, isPushBuyer);
                if (ret)
                {
                    var o = vm.OItems.FirstOrDefault(x => x.OutTradeNo == OutTradeNo);
                    // Mirrors the finished state locally with the device clock and the integer
                    // value of OrderStatus.Completed, so no reload is needed.
                    o.EndPXTime = DateTime.Now;
                    o.PayStatus = OrderStatus.Completed.GetHashCode();
                    vm.OnsearchReqChange(true);
                    COM.HUD.ShowTips("配送完成！");
                }
                else
                {
                    await DisplayAlert("操作失败", "请联系管理员，手机13900000000", "确认", "取消");
                }
            }

          
        }


        private void myDatePicker_DateSelected(object sender, DateChangedEventArgs e)//自定义时间选择
        {
            // QueryParameter becomes whole days from now back to the picked date. Picking today
            // gives 0; picking three days ago at any hour today gives 3, because Date is midnight
            // and Days truncates.
            this.Title = string.Format("订单({0}至今)", myDatePicker.Date.ToString("MM月dd日"));
            (vm.searchReq).QueryParameter = (DateTime.Now - myDatePicker.Date).Days.ToString();
            searchbar.IsVisible = false;
            vm.research();
        }


        private void ToolbarItem_Clicked(object sender, EventArgs e)
        {

            searchbar.IsVisible = true;
        }

        private void SelectDay_Clicked(object sender, EventArgs e)  //今天 昨天
        {

            // The parameter is used directly as the day count. "0" titles the page as today and
            // any other value as yesterday.
            var day = ((TappedEventArgs)e).Parameter.ToString();

            (vm.searchReq).QueryParameter = day;

            if (day == "0")
            {
                this.Title = string.Format("我的订单(今天)");
            }
            else
            {
                this.Title = string.Format("我的订单(昨天)");

            }

            searchbar.IsVisible = false;
            vm.research();
        }
        private void showDatepick_Clicked(object sender, EventArgs e)  //自定义
        {

            // Focusing opens the picker; picking a date then raises DateSelected, which runs the
            // search.
            myDatePicker.Focus();//会打开日期选择器
        }

        private async void ReTry_Clicked(object sender, EventArgs e)
        {
            // Retries only when connected; otherwise the retry footer stays and a no-network tip
            // is shown.
            if (COM.IsConnectedNetWork)
            {
                vm.ShowBottomReTryNetWork = false;
                // RemainingItems is reset to 3 and the footer hidden before the next page is
                // requested again.
                vm.RemainingItems = 3;
                await vm.ListLoadMore();
            }
            else
            {
                LanviVio.Code.COM.ShowTipsNoNetWork();
            }
        }

        public static string DeUnicode(string str)
        {
            // Case-insensitive, it matches a backslash, u or U, and exactly four hex digits
            // captured as group 1.
            Regex reg = new Regex(@"(?i)\\[uU]([0-9a-f]{4})");
            return reg.Replace(str, delegate (Match m) { return ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString(); });
        }
    }

}
