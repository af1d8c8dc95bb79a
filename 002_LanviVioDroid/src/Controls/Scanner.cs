/*
 * Android IScanner that opens the ZXing camera scanner and returns the decoded text, with a null
 * result returned as an empty string.
 */
using System.Threading.Tasks;
using LanviVio.Code;
using ZXing.Mobile;

[assembly: Xamarin.Forms.Dependency(typeof(LanviVio.Droid.Controls.Scanner))]
namespace LanviVio.Droid.Controls
{
    /// <summary>
    /// 扫二维码，取消时返回空字符串
    /// </summary>
    public class Scanner : IScanner
    {
        public async Task<string> ScanAsync()
        {
            var result = await new MobileBarcodeScanner().Scan();
            return result?.Text ?? "";
        }
    }
}
