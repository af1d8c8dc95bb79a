/*
 * Wraps one PayOrder for a detail page. The constructor decides whether the refund button and the
 * trade-number QR code are shown. PropertyChanged is raised for Order and RemainTime when they
 * change.
 */
using MyModels;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace LanviVio.ViewModels
{
    public class OrderDetailViewModel : INotifyPropertyChanged
    {
        public DateTime CreateTime;

        public event PropertyChangedEventHandler PropertyChanged;

        public OrderDetailViewModel(PayOrder _payorder)
        {
            Order = _payorder;
            // The displayed time is the stored time shifted by two hours, while the refund check
            // below still uses the unshifted Order.CreateTime.
            CreateTime = Order.CreateTime.AddHours(2);
            // Allows a row height of 92 per cart item, so three items give 276.
            HeightRequest = _payorder.CartItemList.Count * 92;
            // GetHashCode on an enum yields its underlying value, so this tests a PayStatus range
            // from PaySuccess to Received inclusive. TimeSpan.Days truncates, so an order 3 days
            // and 23 hours old still qualifies.
            if (Order.PayStatus >= OrderStatus.PaySuccess.GetHashCode())
                if (Order.PayStatus <= OrderStatus.Received.GetHashCode())
                    if ((DateTime.Now - Order.CreateTime).Days <= 3)//几天内 可申请退款
                        ShowApplyRefundButton = true;
            if (!string.IsNullOrEmpty(Order.OutTradeNo))
            {
                if (Order.PayStatus == OrderStatus.PaySuccess.GetHashCode())
                {
                    QRCodeTID = GlobalClass.GetQrcode(GlobalClass.Type.OutTradeNo, Order.OutTradeNo, GlobalClass.Size.size6);
                    ShowQRCodeTID = true;
                }
            }
        }

        public string QRCodeTID { get; set; }
        public bool ShowQRCodeTID { get; set; }

        public bool ShowApplyRefundButton { get; set; } = false;

        public PayOrder Order { get; set; } = new PayOrder();

        public int HeightRequest { get; set; }
        public void SetOrderProterty()
        {
            Order.PayStatus = OrderStatus.UnPayed.GetHashCode();
            OnPropertyChanged(nameof(Order));
        }

        string remainTime;

        public string RemainTime
        {
            get { return remainTime; }
            set
            {
                remainTime = value;
                OnPropertyChanged(nameof(RemainTime));
            }
        }

        void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
