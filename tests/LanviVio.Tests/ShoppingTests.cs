/*
 * End-to-end tests of the shopping jobs, each driven through PhoneSession as text commands on a
 * booted app, against a backend running in-process. A test sets up its data by editing Server.Shop
 * directly, drives the app with Start, Login and Do, then checks both the rendered Screen text and
 * the rows the server stored. Start boots the app again over the same data folder, so restarts
 * show what the app keeps, such as privacy consent and search history. ServerDown and ServerBack
 * check that a failed request leaves the app usable.
 */
using System;
using System.Linq;
using System.Threading;
using MyModels;
using Xunit;

namespace LanviVio.Tests
{
    /// <summary>The shopping jobs (J2-J28) run on the phone as a user would.</summary>
    public class ShoppingTests : PhoneSession
    {
        /// <summary>How many times a text stands alone on a line of the screen.</summary>
        int Count(string line) => Screen.Split('\n').Count(l => l == line);

        [Fact]
        public void J2_privacy_consent_is_asked_at_first_start_and_remembered_and_declining_closes_the_app()
        {
            // There is no automatic consent here: declining must close the app, and the next start
            // asks again because nothing was stored.
            Start(agree: false);
            Do("answer 不同意");
            Assert.Contains("[应用已关闭]", Screen);
            Start(agree: false);
            Do("answer 同意");
            // After 同意, a third start skips the notice, so consent is kept in the data folder
            // across restarts.
            Start(agree: false);
            Assert.DoesNotContain("温馨提示", Screen);
        }

        [Fact]
        public void J3_a_newer_version_on_the_backend_is_offered_and_installed()
        {
            // The version is raised on the server before the boot, so the check at start finds a
            // newer one.
            Server.Shop.Version.VersionName = "1.1.0";
            Start(agree: false);
            Assert.Contains("!! 发现新版本:1.1.0 | 更新内容\n修复已知问题 | [更新]", Screen);
            Do("answer 更新");
            Assert.Contains("> [安装] ", Screen);
            Assert.Contains("sumao.apk", Screen);
        }

        [Fact]
        public void J4_home_pages_to_the_end()
        {
            Start();
            Assert.Contains("橄榄菜", Screen);
            Assert.DoesNotContain("葡萄", Screen);
            // Two more loads still show no end marker; the third brings in 葡萄 and the end text,
            // and each of the 31 items has exactly one add button.
            Do("more");
            Do("more");
            Assert.DoesNotContain("已全部完成加载", Screen);
            Do("more");
            Assert.Contains("葡萄", Screen);
            Assert.Contains("已全部完成加载", Screen);
            Assert.Equal(31, Count("[image: add.png]"));
        }

        [Fact]
        public void J5_hot_sale_lists_the_best_sellers_first()
        {
            Start();
            Do("tap home.HotSale750.gif");
            Assert.Contains("== 热销好物 ==", Screen);
            // A lower IndexOf means higher on the screen, so sales must appear in the order 300,
            // 210, 150.
            Assert.True(Screen.IndexOf("已售300") < Screen.IndexOf("已售210"));
            Assert.True(Screen.IndexOf("已售210") < Screen.IndexOf("已售150"));
        }

        [Fact]
        public void J6_go_to_top_scrolls_up_and_hides_behind_the_cart_box()
        {
            Start();
            Do("tap 1");
            Assert.Contains("> [滚动到第1项]", Screen);
            Do("tap add.png");
            // The line reading only 4 is hidden while the box opened by add.png is up, and it
            // returns once close.png shuts the box.
            Assert.Equal(0, Count("4"));
            Do("tap close.png");
            Assert.Equal(1, Count("4"));
        }

        [Fact]
        public void J7_a_category_tab_lists_its_items_page_by_page()
        {
            Start();
            Do("tab 分类");
            Assert.Contains("红富士苹果", Screen);
            Assert.DoesNotContain("生菜", Screen);
            Do("more");
            Assert.Contains("生菜", Screen);
            Assert.Contains("已全部完成加载", Screen);
            // Switching the category tab replaces the list instead of appending to it.
            Do("tab 肉类冷鲜");
            Assert.Contains("五花肉", Screen);
            Assert.DoesNotContain("红富士苹果", Screen);
        }

