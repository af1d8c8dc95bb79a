/*
 * Android Ihud registered as a Xamarin.Forms dependency and reached through COM.HUD. It holds at
 * most one progress dialog, while success, error and tip messages are all shown as toasts.
 */
using Android.App;
using Android.Widget;
using LanviVio.Code;

[assembly: Xamarin.Forms.Dependency(typeof(LanviVio.Droid.Controls.Hud))]
namespace LanviVio.Droid.Controls
{
    /// <summary>
    /// 加载框和提示
    /// </summary>
    public class Hud : Ihud
    {
        ProgressDialog progress;

        public void ShowStatusMessage(string Message)
        {
            // Closes any dialog still showing before opening a new one, so repeated calls don't
            // stack dialogs.
            Dismiss();
            progress = ProgressDialog.Show(MainActivity.PA, "", Message);
        }

        public void ShowSuccess(string Message) { ShowTips(Message); }

        public void ShowError(string Message) { ShowTips(Message); }

        public void ShowTips(string Message) { ShowTips(Message, 2); }

        public void ShowTips(string Message, int dismissTime)
        {
            // A time above 2 seconds gives a long toast; the default of 2 gives a short one.
            Toast.MakeText(MainActivity.PA, Message, dismissTime > 2 ? ToastLength.Long : ToastLength.Short).Show();
        }

        public void Dismiss()
        {
            progress?.Dismiss();
            progress = null;
        }

        public void CloseApp_Android()
        {
            MainActivity.PA.FinishAffinity();
        }
    }
}
