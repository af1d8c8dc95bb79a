// Stand-in for the shop's web API (COM.ServiceUrl = <Url>api/{0}) and for WeChat's sign-in server
// (WxHttpHelp's sns/oauth2/access_token and sns/userinfo under <Url>wx/), which can't be had here.
// It answers every route the app calls as HttpHelper expects: bare true/false and other text
// replies, JSON bodies with PascalCase names, lists never null (but for an order search with no
// match), 1-based paging. Bound to 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using MyModels;
using Newtonsoft.Json;

namespace LanviVio.Server
{
    public class ShopServer
    {
        WebApplication app;
        public Shop Shop { get; private set; }
        /// <summary>http://127.0.0.1:port/</summary>
        public string Url { get; private set; }
        public string ServiceUrl => Url + "api/{0}";
        public string WeChatApiUrl => Url + "wx/";
        readonly string uploads = Path.Combine(Path.GetTempPath(), "lanvivio-uploads-" + Guid.NewGuid().ToString("N"));

        /// <summary>Starts on a loopback port (0: a free one) with the shop loaded from the seed file.</summary>
        public static async Task<ShopServer> StartAsync(int port = 0, string seedFile = null)
        {
            var server = new ShopServer();
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
            server.app = builder.Build();
            server.Map();
            await server.app.StartAsync();
            var address = server.app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            server.Url = address.TrimEnd('/') + "/";
            server.Shop = new Shop(seedFile ?? Path.Combine(AppContext.BaseDirectory, "seed.json"), server.Url);
            return server;
        }

        public Task StopAsync() => app.StopAsync();

        static IResult Text(string s) => Results.Text(s, "text/plain; charset=utf-8");
        static IResult Bool(bool b) => Text(b ? "true" : "false");
        static IResult Json(object o) => Results.Text(JsonConvert.SerializeObject(o), "application/json; charset=utf-8");

        static async Task<T> Body<T>(HttpRequest request)
        {
            using (var reader = new StreamReader(request.Body))
                return JsonConvert.DeserializeObject<T>(await reader.ReadToEndAsync());
        }

        /// <summary>Each request sees and changes the shop under one lock.</summary>
        void Get(string route, Func<IQueryCollection, IResult> handle) =>
            app.MapGet(route, (HttpRequest r) => { lock (Shop.Gate) { Shop.CloseExpired(); return handle(r.Query); } });

        void Post<T>(string route, Func<T, IQueryCollection, IResult> handle) =>
            app.MapPost(route, async (HttpRequest r) => { var body = await Body<T>(r); lock (Shop.Gate) { Shop.CloseExpired(); return handle(body, r.Query); } });

