/*
 * This is the code-behind for a profile page. It binds a new MEViewModel, fills its list when the
 * page first appears, and shows user details that depend on login. Each tap handler checks
 * COM.IsLogined first: when logged out it opens the PopUp_Login popup, and otherwise it pushes the
 * target page. On iOS, ShowLoginBox subscribes to a MessagingCenter key equal to this page's type
 * name, so a PopUp_Login message on that key refreshes the details through SetLoginMessage.
 * OnAppearing runs the loading and refresh steps, and any exception there is mailed through
 * GlobalClass.SendMail rather than thrown.
 */
using System;
using System.Threading.Tasks;
using LanviVio.Code;
using LanviVio.Models;
using LanviVio.Views.Layout;
using MyModels;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanviVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ME : ContentPage
    {
        public ViewModels.MEViewModel vm;

        public ME()
        {
            InitializeComponent();
            this.BindingContext = vm = new ViewModels.MEViewModel();
            if (COM.IsiOS)
            {
                // On iOS, CVmargin gets a bottom margin of 85 when COM.IsiOSXOrLaster is true and
                // 50 otherwise; other platforms keep the margin set in XAML.
                CVmargin.Margin = new Thickness(0, 0, 0, COM.IsiOSXOrLaster ? 85 : 50);
            }
        }
        /// <summary>
        /// Runs on every appearance. The list loads only while vm.Items is empty, so coming back to
        /// the page keeps its items, while the login details are refreshed each time.
        /// </summary>
        private async Task onAppearing()
        {
            try
            {
                // When COM.PopToRoot_iOSNav is set, the navigation stack returns to its root
                // before anything else runs.
                if (COM.PopToRoot_iOSNav)
                {
                    await this.Navigation.PopToRootAsync();
                }
                if (vm.Items.Count == 0)
                {
                    await vm.ListLoadMore();
                    vm.ItemsPropertyChanged();
                }
                SetLoginMessage();
            }
            catch (Exception Err)
            {
                MyModels.GlobalClass.SendMail(this.GetType().FullName, Err.ToString());
            }
        }
        #region//-------------------登陆先关------------------------
        public void SetLoginMessage()
        {
            // Reads the login state once and applies it to every field; when logged out, the
            // nickname and phone are cleared and BindShowLogin is switched on.
            var Logined = COM.IsLogined;
            BindShowLogin.IsToggled = !Logined;
            BindNickname.Text = Logined ? COM.User.NickName : string.Empty;
            BindPhone.Text = Logined ? COM.HidePhoneNumber() : string.Empty;
            // The head image comes from the user's HeadImg URL only when logged in and HeadImg is
            // non-empty; otherwise it uses the embedded Icon180 resource. A malformed HeadImg
            // makes new Uri throw.
            BindHeadimg.Source = Logined && !string.IsNullOrEmpty(COM.User.HeadImg) ? Xamarin.Forms.ImageSource.FromUri(new Uri(COM.User.HeadImg)) : Xamarin.Forms.ImageSource.FromResource("LanviVio.Images.Icon180.png");
        }
        /// <summary>
        /// This method is async void, so callers cannot await it and the tap handler returns
        /// without waiting for the popup.
        /// </summary>
        protected async void ShowLoginBox()
        {
            if (COM.IsiOS)
            {
                // The stored type name serves as the message key. The handler unsubscribes and
                // clears COM.CurrentLoginPage before refreshing, so one subscription handles at
                // most one message.
                COM.CurrentLoginPage = this.GetType().ToString();
                //ios注意，ios处于内存紧张模式会退回到后台，popUp会走OnDisappear-下一句。
                MessagingCenter.Subscribe<PopUp_Login>(this, COM.CurrentLoginPage, (s) =>
                {
                    MessagingCenter.Unsubscribe<PopUp_Login>(this, COM.CurrentLoginPage);
                    COM.CurrentLoginPage = string.Empty;
                    SetLoginMessage();
                });
            };
            await Navigation.PushPopupAsync(new PopUp_Login());
        }
        #endregion
        async void UserTap_Tapped(System.Object sender, System.EventArgs e)
        {
            if (!COM.IsLogined)
            {
                ShowLoginBox();
            }
            else
            {
                await Navigation.PushAsync(new MESetup());
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await onAppearing();
        }
        async void ReTry_Clicked(System.Object sender, System.EventArgs e)
        {
            if (COM.IsConnectedNetWork)
            {
                vm.ShowBottomReTryNetWork = false;
                // PageIndex resets to 0 when nothing has loaded or TotalAmount is zero, so the
                // retry starts from index 0; otherwise the current PageIndex is kept.
                if (vm.searchReq.TotalAmount == 0 || vm.Items.Count == 0)
                {
                    vm.searchReq.PageIndex = 0;
                }
                //保证加载该列表
                vm.RemainingItems = 3;
                //加载更多列表
                await vm.ListLoadMore();
            }
            else
            {
                COM.ShowTipsNoNetWork();
            }
        }
        async void OrderSearch_Tapped(System.Object sender, System.EventArgs e)
        {
            if (!COM.IsLogined)
            {
                ShowLoginBox();
            }
            else
            {
                // The tap gesture's parameter is parsed as the int order state for OrderPage; a
                // null or non-numeric parameter throws here.
                var state = int.Parse(((TappedEventArgs)e).Parameter.ToString());
                await Navigation.PushAsync(new OrderPage(state));
            }
        }
        /// <summary>
        /// 加入我们
        /// </summary>
        async void JoinUs_Tapped(System.Object sender, System.EventArgs e)
        {
            if (!COM.IsLogined)
            {
                ShowLoginBox();
            }
            else
            {
                // The tap parameter is passed as text to Join_us unchanged.
                var type = ((TappedEventArgs)e).Parameter.ToString();
                await Navigation.PushAsync(new Join_us(type));
            }
        }
        async void ShowQrcode_Tapped(System.Object sender, System.EventArgs e)
        {
            if (!COM.IsLogined)
            {
                ShowLoginBox();
                return;
            }
            //自己的包括收货二维码,openid,type=1
            string qrstr = GlobalClass.GetQrcode(GlobalClass.Type.User, COM.User.OpenId, GlobalClass.Size.seize_6);
            // The QR string is built from the user's OpenId at size seize_6 and shown with a
            // prompt asking the delivery person to scan it to finish delivery.
            await Navigation.PushPopupAsync(new PopUp_QR(qrstr, "请配送员扫码完成配送"));
        }
        /// <summary>
        /// Unlike the other handlers, this one opens SetupUnlogin when logged out instead of the
        /// login popup.
        /// </summary>
        async void SetupUnlogin_Clicked(System.Object sender, System.EventArgs e)
        {
            if (!COM.IsLogined)
            {
                //登陆设置显示关于我们
                await Navigation.PushAsync(new SetupUnlogin());
            }
            else
            {
                await Navigation.PushAsync(new MESetup());
            }
        }
    }
}
