/*
 * Profile and settings page that shows the shared COM.User and lets the user change sex, open
 * nickname, address, privacy, update and about pages, or log out. Tapping the head image while
 * logged in leads into a back-office flow. Users who already hold a role go straight to
 * AdminOrderList. Others pass a numeric prompt and pick a role, which is confirmed by the server
 * or a binding popup before COM.CurrentUserRole is set. Labels are refreshed from COM.User each
 * time the page appears.
 */
using System;
using LanviVio.Code;
using FFImageLoading.Forms;
using MyModels;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanviVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MESetup : ContentPage
    {
        public MESetup()
        {
            InitializeComponent();
            // Bindings resolve against the shared COM.User object, so changes made to it elsewhere
            // show up here.
            BindingContext = COM.User;
            version.Text = VersionTracking.CurrentVersion;
        }
        async void onSuccess()
        {
            COM.CurrentUserRole = UserRoleType.DELIVERY_MAN.ToString();
            COM.HUD.ShowTips("您已成为配送员");
            await Navigation.PushAsync(new AdminOrderList());
        }

        async void Headimg_Clicked(object sender, System.EventArgs e)
        {
            if (COM.IsLogined)
            {
                // Any stored role, whatever its value, bypasses both the prompt and the role
                // choice.
                if (!string.IsNullOrEmpty(COM.CurrentUserRole))
                {
                    await Navigation.PushAsync(new AdminOrderList());
                    return;
                }
                string PinCode = await DisplayPromptAsync("进入后台系统", "", "好的", "取消", "请输入密码", -1, Keyboard.Numeric, "");
                if (PinCode == "111111")
                {
                    string RoleItems = "我是商家,配送员";
                    if (COM.IsAdministrator)
                    {
                        RoleItems += ",Admin";
                    }
                    string action = await DisplayActionSheet("您的身份是？", "取消", null, RoleItems.Split(','));
                    if (action == "我是商家")
                    {
                        if (string.IsNullOrEmpty(COM.CurrentUserRole))
                        {
                            await Navigation.PushPopupAsync(new LanviVio.Views.Layout.PopUp_BindSeller());

                            return;
                        }
                        if (COM.CurrentUserRole == UserRoleType.SELLER.ToString())
                        {
                            await Navigation.PushAsync(new AdminOrderList());
                        }
                        else
                        {
                            await Navigation.PushPopupAsync(new LanviVio.Views.Layout.PopUp_BindSeller());
                        }
                    }
                    else if (action == "配送员")
                    {                        
                        if (string.IsNullOrEmpty(COM.CurrentUserRole))
                        {
                            // The server is asked by OpenId; a true result grants the role without
                            // the application dialog.
                            bool isDelivery = await (new HttpHelper().Admin_IsDeliveryman(COM.User.OpenId));

                            if (isDelivery)
                            {
                                onSuccess();
                                return;
                            }
                            if (await DisplayAlert("", "您不是配送员，是否申请成为配送员！", "马上申请", "算了"))
                            {
                                string res = await (new HttpHelper().Admin_AddDeliveryman(COM.User.OpenId, COM.User.NickName));
                                if (res == "success")
                                {
                                    res = "您已成功设置为配送员！";
                                    onSuccess();
                                }
                                COM.HUD.ShowTips(res);
                            }
                        }
                        else
                        {
                            if (COM.CurrentUserRole == UserRoleType.DELIVERY_MAN.ToString() || COM.IsAdministrator)
                            {
                                COM.CurrentUserRole = UserRoleType.DELIVERY_MAN.ToString();
                                await Navigation.PushAsync(new AdminOrderList());
                            }
                        }
                    }
                    else if (action == "Admin")
                    {
                        if (COM.IsAdministrator)
                        {
                            await Navigation.PushAsync(new Admin());
                        }
                        else
                        {
                            COM.HUD.ShowTips("您无权限进入！");
                        }
                    }


                }
                else if (!string.IsNullOrEmpty(PinCode))
                {
                    COM.HUD.ShowTips("密码错误！");
                }
            }
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Runs on every disappearance, including when this page pushes a child page.
            COM.PopToRoot_OnDis();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Refilled on each appearance so a nickname changed on the NickName page shows after
            // returning.
            myNickName.Text = COM.User.NickName;
            if (!string.IsNullOrEmpty(COM.User.Phone))
            {
                // When no phone is set, the label keeps whatever text it already had.
                myPhone.Text = COM.HidePhoneNumber();
            }

            sexPicker.SelectedItem = COM.User.Sex;

            myArea.Text = COM.User.Area;
            // A null or empty area falls back to the placeholder text.
            if (string.IsNullOrEmpty(myArea.Text))
            {
                myArea.Text = "未知";
            }
        }

        async void OnChangedNickname_Taped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new NickName());
        }

        void sex_Focused(object sender, EventArgs e)
        {
            // Tapping the sex row opens the picker, whose unfocus event commits the choice.
            this.sexPicker.Focus();
        }
        async void sexPicker_Unfocused(object sender, FocusEventArgs e)
        {
            var pk = (Picker)sender;
            // No selection, or the same value as before, ends here without a request.
            string selectitem = pk.SelectedItem?.ToString();
            if (selectitem != null && selectitem != COM.User.Sex)
            {
                var oldSex = COM.User.Sex;
                COM.User.Sex = selectitem;
                if (await (new HttpHelper()).UserInfo_UpdateNickNameOrSex(COM.User))
                {
                    COM.User.Sex = selectitem;
                    mysex.Text = COM.User.Sex;
                    COM.HUD.ShowTips("修改成功！");
                    return;
                }
                COM.User.Sex = oldSex;
                COM.HUD.ShowTips("修改失败！");
            }
        }

        async void yszc_Tapped(object sender, EventArgs e)
        {
             await Navigation.PushAsync(new LanviVio.Views.Layout.privacy());
        }
        async void AddRessManager_Taped(object sender, EventArgs e)
        {
            // IsSelect false opens the address list for managing entries rather than picking one.
            await Navigation.PushAsync(new AddRessList(IsSelect: false));
        }
        async void CheckUpdate_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new LanviVio.Views.Layout.VersionUpdate());
        }
        void LogOut_Tapped(object sender, EventArgs e)
        {
            // Session state is cleared first, then the page is popped without awaiting.
            COM.LogOut();
            Navigation.PopAsync();
        }
        void About_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new About());
        }

      
    }
}
