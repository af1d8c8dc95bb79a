/*
 * Builds and maintains a shopping cart grouped by seller. GroupByCart loads the cart and seller
 * list from the server, fills CItems with the flat item list, and adds one CartItemGroup per
 * seller to CItemsGrouped, taking the items straight from CItems. Each user action (changing a
 * count, ticking an item, a group or select-all, or deleting) edits the CartItem objects. It then
 * recomputes the affected group's SumPrice, FreightText and IsCheckedG through CatuSumprice and
 * SingleClickedCheckbox. Finally, CalculateToTalMoney derives the cart total, freight text,
 * select-all state and pay-button state from the groups.
 */
using LanviVio.Code;
using MyModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace LanviVio.ViewModels
{
    public class GroupCartViewModel: INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// There is no initializer here, so this must be assigned before GroupByCart or any lookup
        /// by SellerId runs.
        /// </summary>
        public ObservableCollection<CartItemGroup> CItemsGrouped { get; set; }

        private decimal totalMoney = 0;

        private bool _selectAll = false;

        /// <summary>
        /// 提交按钮是否可用
        /// </summary>
        public bool _payBtnEnable = false;

        /// <summary>
        /// This setter also picks the button colour, OrangeRed when enabled and Gray otherwise, and
        /// raises PayBtnBgColor, whose own setter does not notify.
        /// </summary>
        public bool PayBtnEnable
        {
            get { return _payBtnEnable; }
            set
            {
                _payBtnEnable = value;
                if (value)
                    PayBtnBgColor = Color.OrangeRed;
                else
                    PayBtnBgColor = Color.Gray;
                OnPropertyChanged("PayBtnBgColor");
                OnPropertyChanged("PayBtnEnable");
            }
        }

        bool _optionLayout = false;

        public bool OptionLayout
        {
            get { return _optionLayout; }
            set { _optionLayout = value; OnPropertyChanged("OptionLayout"); }
        }


        public  string _totalFreight { get; set; }

        public string TotalFreight
        {
            get { return _totalFreight;}
            set { _totalFreight = value;OnPropertyChanged("TotalFreight"); }
        }



        public bool SelectAll
        {
            get { return _selectAll; }
            set { _selectAll = value; OnPropertyChanged("SelectAll"); }
        }

        public decimal TotalMoney
        {
            get { return totalMoney; }
            set { totalMoney = value; OnPropertyChanged("TotalMoney"); }
        }

        public Color PayBtnBgColor { get; set; } = Color.Gray;

        /// <summary>
        /// 缓存购物车数据转成类
        /// </summary>
        public List<CartItem> CItems { get; set; } = new List<CartItem>();

        public GroupCartViewModel()
        {

        }

        /// <param name="id"> c_cartitem 购物车表Id</param>
        public   void AddOrDisCount(int id, bool IsAdd)
        {

            // id must match an item in CItems. Decrementing stops at 1, so a count never reaches
            // zero here. The group is recomputed before the cart total because CalculateToTalMoney
            // sums group prices.
            var byId = CItems.FirstOrDefault(x => x.ID == id);
            if (IsAdd)
                byId.Count += 1;
            else
            {
                if (byId.Count > 1)
                    byId.Count -= 1;
            }
            SingleClickedCheckbox(byId.SellerId);
            CalculateToTalMoney();
        }

        public async Task GroupByCart()
        {
            // When the user has no OpenId, nothing is loaded and the groups and totals stay as
            // they were.
            if (!string.IsNullOrEmpty(COM.User.OpenId))
            {
                CartRequestModel cartRequestModel = await new HttpHelper().Cart_GetCartList();
               
                CItems = cartRequestModel.CartList;
               
                List<Seller> seller = cartRequestModel.Sellerlist;
                foreach (var item in CItems.GroupBy(x => new { key1 = x.SellerId, key2 = x.SellerName }))
                {
                    ObservableCollection<CartItem> citems = new ObservableCollection<CartItem>();
                    citems.AddRange(item);
                    decimal catsum = item.Where(x => x.IsChecked).Sum(x => x.Count * x.Price);

                    CartItemGroup ct = new CartItemGroup(item.Key.key1, item.Key.key2, catsum, citems);
                    // The seller must be found in Sellerlist, because CatuSumprice compares the
                    // sum against its AmountMoney.
                    ct.seller = seller.Find(x => x.ID == item.Key.key1);
                    CatuSumprice(ct);
                    // As in SingleClickedCheckbox, a group with nothing checked carries no freight.
                    if (!ct.Any(x => x.IsChecked))
                        ct.FreightText = "";
                    // The group shows as checked only when every item in it is checked.
                    ct.IsCheckedG = ct.All(x => x.IsChecked);

                    CItemsGrouped.Add(ct);


                }
                CalculateToTalMoney();
            }
        }

        public void NotifyPropertyChanged()
        {
            OnPropertyChanged("CItemsGrouped");
        }

        public void RemoveGroupedCart(CartItem cit)
        {
            // The item's group is looked up by SellerId, so the item must belong to a group in
            // CItemsGrouped.
            var CG = CItemsGrouped.FirstOrDefault(x => x.SellerId == cit.SellerId);



            CG.Remove(cit);
            // An emptied group is dropped. Otherwise, its price, freight and checked state are
            // recomputed for the remaining items.
            if (CG.Count > 0)
            {
                SingleClickedCheckbox(cit.SellerId);
                if (CG.Where(x => !x.IsChecked).Count() == 0)
                    CG.IsCheckedG = true;
            }
            else
                CItemsGrouped.Remove(CG);
        }

        /// <summary>
        /// 主动删除购物车
        /// </summary>
        public async Task<bool> DeleteById(CartItem item)
        {

            // The server delete comes first, and the local lists change only when it reports
            // success.
            bool res = await new HttpHelper().Cart_DeleteByIds(item.ID.ToString());
            if (res)
            {
                CItems.Remove(item);
                RemoveGroupedCart(item);
                CalculateToTalMoney();
                COM.HUD.ShowSuccess("删除成功");
                if (CItems.Count == 0)
                    this.CItemsGrouped.Clear();
                COM.NeedRefurbishCart = true;

            }
            else
                COM.HUD.ShowTips("删除失败");
            return res;
        }

        public async Task<bool> DeleteSelected()
        {
            bool res = false;
            try
            {
                List<CartItem> deletelist = new List<CartItem>();
                // Ids are joined with trailing commas and trimmed later. For example, items 3 and
                // 8 give "3,8," and then "3,8".
                string ids = "";
                foreach (var citem in CItems)
                {
                    if (citem.IsChecked)
                    {
                        deletelist.Add(citem);
                        ids = ids + citem.ID.ToString() + ",";
                    }
                }
                // When nothing is checked, no request is sent and false is returned.
                if (deletelist.Count > 0)
                {
                    res = await new HttpHelper().Cart_DeleteByIds(ids.Trim(','));
                    if (res)
                    {
                        foreach (var item in deletelist)
                        {
                            CItems.Remove(item);
                            RemoveGroupedCart(item);

                        }

                        if (CItems.Count == 0)
                            this.CItemsGrouped.Clear();
                        SelectAll = false;
                        CalculateToTalMoney();
                        COM.NeedRefurbishCart = true;
                    }

                }

            }
            catch (Exception ex)
            {
                GlobalClass.SendMail("删除出错", ex.ToString());
            }
            return res;
        }

        public void SellectSingleClicked(int id)
        {
            var byId = CItems.FirstOrDefault(x => x.ID == id);
            byId.IsChecked = !byId.IsChecked;
            SingleClickedCheckbox(byId.SellerId);
            CalculateToTalMoney();
        }

        /// <summary>
        /// Only group figures change here; the items' own IsChecked flags are set by the caller, as
        /// SellectAllClicked does before calling this.
        /// </summary>
        public void checkUncheckByGroup(CartItemGroup cg, bool isChecked)
        {
            if (isChecked)

                CatuSumprice(cg);

            else
            {
                cg.SumPrice = 0;
                cg.FreightText = "";
            }
            cg.IsCheckedG = isChecked;

        }

        public void SellectAllClicked(bool isChecked)
        {
            // Groups are always updated, but the cart total is recomputed only if at least one
            // item's flag actually changed.
            bool IsMonetAmountChange = false;
            foreach (var citem in CItems)
            {
                if (citem.IsChecked != isChecked)
                {
                    citem.IsChecked = isChecked;
                    IsMonetAmountChange = true;
                }
            }

            foreach (var citem in CItemsGrouped)
            {
                checkUncheckByGroup(citem, isChecked);
            }
            if (IsMonetAmountChange)
                CalculateToTalMoney();
        }

        /// <summary>
        /// Sums Price × Count over the checked items and adds a flat 5 when that sum is above 0 but
        /// below the seller's AmountMoney. Example: with AmountMoney 50, 2 × 12 gives 24, raised to
        /// 29 with 运费5元; a sum of 60 stays 60 with 免运费. With nothing checked the sum is 0 and the
        /// text still reads 运费5元, which the callers then clear.
        /// </summary>
        public void CatuSumprice(CartItemGroup cg)
        {
            var i = cg.Where(x => x.IsChecked);
            cg.SumPrice = i.Sum(x => x.Price * x.Count);
          
            bool flag = cg.SumPrice < cg.seller.AmountMoney;
            if (flag&& cg.SumPrice > 0)
                cg.SumPrice += 5;
            cg.FreightText = flag ? COM.MFreight.运费5元.ToString() : COM.MFreight.免运费.ToString();
        }

        public void SingleClickedCheckbox(int SellerId)
        {
            var gcart = CItemsGrouped.FirstOrDefault(x => x.SellerId == SellerId);
            CatuSumprice(gcart);
            gcart.IsCheckedG = gcart.Where(x => !x.IsChecked).Count() > 0 ? false : true;

            var haschecked = gcart.Where(x => x.IsChecked).Count();
            if (haschecked == 0)
                gcart.FreightText = "";
          
        }


        public  void CalculateToTalMoney()
        {
            // Counts the groups that still show 运费5元. SumPrice already includes each group's 5, so
            // freight is only described here, not added again. For example, two such groups give
            // "含10元运费".
            int freight = CItemsGrouped.Where(x => x.FreightText == COM.MFreight.运费5元.ToString()).Count();
            decimal TotalSumP = CItemsGrouped.Sum(x => x.SumPrice);
            if (TotalSumP > 0)
            {
                TotalFreight = freight == 0 ? "免运费" : $"含{freight*5}元运费";
              
            }
            else
            {
                TotalFreight = "";
                TotalSumP = 0;
            }
                

            // SelectAll is also true when CItems is empty, because then no item is unchecked.
            SelectAll = CItems.Where(x => !x.IsChecked).Count() > 0 ? false : true;
            TotalMoney = TotalSumP;
            OptionLayout = CItems.Count > 0 ? true : false;
            // Paying is allowed only with a positive total, and the PayBtnEnable setter also
            // updates the button colour.
            PayBtnEnable = TotalMoney > 0 ? true : false;
        }
    }
}
