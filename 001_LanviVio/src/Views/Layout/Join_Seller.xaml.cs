/*
 * Collects a name, phone number and description for a join request and posts them through
 * HttpHelper.UserInfo_JoinUs. The constructor stores the role. OnAppearing fills in the phone from
 * User, and for role "1" it shows the job picker and swaps in applicant texts. The tap handler
 * checks the fields in order, builds a JoinUs and leaves the page on success.
 */
using LanviVio.Code;
using static LanviVio.Code.COM;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanviVio.Views.Layout
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Join_Seller : ContentPage
    {
        /// <summary>
        /// "1" selects applicant mode; any other value keeps the default form without the job
        /// picker.
        /// </summary>
        public string MyRole;
        public Join_Seller(string role)
        {
            InitializeComponent();
            MyRole = role;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // This runs on every appearance, so a stored phone replaces whatever was typed when
            // the page shows again.
            if (!string.IsNullOrEmpty(User.Phone))
            {
                Phone.Text = User.Phone;
            }

            if (MyRole == "1")
            {
                job.IsVisible = true;
                Description.Placeholder = "请简单介绍一下您自己，包括年龄，性别，学历等情况。";
                Title = "我要应聘";
                topdesc.Text = "优送为明湖城周边2公里范围内社区住户提供商品快速配送服务，现在需要招收配送员及客服若干名，如果您有意加入此行业，请速联系我们！";
            }
        }
        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Sent as the role for non-"1" pages; in applicant mode the picker selection replaces
            // it.
            string role = "供应商";
            string nick = NickName.Text;
            string phone = Phone.Text;
            string desc = Description.Text;

            // Checks stop at the first failure, showing one tip and returning before anything is
            // sent.
            if (string.IsNullOrEmpty(nick))
            {
                HUD.ShowTips("姓名不能为空！");
                return;
            }
            if (string.IsNullOrEmpty(phone))
            {
                HUD.ShowTips("手机号不能为空！");
                return;
            }
            if (!MyModels.GlobalClass.IsPhoneNumber(phone))
            {
                HUD.ShowTips("不是有效的手机号！");
                return;
            }

            if (MyRole == "1")
            {
                if (mypicker.SelectedItem == null)
                {
                    HUD.ShowTips("请选择应聘岗位！");
                    return;
                }
                // The picker item's text becomes the submitted role.
                role = mypicker.SelectedItem.ToString();
            }
            if (string.IsNullOrEmpty(desc))
            {
                HUD.ShowTips("描述不能为空！");
                return;
            }

            MyModels.JoinUs data = new MyModels.JoinUs();
            data.NickName = nick;
            data.Phone = phone;
            data.Role = role;
            data.Description = desc;

            HttpHelper http = new HttpHelper();
            // On false only an error tip appears and the page keeps its input, so the user can tap
            // again.
            bool rs = await http.UserInfo_JoinUs(data);
            if (rs)
            {
                await DisplayAlert("", "申请成功！稍候会有工作人员与您联系！", "OK");
                await this.Navigation.PopAsync();
            }
            else
            {
                HUD.ShowError("提交失败了，请重试!");
            }

        }

    }
}
