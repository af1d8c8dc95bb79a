/*
 * Starts the app through the PhoneSession helpers and checks the rendered Screen text. A plain
 * start must land on home with the four tabs and the backend's items. A share link opens the item
 * page for itemid or the shop page for shopid, extra parameters such as from being ignored.
 */
using Xunit;

namespace LanviVio.Tests
{
    public class StartTests : PhoneSession
    {
        [Fact]
        public void App_starts_on_home_with_the_four_tabs_and_the_backends_items()
        {
            Start();
            Assert.Contains("== 首页 ==", Screen);
            Assert.Contains("<首页> 分类 购物车 我", Screen);
            Assert.Contains("红富士苹果", Screen);
            Do("tab 分类");
            Assert.Contains("<水果蔬菜> 食品零食 肉类冷鲜 百货 粮油", Screen);
        }

        [Fact]
        public void Links_open_the_item_or_the_shop_and_a_bad_link_opens_nothing()
        {
            Start("sumao://share?itemid=3");
            Assert.Contains("== 详情页 ==", Screen);
            Assert.Contains("本地菜心", Screen);

            Start("sumao://share?shopid=2&from=wx");
            Assert.Contains("== 潮汕肉铺 ==", Screen);
            Assert.Contains("五花肉", Screen);

            // A non-numeric itemid opens no item page, so the app stays on home.
            Start("sumao://share?itemid=abc");
            Assert.Contains("== 首页 ==", Screen);
            Assert.Contains("<首页>", Screen);

            // Only the sumao scheme is claimed by the app.
            Start("other://share?itemid=3");
            Assert.Contains("[没有应用可以打开]", Screen);
        }
    }
}
