/*
 * Tests for pure model rules: how a method name becomes a route, which phone numbers pass, and how
 * request and reply models round-trip through Newtonsoft.Json, including lists that come back
 * empty when the JSON leaves them out. Enum aliases are checked by their names and numbers.
 */
using System.Collections.Generic;
using System.Linq;
using LanviVio.Pages;
using MyModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LanviVio.Tests
{
    public class ModelRulesTests
    {
        /// <summary>
        /// The text before the first underscore is the controller and the full name is the action;
        /// a name with no underscore serves as both, so BySales becomes BySales/BySales.
        /// </summary>
        [Theory]
        [InlineData("Cart_GetCartList", "Cart/Cart_GetCartList")]
        [InlineData("Admin_EndShipping_ByScanner", "Admin/Admin_EndShipping_ByScanner")]
        [InlineData("BySales", "BySales/BySales")]
        public void Route_takes_the_text_before_the_first_underscore_as_controller(string name, string route)
        {
            Assert.Equal(route, GlobalClass.ToAction(name));
        }

        /// <summary>
        /// Eleven digits starting 13 or 19 pass, while 12 fails; ten or twelve digits, a letter,
        /// empty and null all fail.
        /// </summary>
        [Theory]
        [InlineData("13800000000", true)]
        [InlineData("19912345678", true)]
        [InlineData("12800000000", false)]
        [InlineData("1380000000", false)]
        [InlineData("138000000001", false)]
        [InlineData("1380000000a", false)]
        [InlineData("", false)]
        [InlineData(null, false)]
        public void Phone_number_must_be_a_mainland_mobile_number(string phone, bool valid)
        {
            Assert.Equal(valid, GlobalClass.IsPhoneNumber(phone));
        }

        [Fact]
        public void Delivery_list_request_is_sent_with_its_counts_and_PascalCase_names()
        {
            var req = new SearchReqDelivery { PageIndex = 2, PageSize = 10, QueryParameter = "1", OpenId = "o1", WaitingDelivery = 3 };
            // The request is cast to its base type, but SerializeObject writes the runtime type,
            // so the delivery fields still appear, FinishedDelivery even though it was never set.
            var json = JObject.Parse(JsonConvert.SerializeObject((SearchReq)req));
            Assert.Equal(2, (int)json["PageIndex"]);
            Assert.Equal("1", (string)json["QueryParameter"]);
            Assert.Equal(3, (int)json["WaitingDelivery"]);
            Assert.True(json.ContainsKey("FinishedDelivery"));
        }

        [Fact]
        public void Item_page_reply_keeps_its_paging_numbers_and_never_a_null_list()
        {
            // Lists missing from the JSON deserialize as empty, not null: DetailImages on an item,
            // ItemList when only TotalAmount is sent, and Sellerlist on an empty cart reply.
            var resp = JsonConvert.DeserializeObject<SearchResp<Item>>(
                "{\"ItemList\":[{\"ID\":3,\"Title\":\"苹果\",\"Price\":12.5,\"Seller\":{\"ID\":1,\"AmountMoney\":30}}],\"TotalAmount\":21,\"TotalPage\":3}");
            Assert.Equal(21, resp.TotalAmount);
            Assert.Equal(3, resp.TotalPage);
            Assert.Equal(12.5m, resp.ItemList.Single().Price);
            Assert.Empty(resp.ItemList.Single().DetailImages);
            Assert.Empty(JsonConvert.DeserializeObject<SearchResp<Item>>("{\"TotalAmount\":0}").ItemList);
            Assert.Empty(JsonConvert.DeserializeObject<CartRequestModel>("{}").Sellerlist);
        }

        [Fact]
        public void Enum_aliases_name_one_value()
        {
            // Aliases share one value, so ToString returns the same name for each; the numeric
            // checks pin PaySuccess to 3 and UnPayed to 2.
            Assert.Equal(UserRoleType.seller.ToString(), UserRoleType.卖家.ToString());
            Assert.Equal(UserRoleType.Seller.ToString(), UserRoleType.SELLER.ToString());
            Assert.NotEqual(UserRoleType.seller.ToString(), UserRoleType.DELIVERY_MAN.ToString());
            Assert.Equal(3, (int)OrderStatus.PaySuccess);
            Assert.Equal((int)OrderStatus.待发货, (int)OrderStatus.PayAndDelivery);
            Assert.Equal((int)OrderStatus.Received, (int)OrderStatus.Completed);
            Assert.Equal(2, (int)OrderStatus.UnPayed);
        }
    }
}
