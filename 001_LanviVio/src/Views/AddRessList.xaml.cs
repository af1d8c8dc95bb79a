/*
 * Shows the user's cached addresses as a list and lets the user add, edit, delete, mark as
 * default, or pick one. The page binds to Items, which ReBindItems refills from
 * COM.User.AddressList each time the page appears and after each change. No separate default flag
 * is kept: the address with the newest ModifyTime counts as default. Marking or picking an address
 * sends it to UserInfo_AddressModify and copies the returned ModifyTime into the cache.
 */
using LanviVio.Code;
using MyModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanviVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddRessList : ContentPage
    {
        public ObservableCollection<AddRess> Items { get; set; } = new ObservableCollection<AddRess>();
        /// <summary>
        /// Static, so every instance shares it, and each new page overwrites the value set by the
        /// one before.
        /// </summary>
        public static bool IsSelectMode;

        public AddRessList(bool IsSelect = false)
        {
            InitializeComponent();
            BindingContext = Items;
            IsSelectMode = IsSelect;
            Items.AddRange(COM.User.AddressList.OrderByDescending(x => x.ModifyTime).ToList());
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ReBindItems();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            COM.PopToRoot_OnDis();
        }

        public void ReBindItems()
        {
            try
            {
                Items.Clear();

                // Sorting newest first makes index 0 the default; for example, times 10:00, 12:00
                // and 09:00 give the 12:00 entry IsDefault true and the other two false.
                var ml = COM.User.AddressList.OrderByDescending(x => x.ModifyTime).ToList();
                for (int i = 0; i < ml.Count; i++)
                {
                    var item = ml[i];
                    item.IsDefault = i == 0 ? true : false;
                }

                Items.AddRange(ml);
            }
            catch (Exception)
            {
            }
        }

        private async void AddManager_Tapped(object sender, EventArgs e)
        {
            var item = (e as TappedEventArgs).Parameter as AddRess;

            // In select mode a tap picks the address and returns to the previous page; otherwise
            // it opens the editor for that address.
            if (IsSelectMode)
            {
                var data = await new HttpHelper().UserInfo_AddressModify(item);
                item = data;
                COM.User.AddressList.Find(x => x.ID == item.ID).ModifyTime = item.ModifyTime;

                await Navigation.PopAsync();
            }
            else
            {
                await Navigation.PushAsync(new AddressManager(item));
            }
        }

        void NewAddress(object sender, EventArgs e)
        {
            // Checks the bound list, so at most five addresses can exist; the tip says at most
            // five are allowed.
            if (Items.Count < 5)
            {
                Navigation.PushAsync(new AddressManager(new AddRess()));
            }
            else
            {
                COM.HUD.ShowTips("最多允许5个收货地址!");
            }
        }

        private async void Default_Invoked(object sender, EventArgs e)
        {
            var item = sender as MenuItem;
            var data = item.CommandParameter as AddRess;
            if (data != null)
            {
                var res = await new HttpHelper().UserInfo_AddressModify(data);
                data = res;
                // Updating the cached ModifyTime before ReBindItems lets the sort move this
                // address to the top, making it the default.
                COM.User.AddressList.Find(x => x.ID == data.ID).ModifyTime = data.ModifyTime;
                ReBindItems();
            }
        }

        private async void Delete_Invoked(object sender, EventArgs e)
        {
            var item = sender as MenuItem;
            var data = item.CommandParameter as AddRess;
            if (data != null)
            {
                if (await DisplayAlert("", "确定要删除？", "确定", "算了"))
                {
                    var res = await new HttpHelper().UserInfo_AddressDeleteById(data.ID);
                    if (res)
                    {
                        // The cache changes only after the server reports success; on failure the
                        // list stays as it was.
                        COM.User.AddressList.Remove(data);
                        ReBindItems();
                        COM.HUD.ShowTips("删除成功!");
                    }
                    else
                    {
                        COM.HUD.ShowTips("删除失败!");
                    }
                }
            }
            else
            {
                COM.HUD.ShowTips("删除失败!");
            }
        }
    }
}
