/*
 * Extends the paged search request with counts of finished and waiting deliveries.
 */
using MyModels;

namespace LanviVio.Pages
{
    /// <summary>
    /// 后台配送单查询：带已配送、待配送数量
    /// </summary>
    public class SearchReqDelivery : SearchReq
    {
        public int FinishedDelivery { get; set; }
        public int WaitingDelivery { get; set; }
    }
}