        [Fact]
        public void J8_search_finds_items_keeps_its_history_across_restarts_and_deletes_it()
        {
            Start();
            Do("tap search.png");
            Assert.Contains("果蔬", Screen);
            Do("search 苹果");
            Assert.Contains("红富士苹果", Screen);
            // The restart reuses the data folder, so the history is still offered, and tapping a
            // key searches it again.
            Start();
            Do("tap search.png");
            Assert.Contains("搜索历史", Screen);
            Do("tap 苹果");
            Assert.Contains("红富士苹果", Screen);
            // Typing in the box brings up the delete icon; confirming clears the whole history.
            Do("type 苹果 ");
            Do("tap delete.png");
            Do("answer 确定");
            Assert.DoesNotContain("搜索历史", Screen);
            Do("search 苹果");
            Assert.Contains("红富士苹果", Screen);
            Do("search 啤酒");
            Assert.Contains("没有找到与 啤酒 匹配的！", Screen);
            // Once text has been typed, an empty search is refused with an alert.
            Do("type 啤酒 ");
            Do("search ");
            Assert.Contains("!! 缺少关键词 | 关键词是必填项! | [OK]", Screen);
        }

        [Fact]
        public void J9_item_detail_shows_price_seller_delivery_time_related_items_and_sold_out()
        {
            // The share link boots straight into item 1.
            Start("sumao://share?itemid=1");
            Assert.Contains("¥12.8元", Screen);
            Assert.Contains("鲜果铺", Screen);
            Assert.Contains("下单预计", Screen);
            Assert.Contains("热销商品", Screen);
            Do("tap 西瓜");
            // Adding the sold-out related item only shows a toast.
            Do("tap 加购物车");
            Assert.Contains("~ 当前商品已被抢光，暂无库存，请等待重新上架。", Screen);
            // Item 22 shows the next-morning delivery text instead of an estimate.
            Start("sumao://share?itemid=22");
            Assert.Contains("21点前下单明早统一配送!", Screen);
            // With its detail images removed, item 3's page must still render, and going to a
            // related item and back keeps the related list the same length.
            Server.Shop.Items.Single(i => i.ID == 3).DetailImages.Clear();
            Start("sumao://share?itemid=3");
            Assert.Contains("下单预计", Screen);
            var related = Count("西瓜");
            Do("tap 西瓜");
            Do("back");
            Assert.Equal(related, Count("西瓜"));
        }

        [Fact]
        public void J10_photo_browser_opens_at_the_tapped_picture()
        {
            Start("sumao://share?itemid=1");
            Do("tap d1_x");
            // The browser opens at the tapped picture's index, with its full URL under the server
            // address.
            Assert.Contains("> [图片浏览] 1/2 " + Server.Url + "img/item1/d1_x.jpg", Screen);
            Do("tap d4");
            Assert.Contains("> [图片浏览] 2/2 " + Server.Url + "img/item1/d4.jpg\n> [图片浏览] 1/2", Screen);
        }

        [Fact]
        public void J11_adding_to_the_cart_asks_for_login_first()
        {
            Start();
            Do("tap add.png");
            Do("tap 加入购物车");
            // Adding without a login opens the login page first; after login the server holds a
            // single line, for item 1 with count 2.
            Assert.Contains("微信一键登录", Screen);
            Do("tap 微信一键登录");
            Do("tap add.png");
            Do("tap add.png 11");
            Do("tap 加入购物车");
            Assert.Contains("~ 加入购物车 成功", Screen);
            Assert.Equal((1, 2), Server.Shop.Carts.Select(c => (c.ItemId, c.Count)).Single());
        }

