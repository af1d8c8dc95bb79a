/*
 * Unit tests for the static helpers in COM, the order-status and list converters, and the QR code
 * writer in GlobalClass, run without a server. COM keeps shared static state (User,
 * HistorySearchKey, the saved user JSON), so each test sets the parts it reads before using them.
 * Orders are built from CartItemGroups made by Group, whose seller has an AmountMoney of 30. The
 * QR test writes an image file through GlobalClass and reads it back with ZXing.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using LanviVio.Code;
using MyModels;
using Xamarin.Forms;
using Xunit;
using ZXing;

namespace LanviVio.Tests
{
    public class ComRulesTests
    {
        /// <summary>
        /// Seller shared by every group; its AmountMoney of 30 is the line the freight test checks
        /// against: 24 pays freight, 36 does not.
        /// </summary>
        static readonly Seller Shop = new Seller { ID = 7, SellerName = "鲜果铺", AmountMoney = 30 };

        /// <summary>
        /// Wraps the lines in one seller group with a buyer note and passes it through
        /// GroupCartViewModel.CatuSumprice before returning it, so GetPayOrder gets the group as
        /// that view model leaves it.
        /// </summary>
        static CartItemGroup Group(params CartItem[] lines)
        {
            var g = new CartItemGroup(Shop.ID, Shop.SellerName, 0, new ObservableCollection<CartItem>(lines)) { seller = Shop, GroupNote = "放门口" };
            new ViewModels.GroupCartViewModel().CatuSumprice(g);
            return g;
        }

        [Fact]
        public void Cart_line_is_built_from_the_item_for_the_logged_in_user()
        {
            // COM.User is static and the line's OpenId is taken from it, so the test sets it
            // before building the line.
            COM.User = new UserInfo { OpenId = "o-buyer" };
            var line = COM.AddToCatByItem(new Item { ID = 11, Title = "苹果", Image = "http://img/a", Price = 12m, Seller = Shop }, 2);
            Assert.Equal((11, "o-buyer", 2, 12m, 7, "鲜果铺", true), (line.ItemId, line.OpenId, line.Count, line.Price, line.SellerId, line.SellerName, line.IsChecked));
        }

        [Fact]
        public void Order_below_the_free_delivery_amount_carries_5_yuan_freight()
        {
            COM.User = new UserInfo { OpenId = "o-buyer" };
            // 2 × 12 = 24 is below 30, so 5 is added and TotalFee is 24 + 5 = 29; the note comes
            // from GroupNote and the status is the unpaid one.
            var order = COM.GetPayOrder(Group(new CartItem { ItemId = 1, Price = 12m, Count = 2, IsChecked = true, SellerId = 7 }));
            Assert.Equal((5, 29m, 7, "放门口", (int)OrderStatus.待支付, "o-buyer"), (order.Freight, order.TotalFee, order.SellerId, order.Note, order.PayStatus, order.OpenId));
            Assert.Single(order.CartItemList);

            // 3 × 12 = 36 clears the amount, so freight is 0 and TotalFee is the bare 36.
            var free = COM.GetPayOrder(Group(new CartItem { ItemId = 1, Price = 12m, Count = 3, IsChecked = true, SellerId = 7 }));
            Assert.Equal((0, 36m), (free.Freight, free.TotalFee));
        }

        [Fact]
        public void WeChat_user_is_mapped_with_sex_and_chinese_area()
        {
            // WeChat sex codes map 1 to 男, 2 to 女 and 0 to 保密; province and city arrive in pinyin
            // and come back as Chinese names joined by a space.
            var user = COM.WxJsonToUser("{\"openid\":\"o-wx\",\"nickname\":\"小明\",\"sex\":1,\"province\":\"Guangdong\",\"city\":\"Chaozhou\",\"country\":\"CN\",\"headimgurl\":\"http://wx/head\",\"unionid\":\"u1\"}");
            Assert.Equal(("o-wx", "小明", "男", "广东 潮州", "http://wx/head", "u1"), (user.OpenId, user.NickName, user.Sex, user.Area, user.HeadImg, user.Unionid));
            Assert.Equal("女", COM.WxJsonToUser("{\"openid\":\"o\",\"sex\":2}").Sex);
            Assert.Equal("保密", COM.WxJsonToUser("{\"openid\":\"o\",\"sex\":0}").Sex);
            // Shanxi and Shaanxi differ by one letter yet are separate provinces, so both
            // spellings are checked.
            Assert.Equal("山西 太原", COM.WxJsonToUser("{\"openid\":\"o\",\"province\":\"Shanxi\",\"city\":\"Taiyuan\"}").Area);
            Assert.Equal("陕西 西安", COM.WxJsonToUser("{\"openid\":\"o\",\"province\":\"Shaanxi\",\"city\":\"Xian\"}").Area);
        }

        /// <summary>
        /// Each status 1 to 7 goes through every converter: the pay button shows only for 1, delete
        /// for 2, 5 and 7, cancel only for 4, and the QR button when the status equals the
        /// parameter passed, here "6".
        /// </summary>
        [Theory]
        [InlineData(1, "待支付", true, false)]
        [InlineData(2, "已取消", false, true)]
        [InlineData(3, "待发货", false, false)]
        [InlineData(4, "配送中", false, false)]
        [InlineData(5, "交易成功", false, true)]
        [InlineData(6, "退款中", false, false)]
        [InlineData(7, "已退款", false, true)]
        public void Order_status_converters(int statu, string text, bool pay, bool delete)
        {
            var c = CultureInfo.InvariantCulture;
            Assert.Equal(text, new ConverterStatuToText().Convert(statu, typeof(string), null, c));
            Assert.Equal(pay, new ShowPayBtn().Convert(statu, typeof(bool), null, c));
            Assert.Equal(delete, new IsShowDeleteBtn().Convert(statu, typeof(bool), null, c));
            Assert.Equal(statu == 4, new ShowCancelBtn().Convert(statu, typeof(bool), null, c));
            Assert.Equal(statu == 6, new ShowQRCodeBtn().Convert(statu, typeof(bool), "6", c));
        }

        [Fact]
        public void Freight_text_and_list_heights()
        {
            var c = CultureInfo.InvariantCulture;
            // Freight 0 becomes the free-delivery text instead of a yuan amount; a count of 2
            // gives heights of 184 and 92.
            Assert.Equal("运费5元", new FreightToText().Convert(5, typeof(string), null, c));
            Assert.Equal("免运费", new FreightToText().Convert(0, typeof(string), null, c));
            Assert.Equal(184d, new CountToHeight().Convert(2, typeof(double), null, c));
            Assert.Equal(92d, new CountToHelfHeight().Convert(2, typeof(double), null, c));
        }

        [Fact]
        public void Search_history_puts_the_newest_first_without_repeats_and_keeps_ten()
        {
            // The history list is static, so it is replaced with an empty one before the 12 keys
            // go in.
            COM.HistorySearchKey = new ObservableCollection<string>();
            foreach (var k in Enumerable.Range(1, 12).Select(i => "词" + i))
                COM.HistoryKeyAdd(k);
            // Re-adding 词5 moves it to the front instead of adding a second copy; with ten kept,
            // the two oldest, 词2 and 词1, fall off.
            COM.HistoryKeyAdd("词5");
            Assert.Equal(new[] { "词5", "词12", "词11", "词10", "词9", "词8", "词7", "词6", "词4", "词3" }, COM.HistorySearchKey);
        }

        [Fact]
        public void User_is_saved_restored_and_forgotten_on_log_out()
        {
            // SetUserIsLogin saves the user as JSON; clearing COM.User and then calling
            // SetUserFromJson shows the saved copy, nested address list included, is enough to
            // restore it.
            COM.SetUserIsLogin(new UserInfo { OpenId = "o-keep", NickName = "阿花", AddressList = { new AddRess { ID = 3, Village = "阳光花园" } } });
            COM.User = null;
            COM.SetUserFromJson();
            Assert.Equal(("o-keep", "阳光花园"), (COM.User.OpenId, COM.User.AddressList.Single().Village));
            // LogOut clears the login flag and sets the saved JSON to an empty string.
            COM.LogOut();
            Assert.False(COM.IsLogined);
            Assert.Equal("", COM.UserJson);
        }

        [Fact]
        public void Receipt_QR_code_holds_the_buyers_openid()
        {
            // GetQrcode returns the path of the written image; the user code carries the openid
            // after OID= and the order code the trade number after OTN=.
            Assert.Equal("OID=o-buyer", ReadQr(GlobalClass.GetQrcode(GlobalClass.Type.User, "o-buyer", GlobalClass.Size.seize_6)));
            Assert.Equal("OTN=T2026", ReadQr(GlobalClass.GetQrcode(GlobalClass.Type.OrderTradeNo, "T2026", GlobalClass.Size.Width200)));
        }

        /// <summary>Reads the 24-bit bottom-up BMP the app writes and decodes its QR code.</summary>
        static string ReadQr(string file)
        {
            // BMP header: width at byte 18, height at byte 22, pixels from byte 54; each row is
            // padded to a multiple of 4 bytes, so a width of 201 needs 603 bytes, rounded up to
            // 604.
            var b = File.ReadAllBytes(file);
            int w = BitConverter.ToInt32(b, 18), h = BitConverter.ToInt32(b, 22), stride = (w * 3 + 3) & ~3;
            var rgb = new byte[w * h * 3];
            // Rows are stored bottom-up, so file row h-1-y becomes image row y; only the w*3 pixel
            // bytes are copied, which drops the padding, and the bytes are in BGR order, hence
            // BGR24.
            for (int y = 0; y < h; y++)
                Array.Copy(b, 54 + (h - 1 - y) * stride, rgb, y * w * 3, w * 3);
            return new BarcodeReaderGeneric().Decode(new RGBLuminanceSource(rgb, w, h, RGBLuminanceSource.BitmapFormat.BGR24)).Text;
        }
    }
}
