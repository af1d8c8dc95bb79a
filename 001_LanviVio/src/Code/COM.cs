/*
 * Reports whether a user is logged in by checking that the shared COM.User is not null.
 */
using LanviVio.Models;
using MyModels;

namespace LanviVio.Code
{
    /// <summary>
    /// 此页归档的的是一整类相同功能的静态函数方法
    /// </summary>
    public partial class COM
    {
        #region//判断是否登陆
        public static bool IsLogined
        {
            get { return COM.User != null; }
        }
        #endregion
    }
}
