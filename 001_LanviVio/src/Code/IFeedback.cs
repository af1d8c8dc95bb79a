namespace LanviVio.Code
{
    /// <summary>
    /// 地址反馈  位置分享
    /// </summary>
    public interface IFeedback
    {
        /// <summary>
        /// Implemented per platform. It takes no input and returns nothing to shared code.
        /// </summary>
        void FeedbackMedium();
    }
}
