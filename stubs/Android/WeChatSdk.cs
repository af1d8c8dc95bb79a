// Stand-in for the Tencent WeChat open SDK (Com.Tencent.MM.Opensdk.*) and the WeChat app behind it,
// a sign-in and billing service that is not rebuilt. A login is answered with an auth code for the
// phone's WeChat user (LANVIVIO_WECHAT_USER, default o-buyer) through <package>.wxapi.WXEntryActivity;
// every payment is answered "not paid" (user cancelled) through <package>.wxapi.WXPayEntryActivity,
// unless a test's own call sets WeChatStandIn.AnswerPaid; a share is shown on the screen, then
// answered "sent" through WXEntryActivity. WeChat's app comes to the front first: the app's activity
// pauses and stops, and resumes when the entry activity finishes.
using System;
using Android.Content;
using Android.StandIn;
using Com.Tencent.MM.Opensdk.Modelbase;
using Com.Tencent.MM.Opensdk.Modelmsg;
using Com.Tencent.MM.Opensdk.Modelpay;

namespace Com.Tencent.MM.Opensdk.Modelbase
{
    public abstract class BaseReq
    {
        public string Transaction { get; set; }
    }

    public abstract class BaseResp
    {
        public const int ErrOk = 0, ErrUserCancel = -2, ErrAuthDenied = -4;
        public int ErrCode { get; set; }
        public string ErrStr { get; set; }
        public abstract int Type { get; }
    }
}

namespace Com.Tencent.MM.Opensdk.Constants
{
    public static class ConstantsAPI
    {
        public const int CommandSendauth = 1, CommandSendmessageToWx = 2, CommandPayByWx = 5;
    }
}

namespace Com.Tencent.MM.Opensdk.Modelmsg
{
    public class SendAuth
    {
        public class Req : BaseReq
        {
            public string Scope { get; set; }
            public string State { get; set; }
        }

        public class Resp : BaseResp
        {
            public string Code { get; set; }
            public string State { get; set; }
            public override int Type => Constants.ConstantsAPI.CommandSendauth;
        }
    }

    public interface IMediaObject { }

    public class WXWebpageObject : IMediaObject
    {
        public string WebpageUrl { get; set; }
    }

    public class WXMediaMessage
    {
        public WXMediaMessage(IMediaObject mediaObject) { MediaObject = mediaObject; }
        public IMediaObject MediaObject { get; }
        public string Title { get; set; }
        public string Description { get; set; }
        public byte[] ThumbData { get; set; }
    }

    public class SendMessageToWX
    {
        public class Req : BaseReq
        {
            public const int WXSceneSession = 0, WXSceneTimeline = 1, WXSceneFavorite = 2;
            public WXMediaMessage Message { get; set; }
            public int Scene { get; set; }
        }

        public class Resp : BaseResp
        {
            public override int Type => Constants.ConstantsAPI.CommandSendmessageToWx;
        }
    }
}

namespace Com.Tencent.MM.Opensdk.Modelpay
{
    public class PayReq : BaseReq
    {
        public string AppId { get; set; }
        public string PartnerId { get; set; }
        public string PrepayId { get; set; }
        public string NonceStr { get; set; }
        public string TimeStamp { get; set; }
        public string PackageValue { get; set; }
        public string Sign { get; set; }
    }

    public class PayResp : BaseResp
    {
        public string PrepayId { get; set; }
        public override int Type => Constants.ConstantsAPI.CommandPayByWx;
    }
}

namespace Com.Tencent.MM.Opensdk.Openapi
{
    public interface IWXAPIEventHandler
    {
        void OnReq(BaseReq req);
        void OnResp(BaseResp resp);
    }

    public interface IWXAPI
    {
        bool IsWXAppInstalled { get; }
        bool RegisterApp(string appId);
        bool SendReq(BaseReq req);
        bool HandleIntent(Intent intent, IWXAPIEventHandler handler);
    }

    public static class WXAPIFactory
    {
        public static IWXAPI CreateWXAPI(Context context, string appId, bool checkSignature) => new WeChatStandIn();
    }

    public class WeChatStandIn : IWXAPI
    {
        /// <summary>Set only by a test's own call: payments are then answered paid, and WeChat's notice goes to NotifyUrl.</summary>
        public static bool AnswerPaid { get; set; }
        public static string NotifyUrl { get; set; }

        /// <summary>
        /// Always true here, whereas the real SDK reports whether the WeChat app is actually
        /// installed on the phone.
        /// </summary>
        public bool IsWXAppInstalled => true;
        public bool RegisterApp(string appId) => true;

        public bool SendReq(BaseReq req)
        {
            Phone.Current.Looper.Post(AndroidSystem.ToBackground);
            switch (req)
            {
                case SendAuth.Req auth:
                    var user = Environment.GetEnvironmentVariable("LANVIVIO_WECHAT_USER") ?? "o-buyer";
                    Answer("WXEntryActivity", BaseResp.ErrOk, "1", user, auth.State);
                    return true;
                case PayReq pay:
                    if (AnswerPaid && NotifyUrl != null)
                        using (var client = new System.Net.Http.HttpClient())
                            client.GetStringAsync(NotifyUrl + "?prepay_id=" + pay.PrepayId).Wait();
                    Answer("WXPayEntryActivity", AnswerPaid ? BaseResp.ErrOk : BaseResp.ErrUserCancel, "5", pay.PrepayId, null);
                    return true;
                case SendMessageToWX.Req share:
                    var scene = new[] { "发送给朋友", "分享到朋友圈", "收藏" }[share.Scene];
                    Console.WriteLine($"[微信{scene}] {share.Message.Title} | {share.Message.Description} | {((WXWebpageObject)share.Message.MediaObject).WebpageUrl}");
                    Answer("WXEntryActivity", BaseResp.ErrOk, "2", null, null);
                    return true;
            }
            return false;
        }

        /// <summary>WeChat answers by starting the app's entry activity with the answer in the intent.</summary>
        static void Answer(string activity, int errCode, string type, string value, string state)
        {
            var intent = new Intent().SetClassName(AndroidSystem.PackageName, AndroidSystem.PackageName + ".wxapi." + activity)
                .PutExtra("errcode", errCode.ToString()).PutExtra("type", type).PutExtra("value", value).PutExtra("state", state);
            AndroidSystem.StartActivity(intent);
        }

        /// <summary>
        /// Always returns true and reads only this stub's own extras; an intent without "errcode"
        /// makes int.Parse throw. The real SDK instead returns false for an intent that carries no
        /// WeChat answer. Any type other than "1" or "2" is read as a payment answer.
        /// </summary>
        public bool HandleIntent(Intent intent, IWXAPIEventHandler handler)
        {
            int errCode = int.Parse(intent.GetStringExtra("errcode"));
            var type = intent.GetStringExtra("type");
            BaseResp resp = type == "1" ? new SendAuth.Resp { Code = intent.GetStringExtra("value"), State = intent.GetStringExtra("state") }
                : type == "2" ? new SendMessageToWX.Resp()
                : (BaseResp)new PayResp { PrepayId = intent.GetStringExtra("value") };
            resp.ErrCode = errCode;
            resp.ErrStr = errCode == BaseResp.ErrUserCancel ? "用户取消" : null;
            handler.OnResp(resp);
            return true;
        }
    }
}
