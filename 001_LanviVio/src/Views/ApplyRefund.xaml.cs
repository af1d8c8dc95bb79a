/*
 * Lets a buyer ask for a refund on a paid order and optionally attach one uploaded screenshot as
 * proof. The constructor wraps the order in a view model that both the bindings and the
 * code-behind read, and OnAppearing fills in the refund amount and restores any screenshot already
 * uploaded. A screenshot goes from SelectPhoto or TakePhono into HandleImageWhenGetStream, which
 * uploads its bytes and stores the returned file name in the static COM.RefundShotImg.
 * Submit_Tapped later reads that shared name into the refund request, so it survives leaving and
 * reopening this page until a refund succeeds or the user deletes it.
 */
using LanviVio.Code;
using LanviVio.ViewModels;
using FFImageLoading.Forms;
using MyModels;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanviVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ApplyReFund : ContentPage
    {
        /// <summary>
        /// Kept in a field as well as in BindingContext so that event handlers can reach the order
        /// without casting the binding context.
        /// </summary>
        public OrderDetailViewModel vm;
        public ApplyReFund(PayOrder p)
        {
            InitializeComponent();
           
            BindingContext = vm = new OrderDetailViewModel(p);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The order status is compared with the enum's numeric value, taken through
            // GetHashCode. In that status with freight present, the whole TotalFee is offered,
            // e.g. TotalFee 100 and Freight 12 gives 100.00. Every other case offers the total
            // minus freight, e.g. 88.00.
            if (vm.Order.PayStatus == OrderStatus.PayAndDelivery.GetHashCode() && vm.Order.Freight>0)
            {
                RefundTotalfree.Text = vm.Order.TotalFee.ToString("f2");
            }
            else
            {
                decimal refnum = vm.Order.TotalFee - (decimal)vm.Order.Freight;
                // The difference is floored at zero, so TotalFee 5 with Freight 8 shows 0.00
                // rather than -3.00.
                if (refnum < 0m)
                {
                    refnum = 0m;
                }
                RefundTotalfree.Text = refnum.ToString("f2");
            }
            HasFreight.IsVisible = vm.Order.Freight > 0;
            // COM.RefundShotImg is static, so a screenshot uploaded on an earlier visit is shown
            // again here, and the upload grid becomes visible, which blocks a second upload.
            if (!string.IsNullOrEmpty(COM.RefundShotImg))
            {
                UploadGrid.IsVisible = true;
                RefundUploadImg.Source = string.Format(COM.ServiceUrl, COM.RefundShotImg);
            }
        }

        async void GoToShop_Tapped(object sender, EventArgs e)
        {
            Seller s = await new HttpHelper().ItemsApi_GetSellerId(vm.Order.SellerId);
            SellerPage page = new SellerPage(s);
            await Navigation.PushAsync(page);
        }

        async void Submit_Tapped(object sender, EventArgs e)
        {
            // The reason label keeps its placeholder text until the picker sets a value, so
            // matching that text means no reason was chosen yet.
            bool isRefund = RefundDesc.Text == "请选择";
            if (isRefund)
            {
                COM.HUD.ShowTips("请选择退款原因！", 1);
                return;
            }
            bool Iorder = string.IsNullOrEmpty(vm.Order.OutTradeNo);
            if (Iorder)
            {
                COM.HUD.ShowTips("缺少必要的参数OutTradeNo", 1);
                return;
            }
            Refund refund = new Refund();
            // The amount is parsed back from the label that OnAppearing formatted with "f2", so
            // the text and the parse use the same current culture.
            refund.RefundFee = decimal.Parse(RefundTotalfree.Text);
            refund.OutTradeNo = vm.Order.OutTradeNo;
            refund.BuyerNick = COM.User.NickName;
            refund.RefundStatus = false;
            refund.RefundDesc = RefundDesc.Text;
            refund.RefundDescription = Description.Text ?? "";
            refund.TotalFee = vm.Order.TotalFee;
            // The image of the most expensive cart item is sent with the request, found by sorting
            // on Price in descending order and taking the first item.
            refund.Images = (from x in vm.Order.CartItemList
                             orderby x.Price descending
                             select x).FirstOrDefault<CartItem>().Image;
            bool hasShot = !string.IsNullOrEmpty(COM.RefundShotImg);
            if (hasShot)
            {
                refund.RefoundShot = COM.RefundShotImg;
            }
            refund.OpenId = vm.Order.OpenId;
            try
            {
                COM.HUD.ShowStatusMessage("");
                string isok = await new HttpHelper().PayOrder_ApplyRefund(refund);
                // Only the exact reply "true" counts as success. Any other reply is shown to the
                // user as the failure reason, and the page pops one level instead of returning to
                // the root.
                bool iss = isok == "true";
                if (iss)
                {
                    await DisplayAlert("申请退款成功", "等待卖家确认后款项将原路退回到您的帐户！", "OK");
                    // The screenshot belongs to this refund, so the next refund starts without it.
                    COM.RefundShotImg = string.Empty;
                    await Navigation.PopToRootAsync();
                }
                else
                {
                    await DisplayAlert("申请退款失败", "请截图找管理员13800000000处理，原因：" + isok.ToString(), "OK");
                    await Navigation.PopAsync();
                }
            }
            catch (Exception ex)
            {
                // An exception leaves the user on this page, so they can correct the form and
                // submit again.
                await DisplayAlert("申请退款失败", "请截图找管理员13800000000处理，原因：" + ex.Message, "OK");
            }
            finally
            {
                // Runs on every path, but only after the awaited alert and navigation have
                // finished, so the status HUD stays up until then.
                COM.HUD.Dismiss();
            }
        }
        //选择退款原因
        void Button_Clicked(object sender, EventArgs e)
        {
            mypicker.Focus();
        }
        /// <summary>
        /// Runs when the picker closes. If nothing was picked, the label keeps its placeholder and
        /// Submit_Tapped still refuses to send.
        /// </summary>
        void mypicker_Unfocused(object sender, FocusEventArgs e)
        {
            bool flag = mypicker.SelectedItem != null;
            if (flag)
            {
                string aa = mypicker.SelectedItem.ToString();
                RefundDesc.Text = aa;
            }
        }
        void DeleteAndReload_Tapped(object sender, EventArgs e)
        {
            // Clearing the shared name keeps the deleted screenshot out of the next submit, and
            // hiding the grid lets ChangHeadImage_Clicked offer a new upload.
            COM.RefundShotImg = string.Empty;
            UploadGrid.IsVisible = false;
        }
        async void ChangHeadImage_Clicked(object sender, EventArgs e)
        {
            // Whether the upload grid is visible is the only check for an existing screenshot, so
            // only one image can be attached at a time.
            if (UploadGrid.IsVisible)
            {
                string ss = "已经上传了一张截图，若要重新上传请先删除已上传图片!";
                await DisplayAlert("", ss, "OK");
                
            }
            else
            {
                string action = await DisplayActionSheet("从哪里添加图片？", "取消", null, new[] { "照片库", "拍照" });
                switch (action)
                {
                    case "照片库":
                        await SelectPhoto();
                        break;
                    case "拍照":
                        await TakePhono();
                        break;

                }
            }
        }


        async Task TakePhono()
        {
            await CrossMedia.Current.Initialize();
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                await Application.Current.MainPage.DisplayAlert("无法访问摄像头", "设备不支持", "OK");
                return;
            }

            var cameraStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
            var storageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
            // The user is prompted only when camera or storage access is missing. Both must be
            // granted after the request for a photo to be taken.
            if (cameraStatus != PermissionStatus.Granted || storageStatus != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Camera, Permission.Storage });
                cameraStatus = results[Permission.Camera];
                storageStatus = results[Permission.Storage];
            }

            if (cameraStatus == PermissionStatus.Granted && storageStatus == PermissionStatus.Granted)
            {
                var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {

                    PhotoSize = Plugin.Media.Abstractions.PhotoSize.Medium,
                    RotateImage = false
                });

                // No file comes back when no photo was captured, and in that case nothing is
                // uploaded.
                if (file == null)
                    return;
                // The stream is closed once the upload has consumed it, and the media file is
                // disposed after that.
                using (var stream = file.GetStream())
                    await HandleImageWhenGetStream(stream);
                 file.Dispose();
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert("没有权限", "没有权限访问摄像头或进行文件存储", "OK");
                // Only on iOS is the user sent to the app settings after a denial.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    CrossPermissions.Current.OpenAppSettings();
                }
            }
        }

        /// <summary>
        /// Buffers the whole stream into a byte array, uploads it, and on a non-empty returned file
        /// name updates the shared name, the preview and the grid. A null or empty name, or an
        /// exception, leaves the failure message, and exception details are appended to it.
        /// </summary>
        public async Task HandleImageWhenGetStream(Stream _stream)
        {
            string msg = "上传失败!";
            try
            {
                COM.HUD.ShowStatusMessage("上传图片中");
                byte[] b = null;
                using (var memoryStream = new MemoryStream())
                {
                    _stream.CopyTo(memoryStream);
                    b = memoryStream.ToArray();
                }

                string filename = await new HttpHelper().PayOrder_RefundUploadShot(b);
                if (!string.IsNullOrEmpty(filename))
                {
                    COM.RefundShotImg = filename;
                    RefundUploadImg.Source = string.Format(COM.ServiceUrl, COM.RefundShotImg);
                    UploadGrid.IsVisible = true;
                    msg = "上传成功!";
                }
            }
            catch (Exception ee)
            {
                msg += ee.ToString();
            }
            finally
            {
                COM.HUD.Dismiss();
            }
            // Shown after the HUD has been dismissed in the finally block, so the result tip does
            // not compete with the progress HUD.
            COM.HUD.ShowTips(msg);
        }

        async Task SelectPhoto()
        {
            await CrossMedia.Current.Initialize();
            if (!CrossMedia.Current.IsPickPhotoSupported)
            {
                await Application.Current.MainPage.DisplayAlert("无法打开相册", "请在设置中启用", "OK");
                return;
            }

            var photosStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Photos);
            // The photos permission is requested only when it is not already granted, and the
            // status returned by that request decides whether the picker opens.
            if (photosStatus != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Photos });
                photosStatus = results[Permission.Photos];
            }
            if (photosStatus == PermissionStatus.Granted)
            {
                var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                {
                   
                    PhotoSize= Plugin.Media.Abstractions.PhotoSize.Medium,
                    RotateImage = false
                });

                // No file comes back when no photo was picked, so nothing is uploaded.
                if (file == null)
                    return;
                using (var stream = file.GetStream())
                    await HandleImageWhenGetStream(stream);
                file.Dispose();
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert("没有权限", "没有权限访问照片库", "OK");
                if (Device.RuntimePlatform == Device.iOS)
                {
                    CrossPermissions.Current.OpenAppSettings();
                }
            }
        }
        
    }
}
