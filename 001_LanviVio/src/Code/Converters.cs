/*
 * Value converters for XAML bindings on order lists: they turn an integer order status into text,
 * colour or button visibility, a row count into a list height, and a freight amount into text.
 * Each converts one way only, and ConvertBack throws, except in CviewPosition, which passes the
 * value through in both directions. Inputs go through System.Convert.ToInt32, so a null value
 * becomes 0 and a non-numeric string throws.
 */
using System;
using System.Globalization;
using MyModels;
using Xamarin.Forms;

namespace LanviVio.Code
{
    /// <summary>
    /// 订单状态 → 文字
    /// </summary>
    public class ConverterStatuToText : IValueConverter
    {
        /// <summary>
        /// The index equals the OrderStatus value, so slot 0 is unused: 3 gives 待发货, while 0,
        /// negatives and 8 or more give an empty string.
        /// </summary>
        static readonly string[] Texts = { "", "待支付", "已取消", "待发货", "配送中", "交易成功", "退款中", "已退款" };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int statu = System.Convert.ToInt32(value);
            return statu > 0 && statu < Texts.Length ? Texts[statu] : "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }

    /// <summary>
    /// 订单状态 → 颜色：待处理的醒目，结束的灰色
    /// </summary>
    public class ConverterStatuToColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Aliases share values, so UnPayed, PaySuccess and Completed get the same colours as
            // 已取消, 待发货 and 交易成功; 已取消, 退款中, 已退款 and unknown values fall through to gray.
            switch ((OrderStatus)System.Convert.ToInt32(value))
            {
                case OrderStatus.待支付: return Color.OrangeRed;
                case OrderStatus.待发货:
                case OrderStatus.配送中: return Color.DodgerBlue;
                case OrderStatus.交易成功: return Color.Green;
                default: return Color.Gray;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }

    /// <summary>
    /// 订单状态等于参数（或按钮对应的状态）时显示按钮
    /// </summary>
    public class ShowOptionBtn : IValueConverter
    {
        protected virtual int Statu => 0;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A binding parameter takes precedence over the subclass's Statu, so ShowPayBtn
            // matches status 1 unless a parameter names another status.
            return System.Convert.ToInt32(value) == (parameter == null ? Statu : System.Convert.ToInt32(parameter));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }

    /// <summary>
    /// Has no Statu of its own, so without a parameter it matches only status 0.
    /// </summary>
    public class ShowQRCodeBtn : ShowOptionBtn { }

    public class ShowPayBtn : ShowOptionBtn { protected override int Statu => (int)OrderStatus.待支付; }

    /// <summary>
    /// Without a parameter this matches 配送中 (4).
    /// </summary>
    public class ShowCancelBtn : ShowOptionBtn { protected override int Statu => (int)OrderStatus.配送中; }

    /// <summary>
    /// 已结束的订单（已取消、交易成功、已退款）可以删除和再次购买
    /// </summary>
    public class IsShowDeleteBtn : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var statu = (OrderStatus)System.Convert.ToInt32(value);
            // Because of the enum aliases this is true for the values 2, 5 and 7.
            return statu == OrderStatus.已取消 || statu == OrderStatus.交易成功 || statu == OrderStatus.已退款;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }

    /// <summary>
    /// 商品行数 → 列表高度
    /// </summary>
    public class CountToHeight : IValueConverter
    {
        protected virtual double RowHeight => 92;

        /// <summary>
        /// Multiplies rows by a fixed height: 3 rows give 276, or 138 with CountToHelfHeight.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => System.Convert.ToInt32(value) * RowHeight;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }

    public class CountToHelfHeight : CountToHeight { protected override double RowHeight => 46; }

    public class FreightToText : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int freight = System.Convert.ToInt32(value);
            // A positive amount shows its number, e.g. 5 gives 运费5元; zero or a negative amount
            // shows 免运费.
            return freight > 0 ? $"运费{freight}元" : COM.MFreight.免运费.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }

    /// <summary>
    /// 轮播图位置，原样传递
    /// </summary>
    public class CviewPosition : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => value;
    }

    /// <summary>
    /// 搜索框（各平台可自定义外观）
    /// </summary>
    public class CustomSearchBar : SearchBar
    {
    }
}
