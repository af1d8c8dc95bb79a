/*
 * Android haptic feedback registered as a Xamarin.Forms dependency so that COM.FB resolves it;
 * FeedbackMedium performs a click vibration.
 */
using LanviVio.Code;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(LanviVio.Droid.Controls.Feedback))]
namespace LanviVio.Droid.Controls
{
    /// <summary>
    /// 点击时轻微震动
    /// </summary>
    public class Feedback : IFeedback
    {
        public void FeedbackMedium()
        {
            HapticFeedback.Perform(HapticFeedbackType.Click);
        }
    }
}
