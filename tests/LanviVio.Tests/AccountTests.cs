/*
 * Drives the app through scripted phone commands (tap, type, pick, swipe, answer, scan, network,
 * sleep, resume) and checks the resulting Screen text together with the server's shop data. Each
 * test seeds or edits the server's users, sellers and orders, starts the app, walks through the
 * account, address, order, back-office, about and offline pages, and asserts on page titles
 * between ==, messages after ~, dialogs after !! and lines written to standard output after >.
 * Settings and BackOffice chain the shared steps of logging in, opening 编辑资料 and entering the back
 * office. Some tests set LANVIVIO_LOCATION or LANVIVIO_WECHAT_USER before the app starts; J30
 * clears its variable in a finally block.
 */
using System;
using System.Linq;
using MyModels;
using Xunit;

namespace LanviVio.Tests
{
    /// <summary>The account, address, back-office and other jobs (J29-J51) run on the phone.</summary>
    public class AccountTests : PhoneSession
    {
        /// <summary>Logs in as the phone's WeChat user and opens 编辑资料.</summary>
        void Settings(string nick)
        {
            // The nick must be the text shown for the logged-in user, so the tests that switch
            // LANVIVIO_WECHAT_USER pass that user's nickname (小李, 阿明) instead of 阿花.
            StartLoggedIn();
            Do("tap " + nick);
            Assert.Contains("== 编辑资料 ==", Screen);
        }

        /// <summary>Double-taps the avatar of 编辑资料 and gives the back-office PIN.</summary>
        void BackOffice(string head, string pin = "111111")
        {
            Do("tap " + head);
            Do("tap " + head);
            // 111111 is the PIN every other test expects to get in with; J38 passes 123 to see a
            // wrong one refused.
            Do("prompt " + pin);
        }

        [Fact]
        public void J29_an_address_is_picked_for_an_order_made_default_and_deleted()
        {
            // A second address, 小李's, is added with a ModifyTime a day back; the order page is
            // still expected to offer 阿花's address, and the taps that follow switch the order to
            // 小李's.
            Server.Shop.Users[0].AddressList.Add(new AddRess { ID = 2, UserInfoID = 1, NickName = "小李", Phone = "13912345678", Village = "潮州湘桥阳光花园", AddDetail = "2栋", ModifyTime = DateTime.Now.AddDays(-1) });
            Start();
            Login();
            AddFirstItemToCart();
            Do("tap 支付17.80元");
            Assert.Contains("阿花 13800000001 潮州恒大城 3栋1201", Screen);
            Do("tap 阿花 13800000001");
            Do("tap 小李");
            Assert.Contains("小李 13912345678 潮州湘桥阳光花园 2栋", Screen);
            Do("back");
            Do("back");
            Do("tab 我");
            Do("tap 阿花");
            Do("tap 地址管理");
            // IndexOf finds first occurrences, so this checks that after 小李 was picked for the
            // order, 小李 comes before the 默认 marker and 阿花 after it.
            Assert.True(Screen.IndexOf("小李") < Screen.IndexOf("默认") && Screen.IndexOf("默认") < Screen.IndexOf("阿花"));
            Do("swipe 阿花 设默认");
            // After 设默认 on 阿花 the order is reversed: 阿花, then 默认, then 小李.
            Assert.True(Screen.IndexOf("阿花") < Screen.IndexOf("默认") && Screen.IndexOf("默认") < Screen.IndexOf("小李"));
            Do("swipe 小李 删除");
            // Deleting asks for confirmation first; once it is confirmed, the server's address
            // list for the first user must be down to one entry.
            Do("answer 确定");
            Assert.Contains("~ 删除成功!", Screen);
            Assert.Single(Server.Shop.Users[0].AddressList);
        }

