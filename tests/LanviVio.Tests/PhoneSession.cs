using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LanviVio.Device;
using LanviVio.Server;
using Xunit;

namespace LanviVio.Tests
{
    /// <summary>
    /// A test through the phone: the backend stand-in in-process on a free loopback port, the app
    /// started by stubs/Device as on a phone of its own, with a fresh data folder.
    /// </summary>
    public abstract class PhoneSession : IAsyncLifetime
    {
        protected ShopServer Server;
        protected string Screen;
        Func<string, string> phone;

        public async Task InitializeAsync()
        {
            Server = await ShopServer.StartAsync();
            Environment.SetEnvironmentVariable("LANVIVIO_SERVICE_URL", Server.ServiceUrl);
            Environment.SetEnvironmentVariable("LANVIVIO_WECHAT_API", Server.WeChatApiUrl);
            Environment.SetEnvironmentVariable("LANVIVIO_WECHAT_USER", null);
            Environment.SetEnvironmentVariable("LANVIVIO_DATA", Path.Combine(Path.GetTempPath(), "lanvivio-phone-" + Guid.NewGuid().ToString("N")));
        }

        public async Task DisposeAsync()
        {
            phone?.Invoke("quit");
            await Server.StopAsync();
        }

        /// <summary>Starts the app (on a link); agrees to the privacy notice of a first start.</summary>
        protected string Start(string link = null, bool agree = true)
        {
            phone?.Invoke("quit");
            phone = Launcher.Boot(link);
            Screen = phone(null);
            if (agree && Screen.Contains("!! 温馨提示"))
                Do("answer 同意");
            return Screen;
        }

        /// <summary>Logs in from 我 with WeChat, as the phone's WeChat user.</summary>
        protected string Login()
        {
            Do("tab 我");
            Do("tap 登陆");
            return Do("tap 微信一键登录");
        }

        /// <summary>Starts the app logged in, on 我.</summary>
        protected string StartLoggedIn(string link = null)
        {
            Start(link);
            return Login();
        }

        /// <summary>Puts the first item of 首页 in the cart and opens the cart.</summary>
        protected string AddFirstItemToCart()
        {
            Do("tab 首页");
            Do("tap add.png");
            Do("tap 加入购物车");
            return Do("tab 购物车");
        }

        /// <summary>The test's own call on the WeChat stand-in of the running phone: payments are answered paid.</summary>
        protected void WeChatAnswersPaid()
        {
            var android = System.Runtime.Loader.AssemblyLoadContext.All.SelectMany(c => c.Assemblies).Last(a => a.GetName().Name == "Android");
            var wechat = android.GetType("Com.Tencent.MM.Opensdk.Openapi.WeChatStandIn");
            wechat.GetProperty("AnswerPaid").SetValue(null, true);
            wechat.GetProperty("NotifyUrl").SetValue(null, string.Format(Server.ServiceUrl, "WeChatPay/PayNotify"));
        }

        /// <summary>The backend stand-in stops: every request fails, as when the server can't be reached.</summary>
        protected void ServerDown() => Server.StopAsync().GetAwaiter().GetResult();

        /// <summary>The backend stand-in answers again on the same port, with the shop as seeded.</summary>
        protected void ServerBack() => Server = ShopServer.StartAsync(new Uri(Server.Url).Port).GetAwaiter().GetResult();

        /// <summary>Runs a command; a command the phone could not carry out, or a crash, fails the test.</summary>
        protected string Do(string command)
        {
            Screen = phone(command);
            Assert.False(Screen.Contains("?? ") || Screen.Contains("XX 异常"), "$ " + command + "\n" + Screen);
            return Screen;
        }
    }
}
