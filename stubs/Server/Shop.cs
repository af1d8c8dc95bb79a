// Stand-in for the shop's state behind its web API, which can't be had here: sellers, items, users,
// carts, orders, refunds, deliverymen and join requests, kept in memory. Everything is loaded from
// seed.json at start and computed from the requests after that (ShopServer.cs has the routes).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MyModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LanviVio.Server
{
    public class SellerRow : Seller
    {
        public string PassWord { get; set; }
        public bool ShouldSerializePassWord() => false;
    }

    public class ItemRow : Item
    {
        public int SellerId { get; set; }
    }

    public class OrderRow : PayOrderNotify
    {
        public bool Deleted { get; set; }
        public string PrepayId { get; set; }
        public bool ShouldSerializeDeleted() => false;
        public bool ShouldSerializePrepayId() => false;
    }

    public class Shop
    {
        public readonly object Gate = new object();
        public VersionClass Version = new VersionClass();
        public List<SellerRow> Sellers = new List<SellerRow>();
        public List<ItemRow> Items = new List<ItemRow>();
        public List<UserInfo> Users = new List<UserInfo>();
        public List<JObject> WeChatUsers = new List<JObject>();
        public Dictionary<string, string> Deliverymen = new Dictionary<string, string>();
        public List<CartItem> Carts = new List<CartItem>();
        public List<OrderRow> Orders = new List<OrderRow>();
        public List<Refund> Refunds = new List<Refund>();
        public List<JoinUs> JoinRequests = new List<JoinUs>();
        int nextId = 1000;
        readonly string baseUrl;

        public int NextId() => ++nextId;

        /// <summary>Loads the seed; relative image paths become addresses on this server.</summary>
        public Shop(string seedFile, string baseUrl)
        {
            this.baseUrl = baseUrl;
            var seed = JObject.Parse(File.ReadAllText(seedFile));
            Version = seed["Version"].ToObject<VersionClass>();
            // Points at this server's download route, which sends the same bytes as every /img
            // address, not an installable package.
            Version.AndroidDownLoadLink = baseUrl + "api/Download/sumao.apk";
            Sellers = seed["Sellers"].ToObject<List<SellerRow>>();
            Items = seed["Items"].ToObject<List<ItemRow>>();
            foreach (var item in Items)
            {
                // Picture addresses are built from the item ID, and this server answers all of
                // them with the same bytes.
                item.Image = $"{baseUrl}img/item{item.ID}";
                for (int i = 1; i <= 4; i++)
                    item.DetailImages.Add(new DetailImg { ImgUrl = $"{baseUrl}img/item{item.ID}/d{i}" + (i <= 2 ? "_x.jpg" : ".jpg"), IsCarouselImg = i <= 2 });
            }
            foreach (var d in seed["Deliverymen"])
                Deliverymen[(string)d["OpenId"]] = (string)d["NickName"];
            WeChatUsers = seed["WeChatUsers"].Children<JObject>().ToList();
            foreach (var w in WeChatUsers)
                w["headimgurl"] = baseUrl + (string)w["headimgurl"];
            Users = seed["Users"].ToObject<List<UserInfo>>();
            foreach (var u in Users)
            {
                u.HeadImg = baseUrl + u.HeadImg;
                // Seeded users and orders get times relative to the moment of loading, so the seed
                // holds no real dates.
                u.CreateTime = u.LastLoginTime = DateTime.Now;
                foreach (var a in u.AddressList)
                    a.ModifyTime = DateTime.Now;
            }
            foreach (var o in seed["Orders"])
            {
                var order = new OrderRow
                {
                    ID = NextId(),
                    OutTradeNo = (string)o["OutTradeNo"],
                    OpenId = (string)o["OpenId"],
                    SellerId = (int)o["SellerId"],
                    PayStatus = (int)o["PayStatus"],
                    CreateTime = DateTime.Now.AddMinutes(-(int)o["MinutesAgo"]),
                    Note = (string)o["Note"],
                    PXOpenId = (string)o["PXOpenId"],
                    PXNickName = (string)o["PXNickName"],
                };
                var user = Users.First(u => u.OpenId == order.OpenId);
                var address = user.AddressList.First();
                order.AddRess = $"{address.NickName} {address.Phone} {address.Village} {address.AddDetail}";
                order.Phone = address.Phone;
                if (order.PayStatus >= (int)OrderStatus.配送中 && order.PXOpenId != null)
                    order.StartPXTime = order.CreateTime.AddMinutes(5);
                if (order.PayStatus == (int)OrderStatus.交易成功)
                    order.EndPXTime = order.CreateTime.AddMinutes(20);
                var lines = o["Lines"].Select(l => Line(order.OpenId, Items.First(i => i.ID == (int)l[0]), (int)l[1]));
                Price(order, lines.ToList());
                Orders.Add(order);
            }
        }

        public Seller SellerOf(int id)
        {
            var s = Sellers.FirstOrDefault(x => x.ID == id);
            return s == null ? new Seller() : JObject.FromObject(s).ToObject<Seller>();
        }

        /// <summary>An item as the app sees it: with its seller.</summary>
        public Item Show(ItemRow row)
        {
            row.Seller = SellerOf(row.SellerId);
            return row;
        }

        /// <summary>A cart or order line for the item as it is now.</summary>
        public CartItem Line(string openId, ItemRow item, int count)
        {
            var seller = SellerOf(item.SellerId);
            return new CartItem
            {
                ID = NextId(), OpenId = openId, ItemId = item.ID, Title = item.Title, Image = item.Image, Price = item.Price,
                Count = count, SellerId = seller.ID, SellerName = seller.SellerName, IsChecked = true
            };
        }

        /// <summary>Freight is 5 yuan when the goods cost more than 0 and less than the seller's free-delivery amount.</summary>
        public void Price(OrderRow order, List<CartItem> lines)
        {
            var seller = SellerOf(order.SellerId);
            order.SellerName = seller.SellerName;
            order.CartItemList = lines;
            decimal goods = lines.Sum(l => l.Price * l.Count);
            order.Freight = goods > 0 && goods < seller.AmountMoney ? 5 : 0;
            order.TotalFee = goods + order.Freight;
        }

        /// <summary>Unpaid orders close two hours after they were made.</summary>
        public void CloseExpired()
        {
            foreach (var o in Orders.Where(o => o.PayStatus == (int)OrderStatus.待支付 && o.CreateTime.AddHours(2) < DateTime.Now))
                o.PayStatus = (int)OrderStatus.已取消;
        }

        public static SearchResp<T> Page<T>(IEnumerable<T> all, SearchReq req, SearchResp<T> resp = null)
        {
            var list = all.ToList();
            int size = req.PageSize > 0 ? req.PageSize : 10, index = Math.Max(1, req.PageIndex);
            resp = resp ?? new SearchResp<T>();
            resp.TotalAmount = list.Count;
            resp.TotalPage = (list.Count + size - 1) / size;
            resp.ItemList = list.Skip((index - 1) * size).Take(size).ToList();
            return resp;
        }

        /// <summary>Item lists: a shop's items, all items, by sales, recommendations ("ME") or a category.</summary>
        public IEnumerable<ItemRow> ItemsFor(SearchReq req)
        {
            var q = req.QueryParameter;
            if (req.SellerId > 0) return Items.Where(i => i.SellerId == req.SellerId);
            if (string.IsNullOrEmpty(q)) return Items;
            if (q == "SearchItemsBySales") return Items.OrderByDescending(i => i.Sales).ThenBy(i => i.ID);
            if (q == "ME") return Items.OrderByDescending(i => i.ID);
            return Items.Where(i => i.Category == q);
        }

        /// <summary>A buyer's order tab: 0 all, 3 and 4 in delivery, 6 refunds and refunded; else that status.</summary>
        public static int[] StatusesFor(string tab)
        {
            switch (tab)
            {
                case null: case "": case "0": return new[] { 1, 2, 3, 4, 5, 6, 7 };
                case "3": case "4": return new[] { 3, 4 };
                case "6": return new[] { 6, 7 };
                default: return new[] { int.Parse(tab) };
            }
        }

        public OrderRow Order(string outTradeNo) => Orders.FirstOrDefault(o => o.OutTradeNo == outTradeNo);
    }
}
