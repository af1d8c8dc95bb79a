/*
 * A popup login page that offers WeChat and Apple sign-in, and both are blocked until the
 * agreement checkbox is ticked. WeChat login works through MessagingCenter: the tap subscribes to
 * success and error-or-cancel messages, then starts the native login through DependencyService.
 * The success handler turns the returned JSON into a user, stores it in Code.COM.User, runs
 * LoginBusiness and closes the popup. Apple login awaits the sign-in service directly and runs the
 * same LoginBusiness step. On iOS, after a successful login, a message named by CurrentLoginPage
 * is sent before the popup closes.
 */
using LanviVio.Views.Layout;
using MyModels;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanviVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginBox : Rg.Plugins.Popup.Pages.PopupPage
    {


        public LoginBox()
        {
            InitializeComponent();
            // The Apple button stays visible only when Code.COM.IsiOS is true.
            if (!Code.COM.IsiOS)
            {
                AppleBtn.IsVisible = false;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // A null User or an empty head image URL leaves the avatar image unchanged.
            if (!string.IsNullOrEmpty(Code.COM.User?.HeadImg))
            {
                BindHeadimg.Source = ImageSource.FromUri(new Uri(Code.COM.User.HeadImg));
            }

            // Shows the greeting text when there is no user or the user has no nickname.
            myNick.Text = Code.COM.User?.NickName != null ? Code.COM.User.NickName : "欢迎回来";
        }

        private async void WechatLogin_Tapped(object sender, EventArgs e)
        {
            if (!IAgree_cb.IsChecked)
            {
                await DisplayAlert("", "您必须同意用户协议才能使用本软件", "好的");
                return;
            }
            if (!await Code.COM.AllowLoginWeChat())
            {
                return;
            }
            try
            {
                // The button stays disabled until one of the two message handlers below enables it
                // again.
                weixinBtn.IsEnabled = false;
                // The handler unsubscribes itself first, so a later success message does not run
                // it again. The user is stored before LoginBusiness runs, so it stays set even if
                // that call returns false.
                MessagingCenter.Subscribe<Code.MCHelper, string>(this, Code.MCHelper.MCtype.OnLoginSuccess.ToString(), async (s, json) =>
                {
                    MessagingCenter.Unsubscribe<Code.MCHelper, string>(this, Code.MCHelper.MCtype.OnLoginSuccess.ToString());
                    UserInfo user = Code.COM.WxJsonToUser(json);
                    Code.COM.User = user;
                    bool isLoged = await new Code.MCHelper().LoginBusiness(user);
                    if (isLoged)
                    {
                        if (Code.COM.IsiOS && !string.IsNullOrEmpty(Code.COM.CurrentLoginPage))
                        {
                            //推送通知一定要在关闭弹窗之前
                            MessagingCenter.Send(this, Code.COM.CurrentLoginPage);
                        }
                        await Navigation.PopPopupAsync();
                    }
                    weixinBtn.IsEnabled = true;
                });

                // This handler only enables the button again and stays subscribed.
                MessagingCenter.Subscribe<Code.MCHelper>(this, Code.MCHelper.MCtype.OnLoginErrorOrCancel.ToString(), (s) =>
                {
                    weixinBtn.IsEnabled = true;
                });
                // Both subscriptions are registered before this call, so a message sent by the
                // native login cannot arrive before a handler exists.
                DependencyService.Get<Code.IWeChat>().WXLogin();
            }
            catch (Exception)
            {
            }
        }

        private async void LoginByApple_Tapped(object sender, EventArgs e)
        {
            await LoginByApple_Tapped();
        }
        async Task LoginByApple_Tapped()
        {
            if (!IAgree_cb.IsChecked)
            {
                await DisplayAlert("", "您必须同意用户协议才能使用本软件", "好的");
                return;
            }
            if (Code.COM.AllowLoginApple())
            {
                try
                {
                    AppleBtn.IsEnabled = false;
                    var account = await DependencyService.Get<Code.IAppleSignInService>().SignInAsync();
                    // A null account counts as a failed sign-in and shows a retry tip.
                    if (account != null)
                    {
                        bool isLoged = await new Code.MCHelper().LoginBusiness(Code.COM.AppleAccountToUserinfo(account));
                        if (isLoged)
                        {
                            if (Code.COM.IsiOS && !string.IsNullOrEmpty(Code.COM.CurrentLoginPage))
                            {
                                //推送通知一定要在关闭弹窗之前
                                MessagingCenter.Send(this, Code.COM.CurrentLoginPage);
                            }
                            // Unlike the WeChat path, which pops one popup, this closes every open
                            // popup.
                            await Navigation.PopAllPopupAsync();//关闭弹窗
                        }
                    }
                    else
                    {
                        Code.COM.HUD.ShowTips("登录失败,请重试!");
                    }
                }
                catch (Exception ex)
                {

                    // Exceptions are mailed with this page's type name, and the finally block
                    // enables the button again.
                    GlobalClass.SendMail(GetType().FullName, ex.ToString());
                }
                finally
                {
                    AppleBtn.IsEnabled = true;
                }
            }
        }

        private async void Browser_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new LanviVio.Views.Layout.privacy());
        }
    }

}
