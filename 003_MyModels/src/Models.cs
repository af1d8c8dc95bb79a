/*
 * Data models shared between the app and the service: users and addresses, sellers and items, cart
 * lines grouped by seller, orders and delivery orders, paging requests and responses, and the
 * order status and role enums. Properties the UI must follow raise PropertyChanged: NotifyModel
 * supplies SetProperty for CartItem, PayOrder and PayOrderNotify, while CartItemGroup, already an
 * ObservableCollection, raises it through the collection's own OnPropertyChanged. Plain properties
 * on the same classes don't notify, so changing them after binding leaves the view unchanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MyModels
{
    /// <summary>
    /// 可通知界面的模型基类
    /// </summary>
    public class NotifyModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the event on every set, even when the value hasn't changed; the property name
        /// comes from the calling property.
        /// </summary>
        protected void SetProperty<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    public class UserInfo
    {
        public int ID { get; set; }
        public string OpenId { get; set; }
        public string Unionid { get; set; }
        public string NickName { get; set; }
        public string Sex { get; set; }
        public string Phone { get; set; }
        public string HeadImg { get; set; }
        public string Area { get; set; }
        public string Province { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string Language { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime LastLoginTime { get; set; }
        /// <summary>
        /// The list starts empty rather than null.
        /// </summary>
        public List<AddRess> AddressList { get; set; } = new List<AddRess>();
    }

    public class AddRess
    {
        public int ID { get; set; }
        public int UserInfoID { get; set; }
        public string NickName { get; set; }
        public string Phone { get; set; }
        public string Village { get; set; }
        public string AddDetail { get; set; }
        public DateTime ModifyTime { get; set; }
        public bool IsDefault { get; set; }
    }

    public class Seller
    {
        public int ID { get; set; }
        public string SellerName { get; set; }
        public string Logo { get; set; }
        public string Description { get; set; }
        public int OpenHour { get; set; }
        public int CloseHour { get; set; }
        /// <summary>
        /// 满多少元免运费
        /// </summary>
        public int AmountMoney { get; set; }
        /// <summary>
        /// QQ defaults to an empty string rather than null.
        /// </summary>
        public string QQ { get; set; } = "";
        public string Phone { get; set; }
    }

    public class SellerInfo
    {
        public int SellerId { get; set; }
        public string SellerName { get; set; }
    }

    public class Item
    {
        public int ID { get; set; }
        public string Title { get; set; }
        public string Image { get; set; }
        public decimal Price { get; set; }
        public string Unit { get; set; }
        public int Sales { get; set; }
        public bool SoldOut { get; set; }
        public string Category { get; set; }
        public Seller Seller { get; set; }
        public List<DetailImg> DetailImages { get; set; } = new List<DetailImg>();
    }

    public class DetailImg
    {
        public string ImgUrl { get; set; }
        public int Index { get; set; }
        public bool IsCarouselImg { get; set; }
    }

    public class ItemAndList
    {
        /// <summary>
        /// Both properties start out non-null.
        /// </summary>
        public Item IT { get; set; } = new Item();
        public List<Item> Items { get; set; } = new List<Item>();
    }

    public class CartItem : NotifyModel
    {
        public int ID { get; set; }
        public string OpenId { get; set; }
        public int ItemId { get; set; }
        public string Title { get; set; }
        public string Image { get; set; }
        public decimal Price { get; set; }
        public int SellerId { get; set; }
        public string SellerName { get; set; }
        int count;
        /// <summary>
        /// Among CartItem's properties, only Count and IsChecked raise PropertyChanged.
        /// </summary>
        public int Count { get => count; set => SetProperty(ref count, value); }
        bool isChecked;
        public bool IsChecked { get => isChecked; set => SetProperty(ref isChecked, value); }
    }

    /// <summary>
    /// 购物车按卖家分组
    /// </summary>
    public class CartItemGroup : ObservableCollection<CartItem>
    {
        /// <summary>
        /// Copies the given items into the group; sumPrice goes straight to the field without
        /// raising PropertyChanged.
        /// </summary>
        public CartItemGroup(int sellerId, string sellerName, decimal sumPrice, ObservableCollection<CartItem> items) : base(items)
        {
            SellerId = sellerId;
            SellerName = sellerName;
            sumprice = sumPrice;
        }
        public int SellerId { get; set; }
        public string SellerName { get; set; }
        public Seller seller { get; set; }
        public string GroupNote { get; set; }
        decimal sumprice;
        /// <summary>
        /// SumPrice, FreightText and IsCheckedG notify; SellerId, SellerName, seller and GroupNote
        /// don't.
        /// </summary>
        public decimal SumPrice { get => sumprice; set => SetProperty(ref sumprice, value); }
        string freightText;
        public string FreightText { get => freightText; set => SetProperty(ref freightText, value); }
        bool isCheckedG;
        public bool IsCheckedG { get => isCheckedG; set => SetProperty(ref isCheckedG, value); }

        /// <summary>
        /// Goes through ObservableCollection's protected OnPropertyChanged, because this class
        /// can't also derive from NotifyModel.
        /// </summary>
        void SetProperty<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            OnPropertyChanged(new PropertyChangedEventArgs(name));
        }
    }

    public class CartRequestModel
    {
        public List<CartItem> CartList { get; set; } = new List<CartItem>();
        public List<Seller> Sellerlist { get; set; } = new List<Seller>();
    }

    public class PayOrder : NotifyModel
    {
        public int ID { get; set; }
        public string OutTradeNo { get; set; }
        public string OpenId { get; set; }
        public int SellerId { get; set; }
        public string SellerName { get; set; }
        int payStatus;
        /// <summary>
        /// Holds an OrderStatus value as an int and notifies, so bound status text and buttons
        /// refresh through the converters.
        /// </summary>
        public int PayStatus { get => payStatus; set => SetProperty(ref payStatus, value); }
        public decimal TotalFee { get; set; }
        /// <summary>
        /// GetPayOrder sets this to 5 or 0.
        /// </summary>
        public int Freight { get; set; }
        public DateTime CreateTime { get; set; }
        public string AddRess { get; set; }
        public string Phone { get; set; }
        public string Note { get; set; }
        public List<CartItem> CartItemList { get; set; } = new List<CartItem>();
    }

    /// <summary>
    /// 配送单：订单加配送员信息
    /// </summary>
    public class PayOrderNotify : PayOrder
    {
        public string PXOpenId { get; set; }
        public string PXNickName { get; set; }
        /// <summary>
        /// Nullable times; of the delivery fields, only EndPXTime notifies.
        /// </summary>
        public DateTime? StartPXTime { get; set; }
        DateTime? endPXTime;
        public DateTime? EndPXTime { get => endPXTime; set => SetProperty(ref endPXTime, value); }
    }

    public class SearchReq
    {
        /// <summary>
        /// PageSize defaults to 10; PageIndex is 0 unless it is set.
        /// </summary>
        public int PageIndex { get; set; }
        public int PageSize { get; set; } = 10;
        public int TotalAmount { get; set; }
        public string QueryParameter { get; set; }
        public string OpenId { get; set; }
        public int SellerId { get; set; }
    }

    public class SearchResp<T>
    {
        public List<T> ItemList { get; set; } = new List<T>();
        public int TotalAmount { get; set; }
        public int TotalPage { get; set; }
    }

    public class SearchRespDelivery<T> : SearchResp<T>
    {
        /// <summary>
        /// Carries only a finished count, unlike SearchReqDelivery, which also holds a waiting
        /// count.
        /// </summary>
        public int FinishedDelivery { get; set; }
    }

    public class Refund
    {
        public string OutTradeNo { get; set; }
        public string OpenId { get; set; }
        public string BuyerNick { get; set; }
        public decimal RefundFee { get; set; }
        public decimal TotalFee { get; set; }
        public bool RefundStatus { get; set; }
        public string RefundDesc { get; set; }
        public string RefundDescription { get; set; }
        public string Images { get; set; }
        public string RefoundShot { get; set; }
    }

    public class JoinUs
    {
        public string NickName { get; set; }
        public string Phone { get; set; }
        public string Role { get; set; }
        public string Description { get; set; }
    }

    public class WechatPayment
    {
        public string prepay_id { get; set; }
        public string noce_str { get; set; }
    }

    public class VersionClass
    {
        public string VersionName { get; set; }
        public string ReleaseNotes { get; set; }
        public string AndroidDownLoadLink { get; set; }
    }

    /// <summary>
    /// 订单状态（同一个值可有多个名字）
    /// </summary>
    public enum OrderStatus
    {
        /// <summary>
        /// Several names share a value (已取消 and UnPayed are both 2), so comparisons treat them as
        /// one status, and ToString on such a value may return any of its names.
        /// </summary>
        待支付 = 1,
        已取消 = 2,
        UnPayed = 2,
        待发货 = 3,
        PaySuccess = 3,
        PayAndDelivery = 3,
        配送中 = 4,
        交易成功 = 5,
        Received = 5,
        Completed = 5,
        退款中 = 6,
        已退款 = 7
    }

    /// <summary>
    /// 后台身份：seller、Seller、SELLER、卖家 是同一个身份
    /// </summary>
    public enum UserRoleType
    {
        /// <summary>
        /// All four seller names equal 1, so parsing any of them gives the same role; DELIVERY_MAN
        /// is 2.
        /// </summary>
        seller = 1,
        Seller = seller,
        SELLER = seller,
        卖家 = seller,
        DELIVERY_MAN = 2
    }

    public static class CollectionExtensions
    {
        /// <summary>
        /// Adds items one at a time, so each item raises its own CollectionChanged event.
        /// </summary>
        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
                collection.Add(item);
        }
    }
}