        [Fact]
        public void J30_a_new_address_needs_every_field_and_a_mobile_number_and_shows_the_distance()
        {
            // Geolocation.GetLocationAsync reads this variable; "23.661,116.676" splits into
            // latitude and longitude, so the add page can show the distance to the delivery point
            // and say it is in range.
            Environment.SetEnvironmentVariable("LANVIVIO_LOCATION", "23.661,116.676");
            try
            {
                Settings("阿花");
                Do("tap 地址管理");
                Do("tap 添加");
                Assert.Contains("您的当前位置距离配送点", Screen);
                Assert.Contains("在配送范围内!", Screen);
                // Saving with every field empty is refused first on the community name.
                Do("tap 保存地址");
                Assert.Contains("~ 社区名不能为空", Screen);
                Do("pick 社区 潮州恒大城");
                Do("type 收件人 小李");
                Do("type 手机号 12345");
                Do("type 楼幢 5栋101");
                Do("tap 保存地址");
                // 12345 is not a valid mobile number; the entry holding it is then retyped to
                // 13912345678, and the save goes through.
                Assert.Contains("~ 手机号无效!请重新输入", Screen);
                Do("type 12345 13912345678");
                Do("tap 保存地址");
                Assert.Contains("~ 添加成功", Screen);
                // Tapping the new address's detail opens it for editing, and the edited detail
                // 6栋202 must reach the server's address list.
                Do("tap 5栋101");
                Assert.Contains("== 编辑地址 ==", Screen);
                Do("type 5栋101 6栋202");
                Do("tap 保存地址");
                Assert.Contains("~ 修改成功", Screen);
                Assert.Contains("6栋202", Server.Shop.Users[0].AddressList.Select(a => a.AddDetail));
            }
            finally
            {
                // Cleared in finally so that a failed assertion leaves no location set; with it
                // unset GetLocationAsync throws FeatureNotEnabledException, and the add page
                // opened below must show no 配送点 line.
                Environment.SetEnvironmentVariable("LANVIVIO_LOCATION", null);
            }
            Do("tap 添加");
            Assert.Contains("== 添加地址 ==", Screen);
            Assert.DoesNotContain("配送点", Screen);
        }

        [Fact]
        public void J31_J33_me_shows_the_user_order_shortcuts_and_items_and_no_Apple_login_on_Android()
        {
            Start();
            Do("tab 我");
            Do("tap 登陆");
            Assert.DoesNotContain("通过Apple登录", Screen);
            Do("tap 微信一键登录");
            // The newlines check that the name sits on a line of its own, and that 登陆, shown that
            // way before login, is now gone.
            Assert.Contains("\n阿花\n", Screen);
            Assert.DoesNotContain("\n登陆\n", Screen);
            Assert.Contains("全部订单", Screen);
            Assert.Contains("看了又看", Screen);
            Assert.Contains("葡萄", Screen);
            // The 配送中 shortcut opens 我的订单 limited to that status: 海南香蕉's order is listed and 番茄's
            // is not, while 已取消 has no orders, so the not-found text shows.
            Do("tap 配送中");
            Assert.Contains("== 我的订单 ==", Screen);
            Assert.Contains("海南香蕉", Screen);
            Assert.DoesNotContain("番茄", Screen);
            Do("back");
            Do("tap 已取消");
            Assert.Contains("找不到相关定单", Screen);
        }

        [Fact]
        public void J34_J35_J36_nickname_and_sex_are_changed_and_logging_out_forgets_the_user()
        {
            Settings("阿花");
            Do("tap 昵称");
            Do("type 阿花 小明");
            Do("tap 保存");
            Assert.Contains("~ 修改成功", Screen);
            // The toast must carry the message text, not a boolean turned into text.
            Assert.DoesNotContain("~ True", Screen);
            Do("tap 性别");
            Do("pick 性别 男");
            Assert.Contains("~ 修改成功！", Screen);
            // Both the new nickname and the new sex must reach the server's first user.
            Assert.Equal(("小明", "男"), (Server.Shop.Users[0].NickName, Server.Shop.Users[0].Sex));
            Do("tap 昵称");
            // The command ends with a space, so the new nickname is left blank; saving it keeps
            // the 修改昵称 page open and the server keeps 小明.
            Do("type 小明 ");
            Do("tap 保存");
            Assert.Contains("== 修改昵称 ==", Screen);
            Assert.Equal("小明", Server.Shop.Users[0].NickName);
            Start();
            Do("tab 我");
            Do("tap 小明");
            BackOffice("head/buyer");
            Do("answer 我是商家");
            Do("type 店铺 潮汕肉铺");
            Do("type 密码 rou123");
            Do("tap 绑定");
            Do("back");
            Do("tap 退出登陆");
            Assert.Contains("\n登陆\n", Screen);
            // After logging out and restarting, 我 must offer 登陆 again, so the logged-in user was
            // not kept for the next start.
            Start();
            Do("tab 我");
            Assert.Contains("\n登陆\n", Screen);
            Login();
            Do("tap 阿花"); // WeChat's nickname: 我 resumed before the backend answered
            // After logging in again, the double tap must end on the 进入后台系统 dialog rather than on
            // the page of the seller bound before logging out.
            Do("tap head/buyer");
            Do("tap head/buyer");
            Assert.Contains("!! 进入后台系统", Screen);
        }

