/*
 * Holds app-wide static state and helpers that pages share: service URLs and WeChat account
 * constants, the signed-in user, device checks, search history, turning cart lines into orders,
 * and update downloads. The current user lives in User in memory and is mirrored to Preferences as
 * JSON through UserInfoToJson, so a changed User survives a restart only after SetUserIsLogin or
 * UserInfoToJson, and SetUserFromJson loads it back. CurrentUserRole, CurrentSellerInfo and
 * AllowPrivacy read and write Preferences on every access, while HistorySearchKey loads once and
 * then saves on each change. LogOut clears the memory user and all three stored login values.
 * DownLoadStringByUrl and GetNewVersion are synchronous, so their callers wait for the network.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using MyModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LanviVio.Code
{
    public partial class COM
    {
        #region//服务器和第三方帐号
        /// <summary>
        /// 接口地址，{0} 为 "控制器/方法?参数" 或文件路径；环境变量 LANVIVIO_SERVICE_URL 可改指本机
        /// </summary>
        public static string ServiceUrl = Environment.GetEnvironmentVariable("LANVIVIO_SERVICE_URL") ?? "https://www.shop.example/api/{0}";
        /// <summary>
        /// 微信开放平台接口地址；环境变量 LANVIVIO_WECHAT_API 可改指本机
        /// </summary>
        public static string WeChatApiUrl = Environment.GetEnvironmentVariable("LANVIVIO_WECHAT_API") ?? "https://api.weixin.qq.com/";
        /// <summary>
        /// AppId_Wechat and MCH_ID go into the AppId and PartnerId of the PayReq built by
        /// WeChat.WXPay.
        /// </summary>
        public const string AppId_Wechat = "wx0000000000000000";
        public const string MCH_ID = "0000000000";
        public const string outkey = "WECHAT_PAY_KEY_PLACEHOLDER";
        public const string WX_APP_SECRET = "WECHAT_APP_SECRET_PLACEHOLDER";
        /// <summary>
        /// The share links take the item or shop id in {0} through string.Format.
        /// </summary>
        public static string ShareUrl_item = "https://www.shop.example/share.html?itemid={0}";
        public static string ShareUrl_shop = "https://www.shop.example/share.html?shopid={0}";
        public static string AndroidPackageUrl = "https://www.shop.example/download/sumao.apk";
        public static string DownloadAppstoreUrl = "https://apps.apple.com/cn/app/id0000000000";
        /// <summary>
        /// 管理员的 OpenId
        /// </summary>
        static readonly string[] AdministratorOpenIds = { "OPENID_PLACEHOLDER_3" };
        #endregion

        #region//当前用户，保存在本机
        /// <summary>
        /// Null means nobody is signed in; IsAdministrator and HidePhoneNumber allow for that, but
        /// AddToCatByItem and GetPayOrder dereference it and need a signed-in user.
        /// </summary>
        public static UserInfo User { get; set; }

        /// <summary>
        /// An empty string means no saved user, and assigning null stores an empty string.
        /// </summary>
        public static string UserJson
        {
            get { return Preferences.Get("UserJson", string.Empty); }
            set { Preferences.Set("UserJson", value ?? string.Empty); }
        }

        public static void UserInfoToJson() { UserJson = JsonConvert.SerializeObject(User); }

        public static void SetUserFromJson() { User = JsonConvert.DeserializeObject<UserInfo>(UserJson); }

        /// <summary>
        /// Sets the memory user and persists it at once, so SetUserFromJson can restore it after a
        /// restart.
        /// </summary>
        public static void SetUserIsLogin(UserInfo user)
        {
            User = user;
            UserInfoToJson();
        }

        /// <summary>
        /// CurrentSellerInfo = null is saved as the JSON text null, which reads back as null.
        /// </summary>
        public static void LogOut()
        {
            User = null;
            UserJson = string.Empty;
            CurrentUserRole = string.Empty;
            CurrentSellerInfo = null;
        }

        /// <summary>
        /// 后台身份（UserRoleType 的名字），空为没有身份
        /// </summary>
        public static string CurrentUserRole
        {
            get { return Preferences.Get("CurrentUserRole", string.Empty); }
            set { Preferences.Set("CurrentUserRole", value ?? string.Empty); }
        }

        public static SellerInfo CurrentSellerInfo
        {
            // A missing key defaults to the JSON text null, which deserializes to a null
            // SellerInfo, so callers must null-check; each read parses a new object, so edits to
            // it are lost unless assigned back.
            get { return JsonConvert.DeserializeObject<SellerInfo>(Preferences.Get("CurrentSellerInfo", "null")); }
            set { Preferences.Set("CurrentSellerInfo", JsonConvert.SerializeObject(value)); }
        }

        /// <summary>
        /// True only for a signed-in user whose OpenId appears in AdministratorOpenIds.
        /// </summary>
        public static bool IsAdministrator => User != null && AdministratorOpenIds.Contains(User.OpenId);

        /// <summary>
        /// 等待登录结果的页面（iOS 登录后通知它）
        /// </summary>
        public static string CurrentLoginPage { get; set; } = string.Empty;

        /// <summary>
        /// 138****0000
        /// </summary>
        public static string HidePhoneNumber()
        {
            var phone = User?.Phone ?? string.Empty;
            // Masks the middle four digits only when there are exactly 11 characters; any other
            // length, including the empty string used when no user is signed in, comes back
            // unchanged.
            return phone.Length == 11 ? phone.Substring(0, 3) + "****" + phone.Substring(7) : phone;
        }

        /// <summary>
        /// 微信用户资料 JSON 转为 UserInfo，地区转为中文 "省 市"
        /// </summary>
        public static UserInfo WxJsonToUser(string json)
        {
            // JObject.Parse throws on invalid JSON, while missing fields simply read as null.
            var wx = JObject.Parse(json);
            // A sex code of 1 maps to 男 and 2 to 女; anything else, including a missing field, maps
            // to 保密.
            string sex = (string)wx["sex"];
            return new UserInfo
            {
                OpenId = (string)wx["openid"],
                Unionid = (string)wx["unionid"],
                NickName = (string)wx["nickname"],
                Sex = sex == "1" ? "男" : sex == "2" ? "女" : "保密",
                HeadImg = (string)wx["headimgurl"],
                Province = (string)wx["province"],
                City = (string)wx["city"],
                Country = (string)wx["country"],
                Language = (string)wx["language"],
                Area = AreaEnToZn.getZnByEn((string)wx["province"] ?? "", (string)wx["city"] ?? "")
            };
        }

        public static UserInfo AppleAccountToUserinfo(AppleAccount account)
        {
            // Only the id and name are carried over; Sex is fixed to 保密 and every other field
            // keeps its default.
            return new UserInfo { OpenId = account.UserId, NickName = account.Name, Sex = "保密" };
        }

        /// <summary>
        /// Shows a tip and returns false when WeChat can't be opened, so callers can stop before
        /// sending the login request.
        /// </summary>
        public static async Task<bool> AllowLoginWeChat()
        {
            if (await IsInstalledWX())
                return true;
            HUD.ShowTips("请先安装微信！");
            return false;
        }

        public static bool AllowLoginApple() { return IsiOS; }
        #endregion

        #region//设备和界面
        /// <summary>
        /// Both properties resolve the platform implementation on every access through
        /// DependencyService, which finds classes registered with the Dependency attribute, such as
        /// the Android Hud and Feedback.
        /// </summary>
        public static Ihud HUD => DependencyService.Get<Ihud>();
        public static IFeedback FB => DependencyService.Get<IFeedback>();

        /// <summary>
        /// 列表加载中，同一时间只加载一个列表
        /// </summary>
        public static bool IsBusy { get; set; }
        /// <summary>
        /// 购物车需要重新加载
        /// </summary>
        public static bool NeedRefurbishCart { get; set; }

        /// <summary>
        /// Only full Internet access counts; constrained or local-only access reports no network.
        /// </summary>
        public static bool IsConnectedNetWork => Connectivity.NetworkAccess == NetworkAccess.Internet;

        public static void ShowTipsNoNetWork() { HUD.ShowTips("无网络,请检查网络连接!"); }

        public static bool IsiOS => Device.RuntimePlatform == Device.iOS;
        public static bool IsiPAD => Device.Idiom == TargetIdiom.Tablet;
        /// <summary>
        /// Uses the pixel aspect ratio: 2436 by 1125 gives about 2.17 and is true, while 1334 by
        /// 750 gives about 1.78 and is false.
        /// </summary>
        public static bool IsiOSXOrLaster => IsiOS && DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Width > 2;
        public static bool IsSimulator => DeviceInfo.DeviceType == DeviceType.Virtual;
        /// <summary>
        /// Converts pixels to device-independent units, e.g. 1080 pixels at density 3 gives 360.
        /// </summary>
        public static double ScreenWidth => DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density;

        /// <summary>
        /// iOS 跨标签导航后，标签首页出现时回到根页面
        /// </summary>
        public static bool PopToRoot_iOSNav { get; private set; }
        /// <summary>
        /// Raises the flag only on iOS; on other platforms the call does nothing.
        /// </summary>
        public static void PopToRoot_OnDis() { if (IsiOS) PopToRoot_iOSNav = true; }

        public static async Task OpenQQByNumber(string qq)
        {
            // Passes the number as the uin parameter of an mqqwpa chat link to the system
            // launcher.
            await Launcher.OpenAsync($"mqqwpa://im/chat?chat_type=wpa&uin={qq}&version=1");
        }

        public static void CallANumber(string phone) { PhoneDialer.Open(phone); }

        public static async Task<bool> IsInstalledWX() { return await Launcher.CanOpenAsync("weixin://"); }

        /// <summary>
        /// 同意隐私政策后不再提示
        /// </summary>
        public static bool AllowPrivacy
        {
            // Defaults to false, so the privacy prompt appears on first run until this is set.
            get { return Preferences.Get("AllowPrivacy", false); }
            set { Preferences.Set("AllowPrivacy", value); }
        }

        /// <summary>
        /// 隐私政策从 date 起生效，之后需要用户同意
        /// </summary>
        public static bool InReview(DateTime date) { return DateTime.Now >= date; }

        /// <summary>
        /// 申请退款上传的截图
        /// </summary>
        public static string RefundShotImg { get; set; }

        /// <summary>
        /// 深度链接（Android 的 SchemeLauncher 保存，App 打开）
        /// </summary>
        public static string AndroidSchemeUrl { get; set; }
        public static DateTime AndroidSchemeTime { get; set; }
        #endregion

        #region//搜索词
        /// <summary>
        /// Callers fill this list, and unlike the history below it isn't persisted.
        /// </summary>
        public static ObservableCollection<string> HotSearchKey { get; } = new ObservableCollection<string>();

        /// <summary>
        /// Null until HistorySearchKey is first read or assigned.
        /// </summary>
        static ObservableCollection<string> historySearchKey;
        /// <summary>
        /// 搜索历史，最新的在前，保存在本机
        /// </summary>
        public static ObservableCollection<string> HistorySearchKey
        {
            get
            {
                // The first read loads the newline-joined preference and drops empty parts, so a
                // missing or empty value gives an empty list; assigning through the setter also
                // hooks up saving.
                if (historySearchKey == null)
                    HistorySearchKey = new ObservableCollection<string>(Preferences.Get("HistorySearchKey", "").Split('\n').Where(x => x != ""));
                return historySearchKey;
            }
            set
            {
                historySearchKey = value;
                // Every later change to this collection rewrites the whole list; keys are joined
                // by newlines, so a key containing a newline would read back as two keys.
                value.CollectionChanged += (s, e) => Preferences.Set("HistorySearchKey", string.Join("\n", value));
                // Also saves right away, because assigning a new collection raises no
                // CollectionChanged.
                Preferences.Set("HistorySearchKey", string.Join("\n", value));
            }
        }

        public static void HistoryKeyAdd(string key)
        {
            // Reading through the property makes sure the stored list is loaded first.
            var history = HistorySearchKey;
            // Moves an existing key to the front instead of duplicating it: with history b, a, c,
            // adding a gives a, b, c.
            history.Remove(key);
            history.Insert(0, key);
            // Keeps at most ten keys by dropping the oldest from the end; each Remove, Insert and
            // RemoveAt fires CollectionChanged, so Preferences is rewritten several times per
            // call.
            while (history.Count > 10)
                history.RemoveAt(history.Count - 1);
        }
        #endregion

        #region//购物车和订单
        /// <summary>
        /// The member names double as display text: FreightToText shows 免运费.ToString(), and
        /// GetPayOrder compares FreightText with 运费5元.ToString().
        /// </summary>
        public enum MFreight
        {
            运费5元,
            免运费
        }

        public static CartItem AddToCatByItem(Item item, int count)
        {
            // Needs a signed-in User and an item with a Seller; new cart lines start checked, so
            // they are selected for checkout.
            return new CartItem
            {
                OpenId = User.OpenId,
                ItemId = item.ID,
                Title = item.Title,
                Image = item.Image,
                Price = item.Price,
                Count = count,
                SellerId = item.Seller.ID,
                SellerName = item.Seller.SellerName,
                IsChecked = true
            };
        }

        /// <summary>
        /// 每个卖家一张订单，SumPrice 已含运费
        /// </summary>
        public static PayOrder GetPayOrder(CartItemGroup group)
        {
            // FreightText equal to 运费5元 gives Freight 5 and any other text gives 0; TotalFee takes
            // SumPrice unchanged; ToList copies the group's current items, so later cart edits
            // don't alter the order; the order starts at 待支付 (1).
            return new PayOrder
            {
                OpenId = User.OpenId,
                SellerId = group.SellerId,
                SellerName = group.SellerName,
                CartItemList = group.ToList(),
                Freight = group.FreightText == MFreight.运费5元.ToString() ? 5 : 0,
                TotalFee = group.SumPrice,
                Note = group.GroupNote,
                PayStatus = (int)OrderStatus.待支付,
                CreateTime = DateTime.Now
            };
        }
        #endregion

        #region//网络和版本
        public static string DownLoadStringByUrl(string url)
        {
            // Blocks until the download finishes, decodes the response as UTF-8 and lets
            // exceptions reach the caller.
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
                return client.DownloadString(url);
        }

        /// <summary>
        /// 查询最新版本，没有信息时返回 null
        /// </summary>
        public static VersionClass GetNewVersion()
        {
            try
            {
                // Puts the Version_GetNewVersion action into ServiceUrl's {0} and deserializes the
                // reply; any network or JSON failure is swallowed and yields null, and so does a
                // reply of null.
                return JsonConvert.DeserializeObject<VersionClass>(DownLoadStringByUrl(string.Format(ServiceUrl, GlobalClass.ToAction("Version_GetNewVersion"))));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 下载安装包，返回本地路径
        /// </summary>
        public static async Task<string> InstallPath_Android(string downloadLink)
        {
            // Saves into the temp folder under the last segment of the URL path, without the query
            // string, and overwrites any existing file with that name.
            var path = Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(downloadLink).LocalPath));
            // The whole package is read into memory before it is written.
            using (var client = new HttpClient())
                File.WriteAllBytes(path, await client.GetByteArrayAsync(downloadLink));
            return path;
        }

        /// <summary>
        /// Returns the MD5 of the UTF-8 bytes as 32 lowercase hex characters, two per byte.
        /// </summary>
        public static string GetMD5(string str)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(str)).Select(b => b.ToString("x2")));
        }
        #endregion
    }
}
