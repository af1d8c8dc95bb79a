/*
 * Tests for the backend routes, called through the app's own HttpHelper rather than raw HTTP.
 * xUnit builds a new instance for each test, so InitializeAsync starts a seeded ShopServer on
 * loopback for each one and DisposeAsync stops it. COM.ServiceUrl is static and is pointed at that
 * server before any call. Each test walks one family of routes, from the request to what the
 * server then returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LanviVio.Code;
using LanviVio.Server;
using MyModels;
using Newtonsoft.Json;
using Xunit;

namespace LanviVio.Tests
{
    /// <summary>The backend stand-in on loopback, asked through the app's own HttpHelper.</summary>
    public class ServerRoutesTests : IAsyncLifetime
    {
        ShopServer server;
        readonly HttpHelper http = new HttpHelper();

        public async Task InitializeAsync()
        {
            server = await ShopServer.StartAsync();
            // COM.ServiceUrl and COM.User are static, so each test resets them to the server it
            // just started and to the seeded buyer.
            COM.ServiceUrl = server.ServiceUrl;
            COM.User = new UserInfo { OpenId = "o-buyer", NickName = "阿花" };
        }

        public Task DisposeAsync() => server.StopAsync();

        [Fact]
        public async Task Item_lists_page_from_one_and_report_their_totals()
        {
            // 31 items at 10 per page give 4 pages; page 3 is still full, which leaves one item
            // for page 4.
            var first = await http.ItemsApi_LoadMore(new SearchReq { PageIndex = 1 }, false);
            var last = await http.ItemsApi_LoadMore(new SearchReq { PageIndex = 3 }, false);
            Assert.Equal((31, 4, 10, 10), (first.TotalAmount, first.TotalPage, first.ItemList.Count, last.ItemList.Count));
            Assert.All(first.ItemList, i => Assert.NotNull(i.Seller));

            // SearchItemsBySales acts as a sort key, not a keyword: the list must already be in
            // descending Sales order.
            var bySales = (await http.ItemsApi_LoadMore(new SearchReq { PageIndex = 1, QueryParameter = "SearchItemsBySales" }, false)).ItemList;
            Assert.Equal(bySales.OrderByDescending(i => i.Sales).Select(i => i.ID), bySales.Select(i => i.ID));
            // A category name limits the list to one seller's items, and so does SellerId.
            Assert.All((await http.ItemsApi_LoadMore(new SearchReq { PageIndex = 1, QueryParameter = "肉类冷鲜" }, false)).ItemList, i => Assert.Equal(2, i.Seller.ID));
            Assert.All((await http.ItemsApi_LoadMore(new SearchReq { PageIndex = 1, SellerId = 4 }, false)).ItemList, i => Assert.Equal("粮油批发", i.Seller.SellerName));

            Assert.Equal(12, (await http.ItemsApi_Search(new SearchReq { PageIndex = 1, QueryParameter = "果蔬" })).TotalAmount);
            // A search with no hits answers 0 and an empty list, not null.
            var none = await http.ItemsApi_Search(new SearchReq { PageIndex = 1, QueryParameter = "啤酒" });
            Assert.Equal(0, none.TotalAmount);
            Assert.Empty(none.ItemList);

            var detail = await http.ItemsApi_GetItemDetail(1);
            Assert.Contains(detail.IT.DetailImages, d => d.IsCarouselImg);
            Assert.Equal(1, detail.IT.Seller.ID);
            Assert.NotEmpty(detail.Items);
        }

        [Fact]
        public async Task Cart_lines_merge_by_item_and_bring_their_sellers()
        {
            var apple = (await http.ItemsApi_GetItemDetail(1)).IT;
            // Both calls add item 1, and the cart merges them into one line of 2 + 1 = 3.
            Assert.True(await http.Cart_AddToCartByList(new List<CartItem> { COM.AddToCatByItem(apple, 2) }));
            Assert.True(await http.Cart_AddToCart(COM.AddToCatByItem(apple, 1)));
            var cart = await http.Cart_GetCartList();
            var line = Assert.Single(cart.CartList);
            Assert.Equal((1, 3), (line.ItemId, line.Count));
            Assert.Equal(1, Assert.Single(cart.Sellerlist).ID);
            Assert.True(await http.Cart_DeleteByIds(line.ID.ToString()));
            Assert.Empty((await http.Cart_GetCartList()).CartList);
            // Deleting an id that is already gone reports false.
            Assert.False(await http.Cart_DeleteByIds(line.ID.ToString()));
        }

        [Fact]
        public async Task Paying_makes_unpaid_orders_with_freight_empties_the_cart_and_refuses_sold_out_items()
        {
            var apple = (await http.ItemsApi_GetItemDetail(1)).IT;
            await http.Cart_AddToCartByList(new List<CartItem> { COM.AddToCatByItem(apple, 2) });
            // An order for seller 1 is built from the current cart lines.
            var order = new PayOrder { OpenId = "o-buyer", SellerId = 1, CartItemList = (await http.Cart_GetCartList()).CartList, AddRess = "阿花 13800000001" };
            var pay = await http.GoToWeChatPay(new List<PayOrder> { order });
            Assert.NotNull(pay.prepay_id);
            // Once a prepay id is issued, the cart is empty.
            Assert.Empty((await http.Cart_GetCartList()).CartList);

            var unpaid = (await http.PayOrder_SearchOrderByStatu(new SearchReq { PageIndex = 1, PageSize = 15, OpenId = "o-buyer", QueryParameter = "1" })).ItemList;
            var made = unpaid.Single(o => o.CartItemList.Any(l => l.ItemId == 1));
            // 2 × 12.8 = 25.6 of goods, plus 5 freight, is stored as 30.6.
            Assert.Equal((5, 2 * 12.8m + 5), (made.Freight, made.TotalFee));

            var melon = (await http.ItemsApi_GetItemDetail(6)).IT;
            // Item 6 is sold out: no prepay id comes back, and the reason arrives in noce_str.
            var soldOut = await http.GoToWeChatPay(new List<PayOrder> { new PayOrder { OpenId = "o-buyer", SellerId = 1, CartItemList = { COM.AddToCatByItem(melon, 1) } } });
            Assert.Null(soldOut.prepay_id);
            Assert.Contains("已抢光", soldOut.noce_str);

            // Cancelling works once and a second try on the same order is refused; the cancelled
            // order then lists under tab 2 and can no longer be paid.
            Assert.True(await http.PayOrder_CancelOrderById(made.ID));
            Assert.False(await http.PayOrder_CancelOrderById(made.ID));
            var cancelled = (await http.PayOrder_SearchOrderByStatu(new SearchReq { PageIndex = 1, PageSize = 15, OpenId = "o-buyer", QueryParameter = "2" })).ItemList;
            Assert.Contains(cancelled, o => o.ID == made.ID);
            Assert.Null((await http.GoToWeChatPay(new List<PayOrder> { made })).prepay_id);
        }

        [Theory]
        [InlineData("0", 5)]
        [InlineData("3", 2)]
        [InlineData("6", 1)]
        public async Task Order_tabs_group_their_statuses(string tab, int count)
        {
            // For the seeded o-buyer orders, tab 0 counts 5, tab 3 counts 2 and tab 6 counts 1.
            var resp = await http.PayOrder_SearchOrderByStatu(new SearchReq { PageIndex = 1, PageSize = 15, OpenId = "o-buyer", QueryParameter = tab });
            Assert.Equal(count, resp.TotalAmount);
        }

        [Fact]
        public async Task Delivery_runs_from_pickup_to_done_and_refunds_need_a_refund_request()
        {
            // The courier calls run as o-courier, who is set on COM.User.
            COM.User = new UserInfo { OpenId = "o-courier", NickName = "小李" };
            Assert.True(await http.Admin_IsDeliveryman("o-courier"));
            // Starting to ship T1001 succeeds once; a second start is not answered true.
            Assert.Equal("true", await http.Admin_StartShipping("T1001"));
            Assert.NotEqual("true", await http.Admin_StartShipping("T1001"));
            // Scanning a buyer without confirming lists their trade numbers after TIDS=;
            // confirming answers SUCCESS, and scanning again afterwards gives ERROR=.
            Assert.StartsWith("TIDS=", await http.Admin_EndShipping_ByScanner("o-buyer"));
            Assert.Equal("SUCCESS", await http.Admin_EndShipping_ByScanner("o-buyer", true));
            Assert.StartsWith("ERROR=", await http.Admin_EndShipping_ByScanner("o-buyer"));

            var list = await http.Admin_OrderList(new SearchReq { PageIndex = 1, PageSize = 10, OpenId = "o-courier", QueryParameter = "0" });
            // The courier's list then totals 3, with 3 finished.
            Assert.Equal((3, 3), (list.TotalAmount, list.FinishedDelivery));

            // Binding a seller by name and password gives seller 1; a wrong password gives 0.
            var seller = await http.BindingSeller("鲜果铺", "guo123");
            Assert.Equal(1, seller.SellerId);
            Assert.Equal(0, (await http.BindingSeller("鲜果铺", "wrong")).SellerId);

            // ApplyRefund_APP errors until a refund request for the order is stored; a request for
            // T1005 is not accepted.
            Assert.Contains("error", await http.ApplyRefund_APP("T1001"));
            Assert.Equal("true", await http.PayOrder_ApplyRefund(new Refund { OutTradeNo = "T1001", OpenId = "o-buyer", RefundDesc = "其它" }));
            Assert.DoesNotContain("error", await http.ApplyRefund_APP("T1001"));
            Assert.NotEqual("true", await http.PayOrder_ApplyRefund(new Refund { OutTradeNo = "T1005" }));
        }

        [Fact]
        public async Task Login_keeps_the_users_addresses_and_edits()
        {
            // Login sends the WeChat profile, but the stored nickname and address are kept; a user
            // without an openid gets null.
            var user = await http.UserInfo_Update(JsonConvert.SerializeObject(new UserInfo { OpenId = "o-buyer", NickName = "微信名" }));
            Assert.Equal(("阿花", "潮州恒大城"), (user.NickName, user.AddressList.Single().Village));
            Assert.Null(await http.UserInfo_Update(JsonConvert.SerializeObject(new UserInfo())));

            // A new address comes back with an id and a modify time within the last minute.
            var added = await http.UserInfo_AddressModify(new AddRess { UserInfoID = user.ID, NickName = "阿花", Phone = "13900000000", Village = "潮州湘桥阳光花园", AddDetail = "1栋" });
            Assert.True(added.ID > 0);
            Assert.True(added.ModifyTime > DateTime.Now.AddMinutes(-1));
            Assert.True(await http.UserInfo_AddressDeleteById(added.ID));

            // UserInfo_UpdateNickNameOrSex sends the changed user, and logging in again reads back
            // the stored sex.
            COM.User = user;
            user.Sex = "保密";
            Assert.True(await http.UserInfo_UpdateNickNameOrSex(user));
            Assert.Equal("保密", (await http.UserInfo_Update(JsonConvert.SerializeObject(new UserInfo { OpenId = "o-buyer" }))).Sex);
        }
    }
}