        [Fact]
        public void J12_buy_now_goes_to_the_order_confirmation()
        {
            Start();
            Login();
            Do("tab 首页");
            Do("tap 红富士苹果");
            Do("tap 立即购买");
            Do("tap close.png");
            Do("tap add.png");
            Do("tap 加入购物车");
            Assert.Contains("~ 加入购物车 成功", Screen);
            // Buy now opens the confirmation at 17.8, which is 12.8 plus 5 freight; with the
            // server down, the same path reports the failed add.
            Do("tap 立即购买");
            Do("tap 立即购买 2");
            Assert.Contains("== 确认定单 ==", Screen);
            Assert.Contains("红富士苹果", Screen);
            Assert.Contains("支付17.8元", Screen);
            Do("back");
            ServerDown();
            Do("tap 立即购买");
            Do("tap 立即购买 2");
            Assert.Contains("~ 加购物车失败!", Screen);
        }

        [Fact]
        public void J13_an_item_and_a_shop_are_shared_to_WeChat()
        {
            Start("sumao://share?itemid=1");
            Do("tap share.png");
            // Back dismisses the share choices without sharing.
            Do("back");
            Assert.DoesNotContain("微信分享", Screen);
            Do("tap share.png");
            Do("answer 分享到朋友圈");
            Assert.Contains("> [微信分享到朋友圈] 红富士苹果 | ", Screen);
            Assert.Contains("share.html?itemid=1", Screen);
            Do("tap 鲜果铺");
            Do("tap share.png");
            Do("answer 发送给朋友");
            Assert.Contains("> [微信发送给朋友] 【鲜果铺】-发现好店 | 当季水果蔬菜，产地直供 | https://www.shop.example/share.html?shopid=1", Screen);
        }

        [Fact]
        public void J14_J15_the_shop_page_lists_its_items_and_reaches_the_seller()
        {
            Start("sumao://share?itemid=1");
            Do("tap 鲜果铺");
            Assert.Contains("== 鲜果铺 ==", Screen);
            Assert.Contains("配送时段：8至22点", Screen);
            Assert.Contains("红富士苹果", Screen);
            Assert.DoesNotContain("五花肉", Screen);
            // The service button opens a chat link carrying the seller's number.
            Do("tap [客服]");
            Assert.Contains("> [打开] mqqwpa://im/chat?chat_type=wpa&uin=10000011", Screen);
        }

        [Fact]
        public void J16_J17_J18_J19_the_cart_groups_by_seller_sums_with_freight_deletes_and_checks_out()
        {
            Start();
            Do("tab 购物车");
            Do("tap 一键登录");
            Do("tap 微信一键登录");
            Assert.Contains("购物车空荡荡的", Screen);
            Assert.DoesNotContain("一键登录", Screen);
            // The cart is loaded while the server is off; after it is back, the categories still
            // load.
            ServerDown();
            Do("tab 首页");
            Do("tab 购物车");
            ServerBack();
            Do("tab 分类");
            Assert.Contains("红富士苹果", Screen);
            Do("tab 首页");
            Do("tap add.png");
            Do("tap 加入购物车");
            Do("tab 分类");
            Do("tab 肉类冷鲜");
            Do("tap add.png");
            Do("tap 加入购物车");
            // Apple's line is unchecked on the server, so the cart opens with only the meat group
            // counted, 33.00 including its 5 freight.
            Server.Shop.Carts.Single(c => c.ItemId == 1).IsChecked = false;
            Do("tab 购物车");
            Assert.Contains("含5元运费", Screen);
            Assert.Equal(1, Count("运费5元"));
            // Checking apple adds 12.8 + 5 = 17.8 to 33.00, giving 50.80.
            Do("tap [ ] 2");
            Assert.Contains("30元起免费送", Screen);
            Assert.Contains("50元起免费送", Screen);
            Assert.Contains("¥17.8元", Screen);
            Assert.Contains("支付50.80元", Screen);
            // Two more taps make apple 38.4, three at 12.8, which passes its 30 free-delivery line
            // and drops the freight: 38.4 + 33.00 = 71.40.
            Do("tap add.png");
            Do("tap add.png");
            Assert.Contains("¥38.4元", Screen);
            Assert.Contains("支付71.40元", Screen);
            // Unchecking apple brings the total back to 33.00, and deleting its line leaves only
            // the meat to pay for.
            Do("tap [x] 2");
            Assert.Contains("支付33.00元", Screen);
            Do("swipe 红富士苹果 删除");
            Assert.Contains("~ 删除成功", Screen);
            Assert.DoesNotContain("红富士苹果", Screen);
            Do("tap 支付33.00元");
            Assert.Contains("== 确认定单 ==", Screen);
            Assert.Contains("五花肉", Screen);
        }

