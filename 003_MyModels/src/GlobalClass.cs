/*
 * Static helpers shared by the app and the models: an optional error mail, a mainland mobile
 * number check and QR code image generation. GetQrcode prefixes the content, encodes it with
 * ZXing, scales each module to a square of pixels and writes a 24-bit BMP into a temp folder by
 * hand, then returns the path.
 */
using System;
using System.IO;
using System.Net.Mail;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ZXing;
using ZXing.QrCode;

namespace MyModels
{
    /// <summary>
    /// 全局通用的静态方法：路由、发邮件报错、二维码、手机号校验
    /// </summary>
    public class GlobalClass : URLhelp
    {
        /// <summary>
        /// 二维码内容的类型：OTN=订单号（卖家取货码），OID=用户OpenId（买家收货码）
        /// </summary>
        public enum Type
        {
            OutTradeNo,
            /// <summary>
            /// Alias of OutTradeNo, so both names produce the OTN= prefix.
            /// </summary>
            OrderTradeNo = OutTradeNo,
            User
        }

        /// <summary>
        /// 二维码尺寸：size6 每格6像素，Width200 宽200像素
        /// </summary>
        public enum Size
        {
            size6,
            /// <summary>
            /// Alias of size6; because both names share one value, Size.ToString may give either
            /// one in the file name.
            /// </summary>
            seize_6 = size6,
            Width200
        }

        /// <summary>
        /// 报错邮件，设置 LANVIVIO_SMTP_HOST 和 LANVIVIO_REPORT_MAIL 后才发送，不等待结果
        /// </summary>
        public static void SendMail(string subject, string body)
        {
            var host = Environment.GetEnvironmentVariable("LANVIVIO_SMTP_HOST");
            var to = Environment.GetEnvironmentVariable("LANVIVIO_REPORT_MAIL");
            if (string.IsNullOrEmpty(host) || string.IsNullOrEmpty(to))
                return;
            // Sends on a pool thread from and to the same address; any failure is swallowed, so
            // the caller can't tell whether the mail went out.
            Task.Run(() =>
            {
                try
                {
                    using (var smtp = new SmtpClient(host))
                        smtp.Send(new MailMessage(to, to, subject, body));
                }
                catch (Exception) { }
            });
        }

        /// <summary>
        /// 大陆手机号：1开头，第二位3-9，共11位
        /// </summary>
        public static bool IsPhoneNumber(string phone)
        {
            // e.g. 13812345678 matches, but 12812345678 (second digit 2), a 10-digit number or one
            // with +86 does not.
            return !string.IsNullOrEmpty(phone) && Regex.IsMatch(phone, @"^1[3-9]\d{9}$");
        }

        /// <summary>
        /// 生成二维码图片（内容为 OTN=订单号 或 OID=OpenId），返回图片文件路径
        /// </summary>
        public static string GetQrcode(Type type, string content, Size size)
        {
            // Only Type.User gets OID=; both order-number names get OTN=.
            var text = (type == Type.User ? "OID=" : "OTN=") + content;
            // Width and height 0 leave the matrix at its own module count, so the scaling below
            // sets the pixel size.
            var matrix = new QRCodeWriter().encode(text, BarcodeFormat.QR_CODE, 0, 0);
            // Width200 fits whole modules into 200 pixels: a 29-module matrix gives scale 6 and
            // 174 pixels, and over 200 modules falls back to 1; size6 always uses 6.
            int scale = size == Size.Width200 ? Math.Max(1, 200 / matrix.Width) : 6;
            int w = matrix.Width * scale, h = matrix.Height * scale;
            var dir = Path.Combine(Path.GetTempPath(), "LanviVio", "qrcode");
            Directory.CreateDirectory(dir);
            // Characters other than letters, digits, underscore, = and - become _, so OID=a.b with
            // Width200 is saved as OID=a_b_Width200.bmp, and the same content and size overwrite
            // one file.
            var file = Path.Combine(dir, $"{Regex.Replace(text, @"[^\w=-]", "_")}_{size}.bmp");
            // 24位BMP，自下而上逐行写入，每行补齐到4字节
            int stride = (w * 3 + 3) & ~3;
            // For example, a width of 174 gives 522 bytes of pixels per row, padded to a stride of
            // 524.
            using (var bw = new BinaryWriter(File.Create(file)))
            {
                bw.Write((byte)'B'); bw.Write((byte)'M');
                // File header: the total size is the 54 header bytes plus all padded rows,
                // followed by a reserved 0 and the pixel data offset of 54.
                bw.Write(54 + stride * h); bw.Write(0); bw.Write(54);
                // Info header: its own size of 40, the width, a positive height for bottom-up
                // rows, one plane and 24 bits per pixel.
                bw.Write(40); bw.Write(w); bw.Write(h); bw.Write((short)1); bw.Write((short)24);
                // No compression, the pixel data size, a resolution of 2835 pixels per metre in
                // each direction, and no palette.
                bw.Write(0); bw.Write(stride * h); bw.Write(2835); bw.Write(2835); bw.Write(0); bw.Write(0);
                // One buffer is reused for every row; its padding bytes stay 0 because only the
                // first w*3 bytes are written.
                var row = new byte[stride];
                for (int y = h - 1; y >= 0; y--)
                {
                    for (int x = 0; x < w; x++)
                    {
                        // Dark modules become black and light ones white; each pixel finds its
                        // module by integer division by scale.
                        byte v = matrix[x / scale, y / scale] ? (byte)0 : (byte)255;
                        row[x * 3] = row[x * 3 + 1] = row[x * 3 + 2] = v;
                    }
                    bw.Write(row);
                }
            }
            return file;
        }
    }
}