        [Fact]
        public void J37_joining_needs_a_name_a_mobile_number_a_job_and_a_description()
        {
            StartLoggedIn();
            Do("tap 加入我们");
            Assert.Contains("== 我要应聘 ==", Screen);
            // Each missing or invalid field is refused in turn: the name, then the mobile number
            // (138 is too short), then the job, then the description.
            Do("tap 提交");
            Assert.Contains("~ 姓名不能为空！", Screen);
            Do("type 姓名 阿花");
            Do("type 13800000001 138");
            Do("tap 提交");
            Assert.Contains("~ 不是有效的手机号！", Screen);
            Do("type 138 13800000001");
            Do("tap 提交");
            Assert.Contains("~ 请选择应聘岗位！", Screen);
            Do("pick 岗位 配送员");
            Do("tap 提交");
            Assert.Contains("~ 描述不能为空！", Screen);
            // 600 characters of 好 are typed, but the stored request must hold only 500, so the
            // description is cut to 500 characters.
            Do("type 介绍 " + new string('好', 600));
            Do("tap 提交");
            Do("answer OK");
            // Single also checks that one submission made exactly one join request.
            var join = Server.Shop.JoinRequests.Single();
            Assert.Equal(("阿花", "配送员", 500), (join.NickName, join.Role, join.Description.Length));
        }

        [Fact]
        public void J38_the_back_office_needs_its_PIN_and_a_user_may_apply_to_deliver()
        {
            Settings("阿花");
            // 123 is a wrong PIN; BackOffice's default of 111111 gets in on the next try.
            BackOffice("head/buyer", "123");
            Assert.Contains("~ 密码错误！", Screen);
            BackOffice("head/buyer");
            Do("answer 配送员");
            // Dialogs read "!! title | message | [buttons]"; here the title is empty and the two
            // buttons are 马上申请 and 算了.
            Assert.Contains("!!  | 您不是配送员，是否申请成为配送员！ | [马上申请] [算了]", Screen);
            Do("answer 马上申请");
            Assert.Contains("~ 您已成功设置为配送员！", Screen);
            // Applying registers the buyer's id o-buyer as a deliveryman on the server.
            Assert.True(Server.Shop.Deliverymen.ContainsKey("o-buyer"));
        }

        [Fact]
        public void J39_J41_J45_J46_a_seller_binds_shows_the_pickup_code_approves_a_refund_and_leaves()
        {
            // The seller's password is changed on the server to one containing &, so binding
            // succeeds only if that character reaches the server unchanged.
            Server.Shop.Sellers.Single(s => s.SellerName == "潮汕肉铺").PassWord = "rou&123";
            Settings("阿花");
            BackOffice("head/buyer");
            Do("answer 我是商家");
            Do("type 店铺 潮汕肉铺");
            Do("type 密码 wrong");
            Do("tap 绑定");
            Assert.Contains("~ 绑定失败，店铺名或密码错误", Screen);
            Do("type wrong rou&123");
            Do("tap 绑定");
            // The bound seller sees its own order T1003 and not T1001.
            Assert.Contains("订单号:T1003", Screen);
            Assert.DoesNotContain("T1001", Screen);
            Do("tap scanner.png");
            Assert.Contains("!! 提示 | 您当前绑定身份是卖家：潮汕肉铺！不能扫码配送", Screen);
            Do("answer OK");
            Do("tap 同意退款");
            Assert.Contains("!! 退款成功", Screen);
            // Approving the refund sets T1003's PayStatus to 已退款 on the server.
            Assert.Equal((int)OrderStatus.已退款, Server.Shop.Order("T1003").PayStatus);
            Do("answer OK");
            // The status is put back to 待发货 on the server and the page refreshed, so that 生成取货码 is
            // offered; the code it shows carries OTN=T1003, the form a deliveryman scans in J40.
            Server.Shop.Order("T1003").PayStatus = (int)OrderStatus.待发货;
            Do("refresh");
            Do("tap 生成取货码");
            Assert.Contains("请配送员扫码开始配送", Screen);
            Assert.Contains("OTN=T1003", Screen);
            Do("back");
            Do("tap 退出");
            Assert.Contains("您当前绑定身份是卖家，帐号为：潮汕肉铺！是否退出?", Screen);
            Do("answer 退出");
            // Leaving the seller binding returns to 编辑资料.
            Assert.Contains("== 编辑资料 ==", Screen);
        }