        [Fact]
        public void J20_the_confirmed_order_carries_address_note_and_freight()
        {
            Start();
            Login();
            AddFirstItemToCart();
            // WeChatAnswersPaid is not called, so the payment is cancelled and leaves an unpaid
            // order that holds the note, the address and 17.8, which is 12.8 + 5.
            Do("tap 支付17.80元");
            Assert.Contains("阿花 13800000001 潮州恒大城 3栋1201", Screen);
            Do("type 给卖家留言 放门口");
            Do("tap 支付17.8元");
            Assert.Contains("~ 支付取消", Screen);
            var order = Server.Shop.Orders.Last();
            Assert.Equal(("放门口", "阿花 13800000001 潮州恒大城 3栋1201", 5, 17.8m, (int)OrderStatus.待支付), (order.Note, order.AddRess, order.Freight, order.TotalFee, order.PayStatus));
            AddFirstItemToCart();
            Do("tab 分类");
            Do("tab 肉类冷鲜");
            Do("tap add.png");
            Do("tap 加入购物车");
            Do("tab 购物车");
            // The meat is marked sold out after it was added: payment fails, no new order is
            // stored, and both cart lines stay.
            Server.Shop.Items.Single(i => i.Title == "五花肉").SoldOut = true;
            Do("tap 支付");
            Do("tap 支付");
            Assert.Contains("!! 失败 | 五花肉已抢光", Screen);
            Assert.Equal(order, Server.Shop.Orders.Last());
            Assert.Equal(2, Server.Shop.Carts.Count);
        }

        [Fact]
        public void J21_orders_are_listed_by_status_tab_and_paged()
        {
            var seed = Server.Shop.Orders.First(o => o.OutTradeNo == "T1004");
            // Twelve more cancelled orders (status 2) are added before the app starts, on top of
            // the one already seeded.
            for (int i = 0; i < 12; i++)
                Server.Shop.Orders.Add(new Server.OrderRow { ID = Server.Shop.NextId(), OutTradeNo = "P" + i, OpenId = "o-buyer", SellerId = 3, SellerName = "邻里百货", PayStatus = 2, CreateTime = DateTime.Now.AddDays(-1), CartItemList = seed.CartItemList });
            StartLoggedIn();
            Do("tap 全部订单");
            // The first page shows 11 cancelled orders; more brings all 13 and the end marker.
            Assert.Equal(1 + 10, Count("已取消"));
            Do("more");
            Assert.Equal(1 + 12, Count("已取消"));
            Assert.Contains("已全部完成加载", Screen);
            Do("tap 配送中");
            Assert.Equal(2, Count("潮州柑") + Count("海南香蕉"));
            Do("tap 售后");
            Assert.Contains("退款中", Screen);
            Assert.DoesNotContain("海南香蕉", Screen);
            // The tab switch fails while the server is down; once it is back, more loads the two
            // delivering orders without repeating them.
            ServerDown();
            Do("tap 配送中");
            ServerBack();
            Do("more");
            Assert.Equal(2, Count("潮州柑") + Count("海南香蕉"));
        }

        [Fact]
        public void J22_J23_an_unpaid_order_is_paid_again_or_cancelled()
        {
            StartLoggedIn();
            Do("tap 待付款");
            Do("tap 马上付款");
            // Paying again stores a prepay id, but with no paid answer the status stays unpaid.
            var order = Server.Shop.Order("T1005");
            Assert.NotNull(order.PrepayId);
            Assert.Equal((int)OrderStatus.待支付, order.PayStatus);
            Do("tap 番茄");
            // Cancelling sets the server status to cancelled and drops the order from the unpaid
            // list.
            Do("tap 取消定单");
            Do("answer 确定");
            Assert.Contains("~ 取消定单成功!", Screen);
            Assert.Equal((int)OrderStatus.已取消, order.PayStatus);
            Assert.DoesNotContain("番茄", Screen);
        }

