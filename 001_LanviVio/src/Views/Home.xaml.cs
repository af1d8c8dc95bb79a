/*
 * Home page that binds a HomeViewModel and drives the first-load sequence each time it appears.
 * While the item list is empty, it loads the first page, then checks for a newer app version on
 * iOS, or on Android asks for install permission before the update check and then for privacy
 * consent. Any exception in that sequence is mailed out through GlobalClass.SendMail. The page's
 * other handlers open search or hot-item pages, or retry loading when the network is back.
 */
using LanviVio.Code;
using LanviVio.ViewModels;
using MyModels;
using Plugin.Media;
using Plugin.Permissions;
using Plugin.XF.AppInstallHelper;

using Plugin.XF.AppInstallHelper.Abstractions;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System.Threading.Tasks;

namespace LanviVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Home : ContentPage
    {
        /// <summary>
        /// The view model read by the lifecycle and retry code. It is the same instance as
        /// BindingContext, so changes made here show in the bindings.
        /// </summary>
        HomeViewModel vm;
        public Home()
        {
            InitializeComponent();

            BindingContext = vm = new HomeViewModel();

                     


        }


        private async Task onAppearing()
        {
            try
            {
               


                if (COM.PopToRoot_iOSNav)
                {
                    await Navigation.PopToRootAsync();
                }


                // The empty list gates the whole block, so loading, the update check and the
                // prompts run only until items exist. If a load returns nothing, the next
                // appearance repeats all of it.
                if (vm.Items.Count == 0)
                {
                    await vm.ListLoadMore();
                    vm.ItemsPropertyChanged();


                    if (COM.IsiOS)//iOS检查更新
                    {
                        if (!COM.IsSimulator)
                            await checkNewVersion();
                    }
                    else //Android 检查 权限
                    {

                        // If permission is refused, only an alert is shown and the update check is
                        // skipped. The consent prompt below runs either way.
                        if (!(await CrossInstallHelper.Current.AskForRequiredPermission()))
                        {
                            await DisplayAlert("", "程序需要下载和安装权限以自动更新", "好的");
                        }
                        else
                        {
                            if (!COM.IsSimulator)//如果授权了权限就检查更新
                                await checkNewVersion();
                        }

                       
                        // This call is not awaited, so onAppearing finishes first, and this
                        // try/catch does not see exceptions raised inside it.
                        AndroidRequestPermissions();
                    }


                }
            }
            catch (Exception ex)
            {
                GlobalClass.SendMail(GetType().FullName, ex.ToString());
            }
        }



        async void ReTry_Clicked(object sender, EventArgs e)
        {
            await ReTry();
        }
        async Task ReTry()//重试
        {
            if (COM.IsConnectedNetWork)
            {
                vm.ShowBottomReTryNetWork = false;
                // Hides the retry bar and sets RemainingItems back to 3 before loading again.
                // Without a network, only the no-network tip is shown.
                vm.RemainingItems = 3;
                await vm.ListLoadMore();
            }
            else
                COM.ShowTipsNoNetWork();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await onAppearing();
        }

        async void Sales_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new HOT());

        }
        void SearchByKey_Tapped(object sender, EventArgs e)
        {
            // The tap gesture's parameter becomes the search key passed to the Search page.
            string Key = ((TappedEventArgs)e).Parameter.ToString();

            Navigation.PushAsync(new Search(Key));
        }

        async void Search_Clicked(object sender, EventArgs e)
        {

            await Navigation.PushAsync(new Search());

        }


        /// <summary>
        /// 检查最新的版本
        /// </summary>
        /// <returns></returns>
        public async Task checkNewVersion()
        {
            // A null result means no version information, so nothing happens.
            VersionClass VH = COM.GetNewVersion();
            if (VH != null)
            {
                Version CurrentVersion = new Version(VersionTracking.CurrentVersion);
                // System.Version compares component by component as numbers, so "1.2.10" is newer
                // than "1.2.9" even though it sorts lower as text.
                if (new Version(VH.VersionName) > CurrentVersion)
                {

                    // The alert has one button, so installation always follows once it is
                    // dismissed.
                    await DisplayAlert("发现新版本:" + VH.VersionName, "更新内容\n" + VH.ReleaseNotes, "更新");

                    string path = string.Empty;

                    if (COM.IsiOS)
                        path = COM.DownloadAppstoreUrl;
                    else
                        path = await COM.InstallPath_Android(VH.AndroidDownLoadLink);

                    
                    await CrossInstallHelper.Current.InstallApp(path, InstallMode.AskUser);
                }


            }

        }

        public async void AndroidRequestPermissions()
        {
            // The prompt appears only when COM.InReview is true for the fixed date and consent was
            // not stored earlier.
            if ( COM.InReview(DateTime.Parse("2020-12-10")) && !COM.AllowPrivacy)
            {
               string m= "感谢您下载速猫，我们依据监管要求更新了速猫《用户协议和隐私政策》，特向您说明如下：\n1.速猫是本地电商APP，为您提供本地生鲜百货快速配送服务，我们需要获得您的位置以确认您是否在服务范围内。\n2.我们使用微信第三方登陆，获得您的公开资料以识别您的身份，您有权随时拒绝或授权后取消。\n3.我们保证对您的相应信息做好加密防止泄漏。";
                // Agreeing stores the consent so later calls skip the prompt. Refusing closes the
                // app.
                if(await DisplayAlert("温馨提示:",m,"同意","不同意"))
                {
                    COM.AllowPrivacy = true;
                }
                else
                {
                   COM.HUD.CloseApp_Android();
                }

            }

        }



    }
}
