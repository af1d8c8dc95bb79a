/*
 * Receives WeChat pay results through WXAnswerActivity and reports them to MCHelper as success,
 * cancel or error.
 */
using Android.App;
using Android.Content.PM;
using Com.Tencent.MM.Opensdk.Constants;
using Com.Tencent.MM.Opensdk.Modelbase;
using LanviVio.Code;

namespace LanviVio.Droid.wxapi
{
    /// <summary>
    /// 微信支付的回调：0 成功，-2 用户取消，其它失败
    /// </summary>
    [Activity(Name = "com.velvavan.sping.wxapi.WXPayEntryActivity", Exported = true, LaunchMode = LaunchMode.SingleTop)]
    public class WXPayEntryActivity : WXAnswerActivity
    {
        public override void OnResp(BaseResp resp)
        {
            // Skips any response that isn't a WeChat pay command, so the other MCHelper calls run
            // only for payments.
            if (resp.Type != ConstantsAPI.CommandPayByWx)
                return;
            var mc = new MCHelper();
            if (resp.ErrCode == BaseResp.ErrOk)
                mc.OnPaySuccess();
            else if (resp.ErrCode == BaseResp.ErrUserCancel)
                mc.OnPayCancel();
            else
                mc.OnPayError();
        }
    }
}