        [Fact]
        public void J40_J41_J42_J43_J44_a_deliveryman_takes_finishes_and_cancels_deliveries()
        {
            // Set before the app starts so that the login is the courier's, whose nickname is 小李
            // and whose avatar is head/courier.
            Environment.SetEnvironmentVariable("LANVIVIO_WECHAT_USER", "o-courier");
            Settings("小李");
            BackOffice("head/courier");
            Do("answer 配送员");
            // Before any scan the counts read a total of 2, with 1 delivered and 1 pending.
            Assert.Contains("订单总数:2已配送:1待配送:1", Screen);
            Do("tap T1002");
            // Tapping an order number copies it; Clipboard.SetTextAsync writes [剪贴板] T1002 to
            // standard output, which Screen shows after >. The phone number goes through
            // PhoneDialer.Open in the same way.
            Assert.Contains("> [剪贴板] T1002", Screen);
            Do("tap 13800000001");
            Assert.Contains("> [拨号] 13800000001", Screen);
            Do("tap scanner.png");
            Do("scan OTN=T1001");
            Assert.Contains("~ 接单成功，开始配送!", Screen);
            // Taking T1001 by its pickup code adds one to the total and one to pending, so 2, 1, 1
            // becomes 3, 1, 2.
            Assert.Contains("订单总数:3已配送:1待配送:2", Screen);
            Do("tap scanner.png");
            Do("scan OID=o-buyer");
            // The buyer's receipt code OID=o-buyer matches two orders in delivery, so a
            // confirmation is asked first; with only one such order, J42 gets no question.
            Assert.Contains("此用户的2个订单正在由您进行配送", Screen);
            Do("answer 确认");
            Assert.Contains("~ 订单已成功配送", Screen);
            Assert.Equal((int)OrderStatus.交易成功, Server.Shop.Order("T1001").PayStatus);
            // Both orders are put back to 配送中 on the server so that their 完成配送 buttons appear
            // again after the refresh.
            Server.Shop.Order("T1001").PayStatus = Server.Shop.Order("T1002").PayStatus = (int)OrderStatus.配送中;
            Do("refresh");
            Do("tap 完成配送");
            // Finishing with the notifying choice writes a [通知买家] line naming the order; 确认完成
            // below finishes without one.
            Do("answer 确认并发信息通知买家");
            Assert.Contains("~ 配送完成！", Screen);
            Assert.Contains("> [通知买家] 订单T1001已送达", Screen);
            Do("tap 完成配送");
            Do("answer 确认完成");
            Assert.Contains("~ 配送完成！", Screen);
            Assert.DoesNotContain("通知买家", Screen);
            Assert.Equal((int)OrderStatus.交易成功, Server.Shop.Order("T1002").PayStatus);
            Server.Shop.Order("T1002").PayStatus = (int)OrderStatus.配送中;
            Do("refresh");
            Do("tap 取消配送");
            Do("answer 确认");
            Assert.Contains("~ 成功取消配送！", Screen);
            // Cancelling a delivery returns T1002 to 待发货, where it waits for a deliveryman again.
            Assert.Equal((int)OrderStatus.待发货, Server.Shop.Order("T1002").PayStatus);
            Do("tap search.png");
            Do("tap 自定义");
            // A custom start date three days back titles the list from that date up to 至今.
            Do("pick 日期 " + DateTime.Today.AddDays(-3).ToString("yyyy-MM-dd"));
            Assert.Contains("至今) ==", Screen);
            // A refresh is tried while the server is down; once it is back, 刷新 must show the 2, 1,
            // 1 counts from the start again.
            ServerDown();
            Do("refresh");
            ServerBack();
            Do("tap 刷新");
            Assert.Contains("订单总数:2已配送:1待配送:1", Screen);
        }

