/*
 * Backs an admin page that keeps non-administrators off it and lets an administrator switch the
 * current user. Each time the page appears it checks COM.IsAdministrator and pops itself from the
 * navigation stack if the check fails. A tap handler shows a fixed tip. A click handler picks one
 * of three embedded JSON user records by the clicked button's text. It stores that record in
 * COM.UserJson and then parses it into COM.User, so the two shared values change together.
 */
using LanviVio.Code;
using Newtonsoft.Json;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanviVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Admin : ContentPage
    {
        public Admin()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // This check runs on every appearance, not only the first, so losing administrator
            // status while the page is in the back stack still closes it on return.
            if (!COM.IsAdministrator)
            {
                await Navigation.PopAsync();
            }
        }

        private async void ScannerOpenid_Tapped(object sender, EventArgs e)
        {
            // The handler only shows this message. It awaits nothing, so it finishes right away.
            COM.HUD.ShowTips("此功能已改为用户自行申请！");
        }

        private void loginBy_Clicked(object sender, EventArgs e)
        {
            // Each string is a complete user record with its own AddressList. It is used only if
            // its label matches the clicked button's text below.
            var japuJson = "{\"ID\":6,\"OpenId\":\"OPENID_PLACEHOLDER_1\",\"NickName\":\"速猫\",\"Sex\":\"男\",\"Phone\":\"13800000001\",\"HeadImg\":\"https://thirdwx.qlogo.cn/mmopen/vi_32/AVATAR_PLACEHOLDER_1/132\",\"Area\":\"广东 潮州\",\"CreateTime\":\"2020-10-05T16:05:52.2476871\",\"LastLoginTime\":\"2020-11-01T14:46:06.0963779+08:00\",\"AddressList\":[{\"ID\":30,\"UserInfoID\":6,\"NickName\":\"话\",\"Phone\":\"13800000001\",\"Village\":\"潮州湘桥阳光花园\",\"AddDetail\":\"2222\",\"ModifyTime\":\"2020-10-05T16:40:26.2568146\",\"IsDefault\":false},{\"ID\":31,\"UserInfoID\":6,\"NickName\":\"说\",\"Phone\":\"13800000002\",\"Village\":\"潮州湘桥绿荫小区\",\"AddDetail\":\"2222\",\"ModifyTime\":\"2020-10-05T16:40:22.9600069\",\"IsDefault\":false}]}";
            var casJson = "{\"ID\":5,\"OpenId\":\"OPENID_PLACEHOLDER_2\",\"NickName\":\"测试公司\",\"Sex\":\"男\",\"Phone\":\"13800000003\",\"HeadImg\":\"https://thirdwx.qlogo.cn/mmopen/vi_32/AVATAR_PLACEHOLDER_2/132\",\"Area\":\"广东 潮州\",\"CreateTime\":\"2020-10-04T11:10:57.8569432\",\"LastLoginTime\":\"2020-10-28T14:16:16.7289931+08:00\",\"AddressList\":[{\"ID\":28,\"UserInfoID\":5,\"NickName\":\"q34t\",\"Phone\":\"13800000004\",\"Village\":\"潮州湘桥明月苑\",\"AddDetail\":\"455565\",\"ModifyTime\":\"2020-10-06T13:27:01.6986895\",\"IsDefault\":false},{\"ID\":29,\"UserInfoID\":5,\"NickName\":\"121\",\"Phone\":\"13800000005\",\"Village\":\"潮州湘桥青山庄园\",\"AddDetail\":\"235423523453\",\"ModifyTime\":\"2020-10-06T13:27:20.3571804\",\"IsDefault\":false},{\"ID\":32,\"UserInfoID\":5,\"NickName\":\"gg\",\"Phone\":\"13800000003\",\"Village\":\"潮州湘桥明月苑\",\"AddDetail\":\"44663\",\"ModifyTime\":\"2020-10-06T13:27:22.9888124\",\"IsDefault\":false}]}";
            var thjson = "{\"ID\":1,\"NickName\":\"阿明\",\"OpenId\":\"OPENID_PLACEHOLDER_3\",\"Sex\":\"女\",\"Phone\":13800000006,\"HeadImg\":\"http://thirdwx.qlogo.cn/mmopen/vi_32/AVATAR_PLACEHOLDER_3/132\",\"Unionid\":\"UNIONID_PLACEHOLDER\",\"Language\":\"zh_CN\",\"City\":\"\",\"Province\":\"\",\"AddressList\":[{\"ID\":2,\"UserInfoId\":1,\"NickName\":\"cccdd\",\"Phone\":\"13800000007\",\"Village\":\"潮州和平广场\",\"AddDetail\":\"fasdfF\",\"ModifyTime\":\"2020-06-30T20:34:41.4606934\",\"IsDefault\":false},{\"ID\":7,\"UserInfoId\":1,\"NickName\":\"aaas\",\"Phone\":\"13800000008\",\"Village\":\"潮州青山庄园\",\"AddDetail\":\"1234523454\",\"ModifyTime\":\"2020-06-27T13:44:02.2786716\",\"IsDefault\":false},{\"ID\":8,\"UserInfoId\":1,\"NickName\":\"张三\",\"Phone\":\"13800000009\",\"Village\":\"潮州东方花园\",\"AddDetail\":\"\\u0016阳光花园1幢101\",\"ModifyTime\":\"2020-06-30T16:45:50.2237305\",\"IsDefault\":false},{\"ID\":10,\"UserInfoId\":1,\"NickName\":\"李先生\",\"Phone\":\"13800000010\",\"Village\":\"潮州阳光花园\",\"AdDetail\":\"1 101\",\"ModifyTime\":\"2020-09-09T13:59:57.4306515\",\"IsDefault\":false},{\"ID\":18,\"UserInfoId\":1,\"NickName\":\"we\",\"Phone\":\"13800000011\",\"Village\":\"潮州阳光花园\",\"AddDetail\":\"332332\",\"ModifyTime\":\"2020-09-08T23:02:16.4647119\",\"IsDefault\":false}],\"Country\":\"\",\"CreateTime\":\"2020-09-09T23:20:17.2266684\",\"LastLoginTime\":\"2020-09-09T23:20:39.3306188\"}";
            // The sender must be a Button. Otherwise btn is null and reading its Text throws.
            var btn = sender as Button;
            // This is a substring test on the joined labels. Any substring of them passes,
            // including an empty text. Such text matches none of the three branches, so
            // COM.UserJson keeps its old value and is parsed again.
            if ("速猫测试公司阿明".Contains(btn.Text))
            {
                if (btn.Text == "速猫")
                {
                    COM.UserJson = japuJson;
                } else if (btn.Text == "测试公司")
                {
                    COM.UserJson = casJson;
                } else if (btn.Text == "阿明")
                {
                    COM.UserJson = thjson;
                }
                // The user object is rebuilt from the JSON that was just stored, so COM.User and
                // COM.UserJson describe the same record.
                COM.User = JsonConvert.DeserializeObject<MyModels.UserInfo>(COM.UserJson);
            }
        }
    }
}
