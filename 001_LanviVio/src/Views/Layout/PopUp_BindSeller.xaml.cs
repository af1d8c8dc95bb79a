/*
 * Popup that binds the session to a seller account. It reads the two entry fields and asks
 * HttpHelper.BindingSeller for seller info. When the returned SellerId is positive, it stores the
 * seller role and info in the shared Code.COM state, opens the order list and closes itself.
 */
using System;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanviVio.Views.Layout
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUp_BindSeller : Rg.Plugins.Popup.Pages.PopupPage
    {
        public PopUp_BindSeller()
        {
            InitializeComponent();
        }

        async void Binding_Tapped(object sender, EventArgs e)
        {
            string sellername = this.SellerName.Text;
            string pwd = this.PassWord.Text;
            // Both fields must be non-empty; otherwise a tip is shown and no request is sent.
            if (!string.IsNullOrEmpty(sellername) && !string.IsNullOrEmpty(pwd))
            {
                MyModels.SellerInfo sellerinfo = await new Code.HttpHelper().BindingSeller(sellername, pwd);
                // A SellerId of zero or less counts as a failed binding.
                if (sellerinfo.SellerId > 0)
                {
                    // Role and seller info are set before AdminOrderList is pushed.
                    Code.COM.CurrentUserRole = MyModels.UserRoleType.seller.ToString();
                    Code.COM.CurrentSellerInfo = sellerinfo;
                    await Navigation.PushAsync(new AdminOrderList());
                    // The popup is closed only after the order list page has been pushed.
                    await Navigation.PopPopupAsync();

                }
                else
                {
                    Code.COM.HUD.ShowError("绑定失败，店铺名或密码错误");
                }
            }
            else
            {
                Code.COM.HUD.ShowTips("帐号和密码均为必填项！");
            }
        }
    }
}