        void Map()
        {
            var blank = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");
            // Every image path gets the same bytes here, so no real picture is ever served.
            app.MapGet("/img/{**path}", () => Results.Bytes(blank, "image/png"));
            // Any download gets those same image bytes under the APK content type.
            app.MapGet("/api/Download/{file}", () => Results.Bytes(blank, "application/vnd.android.package-archive"));
            app.MapGet("/api/Upload/Refund/{file}", (string file) =>
                File.Exists(Path.Combine(uploads, Path.GetFileName(file))) ? Results.File(Path.Combine(uploads, Path.GetFileName(file)), "image/jpeg") : Results.NotFound());
            Get("/api/Version/Version_GetNewVersion", q => Json(Shop.Version));

            // ---- items ----
            Post<SearchReq>("/api/ItemsApi/ItemsApi_LoadMore", (req, q) => Json(Shop.Page(Shop.ItemsFor(req).Select(Shop.Show), req)));
            Post<SearchReq>("/api/ItemsApi/ItemsApi_Search", (req, q) =>
            {
                var key = req.QueryParameter ?? "";
                return Json(Shop.Page(Shop.Items.Where(i => i.Title.Contains(key) || i.Category.Contains(key)).Select(Shop.Show), req));
            });
            Get("/api/ItemsApi/ItemsApi_GetItemDetail", q =>
            {
                var item = Shop.Items.FirstOrDefault(i => i.ID.ToString() == q["ItemId"]);
                var hot = Shop.Items.OrderByDescending(i => i.Sales).Take(28).Select(Shop.Show).ToList();
                return Json(new ItemAndList { IT = item == null ? new Item() : Shop.Show(item), Items = hot });
            });
            Get("/api/ItemsApi/ItemsApi_GetSellerId", q => Json(Shop.SellerOf(int.TryParse(q["id"], out var id) ? id : 0)));

            // ---- cart ----
            Get("/api/Cart/Cart_GetCartList", q =>
            {
                var lines = Shop.Carts.Where(c => c.OpenId == q["OpenId"]).ToList();
                foreach (var line in lines)
                {
                    var item = Shop.Items.First(i => i.ID == line.ItemId);
                    (line.Title, line.Image, line.Price) = (item.Title, item.Image, item.Price);
                }
                var sellers = lines.Select(l => l.SellerId).Distinct().Select(Shop.SellerOf).ToList();
                return Json(new CartRequestModel { CartList = lines, Sellerlist = sellers });
            });
            Post<List<CartItem>>("/api/Cart/Cart_AddToCartByList", (lines, q) =>
            {
                if (lines.Any(l => string.IsNullOrEmpty(l.OpenId) || Shop.Items.All(i => i.ID != l.ItemId)))
                    return Bool(false);
                foreach (var l in lines)
                {
                    var same = Shop.Carts.FirstOrDefault(c => c.OpenId == l.OpenId && c.ItemId == l.ItemId);
                    if (same != null) same.Count += l.Count;
                    else Shop.Carts.Add(Shop.Line(l.OpenId, Shop.Items.First(i => i.ID == l.ItemId), l.Count));
                }
                return Bool(true);
            });
            Post<CartItem>("/api/Cart/Cart_AddToCartByOne", (l, q) =>
            {
                var item = Shop.Items.FirstOrDefault(i => i.ID == l.ItemId);
                if (item == null || string.IsNullOrEmpty(l.OpenId)) return Text("0");
                var line = Shop.Line(l.OpenId, item, l.Count);
                Shop.Carts.Add(line);
                return Text(line.ID.ToString());
            });
            Get("/api/Cart/Cart_DeleteByIds", q =>
            {
                var ids = q["ids"].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
                return Bool(Shop.Carts.RemoveAll(c => ids.Contains(c.ID)) > 0);
            });

            // ---- buyer's orders ----
            Post<SearchReq>("/api/PayOrder/PayOrder_SearchOrderByStatu", (req, q) =>
            {
                var statuses = Shop.StatusesFor(req.QueryParameter);
                var page = Shop.Page<PayOrder>(Shop.Orders.Where(o => o.OpenId == req.OpenId && !o.Deleted && statuses.Contains(o.PayStatus))
                    .OrderByDescending(o => o.CreateTime), req);
                // No matching order at all is answered with no list, which the app shows as 找不到相关定单.
                if (page.TotalAmount == 0) page.ItemList = null;
                return Json(page);
            });
            Get("/api/PayOrder/PayOrder_CancelOrderById", q =>
            {
                var order = Shop.Orders.FirstOrDefault(o => o.ID.ToString() == q["id"] && o.PayStatus == (int)OrderStatus.待支付);
                if (order != null) order.PayStatus = (int)OrderStatus.已取消;
                return Bool(order != null);
            });
            Get("/api/PayOrder/PayOrder_DeleteOrderById", q =>
            {
                var order = Shop.Orders.FirstOrDefault(o => o.ID.ToString() == q["id"]);
                if (order != null) order.Deleted = true;
                return Bool(order != null);
            });
            Post<Refund>("/api/PayOrder/PayOrder_ApplyRefund", (refund, q) =>
            {
                var order = Shop.Order(refund.OutTradeNo);
                if (order == null) return Text("订单不存在");
                if (order.PayStatus < (int)OrderStatus.待发货 || order.PayStatus > (int)OrderStatus.交易成功) return Text("此订单状态不能申请退款");
                refund.RefundStatus = false;
                Shop.Refunds.Add(refund);
                order.PayStatus = (int)OrderStatus.退款中;
                return Bool(true);
            });
            app.MapPost("/api/PayOrder/PayOrder_RefundUploadShot", async (HttpRequest r) =>
            {
                var file = (await r.ReadFormAsync()).Files["file"];
                if (file == null) return Text("");
                Directory.CreateDirectory(uploads);
                var name = Guid.NewGuid().ToString("N") + ".jpg";
                using (var f = File.Create(Path.Combine(uploads, name)))
                    await file.CopyToAsync(f);
                return Text("Upload/Refund/" + name);
            });

            // ---- WeChat pay ----
            Post<List<PayOrder>>("/api/WeChatPay/PayByWeChat", (orders, q) =>
            {
                var payment = new WechatPayment();
                var paying = new List<OrderRow>();
                var found = orders.Select(o => (o, old: Shop.Orders.FirstOrDefault(x => (o.ID > 0 && x.ID == o.ID) || (o.OutTradeNo != null && x.OutTradeNo == o.OutTradeNo)))).ToList();
                // Every line of every new order is checked before any order is made: one sold-out line records nothing.
                var gone = found.Where(f => f.old == null).SelectMany(f => f.o.CartItemList)
                    .Select(l => (line: l, item: Shop.Items.FirstOrDefault(i => i.ID == l.ItemId))).FirstOrDefault(x => x.item == null || x.item.SoldOut);
                if (gone.line != null) { payment.noce_str = (gone.item?.Title ?? gone.line.Title) + "已抢光"; return Json(payment); }
                foreach (var (o, old) in found)
                {
                    if (old != null)
                    {
                        if (old.PayStatus != (int)OrderStatus.待支付) { payment.noce_str = "订单已超时或已关闭"; return Json(payment); }
                        paying.Add(old);
                        continue;
                    }
                    var items = o.CartItemList.Select(l => (line: l, item: Shop.Items.First(i => i.ID == l.ItemId))).ToList();
                    var order = new OrderRow
                    {
                        ID = Shop.NextId(), OpenId = o.OpenId, SellerId = o.SellerId, PayStatus = (int)OrderStatus.待支付, CreateTime = DateTime.Now,
                        AddRess = o.AddRess, Phone = o.Phone, Note = o.Note
                    };
                    order.OutTradeNo = DateTime.Now.ToString("yyyyMMddHHmmss") + order.ID;
                    Shop.Price(order, items.Select(x => Shop.Line(o.OpenId, x.item, x.line.Count)).ToList());
                    Shop.Orders.Add(order);
                    Shop.Carts.RemoveAll(c => c.OpenId == o.OpenId && items.Any(x => x.item.ID == c.ItemId));
                    paying.Add(order);
                }
                // The prepay_id is made up here, not issued by WeChat Pay's unified order.
                payment.prepay_id = "wx" + Guid.NewGuid().ToString("N");
                payment.noce_str = Guid.NewGuid().ToString("N").Substring(0, 16);
                paying.ForEach(p => p.PrepayId = payment.prepay_id);
                return Json(payment);
            });
            // WeChat's payment notice: the orders of that prepay are paid and their items count as sold.
            Get("/api/WeChatPay/PayNotify", q =>
            {
                // Reached here as a GET keyed by prepay_id and answered with bare text, whereas
                // WeChat Pay posts a signed XML notice naming the trade number.
                foreach (var o in Shop.Orders.Where(o => o.PrepayId == q["prepay_id"] && o.PayStatus == (int)OrderStatus.待支付))
                {
                    o.PayStatus = (int)OrderStatus.PaySuccess;
                    foreach (var l in o.CartItemList)
                        Shop.Items.First(i => i.ID == l.ItemId).Sales += l.Count;
                }
                return Text("SUCCESS");
            });
            Get("/api/WeChatPay/ApplyRefund_APP", q =>
            {
                var order = Shop.Order(q["OutTradeNo"]);
                if (order == null || order.PayStatus != (int)OrderStatus.退款中) return Text("error:订单不在退款中");
                // The refund is marked done at once; no money is returned through WeChat Pay here.
                order.PayStatus = (int)OrderStatus.已退款;
                foreach (var r in Shop.Refunds.Where(r => r.OutTradeNo == order.OutTradeNo))
                    r.RefundStatus = true;
                return Text("SUCCESS");
            });

            // ---- users and addresses ----
            Post<UserInfo>("/api/UserInfo/UserInfo_Update", (u, q) =>
            {
                if (string.IsNullOrEmpty(u?.OpenId)) return Text("null");
                var user = Shop.Users.FirstOrDefault(x => x.OpenId == u.OpenId);
                if (user == null)
                {
                    user = new UserInfo { ID = Shop.NextId(), OpenId = u.OpenId, NickName = u.NickName, Sex = u.Sex, CreateTime = DateTime.Now };
                    Shop.Users.Add(user);
                }
                (user.HeadImg, user.Area, user.Province, user.City, user.Country, user.Unionid, user.Language) = (u.HeadImg, u.Area, u.Province, u.City, u.Country, u.Unionid, u.Language);
                user.LastLoginTime = DateTime.Now;
                return Json(user);
            });
            Post<UserInfo>("/api/UserInfo/UserInfo_UpdateNickNameOrSex", (u, q) =>
            {
                var user = Shop.Users.FirstOrDefault(x => x.OpenId == u.OpenId);
                if (user != null) (user.NickName, user.Sex) = (u.NickName, u.Sex);
                return Bool(user != null);
            });
            Post<AddRess>("/api/UserInfo/UserInfo_AddressModify", (a, q) =>
            {
                var saved = a.ID == 0 ? null : Shop.Users.SelectMany(u => u.AddressList).FirstOrDefault(x => x.ID == a.ID);
                if (saved == null)
                {
                    var user = Shop.Users.FirstOrDefault(u => u.ID == a.UserInfoID);
                    if (user == null) return Json(new AddRess());
                    saved = new AddRess { ID = Shop.NextId(), UserInfoID = user.ID };
                    user.AddressList.Add(saved);
                    user.Phone = a.Phone;
                }
                (saved.NickName, saved.Phone, saved.Village, saved.AddDetail, saved.ModifyTime) = (a.NickName, a.Phone, a.Village, a.AddDetail, DateTime.Now);
                return Json(saved);
            });
            Get("/api/UserInfo/UserInfo_AddressDeleteById", q => Bool(Shop.Users.Sum(u => u.AddressList.RemoveAll(a => a.ID.ToString() == q["Id"])) > 0));
            Post<JoinUs>("/api/UserInfo/UserInfo_JoinUs", (j, q) =>
            {
                Shop.JoinRequests.Add(j);
                return Bool(true);
            });

            // ---- back office ----
            Get("/api/BindingSeller", q =>
            {
                var s = Shop.Sellers.FirstOrDefault(x => x.SellerName == q["SellerName"] && x.PassWord == q["PassWord"]);
                return Json(new SellerInfo { SellerId = s?.ID ?? 0, SellerName = s?.SellerName });
            });
            Get("/api/Admin/Admin_IsDeliveryman", q => Bool(Shop.Deliverymen.ContainsKey(q["OpenId"].ToString())));
            Get("/api/Admin/Admin_AddDeliveryman", q =>
            {
                if (string.IsNullOrEmpty(q["OpenId"])) return Text("缺少OpenId");
                Shop.Deliverymen[q["OpenId"]] = q["NickName"];
                return Text("success");
            });
            Post<SearchReq>("/api/Admin/Admin_OrderList", (req, q) =>
            {
                var since = DateTime.Today.AddDays(-(int.TryParse(req.QueryParameter, out var days) ? days : 0));
                var orders = Shop.Orders.Where(o => o.CreateTime >= since && (req.SellerId > 0
                    ? o.SellerId == req.SellerId && o.PayStatus >= (int)OrderStatus.待发货
                    : o.PXOpenId != null && o.PXOpenId == req.OpenId)).OrderByDescending(o => o.CreateTime).ToList();
                var resp = new SearchRespDelivery<PayOrderNotify> { FinishedDelivery = orders.Count(o => o.PayStatus == (int)OrderStatus.交易成功) };
                return Json(Shop.Page<PayOrderNotify>(orders, req, resp));
            });
            Get("/api/Admin/Admin_StartShipping", q =>
            {
                var order = Shop.Order(q["OutTradeNo"]);
                if (order == null) return Text("没有此订单");
                if (order.PayStatus != (int)OrderStatus.待发货) return Text("订单不是待发货状态");
                (order.PayStatus, order.PXOpenId, order.PXNickName, order.StartPXTime) = ((int)OrderStatus.配送中, q["PXOpenId"], q["NickName"], DateTime.Now);
                return Bool(true);
            });
            Get("/api/Admin/Admin_EndShipping_ByScanner", q =>
            {
                var buyer = q["OpenId"].ToString();
                var orders = Shop.Orders.Where(o => o.PXOpenId == q["PXOpenId"] && o.PayStatus == (int)OrderStatus.配送中 && (buyer == "" || o.OpenId == buyer)).ToList();
                if (orders.Count == 0) return Text("ERROR=没有您正在配送给此用户的订单");
                if (orders.Count > 1 && !string.Equals(q["multipleOrderConfirm"], "true", StringComparison.OrdinalIgnoreCase))
                    return Text("TIDS=" + string.Join(",", orders.Select(o => o.OutTradeNo)));
                orders.ForEach(o => (o.PayStatus, o.EndPXTime) = ((int)OrderStatus.交易成功, DateTime.Now));
                return Text("SUCCESS");
            });
            Get("/api/Admin/Admin_EndShipping_ByButton", q =>
            {
                var order = Shop.Order(q["OutTradeNo"]);
                if (order == null || order.PayStatus != (int)OrderStatus.配送中) return Bool(false);
                (order.PayStatus, order.EndPXTime) = ((int)OrderStatus.交易成功, DateTime.Now);
                if (string.Equals(q["isSendMsg"], "true", StringComparison.OrdinalIgnoreCase))
                    Console.WriteLine($"[通知买家] 订单{order.OutTradeNo}已送达");
                return Bool(true);
            });
            Get("/api/Admin/Admin_CancelShipping_ByButton", q =>
            {
                var order = Shop.Order(q["OutTradeNo"]);
                if (order == null || order.PayStatus != (int)OrderStatus.配送中) return Bool(false);
                (order.PayStatus, order.PXOpenId, order.PXNickName, order.StartPXTime) = ((int)OrderStatus.待发货, null, null, null);
                return Bool(true);
            });

            // ---- WeChat sign-in: the auth code names the WeChat user ----
            Get("/wx/sns/oauth2/access_token", q =>
            {
                // The code is simply matched against a seeded openid, and appid, secret and
                // grant_type are ignored; WeChat exchanges a short-lived code issued by its own
                // sign-in for a token.
                var user = Shop.WeChatUsers.FirstOrDefault(w => (string)w["openid"] == q["code"]);
                return Json(user == null ? (object)new { errcode = 40029, errmsg = "invalid code" }
                    : new { access_token = "TOKEN_" + user["openid"], expires_in = 7200, openid = (string)user["openid"], scope = "snsapi_userinfo" });
            });
            Get("/wx/sns/userinfo", q =>
            {
                // The token is just TOKEN_ plus the openid and never expires here, despite the
                // expires_in of 7200 seconds given above.
                var user = Shop.WeChatUsers.FirstOrDefault(w => (string)w["openid"] == q["openid"] && "TOKEN_" + w["openid"] == q["access_token"]);
                return Json(user ?? (object)new { errcode = 40001, errmsg = "invalid access_token" });
            });
        }
    }
}
