/*
 * Shows a login popup that offers WeChat and Apple sign-in, and both require the agreement
 * checkbox to be ticked first. The WeChat path disables its button and subscribes to two MCHelper
 * messages, one for success and one for error or cancel. It then starts the native WeChat login,
 * and the result arrives later through those messages. The Apple path awaits a sign-in service
 * directly. After LoginBusiness succeeds, either path sends COM.CurrentLoginPage as a message name
 * on iOS and then closes the popup. COM.User is the shared state that OnAppearing reads for the
 * avatar and nickname.
 */
using LanviVio.Code;
using MyModels;
using Newtonsoft.Json;
using Plugin.XF.AppInstallHelper.Abstractions;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanviVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUp_Login : PopupPage
    {
		public PopUp_Login()
        {  
            InitializeComponent();
            // The Apple button is hidden on every platform except iOS.
            if (!COM.IsiOS) { AppleBtn.IsVisible = false; }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The avatar is loaded only when a non-empty URL exists, because building a Uri from
            // an empty string throws.
            if (!string.IsNullOrEmpty(COM.User?.HeadImg))
            {
                BindHeadimg.Source = ImageSource.FromUri(new Uri(COM.User.HeadImg));
            }
            // Falls back to the welcome text when there is no user or the nickname is null.
            myNick.Text = COM.User?.NickName ?? "欢迎回来";
        }

         
        async void WechatLogin_Tapped(object sender, EventArgs e)
        {
            if (!IAgree_cb.IsChecked){ await DisplayAlert("", "您必须同意用户协议才能使用本软件", "好的"); return; }
            
            if (await COM.AllowLoginWeChat()) 
            {
                try 
                {
                    // The button stays disabled until a message handler or the catch block
                    // re-enables it, so a second login cannot start while one is pending.
                    weixinBtn.IsEnabled = false;

                    // This subscription must be registered before WXLogin is called below, because
                    // the login result comes back only as this message.
                    MessagingCenter.Subscribe<MCHelper, string>(this, MCHelper.MCtype.OnLoginSuccess.ToString(), async (MCHelper s, string json) =>
                    {

                        MessagingCenter.Unsubscribe<MCHelper, string>(this, MCHelper.MCtype.OnLoginSuccess.ToString());

                        //把JSON先转为User
                        UserInfo loginUser = COM.WxJsonToUser(json);
                        // COM.User is assigned before LoginBusiness runs, so it holds the
                        // converted user even when that call returns false.
                        COM.User = loginUser;
                        //看是否登录成功 →保存到本地
                        if (await new MCHelper().LoginBusiness(loginUser))
                        {
                            if (COM.IsiOS && !string.IsNullOrEmpty(COM.CurrentLoginPage))
                            {
                                // The message name is the stored page name, so whichever page
                                // asked for login can react to it.
                                MessagingCenter.Send(this, COM.CurrentLoginPage);
                            }
                            await Navigation.PopPopupAsync();
             
                        }
                        weixinBtn.IsEnabled = true;
                        return;
                    });

                    // This handler also unsubscribes itself first, so one error shows the tip once.
                    MessagingCenter.Subscribe<MCHelper, string>(this, MCHelper.MCtype.OnLoginErrorOrCancel.ToString(), (MCHelper send, string errorMsg) =>
                    {
                        MessagingCenter.Unsubscribe<MCHelper, string>(this, MCHelper.MCtype.OnLoginErrorOrCancel.ToString());
                        COM.HUD.ShowTips("登陆失败:"+ errorMsg);
                        weixinBtn.IsEnabled = true;
                        return;
                    });
                    
                    // This call only starts the login and does not return the user.
                    DependencyService.Get<IWeChat>().WXLogin();
                }
                catch (Exception ex)
                {
                    // Only covers exceptions from subscribing or launching, because the async
                    // handlers run later outside this try block.
                    COM.HUD.ShowTips("登陆失败:" + ex.Message);
                    weixinBtn.IsEnabled = true;
                }
            }

        }

        /// <summary>
        /// The async void event handler forwards to the Task-returning overload, which holds the
        /// actual logic.
        /// </summary>
        async void LoginByApple_Tapped(object sender, EventArgs e)
        { await LoginByApple_Tapped(); }

        async System.Threading.Tasks.Task LoginByApple_Tapped()
        {
            if (!IAgree_cb.IsChecked) { await DisplayAlert("", "您必须同意用户协议才能使用本软件", "好的"); return; }
            if (!COM.AllowLoginApple()) { return; }
            try
            {
                AppleBtn.IsEnabled = false;

                AppleAccount account = await DependencyService.Get<IAppleSignInService>().SignInAsync();
                // A null account is treated as a failed or cancelled sign-in.
                if (account != null) 
                {
                    //登录成功后获取到的account与我们的真正User属性不一样，需要转换一下
                    UserInfo loginUser = COM.AppleAccountToUserinfo(account);

                    //看是否登录成功 →保存到本地
                    if (await new MCHelper().LoginBusiness(loginUser))
                    {
                        if (COM.IsiOS && !string.IsNullOrEmpty( COM.CurrentLoginPage))
                        {
                            MessagingCenter.Send(this, COM.CurrentLoginPage);
                        }

                        // Pops every popup, not just this one.
                        await Navigation.PopAllPopupAsync();//不用再pop 会有两次动效
                       
                    }
                }
                else
                {
                    COM.HUD.ShowTips("登录失败,请重试!");
                }
              
                // The finally block still runs after this return and re-enables the button.
                return;
            }
            catch (Exception ex) { GlobalClass.SendMail(this.GetType().FullName, ex.ToString()); }
            finally
            {
                AppleBtn.IsEnabled = true;
            }
        }


        /// <summary>
        /// Pushes the privacy page onto the regular navigation stack, not as a popup.
        /// </summary>
        async void Browser_Tapped(object sender, EventArgs e)
        { await Navigation.PushAsync(new Layout.privacy()); }

    }

}