        [Fact]
        public void J24_J25_a_finished_order_is_bought_again_or_deleted()
        {
            StartLoggedIn();
            Do("tap 成功");
            // Buy again fills the cart page with the order's items; deleting the order only sets
            // its Deleted flag on the server.
            Do("tap 再次购买");
            Assert.Contains("== 购物车 ==", Screen);
            Assert.Contains("薯片", Screen);
            Do("back");
            Do("tap delete.png");
            Do("answer 我确定");
            Assert.Contains("~ 删除成功", Screen);
            Assert.True(Server.Shop.Order("T1004").Deleted);
        }

        [Fact]
        public void J26_order_detail_counts_down_an_unpaid_order_and_offers_the_actions_of_its_status()
        {
            StartLoggedIn();
            Do("tap 待付款");
            Do("tap 番茄");
            // The countdown needs real time to pass, and Do(null) reads the screen again without a
            // command.
            Thread.Sleep(1200);
            Do(null);
            Assert.Contains("分", Screen);
            Assert.Contains("秒后订单将自动关闭!", Screen);
            Assert.Contains("微信支付16元", Screen);
            Do("tap 拨打电话");
            Assert.Contains("> [拨号] 13800000011", Screen);
            // After viewing a picture and going back, the page still offers the 16 yuan WeChat
            // payment.
            Do("tap item5_200w");
            Do("back");
            Thread.Sleep(1200);
            Assert.Contains("微信支付16元", Do(null));
            Do("back");
            Do("tap 全部");
            Do("tap 潮州柑");
            // An order waiting for shipping offers delete and after-sale, but no payment.
            Assert.Contains("订单状态:待发货", Screen);
            Assert.Contains("删除定单", Screen);
            Assert.Contains("申请售后", Screen);
            Assert.DoesNotContain("微信支付", Screen);
        }

        [Fact]
        public void J27_my_receipt_QR_code_is_shown_for_the_deliveryman()
        {
            StartLoggedIn();
            Do("tap 收货二维码");
            Assert.Contains("请配送员扫码完成配送", Screen);
            // The screen shows the same OID= content that the QR unit test decodes.
            Assert.Contains("OID=o-buyer", Screen);
        }

        [Fact]
        public void J28_a_refund_needs_a_reason_and_carries_the_uploaded_screenshot()
        {
            // A three-byte temp file serves as the picked photo.
            var shot = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllBytes(shot, new byte[] { 1, 2, 3 });
            StartLoggedIn();
            Do("tap 全部订单");
            Do("tap 潮州柑");
            Do("tap 申请售后");
            Assert.Contains("退款金额:35.50元", Screen);
            Do("tap upload.png");
            Do("answer 照片库");
            Do("photo " + shot);
            Assert.Contains("~ 上传成功!", Screen);
            Do("tap 申请退款");
            // Without a reason, the request is refused with a toast.
            Assert.Contains("~ 请选择退款原因！", Screen);
            Do("tap 请选择");
            Do("pick 退款 其它");
            Do("tap 申请退款");
            Assert.Contains("!! 申请退款成功", Screen);
            var refund = Server.Shop.Refunds.Single();
            // The stored refund carries the order's full 35.5, the reason and an upload path, and
            // the order moves to refunding.
            Assert.Equal(("T1001", "其它", 35.5m), (refund.OutTradeNo, refund.RefundDesc, refund.RefundFee));
            Assert.StartsWith("Upload/Refund/", refund.RefoundShot);
            Assert.Equal((int)OrderStatus.退款中, Server.Shop.Order("T1001").PayStatus);
            Do("answer OK");
            Do("tap 配送中");
            Do("tap 海南香蕉");
            Do("tap 申请售后");
            // The second order's form starts without the earlier upload, and with the server down
            // the request reports failure.
            Assert.DoesNotContain("Upload/Refund", Screen);
            ServerDown();
            Do("tap 请选择");
            Do("pick 退款 其它");
            Do("tap 申请退款");
            Assert.Contains("!! 申请退款失败", Screen);
        }
    }
}
