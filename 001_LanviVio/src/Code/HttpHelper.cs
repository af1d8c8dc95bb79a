/*
 * Wraps the app's calls to its backend service. Each method formats an action path into the
 * COM.ServiceUrl format string, then sends a GET with query parameters or a POST with JSON
 * serialized by Newtonsoft.Json (one upload uses multipart form data), and turns the reply into a
 * bool, string, number or deserialized model. Each instance owns one HttpClient that the
 * constructor gives a Basic Authorization header, so every request from that instance carries it.
 * Calls that read COM.User need it to hold the current user first. Boolean results are true only
 * when the body is exactly the text true; on failure some methods return a default value, while
 * others let exceptions escape.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Threading.Tasks;
using System.Net.Http;
using MyModels;
using System.Net.Http.Headers;
using System.IO;

namespace LanviVio.Code
{
    public class HttpHelper
    {

        /// <summary>
        /// Created in the constructor and given the Basic header there; every request method below
        /// sends through this one instance.
        /// </summary>
        HttpClient client;
        /// <summary>
        /// Sets the header on the client passed in and hands back that same instance, so the
        /// default header applies to every later request made with it.
        /// </summary>
        public static HttpClient Authorization(HttpClient client)
        {
            // The credential text is UTF-8 encoded and then Base64 encoded, which is the form the
            // HTTP Basic scheme expects after the word Basic.
            var p = Convert.ToBase64String(Encoding.UTF8.GetBytes("USERNAME:PASSWORD"));//将用户名与密码组合
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", p);//设置basic验证，前面要与Basic对应。

            return client;
        }
        public HttpHelper()
        {
            client = new HttpClient();
            // Authorization returns its argument, so this reassignment keeps the client created on
            // the line above.
            client = Authorization(client);
        }


        #region 发货相关#

        /// <summary>
        /// 开始发货(有责任归属人由TAG:pxOpenId 传入
        /// </summary>
        /// <param name="OutTradeNo"></param>
        /// <returns></returns>
        public async Task<string> Admin_StartShipping(string OutTradeNo)
        {
            // Only NickName is URL-encoded; OutTradeNo and COM.User.OpenId are inserted as they
            // are, so they must not contain characters such as & or =. COM.User has to be set
            // before this call.
            var uri = string.Format(COM.ServiceUrl, MyModels.GlobalClass.ToAction("Admin_StartShipping")) + $"?OutTradeNo={OutTradeNo}&PXOpenId={COM.User.OpenId}&NickName="+WebUtility.UrlEncode(COM.User.NickName);

            // GetStringAsync throws HttpRequestException on a non-success status and nothing here
            // catches it, so the caller must handle failures; the body text is returned unchanged.
            var result = await client.GetStringAsync(uri);

            return result;
        }

        /// <summary>
        /// 查询是否为配送员
        /// </summary>
        /// <param name="OpenId"></param>
        /// <returns></returns>
        public async Task<bool> Admin_IsDeliveryman(string OpenId)
        {
            var uri = string.Format(COM.ServiceUrl, MyModels.GlobalClass.ToAction("Admin_IsDeliveryman")) + $"?OpenId={OpenId}";

            var result = await client.GetStringAsync(uri);
            // Exact, case-sensitive comparison: a body of True or a JSON-quoted true yields false.
            return result == "true" ? true : false;
        }

        /// <summary>
        /// 添加发货员
        /// </summary>
        /// <param name="OpenId"></param>
        /// <param name="NickName"></param>
        /// <returns></returns>
        public async Task<string> Admin_AddDeliveryman(string OpenId,string NickName)
        {
            // The nickname is URL-encoded, so a name containing & or spaces arrives as one value;
            // OpenId is inserted unencoded.
            var uri = string.Format(COM.ServiceUrl, MyModels.GlobalClass.ToAction("Admin_AddDeliveryman")) + $"?OpenId={OpenId}&NickName={WebUtility.UrlEncode(NickName)}";

            var result = await client.GetStringAsync(uri);

            return result;
        }


        //订单退款由配送员调用
        public async Task<string> ApplyRefund_APP(string OutTradeNo)
        {
            // The route is a fixed WeChatPay path instead of one from GlobalClass.ToAction, and
            // the query goes inside the format argument.
            var uri = string.Format(COM.ServiceUrl, "WeChatPay/ApplyRefund_APP" + $"?OutTradeNo={OutTradeNo}");
            var result = await client.GetStringAsync(uri);
            return result;
        }

        /// <summary>
        /// 扫描成功后请求该方法 - 完成发货 - 有责任归属人由TAG:pxOpenId 传入
        /// </summary>
        /// <param name="PXOpenId">扫到的买家OpenId</param>
        /// <returns></returns>
        public async Task<string> Admin_EndShipping_ByScanner(string PXOpenId,bool multipleOrderConfirm=false)
        {
            // Query names are crossed relative to the parameter: the current user's
            // COM.User.OpenId is sent as PXOpenId, and the scanned id held in the PXOpenId
            // parameter is sent as OpenId.
            var uri = string.Format(COM.ServiceUrl, MyModels.GlobalClass.ToAction("Admin_EndShipping_ByScanner")) + $"?PXOpenId={COM.User.OpenId}&OpenId={PXOpenId}";

            // The flag is appended only when true, so a false value leaves the parameter out of
            // the query rather than sending false.
            if (multipleOrderConfirm)
            {
                uri += "&multipleOrderConfirm=true";
            }

            var result = await client.GetStringAsync(uri);

            return result;
        }


        /// <summary>
        /// 手动发货完成方式
        /// </summary>
        /// <param name="OutTradeNo"></param>
        /// <returns></returns>
        public async Task<bool> Admin_EndShipping_ByButton(string OutTradeNo, bool isSendMsg)
        {
            // A bool interpolates through bool.ToString, so the server receives True or False with
            // a capital letter, for example isSendMsg=True.
            var uri = string.Format(COM.ServiceUrl, GlobalClass.ToAction("Admin_EndShipping_ByButton")) + $"?OutTradeNo={OutTradeNo}&isSendMsg={isSendMsg}";

            var result = await client.GetStringAsync($"{uri}");

            return result == "true" ? true : false;
        }



        /// <summary>
        /// 用户绑定代收点,退出,再登录之后,会自动账号密码登录,
        /// </summary>
        /// <param name="SellerName"></param>
        /// <param name="PassWord"></param>
        /// <returns></returns>
        public async Task<SellerInfo> BindingSeller(string SellerName, string PassWord)
        {
            SellerInfo simpSeller = new SellerInfo();
            try
            {
                // The action name is passed directly rather than through GlobalClass.ToAction;
                // both values are URL-encoded, so a password such as a&b travels as a%26b.
                var uri = string.Format(COM.ServiceUrl, "BindingSeller") + $"?SellerName={WebUtility.UrlEncode(SellerName)}&PassWord={WebUtility.UrlEncode(PassWord)}";

                var result = await client.GetStringAsync($"{uri}");
                // An empty body keeps the blank SellerInfo created above, and the catch below
                // returns that same blank object, so an empty reply and a failed request look
                // alike to the caller.
                if (!string.IsNullOrEmpty(result))
                {
                    simpSeller = JsonConvert.DeserializeObject<SellerInfo>(result);
                }
            }
            catch (Exception)
            {

            }



            return simpSeller;
        }


        /// <summary>
        /// 手动取消发货
        /// </summary>
        /// <param name="OutTradeNo"></param>
        /// <returns></returns>
        public async Task<bool> Admin_CancelShipping_ByButton(string OutTradeNo)
        {
            var uri = string.Format(COM.ServiceUrl, GlobalClass.ToAction("Admin_CancelShipping_ByButton")) + $"?OutTradeNo={OutTradeNo}";

            // As with the other GetStringAsync calls in this region, a failed status throws
            // instead of returning false.
            var result = await client.GetStringAsync($"{uri}");

            return result == "true" ? true : false;
        }


        #endregion

        #region 订单评论区
        /*****************************客户订单**********************************/

        //提交退款申请
        public async Task<string> PayOrder_ApplyRefund(MyModels.Refund refund)
        {
            var resultstr = string.Empty;
            var json = JsonConvert.SerializeObject(refund);
            // The Refund model goes out as a UTF-8 JSON body; a non-success status returns the
            // empty string, while exceptions from PostAsync propagate.
            var content = new StringContent(json, Encoding.UTF8, "application/json");
            var reqstr = string.Format(COM.ServiceUrl, MyModels.GlobalClass.ToAction("PayOrder_ApplyRefund"));
            using (var response = await client.PostAsync($"{reqstr}", content))
            {
                if (response.IsSuccessStatusCode)
                {
                    resultstr = await response.Content.ReadAsStringAsync();
                }
            }
            return resultstr;
        }

        //上传文件，截图
        public async Task<string> PayOrder_RefundUploadShot(byte[] imageByte)
        {
            var reqtstr = string.Format(COM.ServiceUrl, MyModels.GlobalClass.ToAction("PayOrder_RefundUploadShot"));

            string filepath = "";
            // The multipart boundary is Upload---- followed by the current DateTime ticks in
            // hexadecimal, so it differs between calls.
            using (var content = new MultipartFormDataContent("Upload----" + DateTime.Now.Ticks.ToString("x")))
            {
                // The whole byte array is wrapped in a MemoryStream and sent as one part;
                // disposing the multipart content disposes this part with it.
                var strfile = new StreamContent(new MemoryStream(imageByte));
                // The part is named file and given the file name COM.User.OpenId plus .jpg, so
                // every upload by the same user carries the same file name.
                content.Add(strfile, "file", $"{COM.User.OpenId}.jpg");
                using (var httpResponseMessage = await client.PostAsync(reqtstr, content))
                {
                    if (httpResponseMessage.IsSuccessStatusCode)
                    {
                        // On success the body text is returned as the file path; a failed status
                        // leaves the empty string.
                        filepath = await httpResponseMessage.Content.ReadAsStringAsync();
                    }
                }
            }

            return filepath;
        }


        #endregion


        #region 用户信息+addres
        /// <summary>
        /// 加入我们
        /// </summary>
        /// <param name="join"></param>
        /// <returns></returns>
        public async Task<bool> UserInfo_JoinUs(MyModels.JoinUs join)
        {
            bool isUpdated = false;
            var content = new StringContent(JsonConvert.SerializeObject(join), Encoding.UTF8, "application/json");
            // JoinUs is posted as JSON; only a successful status whose body is exactly true sets
            // the result, and exceptions propagate.
            var reuqestpath = string.Format(COM.ServiceUrl, MyModels.GlobalClass.ToAction("UserInfo_JoinUs"));
            using (var response = await client.PostAsync($"{reuqestpath}", content))
            {
                if (response.IsSuccessStatusCode)
                {
                    var data1 = await response.Content.ReadAsStringAsync();
                    if (data1 == "true")
                    {
                        isUpdated = true;
                    }
                }
            }
            return isUpdated;
        }


        /// <summary>
        /// 删除有默认地址
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public async Task<bool> UserInfo_AddressDeleteById(int Id)
        {

            bool flag = false;
            var reqstr = MyModels.GlobalClass.ToAction("UserInfo_AddressDeleteById");
            // The id is appended to the action path before formatting, so Id 7 yields an action of
            // the form path?Id=7 inside COM.ServiceUrl.
            using (var resp = await client.GetAsync(string.Format(COM.ServiceUrl, reqstr + "?Id=" + Id)))
            {
                if (resp.IsSuccessStatusCode)
                {
                    var result = await resp.Content.ReadAsStringAsync();
                    if (result == "true")
                    {
                        flag = true;
                    }
                }
            }
            return flag;
        }


        /// <summary>
        /// 新增地址，=》修改地址UserAdressId！=-1
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public async Task<AddRess> UserInfo_AddressModify(MyModels.AddRess address)
        {
            // Starts as an empty AddRess, so a failed status or empty body returns that blank
            // object rather than null; on success the server's deserialized reply replaces it.
            MyModels.AddRess addRess = new MyModels.AddRess();

            var json = new StringContent(JsonConvert.SerializeObject(address), Encoding.UTF8, "application/json");
            var reqstr = MyModels.GlobalClass.ToAction("UserInfo_AddressModify");
            using (var response = await client.PostAsync(string.Format(COM.ServiceUrl, reqstr), json))
            {
                if (response.IsSuccessStatusCode)
                {
                    var data1 = await response.Content.ReadAsStringAsync();
                    if (!string.IsNullOrEmpty(data1))
                    {
                        addRess = JsonConvert.DeserializeObject<MyModels.AddRess>(data1);
                    }
                }
                return addRess;
            }
        }



        /// <summary>
        /// 更新昵称、性别
        /// </summary>
        /// <param name="userinfo"></param>
        /// <returns></returns>
        public async Task<bool> UserInfo_UpdateNickNameOrSex(MyModels.UserInfo userinfo)
        {
            string result = "";

            var Controlleraction = MyModels.GlobalClass.ToAction("UserInfo_UpdateNickNameOrSex");
            var content = new StringContent(JsonConvert.SerializeObject(userinfo), Encoding.UTF8, "application/json");
            var reuqestpath = string.Format(COM.ServiceUrl, Controlleraction);


            // Any exception, network failures included, is swallowed and reported as false, the
            // same as a reply other than true.
            try
            {
                // The using declaration disposes the response when the try block ends.
                using var response = await client.PostAsync($"{reuqestpath}", content);

                if (response.IsSuccessStatusCode)
                {
                    result = await response.Content.ReadAsStringAsync();
                }

            }
            catch (Exception)
            {

            }

            return result == "true" ? true : false;
        }



        #endregion



        #region 商品+数量
        /// <summary>
        /// 通过SellerId查询SellerInfo
        /// </summary>
        /// <param name="id"> store -> sellerId</param>
        /// <returns></returns>
        public async Task<MyModels.Seller> ItemsApi_GetSellerId(int id)
        {
            var requestPath = string.Format(COM.ServiceUrl, GlobalClass.ToAction("ItemsApi_GetSellerId") + "?id=" + id);
            var uri = new Uri($"{requestPath}");
            MyModels.Seller SellerInfo = new MyModels.Seller();
            try
            {
                // Deserialization runs inside the try, so malformed JSON also returns the blank
                // Seller created above.
                using var response = await client.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    SellerInfo = JsonConvert.DeserializeObject<MyModels.Seller>(content);
                }
            }
            catch (Exception)
            {
            }

            return SellerInfo;
        }
        #endregion




        #region 微信支付

        /****************************微信支付***********************************/

        //所有的支付都走这里
        public async Task<MyModels.WechatPayment> GoToWeChatPay(List<MyModels.PayOrder> olist)
        {
            var result = "";
            var json = new StringContent(JsonConvert.SerializeObject(olist), Encoding.UTF8, "application/json");
            // The whole order list is serialized as one JSON array, so several orders go out in a
            // single request.
            var reqpath = "WeChatPay/PayByWeChat";
            reqpath = string.Format(COM.ServiceUrl, reqpath);
            var uri = new Uri(string.Format(reqpath));
            MyModels.WechatPayment payyment = new MyModels.WechatPayment();
            try
            {
                using var response = await client.PostAsync(uri, json);
                if (response.IsSuccessStatusCode)
                {
                    result = await response.Content.ReadAsStringAsync();
                    // A non-success status skips this and returns the blank WechatPayment, whose
                    // prepay_id and noce_str the caller checks for null.
                    payyment = JsonConvert.DeserializeObject<MyModels.WechatPayment>(result);
                }
            }
            catch (Exception e)
            {
                // The exception text lands in noce_str behind the 出错信息 prefix;
                // MCHelper.WeChatPayByList searches for that prefix to tell a local failure from
                // prepay data, so both sides must use the same text.
                payyment.noce_str = "出错信息：" + e.ToString();
            }
            return payyment;
        }


        #endregion




        #region 用户个人信息
        public async Task<MyModels.UserInfo> UserInfo_Get(string OpenId)
        {
            // OpenId is appended unencoded; a failed status, bad JSON or any exception returns the
            // blank UserInfo created below.
            var requestPath = string.Format(COM.ServiceUrl, GlobalClass.ToAction("UserInfo_Get") + "?OpenId=" + OpenId);
            var uri = new Uri($"{requestPath}");
            MyModels.UserInfo userinfo = new MyModels.UserInfo();

            try
            {
                using var response = await client.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    userinfo = JsonConvert.DeserializeObject<MyModels.UserInfo>(content);
                }
            }
            catch (Exception)
            {

            }
            return userinfo;
        }

        public async Task<MyModels.UserInfo> UserInfo_Update(string userJson)
        {
            var requestPath = string.Format(COM.ServiceUrl, GlobalClass.ToAction("UserInfo_Update"));
            var uri = new Uri($"{requestPath}");

            // The body is the caller's already serialized JSON, sent unchanged.
            var content = new StringContent(userJson, Encoding.UTF8, "application/json");

            // Starts as null, unlike the other lookups: a failed status or any exception returns
            // null, which MCHelper.LoginBusiness treats as a failed login.
            MyModels.UserInfo userinfo = null;

            try
            {
                using var response = await client.PostAsync(uri, content);
                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadAsStringAsync();
                    userinfo = JsonConvert.DeserializeObject<MyModels.UserInfo>(json);

                }
            }
            catch (Exception)
            {

            }
            return userinfo;
        }


        #endregion
        #region B端-配送员处理


        /// <summary>
        /// 配送员处理发货关系
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public async Task<MyModels.SearchRespDelivery<MyModels.PayOrderNotify>> Admin_OrderList(MyModels.SearchReq req)
        {
            MyModels.SearchRespDelivery<MyModels.PayOrderNotify> resp = new MyModels.SearchRespDelivery<MyModels.PayOrderNotify>();
            var requestpath = GlobalClass.ToAction("Admin_OrderList");
            requestpath = string.Format(COM.ServiceUrl, requestpath);
            var content = new StringContent(JsonConvert.SerializeObject(req), Encoding.UTF8, "application/json");
            var result = "";
            // No try here: exceptions from PostAsync propagate, while a non-success status returns
            // the empty response object created above.
            using (var response = await client.PostAsync($"{requestpath}", content))
            {
                if (response.IsSuccessStatusCode)
                {
                    result = await response.Content.ReadAsStringAsync();
                    resp = JsonConvert.DeserializeObject<MyModels.SearchRespDelivery<MyModels.PayOrderNotify>>(result);
                }
            }
            return resp;
        }

        #endregion

        #region Cart_购物车代码区域
        /// <summary>
        /// 查询一个用户中相关
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public async Task<SearchResp<MyModels.PayOrder>> PayOrder_SearchOrderByStatu(MyModels.SearchReq req)
        {


            MyModels.SearchResp<MyModels.PayOrder> resp = new MyModels.SearchResp<MyModels.PayOrder>();
            var requestpath = GlobalClass.ToAction("PayOrder_SearchOrderByStatu");
            requestpath = string.Format(COM.ServiceUrl, requestpath);
            var content = new StringContent(JsonConvert.SerializeObject(req), Encoding.UTF8, "application/json");
            var result = "";
            // Same pattern as Admin_OrderList with a different response type: exceptions propagate
            // and a failed status yields the empty SearchResp.
            using (var response = await client.PostAsync($"{requestpath}", content))
            {
                if (response.IsSuccessStatusCode)
                {
                    result = await response.Content.ReadAsStringAsync();
                    resp = JsonConvert.DeserializeObject<MyModels.SearchResp<MyModels.PayOrder>>(result);
                }
            }
            return resp;
        }


        /// <summary>
        /// 取消待付款订单
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<bool> PayOrder_CancelOrderById(int id)
        {
            bool flag = false;
            var reqstr = GlobalClass.ToAction("PayOrder_CancelOrderById");
            var requestpath = string.Format(COM.ServiceUrl, reqstr + "?id=" + id);
            // GetAsync does not throw on error statuses, so a failed status returns false, while
            // network errors still throw.
            using (var resp = await client.GetAsync(requestpath))
            {
                if (resp.IsSuccessStatusCode)
                {
                    var result = await resp.Content.ReadAsStringAsync();
                    if (result == "true")
                    {
                        flag = true;
                    }
                }
            }
            return flag;
        }


        /// <summary>
        /// 删除化订单和订单详情
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<bool> PayOrder_DeleteOrderById(int id)
        {
            bool flag = false;
            var reqstr = GlobalClass.ToAction("PayOrder_DeleteOrderById");
            var requestpath = string.Format(COM.ServiceUrl, reqstr + "?id=" + id);
            // Same flow as PayOrder_CancelOrderById, against the delete action.
            using (var resp = await client.GetAsync(requestpath))
            {
                if (resp.IsSuccessStatusCode)
                {
                    var result = await resp.Content.ReadAsStringAsync();
                    if (result == "true")
                    {
                        flag = true;
                    }
                }
            }
            return flag;
        }


        /// <summary>
        /// 批量添加商品进入购物车
        /// </summary>
        /// <param name="CItems"></param>
        /// <returns></returns>
        public async Task<bool> Cart_AddToCartByList(List<MyModels.CartItem> CItems)
        {
            bool flag = false;

            string data = string.Empty;

            // The whole list is sent as one JSON array, and a single true or false comes back for
            // the batch.
            var json = new StringContent(JsonConvert.SerializeObject(CItems), Encoding.UTF8, "application/json");
            var reqstr = GlobalClass.ToAction("Cart_AddToCartByList");

            using (var response = await client.PostAsync(string.Format(COM.ServiceUrl, reqstr), json))
            {
                if (response.IsSuccessStatusCode)
                {
                    data = await response.Content.ReadAsStringAsync();
                    if (data == "true")
                    {
                        flag = true;
                    }
                }
            }
            return flag;
        }


        /// <summary>
        /// 单一的加
        /// </summary>
        /// <param name="CItems"></param>
        public async Task<int> Cart_AddToCartByOne(MyModels.CartItem CItems)
        {
            string data = string.Empty;

            var json = new StringContent(JsonConvert.SerializeObject(CItems), Encoding.UTF8, "application/json");
            var reqstr = GlobalClass.ToAction("Cart_AddToCartByOne");
            // 0 is the fallback when the status fails or the body is empty.
            var resturnid = 0;
            using (var response = await client.PostAsync(string.Format(COM.ServiceUrl, reqstr), json))
            {
                if (response.IsSuccessStatusCode)
                {
                    data = await response.Content.ReadAsStringAsync();
                    if (!string.IsNullOrEmpty(data))
                    {
                        // int.Parse throws FormatException if the body is not a plain integer, or
                        // OverflowException beyond the Int32 range, and nothing catches it here.
                        return int.Parse(data);
                    }
                }
            }

            return resturnid;
        }



        /// <summary>
        /// 加购
        /// </summary>
        /// <param name="CItems"></param>
        /// <returns></returns>
        public async Task<bool> Cart_AddToCart(MyModels.CartItem CItems)
        {
            bool flag = false;

            string data = string.Empty;

            // The single item is wrapped in a one-element list and posted to the
            // Cart_AddToCartByList action, so this behaves like Cart_AddToCartByList with one
            // item; Cart_AddToCartByOne uses its own action and returns a number instead.
            var json = new StringContent(JsonConvert.SerializeObject(new List<MyModels.CartItem> { CItems }), Encoding.UTF8, "application/json");
            var reqstr = GlobalClass.ToAction("Cart_AddToCartByList");

            using (var response = await client.PostAsync(string.Format(COM.ServiceUrl, reqstr), json))
            {
                if (response.IsSuccessStatusCode)
                {
                    data = await response.Content.ReadAsStringAsync();
                    if (data == "true")
                    {
                        flag = true;
                    }
                }
            }
            return flag;
        }

        /// <summary>
        /// 删除购物车中一项或者多项
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public async Task<bool> Cart_DeleteByIds(string ids)
        {
            var reqstr = GlobalClass.ToAction("Cart_DeleteByIds");
            // ids is inserted unencoded, so characters such as & or # in it would change the
            // query.
            var requestpath = string.Format(COM.ServiceUrl, reqstr + "?ids=" + ids);


            using (var resp = await client.GetAsync(requestpath))
            {
                if (resp.IsSuccessStatusCode)
                {
                    var result = await resp.Content.ReadAsStringAsync();
                    if (result == "true")
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        // 查询购物车列表
        public async Task<CartRequestModel> Cart_GetCartList()
        {
            var json = "";
            MyModels.CartRequestModel model = new MyModels.CartRequestModel();
            var requestpath = GlobalClass.ToAction("Cart_GetCartList");

            // Lists the cart of COM.User, which must be set; its OpenId is appended unencoded.
            // Exceptions from GetAsync propagate.
            requestpath = string.Format(COM.ServiceUrl, requestpath + "?OpenId=" + COM.User.OpenId);
            using (var resp = await client.GetAsync(requestpath))
            {
                if (resp.IsSuccessStatusCode)
                {
                    json = await resp.Content.ReadAsStringAsync();
                    model = JsonConvert.DeserializeObject<MyModels.CartRequestModel>(json);
                }
            }


            return model;
        }
        #endregion


        #region 商品列表

        public async Task<ItemAndList> ItemsApi_GetItemDetail(int ItemId)
        {
            ItemAndList IAL = new ItemAndList();
            try
            {
                // The whole request sits inside the try, so a failed status, bad JSON or any
                // exception returns the blank ItemAndList.
                var requestPath = string.Format(COM.ServiceUrl, GlobalClass.ToAction("ItemsApi_GetItemDetail") + "?ItemId=" + ItemId);
                using (var resp = await client.GetAsync(requestPath))
                {
                    if (resp.IsSuccessStatusCode)
                    {
                        var json = await resp.Content.ReadAsStringAsync();
                        IAL = JsonConvert.DeserializeObject<ItemAndList>(json);
                    }
                }
            }
            catch (Exception)
            {

            }
            return IAL;
        }

        /// <summary>
        /// 查询优惠商品
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public async Task<MyModels.SearchResp<MyModels.Item>> ItemsApi_Search(MyModels.SearchReq req)
        {

            MyModels.SearchResp<MyModels.Item> resp = new MyModels.SearchResp<MyModels.Item>();
            var result = "";
            // Any exception is caught and the empty SearchResp is returned, so an error reads as
            // an empty result.
            try
            {
                var content = new StringContent(JsonConvert.SerializeObject(req), Encoding.UTF8, "application/json");
                using (var response = await client.PostAsync(string.Format(COM.ServiceUrl, GlobalClass.ToAction("ItemsApi_Search")), content))
                {
                    if (response.IsSuccessStatusCode)
                    {

                        result = await response.Content.ReadAsStringAsync();

                        resp = JsonConvert.DeserializeObject<MyModels.SearchResp<MyModels.Item>>(result);

                    }
                }

            }
            catch (Exception e)
            {
                e.ToString();
            }
            return resp;
        }



        /// <summary>
        /// 获取木有参加活动的商品
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public async Task<MyModels.SearchResp<MyModels.Item>> ItemsApi_LoadMore(MyModels.SearchReq req,bool showloading=true)
        {
            // The status indicator is shown before the request and dismissed in finally, so it
            // clears whether the call succeeds, fails or throws; with showloading false neither
            // step runs.
            if (showloading) 
            {
                COM.HUD.ShowStatusMessage("");
            }
            MyModels.SearchResp<MyModels.Item> resp = new MyModels.SearchResp<MyModels.Item>();
            try
            {
                var content = new StringContent(JsonConvert.SerializeObject(req), Encoding.UTF8, "application/json");
                using (var response = await client.PostAsync(string.Format(COM.ServiceUrl, GlobalClass.ToAction("ItemsApi_LoadMore")), content))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        string result = await response.Content.ReadAsStringAsync();

                        resp = JsonConvert.DeserializeObject<MyModels.SearchResp<MyModels.Item>>(result);
                    }
                }
            }
            catch (Exception)
            {

            }
            finally 
            {
                if (showloading) 
                {
                    COM.HUD.Dismiss();
                }
            }
            return resp;
        }

        #endregion

    }
}
