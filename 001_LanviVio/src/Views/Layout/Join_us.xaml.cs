/*
 * Collects a name, phone number and description, plus a chosen position when the role is "1", and
 * submits them as a JoinUs record through HttpHelper. The constructor stores the role. OnAppearing
 * prefills the phone from the shared COM.User and, for role "1", shows the job picker and changes
 * the texts. The tap handler checks the fields in order, stopping with a tip at the first failure,
 * then posts the record.
 */
using System;
using LanviVio.Code;
using static LanviVio.Code.COM;
using MyModels;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
namespace LanviVio.Views.Layout
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Join_us : ContentPage
    {
        /// <summary>
        /// Only the value "1" is checked; any other role keeps the default layout and the default
        /// role label.
        /// </summary>
        public string MyRole;
        public Join_us(string role)
        {
            InitializeComponent();
            MyRole = role;

        }
        #region 界面显示
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // This runs on every appearance, so a stored phone overwrites whatever was typed in
            // the field before.
            if (!string.IsNullOrEmpty(LanviVio.Code.COM.User.Phone))
            {
                Phone.Text = LanviVio.Code.COM.User.Phone;
            }
            if (MyRole == "1")
            {
                this.job.IsVisible = true;
                Description.Placeholder = "请简单介绍一下您自己，包括年龄，性别，学历等情况。";
                this.Title = "我要应聘";
                topdesc.Text = "速猫为恒大城周边2公里范围内社区住户提供商品快速配送服务，如果您有意加入，请速联系我们！";
            }
        }

        #endregion

        //click to submit
        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // This is the role label sent for any role other than "1".
            string r = "供应商";
            var m = NickName.Text;
            var p = this.Phone.Text;

            var s = Description.Text;
            if (string.IsNullOrEmpty(m))
            {
                HUD.ShowTips("姓名不能为空！");
                return;
            }
            if (string.IsNullOrEmpty(p))
            {
                HUD.ShowTips("手机号不能为空！");
                return;
            }

            if (!GlobalClass.IsPhoneNumber(p))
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
                // The picker item's text replaces the default role label.
                r = mypicker.SelectedItem.ToString();
            }
            if (string.IsNullOrEmpty(s))
            {
                HUD.ShowTips("描述不能为空！");
                return;
            }
            JoinUs ju = new JoinUs();
            ju.NickName = m;
            ju.Phone = p;
            ju.Role = r;
            ju.Description = s;
            // On false the page stays open with its fields intact, so the user can resubmit.
            var ret = await new HttpHelper().UserInfo_JoinUs(ju);
            if (ret)
            {
                await this.DisplayAlert("", "申请成功！稍候会有工作人员与您联系！", "OK");
                // The page is popped only after the user dismisses the alert.
                await this.Navigation.PopAsync();
            }
            else
            {
                HUD.ShowError("提交失败了，请重试!");
            }
        }
    }
}
