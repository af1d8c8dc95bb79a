/*
 * Holds the cart groups being confirmed as an order, with their summed price and a freight label
 * that the constructor works out once.
 */
using LanviVio.Code;
using MyModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace LanviVio.ViewModels
{
    public class OrderConFirmViewModel
    {
        public ObservableCollection<CartItemGroup> GroupedItems { get; set; } = new ObservableCollection<CartItemGroup>();

        public decimal OrderTotalFree { get; set; } = 0;

        public string TotalFreight { get; set; } = null;

        public OrderConFirmViewModel(List<CartItemGroup> cartitem)
        {
            GroupedItems.AddRange(cartitem);
            OrderTotalFree = GroupedItems.Sum(x => x.SumPrice);
            if (OrderTotalFree > 0)
            {
                // Each group whose FreightText equals the enum name 运费5元 adds 5 to the freight.
                // Two such groups give "含10元运费", and none gives "免运费". With a zero total,
                // TotalFreight stays null.
                var freeCount = GroupedItems.Where(x => x.FreightText == Code.COM.MFreight.运费5元.ToString()).Count();
                TotalFreight = freeCount == 0 ? "免运费" : $"含{freeCount * 5}元运费";
            }
        }

    }
}
