/*
 * A bottom panel that shows one item's image, price and title, with a quantity counter and either
 * an add-to-cart or a buy-now button. The owner sets CurrentItem before the panel is used, and
 * sets isBuynowBtn to choose which button shows. Each action handler first raises OnCloseCartBox,
 * then checks the network and login state, and opens a login popup when the user is not logged in.
 * Add-to-cart sends the item as a one-element list, while buy-now saves one cart row and opens
 * order confirmation for it. The quantity lives only in the buyCount label text.
 */
using LanviVio.Code;
using MyModels;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanviVio.Views
{
    //底部添加购物车
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddCart : ContentView
    {
        /// <summary>
        /// Set only through CurrentItem, and both action handlers read it, so CurrentItem must be
        /// assigned before either button is pressed.
        /// </summary>
        Item citem;
        //回调函数
        public event MyEvent OnCloseCartBox;
        public delegate void MyEvent(object sender, EventArgs e);
        /// <summary>
        /// Raises OnCloseCartBox with this control as the sender, and does nothing when no handler
        /// is subscribed.
        /// </summary>
        protected virtual void onCloseCartBox(EventArgs e)
        {
            if (OnCloseCartBox != null)
                OnCloseCartBox(this, e);
        }
        public AddCart()
        {
            InitializeComponent();
        }

        private void TapClose_Tapped(object sender, EventArgs e)
        {
            // Resetting the count here means the next opening starts at one.
            this.IsVisible = false;
            buyCount.Text = "1";
            // 调用回调函数
            this.onCloseCartBox(e);
        }

        /// <summary>
        /// Write-only: true shows only the buy-now button, and false shows only the add-to-cart
        /// button.
        /// </summary>
        public bool isBuynowBtn
        {
            set
            {
                btn_addCart.IsVisible = !value;
                btn_buyNow.IsVisible = value;
            }
        }
        public Item CurrentItem
        {
            set
            {
                citem = value;
                // The Image value gets "_200w.jpg" appended, so "abc" becomes "abc_200w.jpg", and
                // a price of 12.5 is shown as "¥12.5元".
                cImages.Source = citem.Image + "_200w.jpg";
                cPrice.Text = $"¥{citem.Price:##.##}元";
                cTitle.Text = citem.Title;
            }
            get { return citem; }
        }
        

        private void BuyCount_Tapped(object sender, EventArgs e)
        {
            // The tap parameter "add" raises the count, and any other parameter lowers it but
            // never below one, so a count of 1 stays 1.
            string btntag = ((TappedEventArgs)e).Parameter as string;
            int count = int.Parse(buyCount.Text);
            if (btntag == "add")
            {
                count++;
            }
            else
            {
                if (count > 1)
                    count--;
            }
            buyCount.Text = count.ToString();
            COM.FB.FeedbackMedium();
        }

        private async void BuyNow_Clicked(object sender, EventArgs e)
        {
            //跳转到结算页面
            onCloseCartBox(e); //回调关闭弹出框
            if (!COM.IsConnectedNetWork)
            {
                COM.ShowTipsNoNetWork();
                return;
            }
            if (!COM.IsLogined)
            {
                await this.Navigation.PushPopupAsync(new PopUp_Login());
                return;
            }
            // The panel is hidden only once the network and login checks pass.
            this.IsVisible = false;
            CartItem _cart = COM.AddToCatByItem(CurrentItem, int.Parse(buyCount.Text));
            int? _cartid;
            // A failed request ends here with the same tip as the add-to-cart path.
            try { _cartid = await new HttpHelper().Cart_AddToCartByOne(_cart); } // 存储到购物车
            catch (Exception) { COM.HUD.ShowTips("加购物车失败!"); return; }
            _cart.ID = (int)_cartid;
            ObservableCollection<CartItem> coc = new ObservableCollection<CartItem>();
            coc.Add(_cart);
            // A total of 2 × 20 = 40 under a seller AmountMoney of 50 becomes 45 and gets the
            // freight text, while a total of 50 or more stays as it is with empty text.
            decimal sum = _cart.Price * _cart.Count;
            bool needfree = sum < (decimal)CurrentItem.Seller.AmountMoney;
            sum = needfree ? sum + 5 : sum;
            CartItemGroup groupItem = new CartItemGroup(_cart.SellerId, _cart.SellerName, sum, coc);
            groupItem.FreightText = needfree ? $"{COM.MFreight.运费5元}" : "";
            List<CartItemGroup> cartlist = new List<CartItemGroup>();
            cartlist.Add(groupItem);
            // OrderConfirm receives a list holding only this single seller group.
            await this.Navigation.PushAsync(new OrderConfirm(cartlist));
        }

        private async void AddToCart_Clicked(object sender, EventArgs e)
        {
            //加入购物车
            onCloseCartBox(e); //回调关闭弹出框
            if (!COM.IsConnectedNetWork)
            {
                COM.ShowTipsNoNetWork();
                return;
            }
            if (!COM.IsLogined)
            {
                await this.Navigation.PushPopupAsync(new PopUp_Login());
                return;
            }
            try {
                this.IsVisible = false;
                List<CartItem> items = new List<CartItem> { COM.AddToCatByItem(CurrentItem, int.Parse(buyCount.Text)) };
                bool r = await new HttpHelper().Cart_AddToCartByList(items);
                // The result also marks whether the cart needs refreshing, and the count goes back
                // to one whether or not the add succeeded.
                COM.NeedRefurbishCart = r;
                buyCount.Text = "1";
                if (r)
                    COM.HUD.ShowSuccess($"加入购物车 {"成功"}");
                else
                    COM.HUD.ShowError($"加入购物车 {"失败"}");
            } catch (Exception) {
                COM.HUD.ShowTips("加购物车失败!");
            }
        }
    }
}
