/*
 * Checks WeChat login and payment end to end. Each test starts a session, acts through Do
 * commands, then checks both the Screen text and the backend state in Server.Shop. The WeChat
 * identity comes from the LANVIVIO_WECHAT_USER environment variable, which is process-wide. That
 * is safe only because the assembly disables test parallelization.
 */
using System;
using System.Linq;
using MyModels;
using Xunit;

namespace LanviVio.Tests
{
    public class WeChatTests : PhoneSession
    {
        [Fact]
        public void WeChat_login_ends_logged_in_on_the_phone_and_on_the_backend()
        {
            // Set before Start; the backend lookup below searches for this same OpenId.
            Environment.SetEnvironmentVariable("LANVIVIO_WECHAT_USER", "o-courier");
            Start();
            Login();
            Assert.Contains("~ 登陆成功", Screen);
            Assert.DoesNotContain("-- 弹窗 --", Screen);
            Assert.Contains("小李", Screen);
            // A bare 登陆 line means the 我 tab still offers login, as the refused-login test
            // expects.
            Assert.DoesNotContain("\n登陆\n", Screen);
            var user = Server.Shop.Users.Single(u => u.OpenId == "o-courier");
            Assert.Equal(("小李", "男", "广东 汕头"), (user.NickName, user.Sex, user.Area));
        }

        [Fact]
        public void Login_without_the_agreement_is_refused()
        {
            Environment.SetEnvironmentVariable("LANVIVIO_WECHAT_USER", "o-courier");
            Start();
            Do("tab 我");
            Do("tap 登陆");
            Do("tap [x]");
            // The agreement is not accepted here, so the one-tap login must be refused with a
            // dialog.
            Do("tap 微信一键登录");
            Assert.Contains("!!  | 您必须同意用户协议才能使用本软件 | [好的]", Screen);
            Do("answer 好的");
            Do("back");
            Do("tab 首页");
            Do("tab 我");
            Assert.Contains("\n登陆\n", Screen);
            // The refusal must leave no user record for this OpenId on the backend.
            Assert.DoesNotContain(Server.Shop.Users, u => u.OpenId == "o-courier");
        }

        [Fact]
        public void Paying_reaches_WeChat_and_comes_back_unpaid()
        {
            Start();
            Login();
            AddFirstItemToCart();
            Do("tap 支付17.80元");
            Assert.Contains("== 确认定单 ==", Screen);
            // The cart button reads 17.80 while the confirm page reads 17.8, so the two taps need
            // different labels.
            Do("tap 支付17.8元");
            Assert.Contains("~ 支付取消", Screen);
            var order = Server.Shop.Orders.Last();
            // With no paid answer from WeChat, the order stays 待支付 holding item 1.
            Assert.Equal((1, (int)OrderStatus.待支付), (order.CartItemList.Single().ItemId, order.PayStatus));
        }

        [Fact]
        public void A_payment_WeChat_answers_paid_reports_success_and_the_order_is_paid()
        {
            Start();
            Login();
            // Arranged before the purchase so the coming payment gets a paid answer.
            WeChatAnswersPaid();
            Do("tab 首页");
            Do("tap add.png 2");
            Do("tap 加入购物车");
            Do("tab 购物车");
            Do("tap 支付");
            // The first 支付 opens the order confirmation, the second pays.
            Do("tap 支付");
            Assert.Contains("!!  | 支付成功", Screen);
            var order = Server.Shop.Orders.Last();
            // The second add button's item, id 2, is the one the order holds.
            Assert.Equal((2, (int)OrderStatus.PaySuccess), (order.CartItemList.Single().ItemId, order.PayStatus));
        }
    }
}
