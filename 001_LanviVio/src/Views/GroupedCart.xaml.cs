/*
 * Code-behind for a cart page that shows cart items grouped by seller. Each time the page appears,
 * it may pop to the navigation root, then sets up the page for the current login state. When
 * logged out, the view model is cleared; when logged in, `GetGroupCart` loads the cart, guarded by
 * the shared `COM.IsBusy` flag. Tap handlers read `TappedEventArgs.Parameter` (an item ID, a
 * `Seller` or a `CartItemGroup`) and pass it to `vm`. Checkout and delete handlers work on the
 * checked items and show `EmptyLayout` once the list becomes empty.
 */
using LanviVio.Code;
using LanviVio.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;
using MyModels;
using System;
using System.Linq;
using System.Collections.Generic;
using Rg.Plugins.Popup.Extensions;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace LanviVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroupedCart : ContentPage
    {
        GroupCartViewModel vm;
        
        /// <summary>
        /// Stays true for the parameterless constructor. It decides whether `onAppearing` pops to
        /// root and whether `GetGroupCart` clears `COM.NeedRefurbishCart`.
        /// </summary>
        public bool IsTabbedPage = true;
        public GroupedCart()
        {
            InitializeComponent();
            this.BindingContext = vm = new GroupCartViewModel();
        }

        public GroupedCart(bool isTabbedPage = false) //获取底部导航栏类型（GroupedCart是标签栏中的Page,否则是详情页）
        {
            IsTabbedPage = true;
            InitializeComponent();
            this.BindingContext = vm = new GroupCartViewModel();
            // The stored value ends up as the argument, so the earlier assignment of true does not
            // last past construction.
            IsTabbedPage = isTabbedPage;
            Shell.SetTabBarIsVisible(this, false);
        }

        /// <summary>
        /// Runs on every appearance, not only the first. The caller is async void, so any exception
        /// is mailed through `GlobalClass.SendMail` instead of being left to escape.
        /// </summary>
        private async Task onAppearing()
        {
            try
            {
               
                if (IsTabbedPage && COM.PopToRoot_iOSNav) //IsTabbedPage这是用于消除跨标签导航后的ios顶部导航栏，如果是第一次打开是没影响的
                {
                    await Navigation.PopToRootAsync(); 
                }
                // The login state is read again on each appearance, so a login or logout made
                // elsewhere shows up the next time the page appears.
                bool isLogined = COM.IsLogined;
                await setByLogin(isLogined);
            }
            catch (Exception ex)
            {
                GlobalClass.SendMail(this.GetType().FullName, ex.ToString());
            }
        }

        /// <summary>
        /// On iOS a subscription is registered before the popup opens. It is keyed by this page's
        /// type name and is removed by its own handler, so it reloads the cart only once per tap.
        /// </summary>
        private async void GoToLogin_Tapped(object sender, EventArgs e)//登录按钮
        {
            if (COM.IsiOS) //防止ios在购物车登录回来购物车状态未改变
            {
                COM.CurrentLoginPage = this.GetType().ToString();
                MessagingCenter.Subscribe<PopUp_Login>(this, COM.CurrentLoginPage, async (s) => { //为了改变购车状态，每次订阅都会产生新的方法，消息发送后应该取消订阅
                    MessagingCenter.Unsubscribe<PopUp_Login>(this, COM.CurrentLoginPage);
                    // The key is cleared before the reload, so later login messages under this
                    // page's name are no longer routed here.
                    COM.CurrentLoginPage = string.Empty;
                    await setByLogin(true);
                });
            }

            await Navigation.PushPopupAsync(new PopUp_Login());
        } 

        /// <summary>
        /// When logged out, `vm` gets fresh empty collections and a change notification. When
        /// logged in, the cart is fetched. `LoginFrame` is then shown only when logged out.
        /// </summary>
        private async Task setByLogin(bool islogined) //根据登录信息设置购物车的界面状态
        {
            if (!islogined)
            {
                vm.CItems = new List<CartItem>();
                vm.CItemsGrouped = new ObservableCollection<CartItemGroup>();
                vm.OptionLayout = false;
                vm.NotifyPropertyChanged();
            }
            else
            {
                await GetGroupCart(); //获取购物车
            }
            LoginFrame.IsVisible = !islogined;
            // This runs after the fetch, so it uses the loaded count: logged in with 0 items gives
            // an empty label, and logged in with 2 items gives the delete text.
            TopRightDelete.Text = islogined && vm.CItems.Count > 0 ? "删除" : "";//控制删除按钮文字是否隐藏
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            COM.LogOut();
        }

        protected override async void OnAppearing()//适用与安卓和苹果
        {
            base.OnAppearing();
            await onAppearing();
        }
        
        private async Task GetGroupCart() //获取购物车
        {
            // COM.IsBusy is a shared flag. A call made while it is set returns at once without
            // loading or updating the empty label. It is cleared even when the fetch throws.
            if (!COM.IsBusy)
            {
                COM.IsBusy = true;
                try {
                // A fetch happens only when the cart is empty or a refresh is flagged. For
                // example, with 3 items and `NeedRefurbishCart` false, nothing is fetched and only
                // the empty check below runs.
                if (vm.CItems.Count == 0 || COM.NeedRefurbishCart)
                {
                    if (COM.IsConnectedNetWork)
                    {
                        if (IsTabbedPage)
                        {
                            COM.NeedRefurbishCart = false; //切换到具体的购物车页面，每次都刷新购物车，标签栏的购物车默认不刷新
                        }
                        // The bound collection is replaced with an empty one before `GroupByCart`
                        // runs, so the list starts empty during the load.
                        vm.CItemsGrouped = new ObservableCollection<CartItemGroup>();
                        await vm.GroupByCart();
                        vm.NotifyPropertyChanged();
                    }
                    else if (vm.CItems.Count == 0)
                    {
                        NoNetWorkLayout.IsVisible = true;
                    }
                }

                // The empty layout is considered only when online, and it is shown only if the
                // user is logged in.
                if (vm.CItems.Count == 0 && COM.IsConnectedNetWork) //如果界面变空判断
                {
                    EmptyLayout.IsVisible = COM.IsLogined;
                }
                }
                finally { COM.IsBusy = false; }
            }
        }

        private async void ReTry_Clicked(object sender, EventArgs e)//异常界面，点击重试
        {
            if (COM.IsConnectedNetWork)
            {
                // The layout is hidden before the retry. If `GetGroupCart` again finds the cart
                // empty while offline, it shows the layout again.
                NoNetWorkLayout.IsVisible = false;
                await GetGroupCart();
            }
            else
            {
                COM.ShowTipsNoNetWork();
            }
        }

        private async void GoToShop_Tapped(object sender, EventArgs e) //点击跳转商店
        {
             var seller = ((TappedEventArgs)e).Parameter as Seller;
            await Navigation.PushAsync(new SellerPage(seller));
        }

        //结算
        private async Task ShowWeixinpay()
        {
            // Each group that has checked items becomes a new group holding only those items, and
            // groups with none are left out. For example, seller A with 2 of 3 items checked
            // yields a group of 2, and seller B with none is omitted. `SumPrice` and `FreightText`
            // are copied from the source group.
            var groupedList = new List<CartItemGroup>(); //需要结算的，已经被选择的商品
            try
            {
                COM.HUD.ShowStatusMessage(string.Empty);
                foreach (var cItemGroup in vm.CItemsGrouped)
                {
                    var cItems = cItemGroup.Where(x => x.IsChecked);//筛选被选择商品
                    if (cItems.Count() > 0)//有被选择的商品
                    {
                        var observCitems = new ObservableCollection<CartItem>();
                        observCitems.AddRange(cItems);
                        var gItem = new CartItemGroup(cItemGroup.SellerId, cItemGroup.SellerName, cItemGroup.SumPrice, observCitems);
                        gItem.FreightText = cItemGroup.FreightText; //字符串类型的运费说明
                        groupedList.Add(gItem);
                    }
                }
            }
            catch (Exception ee)
            {
                GlobalClass.SendMail(this.GetType().FullName, ee.ToString());
            }
            finally
            {
                COM.HUD.Dismiss();
            }
            // This runs after the finally block, so the order page opens even when building the
            // list threw. It then gets the groups added before the failure.
            await Navigation.PushAsync(new OrderConfirm(groupedList));
        }

        private async void ShowWeixinpay(object sender, EventArgs e)
        {
            await ShowWeixinpay();
        }

        private void SelectAll_Tapped(object sender, EventArgs e)//全选
        {
            // Flips the select-all checkbox and passes the new state to `vm`.
            var selectAllchecked = SellceAllcb.IsChecked ? false : true;
            SellceAllcb.IsChecked = selectAllchecked;
            vm.SellectAllClicked(selectAllchecked);
        }

        private void BuyCountDis_Tapped(object sender, EventArgs e)
        {
            // The tap parameter holds the item ID as text, and `int.Parse` throws if it is not
            // numeric. The false argument decreases the count; `BuyCountAdd_Tapped` passes true to
            // increase it.
            var ID = int.Parse(((TappedEventArgs)e).Parameter.ToString());
            vm.AddOrDisCount(ID, false);
            COM.FB.FeedbackMedium();
        }

        private async void GoToDetail_Tapped(object sender, EventArgs e)
        {
            var ID = int.Parse(((TappedEventArgs)e).Parameter.ToString());
            await Navigation.PushAsync(new ItemDetail(ID));
        }

        private void BuyCountAdd_Tapped(object sender, EventArgs e)
        {
            var ID = int.Parse(((TappedEventArgs)e).Parameter.ToString());
            vm.AddOrDisCount(ID, true);
            COM.FB.FeedbackMedium();
        }

        private void singleCbClicked_Tapped(object sender, EventArgs e)//单选
        {
            var ID = int.Parse(((TappedEventArgs)e).Parameter.ToString());
            vm.SellectSingleClicked(ID);
        }

        private void GroupCbClicked_Tapped(object sender, EventArgs e)//商家组购物车
        {
            var citemGroup = ((TappedEventArgs)e).Parameter as CartItemGroup;
            // The group flag is toggled and copied to every item before `vm` syncs the group and
            // recalculates the total.
            var IsChecked = citemGroup.IsCheckedG ? false : true;
            citemGroup.IsCheckedG = IsChecked;
            foreach (CartItem item in citemGroup)
            {
                item.IsChecked = IsChecked;
            }
            vm.checkUncheckByGroup(citemGroup, IsChecked);
            vm.CalculateToTalMoney();
        }

        private async void SwipeItem_Invoked(object sender, EventArgs e)//滑动删除
        {
            // The network check comes first, so no delete is tried while offline.
            if (!COM.IsConnectedNetWork)
            {
                COM.ShowTipsNoNetWork();
                return;
            }
            var citem = (sender as MenuItem).CommandParameter as CartItem;
            // The empty layout is updated only when the delete reports success and no items
            // remain.
            if (await vm.DeleteById(citem))
            {
                if (vm.CItems.Count == 0)
                {
                    EmptyLayout.IsVisible = COM.IsLogined;
                }
            }
        }
        private async void ToolbarItem1_Clicked(object sender, EventArgs e)
        {
            COM.LogOut();
        }

        private async void ToolbarItem_Clicked(object sender, EventArgs e)//批量删除
        {
            // Offline is checked before the confirmation dialog, so the user is not asked to
            // confirm a delete that cannot run.
            if (!COM.IsConnectedNetWork)
            {
                COM.ShowTipsNoNetWork();
                return;
            }
            if (await DisplayAlert("", "确定要删除选中项吗?", "确定", "算了"))
            {
                if (vm.CItems != null)
                {
                    // When nothing is checked, a tip is shown and `DeleteSelected` is not called.
                    if (vm.CItems.Where(x => x.IsChecked).Count() == 0)
                    {
                        COM.HUD.ShowTips("没有任何选中项！", 1);
                    }
                    else
                    {
                        if (await vm.DeleteSelected())
                        {
                            if ( vm.CItems.Count == 0)
                            {
                                EmptyLayout.IsVisible =COM.IsLogined;
                            }
                        }
                    }
                }
                else
                {
                    COM.HUD.ShowTips("没有商品或未初始化!");
                }
            }
        }
    }
}
