/*
 * Lets a user add or edit a delivery address, wrapping the given address in a view model bound to
 * the page. For a new address (ID 0), the page reads the device location when it appears and shows
 * how far that is from a fixed delivery point. On save, the view model's four text fields are
 * checked, copied onto the address and sent to the server, and the returned address updates the
 * cached user before the page closes.
 */
using LanviVio.Code;
using LanviVio.ViewModels;
using MyModels;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanviVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddressManager : ContentPage
    {
        public AddressViewModel vm;
        public AddressManager(AddRess add)
        {
            InitializeComponent();
            // The view model is also kept in a field so the save handler can read the edited
            // fields; an ID of 0 marks a new address and picks the title.
            BindingContext = vm = new AddressViewModel(add);
            this.Title = (add.ID== 0 ? "添加地址" : "编辑地址");
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            if (vm.ADD.ID == 0)
            {
                await GetMyLocation();
            }
          

        }
        public async Task<Location> GetMyLocation()
        {
            // These offsets are added to the device reading before the distance is measured.
            double lat = -0.0026937;
            double lon = 0.004515;
            Location HDClocation = new Location(23.658308, 116.68049);
            // Gives null on timeout and throws when permission is denied or location is off; each
            // leaves the unauthorised message shown and the location row hidden.
            Location locationMsg = null;
            try { locationMsg = await Geolocation.GetLocationAsync(new GeolocationRequest
            {
                DesiredAccuracy = GeolocationAccuracy.Best,
                Timeout = TimeSpan.FromSeconds(5)
            }); }
            catch (Exception) { }
            string msg = "您的位置未授权或获取失败!";
            if (locationMsg != null)
            {
                locationST.IsVisible = true;
                // This shifts the returned Location object itself, so the caller gets the adjusted
                // coordinates.
                locationMsg.Latitude += lat;
                locationMsg.Longitude += lon;
                var distance = Location.CalculateDistance(HDClocation, locationMsg, DistanceUnits.Kilometers);
                // Below 2 km, the message shows whole metres, truncated: 1.2345 km gives 1234.
                if (distance < 2)
                {
                    msg = "您的当前位置距离配送点" + ((int)(distance * 1000)).ToString() + "米,在配送范围内!";
                }
                else 
                {
                    msg = "您的当前位置距离配送点超过2公里,请确保您设置的收货地址在恒大城周边2公里范围内!";
                }
            }
            mylocation.Text = msg;
            return locationMsg;
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            COM.PopToRoot_OnDis();
        }
        public void showTips(string t)
        {
            COM.HUD.ShowTips($"{t}不能为空",2);
        }
        private async void SaveAddress_Clicked(object sender, EventArgs e)
        {
            // This is recorded before the save, because the address is replaced by the server's
            // response.
            var isNew = false;
            if (vm.ADD.ID == 0)
            {
                vm.ADD.UserInfoID = COM.User.ID;
                isNew = true;
            }
            // Fields are checked in this order and only the first empty one is reported; the phone
            // format is checked only once all four are filled in.
            if (string.IsNullOrEmpty(vm.Village))
            {
                showTips("社区名"); 
                return;
            }
            if (string.IsNullOrEmpty(vm.NickName))
            {
                showTips("收件人");
                return;
            }
            if (string.IsNullOrEmpty(vm.Phone))
            {
                showTips("手机号");
                return;
            }
            if (string.IsNullOrEmpty(vm.AddDetail))
            {
                showTips("地址");
                return;
            }
            if (!GlobalClass.IsPhoneNumber(vm.Phone))
            {
                COM.HUD.ShowTips("手机号无效!请重新输入");
                return;
            }
            vm.ADD.Phone = vm.Phone;
            vm.ADD.AddDetail = vm.AddDetail;
            vm.ADD.NickName = vm.NickName;
            vm.ADD.Village = vm.Village;
            // Steps below read the server's returned address, not the edited copy.
            vm.ADD = await new HttpHelper().UserInfo_AddressModify(vm.ADD);
            if (!string.IsNullOrEmpty(vm.ADD.Phone))
            {
                COM.User.Phone = vm.ADD.Phone;
            }
            if (isNew)
            {
                COM.User.AddressList.Add(vm.ADD);
                COM.HUD.ShowSuccess("添加成功");
            }
            else
            {
                // Only ModifyTime is copied from the response onto the cached entry with the same
                // ID.
                COM.User.AddressList.Find(x => x.ID == vm.ADD.ID).ModifyTime = vm.ADD.ModifyTime;
                COM.HUD.ShowSuccess("修改成功");
            }
            await Navigation.PopAsync();
        }
    }
}
