/*
 * Declares an async scan call whose result arrives as a string.
 */
using System.Threading.Tasks;

namespace LanviVio.Code
{
    public interface IScanner
    {
        /// <summary>
        /// 启动扫码
        /// </summary>
        /// <returns></returns>
        Task<string> ScanAsync();
    }
}
