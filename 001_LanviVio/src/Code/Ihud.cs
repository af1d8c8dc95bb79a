/*
 * Declares HUD feedback calls: status, success, error and tip messages, a timed tip, dismissal and
 * closing the app on Android.
 */
namespace LanviVio.Code
{
    public interface Ihud
    {
        void ShowStatusMessage(string Message);
        void ShowSuccess(string Message);
        void ShowError(string Message);
        void ShowTips(string Message);
        void ShowTips(string Message, int dismissTime);
        void Dismiss();


        void CloseApp_Android();
    }
}