        [Fact]
        public void J42_scanning_the_receipt_code_of_one_order_finishes_it_and_of_none_is_refused()
        {
            Environment.SetEnvironmentVariable("LANVIVIO_WECHAT_USER", "o-courier");
            Settings("小李");
            BackOffice("head/courier");
            Do("answer 配送员");
            Do("tap scanner.png");
            Do("scan OID=o-buyer");
            // With only T1002 in delivery to o-buyer, the receipt code finishes it at once and
            // reports this in an untitled dialog.
            Assert.Contains("!!  | 订单已成功配送！ | [OK]", Screen);
            Assert.Equal((int)OrderStatus.交易成功, Server.Shop.Order("T1002").PayStatus);
            Do("answer OK");
            Do("tap scanner.png");
            // A well-formed code for a user with no order in delivery is refused, and text not in
            // the OID= form is refused as no receipt code, quoting what was scanned.
            Do("scan OID=o-nobody");
            Assert.Contains("!! 失败 | 没有您正在配送给此用户的订单", Screen);
            Do("answer OK");
            Do("tap scanner.png");
            Do("scan hello");
            Assert.Contains("不是有效的用户收货二维码：hello", Screen);
        }

        [Fact]
        public void J47_the_administrator_page_acts_as_a_test_user()
        {
            // Logs in as the user with this id, nicknamed 阿明, whose back-office dialog offers
            // Admin.
            Environment.SetEnvironmentVariable("LANVIVIO_WECHAT_USER", "OPENID_PLACEHOLDER_3");
            Settings("阿明");
            BackOffice("head/admin");
            Assert.Contains("[Admin]", Screen);
            Do("answer Admin");
            Assert.Contains("== 超级管理员 ==", Screen);
            Do("tap 扫用户二维码同意成为配送员");
            // Approving deliverymen by scanning is switched off on this page; users apply
            // themselves, as in J38.
            Assert.Contains("~ 此功能已改为用户自行申请！", Screen);
            // Picking 测试公司 makes the administrator act as that test user; leaving and switching
            // tabs reloads 我, which must then show it.
            Do("tap [测试公司]");
            Do("back");
            Do("back");
            Do("tab 首页");
            Do("tab 我");
            Assert.Contains("测试公司", Screen);
        }

        [Fact]
        public void J48_about_shows_the_version_contact_and_privacy()
        {
            Start();
            Do("tab 我");
            Do("tap setup.png");
            Do("tap 关于速猫");
            Assert.Contains("== 关于速猫 ==", Screen);
            // 1.0.0 is the starting value of VersionTracking.CurrentVersion.
            Assert.Contains("1.0.0", Screen);
            Do("tap 客服咨询");
            // 客服咨询 opens a link, which Launcher.OpenAsync writes as an [打开] line shown on Screen;
            // it is checked here by its uin parameter.
            Assert.Contains("uin=10000001", Screen);
            Do("tap [隐私]");
            Assert.Contains("== 用户协议和隐私政策 ==", Screen);
        }

        [Fact]
        public void J49_offline_lists_offer_a_retry_and_an_item_opened_offline_waits_for_the_network()
        {
            Start();
            // With the network off, the category tab shows the offline text and a 刷新 retry that
            // keeps refusing until the network returns.
            Do("network off");
            Do("tab 分类");
            Assert.Contains("无网络,请检查链接", Screen);
            Do("tap 刷新");
            Assert.Contains("~ 无网络,请检查网络连接!", Screen);
            Do("network on");
            Do("tap 刷新");
            Assert.Contains("红富士苹果", Screen);
            Do("network off");
            // An item opened offline waits on a retry page; once online, 刷新 opens the 详情页, and
            // back returns to the category it was opened from.
            Do("tap 红富士苹果");
            Do("tap 刷新");
            Assert.Contains("~ 还是检测不到网络!", Screen);
            Do("network on");
            Do("tap 刷新");
            Assert.Contains("== 详情页 ==", Screen);
            Do("back");
            Assert.Contains("<水果蔬菜>", Screen);
        }

        [Fact]
        public void J51_the_user_is_kept_across_sleep_resume_and_restart()
        {
            Start();
            Login();
            Do("sleep");
            Do("resume");
            // The phone number 13800000001 is shown as 138****0001, with its middle four digits
            // hidden; the same line must survive sleep, resume and a restart.
            Assert.Contains("阿花\n138****0001", Screen);
            Start();
            Do("tab 我");
            Assert.Contains("阿花\n138****0001", Screen);
        }
    }
}
