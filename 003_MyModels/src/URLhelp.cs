/*
 * Holds string constants that name server endpoints, grouped by area, and ToAction turns any of
 * them into a request path whose first segment is the text before the first underscore.
 */
using System;
namespace MyModels
{
    public class URLhelp
    {
        #region 购物车
        /// <summary>
        /// Each value equals its constant name, so the prefix before the first underscore becomes
        /// the path segment; keep that prefix when renaming.
        /// </summary>
        public const string Cart_AddToCartByList = "Cart_AddToCartByList";
        public const string Cart_AddToCartByOne = "Cart_AddToCartByOne";
        public const string Cart_DeleteByIds = "Cart_DeleteByIds";
        public const string Cart_GetCartList = "Cart_GetCartList";
        #endregion
        #region 订单API
        public const string PayOrder_CancelOrderById = "PayOrder_CancelOrderById";
        public const string PayOrder_DeleteOrderById = "PayOrder_DeleteOrderById";
        public const string PayOrder_SearchOrderByStatu = "PayOrder_SearchOrderByStatu";
        #endregion
        #region 商品
        public const string ItemsApi_Search = "ItemsApi_Search";
        public const string ItemsApi_LoadMore = "ItemsApi_LoadMore";
        public const string ItemsApi_GetItemDetail = "ItemsApi_GetItemDetail";
        #endregion
        #region 用户
        public const string UserInfo_AddressModify = "UserInfo_AddressModify";
        public const string UserInfo_AddressDeleteById = "UserInfo_AddressDeleteById";
        public const string UserInfo_Update = "UserInfo_Update";
        public const string UserInfo_UpdateNickNameOrSex = "UserInfo_UpdateNickNameOrSex";
        public const string UserInfo_Get = "UserInfo_Get";
        /// <summary>
        /// 入驻申请
        /// </summary>
        public const string UserInfo_JoinUs = "UserInfo_JoinUs";
        #endregion
        #region 店铺
        /// <summary>
        /// These two give different paths despite the shared suffix:
        /// "SellersApi/SellersApi_GetById" versus "Sellers/Sellers_GetById".
        /// </summary>
        public const string SellersApi_GetById = "SellersApi_GetById";
        public const string Sellers_GetById = "Sellers_GetById";
        #endregion

        /// <summary>
        /// 按销量排序
        /// </summary>
        public const string BySales = "BySales";
        /// <summary>
        /// For example, "Cart_GetCartList" yields "Cart/Cart_GetCartList". A value with no
        /// underscore, such as BySales, repeats itself ("BySales/BySales"). A null url throws.
        /// </summary>
        public static string ToAction(string url) {
            return url.Split('_')[0] + "/" + url;
        }
    }
}
