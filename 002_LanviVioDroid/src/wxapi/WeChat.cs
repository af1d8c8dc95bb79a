/*
 * Android IWeChat that sends login, pay and share requests through MainActivity.wxApi. It returns
 * no result itself; the answers arrive later in WXEntryActivity or WXPayEntryActivity.
 */
using System;
using System.Net;
using Com.Tencent.MM.Opensdk.Modelmsg;
using Com.Tencent.MM.Opensdk.Modelpay;
using LanviVio.Code;

[assembly: Xamarin.Forms.Dependency(typeof(LanviVio.Droid.wxapi.WeChat))]
namespace LanviVio.Droid.wxapi
{
    /// <summary>
    /// 微信登陆、支付、分享（结果由 WXEntryActivity / WXPayEntryActivity 收到）
    /// </summary>
    public class WeChat : IWeChat
    {
        public static MainActivity PA;

        public void WXLogin()
        {
            // Asks for the snsapi_userinfo scope, so the returned code can be exchanged for
            // profile data.
            MainActivity.wxApi.SendReq(new SendAuth.Req { Scope = "snsapi_userinfo", State = "sumao_login" });
        }

        public void WXPay(string resultPayid, string resultNoncestr, string resultSign, string timestamp)
        {
            // The prepay id, nonce, timestamp and signature come from the caller, and together
            // with the fixed package value they must match what the signature was computed over.
            MainActivity.wxApi.SendReq(new PayReq
            {
                AppId = COM.AppId_Wechat,
                PartnerId = COM.MCH_ID,
                PrepayId = resultPayid,
                NonceStr = resultNoncestr,
                TimeStamp = timestamp,
                PackageValue = "Sign=WXPay",
                Sign = resultSign
            });
        }

        /// <summary>
        /// tag: Chat 发送给朋友，Friends 分享到朋友圈，其它为收藏
        /// </summary>
        public void ShareWebPage(string url, string webPageTitle, string webPageDesc, string tag, string imgUrl)
        {
            // A failed thumbnail download is ignored, and the share is sent without an image.
            byte[] thumb = null;
            try
            {
                using (var client = new WebClient())
                    thumb = client.DownloadData(imgUrl);
            }
            catch (Exception) { }
            var message = new WXMediaMessage(new WXWebpageObject { WebpageUrl = url }) { Title = webPageTitle, Description = webPageDesc, ThumbData = thumb };
            // Tags are compared case-sensitively, so values such as chat or null fall through to
            // the favourite scene.
            int scene = tag == "Chat" ? SendMessageToWX.Req.WXSceneSession : tag == "Friends" ? SendMessageToWX.Req.WXSceneTimeline : SendMessageToWX.Req.WXSceneFavorite;
            // Tick-based transaction ids keep each request distinct.
            MainActivity.wxApi.SendReq(new SendMessageToWX.Req { Transaction = "webpage" + DateTime.Now.Ticks, Message = message, Scene = scene });
        }
    }
}
