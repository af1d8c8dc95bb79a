/*
 * Declares the platform WeChat interface and builds values for the app pay call. SecSign collects
 * six pay parameters, and GetSignContent joins them sorted by key as key=value pairs. That text
 * plus &key= and COM.outkey is hashed by COM.GetMD5 and uppercased. getTimestamp gives Unix
 * seconds, and two static helpers fetch WeChat OAuth replies through COM.DownLoadStringByUrl.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Xamarin.Forms;

namespace LanviVio.Code
{
    public interface IWeChat
    {//函数的参数为C#平台特定的类型
        void WXLogin();
        void WXPay(string resultPayid, string resultNoncestr, string resultSign, string timestamp);
        void ShareWebPage(string url, string webPageTitle, string webPageDesc, string tag, string imgUrl);
    }



    public class WxHttpHelp
    {
        public string SecSign(string prePayid, string preNonce, string time_stamp)
        {
            Dictionary<string, string> prePaySortedString = new Dictionary<string, string>();
            prePaySortedString.Add("appid", COM.AppId_Wechat);
            prePaySortedString.Add("partnerid", COM.MCH_ID);
            prePaySortedString.Add("prepayid", prePayid);
            prePaySortedString.Add("noncestr", preNonce);
            prePaySortedString.Add("timestamp", time_stamp);
            prePaySortedString.Add("package", "Sign=WXPay");

            // With these keys the order is appid, noncestr, package, partnerid, prepayid,
            // timestamp, e.g.
            // appid=A&noncestr=N&package=Sign=WXPay&partnerid=P&prepayid=X&timestamp=T.
            var sb = GetSignContent(prePaySortedString);
            var secOndsignstr = COM.GetMD5(sb + $"&key={COM.outkey}").ToUpper();
            return secOndsignstr;
        }
        public string GetSignContent(IDictionary<string, string> parameters)//微信设置参数
        {
            // SortedDictionary orders keys with the default string comparer, whatever order the
            // input used.
            IEnumerator<KeyValuePair<string, string>> dem = new SortedDictionary<string, string>(parameters).GetEnumerator();//字典排序必须
            StringBuilder query = new StringBuilder("");
            while (dem.MoveNext())
            {
                string key = dem.Current.Key;
                string value = dem.Current.Value;
                if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(value))//留坑值的过滤，避免为空导致验签出错
                {
                    query.Append(key).Append("=").Append(value).Append("&");
                }
            }
            // Drops the trailing &; if every pair was filtered out, Length is 0 and Substring(0,
            // -1) throws ArgumentOutOfRangeException.
            return query.ToString().Substring(0,query.Length-1); ;
        }





        public static string getTimestamp()
        {
            // Whole seconds since the Unix epoch in UTC; Convert.ToInt64 rounds to nearest, so
            // 90.4 seconds gives 90.
            return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds).ToString();
        }


        /// <summary>
        /// Values are concatenated without URL-encoding, so code is sent exactly as passed in.
        /// </summary>
        public static string GetTokenByCode(string code)
        {
            return COM.DownLoadStringByUrl(
                COM.WeChatApiUrl + "sns/oauth2/access_token?"
               + "appid=" + COM.AppId_Wechat
               + "&secret=" + COM.WX_APP_SECRET
               + "&code=" + code
               + "&grant_type=authorization_code");
        }
        public static string GetUserInfo(string token, string openid)
        {
            return COM.DownLoadStringByUrl(COM.WeChatApiUrl + "sns/userinfo?access_token=" + token + "&openid=" + openid);
        }
    }
}
