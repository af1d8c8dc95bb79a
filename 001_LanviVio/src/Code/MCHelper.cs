/*
 * Bridges payment and login events with business steps. The On* methods broadcast through
 * Xamarin.Forms MessagingCenter with MCHelper as sender. LoginBusiness saves a user through
 * HttpHelper and marks the app logged in. WeChatPayByList fetches prepay data, signs it with
 * WxHttpHelp and hands it to the platform IWeChat service. Subscribers must match sender type,
 * message name and argument type to receive a message.
 */
using System;
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Net.Http;
using Newtonsoft.Json;

namespace LanviVio.Code
{
    public class MCHelper
    {
        public enum MCtype
        {
            OnPaySuccess,
            OnPayError,
            OnPayCancel,
            OnLoginSuccess,
            OnLoginErrorOrCancel
        }
        /// <summary>
        /// Static, so shared by all instances; OnPaySuccess uses its value as the message name, so
        /// it must match the subscriber's name before a payment succeeds.
        /// </summary>
        public static string CurrentPage;//存储支付来源
        public void OnPaySuccess()
        {
            MessagingCenter.Send<MCHelper>(this, CurrentPage);
        }

        public void OnPayError()
        {
            MessagingCenter.Send<MCHelper>(this, MCtype.OnPayError.ToString());
        }
        public void OnPayCancel()
        {
            MessagingCenter.Send<MCHelper>(this, MCtype.OnPayCancel.ToString());
        }
        public void OnLoginSuccess(string json)
        {
            // Sent with a string payload, so only subscriptions of the MCHelper, string form
            // receive it.
            MessagingCenter.Send<MCHelper, string>(this, MCtype.OnLoginSuccess.ToString(), json);
        }
        public void OnLoginErrorOrCancel(string msg)
        {
            MessagingCenter.Send<MCHelper, string>(this, MCtype.OnLoginErrorOrCancel.ToString(), msg);
        }

        public async Task<bool> LoginBusiness(MyModels.UserInfo user)
        {
            bool isLoginSuccess = false;
            try
            {
                // UserInfo_Update yields null on a failed status or caught exception, which leads
                // to the else branch.
                user = await new HttpHelper().UserInfo_Update(JsonConvert.SerializeObject(user));

                if (user != null)
                {
                    COM.SetUserIsLogin(user);
                    isLoginSuccess = true;
                    COM.HUD.ShowSuccess("登陆成功");
                }
                else
                {
                    COM.HUD.ShowError("登陆失败,请重试");
                }
            }
            catch (Exception ex)
            {

                COM.HUD.ShowTips("登陆失败,原因:"+ex);
            }
            return isLoginSuccess;
        }


        /// <summary>
        /// 微信支付
        /// </summary>
        /// <returns> discard </returns>
        public async Task<string> WeChatPayByList(List<MyModels.PayOrder> olist)
        {
            var mgs = "";
            var http = new HttpHelper();

            MyModels.WechatPayment payyment = await http.GoToWeChatPay(olist);

            if (payyment.prepay_id != null && payyment.noce_str != null)
            {
                // Proceeds only when HttpHelper.GoToWeChatPay did not put its 出错信息 exception
                // prefix into noce_str.
                if (payyment.noce_str.IndexOf("出错信息") == -1)
                {
                    // One timestamp string feeds both the signature and WXPay, since the signature
                    // covers it.
                    var timsStamp = WxHttpHelp.getTimestamp();

                    var secOndsignstr = new WxHttpHelp().SecSign(payyment.prepay_id, payyment.noce_str, timsStamp);
                    DependencyService.Get<IWeChat>().WXPay(payyment.prepay_id, payyment.noce_str, secOndsignstr, timsStamp);

                    COM.NeedRefurbishCart = true;//需求：每次支付成功，前往刷新购物车
                    // success only means the platform pay call was made; the payment outcome is
                    // not known here.
                    mgs = "success";
                }
                else
                {
                    mgs = "支付失败" + payyment;
                }
            }
            else
            {
                if (payyment.noce_str != null && payyment.noce_str.Contains("已抢光"))
                {
                    return payyment.noce_str;
                }

                mgs = "预支付信息出错！请重试或联系管理员！" + payyment.noce_str;
            }


            return mgs;
        }



    }
}
