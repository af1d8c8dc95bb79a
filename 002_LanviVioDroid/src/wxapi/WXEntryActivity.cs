/*
 * Receives WeChat's answer to a login request and turns it into a user profile for the shared
 * login code. WXAnswerActivity.OnCreate hands the incoming intent to MainActivity.wxApi with this
 * activity as the handler, which calls back OnReq or OnResp, and then finishes the activity. For
 * login, the returned code is exchanged for a token through WxHttpHelp and the profile JSON is
 * fetched; MCHelper then gets either that JSON or an error text.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Com.Tencent.MM.Opensdk.Modelbase;
using Com.Tencent.MM.Opensdk.Modelmsg;
using Com.Tencent.MM.Opensdk.Openapi;
using LanviVio.Code;
using Newtonsoft.Json.Linq;

namespace LanviVio.Droid.wxapi
{
    /// <summary>
    /// 微信登陆的回调：用 code 换 token，再取用户资料
    /// </summary>
    [Activity(Name = "com.velvavan.sping.wxapi.WXEntryActivity", Exported = true, LaunchMode = LaunchMode.SingleTop)]
    public class WXEntryActivity : WXAnswerActivity
    {
        public override void OnResp(BaseResp resp)
        {
            // Only SendAuth responses are handled here; any other response is ignored.
            if (!(resp is SendAuth.Resp auth))
                return;
            if (resp.ErrCode != BaseResp.ErrOk)
            {
                // Uses the response's ErrStr when present, otherwise 拒绝授权 for a denied
                // authorization and 取消登陆 for every other failure code.
                new MCHelper().OnLoginErrorOrCancel(resp.ErrStr ?? (resp.ErrCode == BaseResp.ErrAuthDenied ? "拒绝授权" : "取消登陆"));
                return;
            }
            Login(auth.Code);
        }

        /// <summary>
        /// 在关闭前取得用户资料并通知登陆页，回到主页面时已经登陆
        /// </summary>
        void Login(string code)
        {
            // error stays null only when the token JSON has access_token and the profile JSON has
            // no errmsg; any exception, including unparseable JSON, supplies its message instead.
            string userinfo = null, error;
            try
            {
                var token = JObject.Parse(WxHttpHelp.GetTokenByCode(code));
                if (token["access_token"] != null)
                {
                    userinfo = WxHttpHelp.GetUserInfo((string)token["access_token"], (string)token["openid"]);
                    error = (string)JObject.Parse(userinfo)["errmsg"];
                }
                else
                {
                    error = (string)token["errmsg"];
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            if (error == null)
                new MCHelper().OnLoginSuccess(userinfo);
            else
                new MCHelper().OnLoginErrorOrCancel(error);
        }
    }

    /// <summary>
    /// 微信回到本应用时打开的页面：把回答交给 OnResp 后关闭
    /// </summary>
    public abstract class WXAnswerActivity : Activity, IWXAPIEventHandler
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            MainActivity.wxApi.HandleIntent(Intent, this);
            Finish();
        }

        public void OnReq(BaseReq req)
        {
        }

        public abstract void OnResp(BaseResp resp);
    }
}
