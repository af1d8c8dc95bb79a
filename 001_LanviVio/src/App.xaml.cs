/*
 * Sets up the app's shared state in COM at construction, shows the tabbed main page, and then
 * opens any pending Android scheme link. Such a link opens either an item detail page or a seller
 * page, picked by which id key the link text contains. On sleep and resume the logged-in user is
 * moved to and from COM.UserJson through COM helpers. AreaEnToZn separately turns a pinyin
 * province and city pair into Chinese text by index lookup across two parallel embedded JSON
 * tables, falling back to the lowercased input when no match is found.
 */
using LanviVio.Views;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using MyModels;
using Newtonsoft.Json;
using LanviVio.Code;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.IO;

namespace LanviVio
{
    public partial class App : Application
    {
        /// <summary>
        /// The order of steps matters here: COM.User is restored before any page is built, and
        /// MainPage is assigned before the scheme link is handled, because AppLinkRequest navigates
        /// through MainPage.Navigation.
        /// </summary>
        public App()
        {
            InitializeComponent();
            // Seeds the hot search list only when it is empty, so terms already held in
            // COM.HotSearchKey are kept; the fallback is six comma-separated terms split into
            // separate entries.
            if (COM.HotSearchKey.Count == 0) { string str = "果蔬,食品,肉类,百货,粮油,啤酒"; COM.HotSearchKey.AddRange(str.Split(',')); }
            // Restores the saved user directly with JsonConvert when JSON text exists; an empty or
            // null COM.UserJson leaves COM.User untouched.
            if (!string.IsNullOrEmpty(COM.UserJson)) { COM.User = JsonConvert.DeserializeObject<UserInfo>(COM.UserJson); }
            MainPage = new Tabs();
            if (!String.IsNullOrEmpty(COM.AndroidSchemeUrl))
            {
                HandleLinkStr(COM.AndroidSchemeUrl);
                // The pending link is cleared after handling, so the same link is not routed a
                // second time if this value is read again.
                COM.AndroidSchemeUrl = string.Empty;
            }
        }
        public void HandleLinkStr(string linkstr) {
            string itemstr = "itemid=";
            string shopstr = "shopid=";
            try
            {
                // Contains is case-sensitive, so "ItemId=" does not qualify even though the later
                // regex split ignores case.
                if (linkstr.Contains(itemstr) || linkstr.Contains(shopstr)) {
                    // When both keys appear, the link is treated as an item link.
                    bool isitem = linkstr.Contains(itemstr);
                    string str1 = isitem ? itemstr : shopstr;
                    // Only the text before the first "&" is kept. If the chosen key appears after
                    // an "&", it is cut away, the split below yields one element, and indexing [1]
                    // throws into the catch.
                    if (linkstr.Contains("&")) { linkstr = Regex.Split(linkstr, "&", RegexOptions.IgnoreCase)[0]; }
                    // A non-numeric, empty or out-of-range id makes int.Parse throw, which ends up
                    // in the catch instead of navigating.
                    int id = int.Parse(Regex.Split(linkstr, str1, RegexOptions.IgnoreCase)[1].ToString()); //拿到id
                    // AppLinkRequest is async void, so exceptions raised inside it after its first
                    // await are not caught by this method's try block.
                    AppLinkRequest(id,isitem);
                }
            }
            catch (Exception ex)
            {
                // Failures are reported through GlobalClass.SendMail with the link text and the
                // full exception text; the user sees no navigation.
                GlobalClass.SendMail("SCHEME出错", linkstr + ex.ToString());
            }
        }
        /// <summary>
        /// Items open directly by id. Shops first need a request to fetch the Seller record for
        /// that id, and only then is SellerPage pushed.
        /// </summary>
        public async void AppLinkRequest(int id,bool IsItem) {
            if (IsItem) { await MainPage.Navigation.PushAsync(new ItemDetail(id)); }
            else { 
                // The Seller returned here is passed to SellerPage as is, with no check before
                // navigating.
                Seller seller = await new HttpHelper().ItemsApi_GetSellerId(id);
                await MainPage.Navigation.PushAsync(new SellerPage(seller)); 
            };
        }
        protected override async void OnStart()
        {


        }
        protected override void OnSleep()
        {
            // User state is written out only while logged in; a logged-out session leaves any
            // earlier COM.UserJson as it was.
            if (COM.IsLogined) { COM.UserInfoToJson(); }
            // Handle when your app sleeps
        }
        protected override async void OnResume()
        {
            // Mirrors the constructor's restore, but goes through COM.SetUserFromJson instead of
            // deserializing here, and only when saved JSON text exists.
            if (!string.IsNullOrEmpty(COM.UserJson)) {
                COM.SetUserFromJson();
            }
            // Handle when your app resumes
        }

    }

    /// <summary>
    /// Converts pinyin area names to Chinese by position: province i in area_en matches province i
    /// in area_zn, and city j in one matches city j in the other.
    /// </summary>
    public class AreaEnToZn
    {
        #region 省市：英文对照中文
        /// <summary>
        /// Uses unquoted property names, which Newtonsoft's lenient reader accepts. Some provinces
        /// list a city twice (hengshui, liaoyuan), and the lookup takes the first match.
        /// </summary>
        static string area_en = @"[{name:""beijing"",cities:[""xicheng"",""dongcheng"",""chongwen"",""xuanwu"",""chaoyang"",""haidian"",""fengtai"",""shijingshan"",""mentougou"",""fangshan"",""tongzhou"",""shunyi"",""daxing"",""changping"",""pinggu"",""huairou"",""miyun"",""yanqing""]},{name:""tianjin"",cities:[""qingyang"",""hedong"",""hexi"",""nankai"",""hebei"",""hongqiao"",""tanggu"",""hangu"",""dagang"",""dongli"",""xiqing"",""beichen"",""jinnan"",""wuqing"",""baodi"",""jinghai"",""ninghe"",""jixian"",""kaifaqu""]},{name:""hebei"",cities:[""shijiazhuang"",""qinhuangdao"",""langfang"",""baoding"",""handan"",""tangshan"",""xingtai"",""hengshui"",""zhangjiakou"",""chengde"",""cangzhou"",""hengshui""]},{name:""shanxi"",cities:[""taiyuan"",""datong"",""changzhi"",""jinzhong"",""yangquan"",""shuozhou"",""yuncheng"",""linfen""]},{name:""namenggu"",cities:[""huhehaote"",""chifeng"",""tongliao"",""xilinguole"",""xingan""]},{name:""liaoning"",cities:[""dalian"",""shenyang"",""anshan"",""fushun"",""yingkou"",""jinzhou"",""dandong"",""chaoyang"",""liaoyang"",""fuxin"",""tieling"",""panjin"",""benxi"",""huludao""]},{name:""jilin"",cities:[""changchun"",""jilin"",""siping"",""liaoyuan"",""tonghua"",""yanji"",""baicheng"",""liaoyuan"",""songyuan"",""linjiang"",""huichun""]},{name:""heilongjiang"",cities:[""haerbin"",""qiqihaer"",""daqing"",""mudanjiang"",""hegang"",""jiamusi"",""suihua""]},{name:""shanghai"",cities:[""pudong"",""yangpu"",""xuhui"",""jingan"",""luwan"",""huangpu"",""putuo"",""zhabei"",""hongkou"",""changning"",""baoshan"",""minxing"",""jiading"",""jinshan"",""songjiang"",""qingpu"",""chongming"",""fengxian"",""nanhui""]},{name:""jiangsu"",cities:[""nanjing"",""suzhou"",""wuxi"",""changzhou"",""yangzhou"",""xuzhou"",""nantong"",""zhenjiang"",""taizhou"",""huaian"",""lianyungang"",""suqian"",""yancheng"",""huaiyin"",""muyang"",""zhangjiagang""]},{name:""zhejiang"",cities:[""hangzhou"",""jinhua"",""ningbo"",""wenzhou"",""jiaxing"",""shaoxing"",""lishui"",""huzhou"",""taizhou"",""zhoushan"",""quzhou""]},{name:""anhui"",cities:[""hefei"",""maanshan"",""bangbu"",""huangshan"",""wuhu"",""huainan"",""tongling"",""fuyang"",""xuancheng"",""anqing""]},{name:""fujian"",cities:[""fuzhou"",""xiamen"",""quanzhou"",""zhangzhou"",""nanping"",""longyan"",""putian"",""sanming"",""ningde""]},{name:""jiangxi"",cities:[""nanchang"",""jingdezhen"",""shangrao"",""pingxiang"",""jiujiang"",""jian"",""yichun"",""yingtan"",""xinyu"",""ganzhou""]},{name:""shandong"",cities:[""qingdao"",""jinan"",""zibo"",""yantai"",""taian"",""linyi"",""rizhao"",""dezhou"",""weihai"",""dongying"",""heze"",""jining"",""weifang"",""zaozhuang"",""liaocheng""]},{name:""henan"",cities:[""zhengzhou"",""luoyang"",""kaifeng"",""pingdingshan"",""puyang"",""anyang"",""xuchang"",""nanyang"",""xinyang"",""zhoukou"",""xinxiang"",""jiaozuo"",""sanmenxia"",""shangqiu""]},{name:""hubei"",cities:[""wuhan"",""xiangfan"",""xiaogan"",""shiyan"",""jingzhou"",""huangshi"",""yichang"",""huanggang"",""enshi"",""ezhou"",""jianghan"",""suizao"",""jingsha"",""xianning""]},{name:""hunan"",cities:[""changsha"",""xiangtan"",""yueyang"",""zhuzhou"",""huaihua"",""yongzhou"",""yiyang"",""zhangjiajie"",""changde"",""hengyang"",""xiangxi"",""shaoyang"",""loudi"",""chenzhou""]},{name:""guangdong"",cities:[""guangzhou"",""shenzhen"",""dongwan"",""foshan"",""zhuhai"",""shantou"",""shaoguan"",""jiangmen"",""meizhou"",""jieyang"",""zhongshan"",""heyuan"",""huizhou"",""maoming"",""zhanjiang"",""yangjiang"",""chaozhou"",""yunfu"",""shanwei"",""chaoyang"",""zhaoqing"",""shunde"",""qingyuan""]},{name:""guangxi"",cities:[""nanning"",""guilin"",""liuzhou"",""wuzhou"",""laibin"",""guigang"",""yulin"",""hezhou""]},{name:""hainan"",cities:[""haikou"",""sanya""]},{name:""zhongqing"",cities:[""yuzhong"",""dadukou"",""jiangbei"",""shapingba"",""jiulongpo"",""nanan"",""beibei"",""wansheng"",""shuangqiao"",""yubei"",""banan"",""wanzhou"",""fuling"",""qianjiang"",""changshou""]},{name:""sichuan"",cities:[""chengdou"",""dazhou"",""nanchong"",""leshan"",""mianyang"",""deyang"",""najiang"",""suining"",""yibin"",""bazhong"",""zigong"",""kangding"",""panzhihua""]},{name:""guizhou"",cities:[""guiyang"",""zunyi"",""anshun"",""qianxinan"",""douyun""]},{name:""yunnan"",cities:[""kunming"",""lijiang"",""zhaotong"",""yuxi"",""lincang"",""wenshan"",""honghe"",""chuxiong"",""dali""]},{name:""xicang"",cities:[""lasa"",""linzhi"",""rikaze"",""changdou""]},{name:""shaanxi"",cities:[""xian"",""xianyang"",""yanan"",""hanzhong"",""yulin"",""shangnan"",""lueyang"",""yijun"",""linyou"",""baihe""]},{name:""gansu"",cities:[""lanzhou"",""jinchang"",""tianshui"",""wuwei"",""zhangye"",""pingliang"",""jiuquan""]},{name:""qinghai"",cities:[""huangnan"",""hainan"",""xining"",""haidong"",""haixi"",""haibei"",""guoluo"",""yushu""]},{name:""ningxia"",cities:[""yinchuan"",""wuzhong""]},{name:""xinjiang"",cities:[""wulumuqi"",""hami"",""kashi"",""bayinguoleng"",""changji"",""yili"",""aletai"",""kelamayi"",""boertala""]},{name:""xianggang"",cities:[""zhongxiqu"",""wanziqu"",""dongqu"",""nanqu"",""jiulong-youjianwangqu"",""jiulong-shenshuibuqu"",""jiulong-jiulongchengqu"",""jiulong-huangdaxianqu"",""jiulong-guantangqu"",""xinjie-beiqu"",""xinjie-dapuqu"",""xinjie-shatianqu"",""xinjie-xigongqu"",""xinjie-quanwanqu"",""xinjie-tunmenqu"",""xinjie-yuanlangqu"",""xinjie-kuiqingqu"",""xinjie-lidaoqu""]},{name:""aomen"",cities:[""huadimatangqu"",""shenganduonitangqu"",""datangqu"",""wangdetangqu"",""fengshuntangqu"",""jiamotangqu"",""shengfangjigetangqu"",""ludangcheng""]}]";
        /// <summary>
        /// Must keep exactly the same province order and per-province city order as area_en,
        /// because getZnByEn reads both by shared indices.
        /// </summary>
        static string area_zn = @"[{""name"":""北京"",""cities"":[""西城"",""东城"",""崇文"",""宣武"",""朝阳"",""海淀"",""丰台"",""石景山"",""门头沟"",""房山"",""通州"",""顺义"",""大兴"",""昌平"",""平谷"",""怀柔"",""密云"",""延庆""]},{""name"":""天津"",""cities"":[""青羊"",""河东"",""河西"",""南开"",""河北"",""红桥"",""塘沽"",""汉沽"",""大港"",""东丽"",""西青"",""北辰"",""津南"",""武清"",""宝坻"",""静海"",""宁河"",""蓟县"",""开发区""]},{""name"":""河北"",""cities"":[""石家庄"",""秦皇岛"",""廊坊"",""保定"",""邯郸"",""唐山"",""邢台"",""衡水"",""张家口"",""承德"",""沧州"",""衡水""]},{""name"":""山西"",""cities"":[""太原"",""大同"",""长治"",""晋中"",""阳泉"",""朔州"",""运城"",""临汾""]},{""name"":""内蒙古"",""cities"":[""呼和浩特"",""赤峰"",""通辽"",""锡林郭勒"",""兴安""]},{""name"":""辽宁"",""cities"":[""大连"",""沈阳"",""鞍山"",""抚顺"",""营口"",""锦州"",""丹东"",""朝阳"",""辽阳"",""阜新"",""铁岭"",""盘锦"",""本溪"",""葫芦岛""]},{""name"":""吉林"",""cities"":[""长春"",""吉林"",""四平"",""辽源"",""通化"",""延吉"",""白城"",""辽源"",""松原"",""临江"",""珲春""]},{""name"":""黑龙江"",""cities"":[""哈尔滨"",""齐齐哈尔"",""大庆"",""牡丹江"",""鹤岗"",""佳木斯"",""绥化""]},{""name"":""上海"",""cities"":[""浦东"",""杨浦"",""徐汇"",""静安"",""卢湾"",""黄浦"",""普陀"",""闸北"",""虹口"",""长宁"",""宝山"",""闵行"",""嘉定"",""金山"",""松江"",""青浦"",""崇明"",""奉贤"",""南汇""]},{""name"":""江苏"",""cities"":[""南京"",""苏州"",""无锡"",""常州"",""扬州"",""徐州"",""南通"",""镇江"",""泰州"",""淮安"",""连云港"",""宿迁"",""盐城"",""淮阴"",""沐阳"",""张家港""]},{""name"":""浙江"",""cities"":[""杭州"",""金华"",""宁波"",""温州"",""嘉兴"",""绍兴"",""丽水"",""湖州"",""台州"",""舟山"",""衢州""]},{""name"":""安徽"",""cities"":[""合肥"",""马鞍山"",""蚌埠"",""黄山"",""芜湖"",""淮南"",""铜陵"",""阜阳"",""宣城"",""安庆""]},{""name"":""福建"",""cities"":[""福州"",""厦门"",""泉州"",""漳州"",""南平"",""龙岩"",""莆田"",""三明"",""宁德""]},{""name"":""江西"",""cities"":[""南昌"",""景德镇"",""上饶"",""萍乡"",""九江"",""吉安"",""宜春"",""鹰潭"",""新余"",""赣州""]},{""name"":""山东"",""cities"":[""青岛"",""济南"",""淄博"",""烟台"",""泰安"",""临沂"",""日照"",""德州"",""威海"",""东营"",""荷泽"",""济宁"",""潍坊"",""枣庄"",""聊城""]},{""name"":""河南"",""cities"":[""郑州"",""洛阳"",""开封"",""平顶山"",""濮阳"",""安阳"",""许昌"",""南阳"",""信阳"",""周口"",""新乡"",""焦作"",""三门峡"",""商丘""]},{""name"":""湖北"",""cities"":[""武汉"",""襄樊"",""孝感"",""十堰"",""荆州"",""黄石"",""宜昌"",""黄冈"",""恩施"",""鄂州"",""江汉"",""随枣"",""荆沙"",""咸宁""]},{""name"":""湖南"",""cities"":[""长沙"",""湘潭"",""岳阳"",""株洲"",""怀化"",""永州"",""益阳"",""张家界"",""常德"",""衡阳"",""湘西"",""邵阳"",""娄底"",""郴州""]},{""name"":""广东"",""cities"":[""广州"",""深圳"",""东莞"",""佛山"",""珠海"",""汕头"",""韶关"",""江门"",""梅州"",""揭阳"",""中山"",""河源"",""惠州"",""茂名"",""湛江"",""阳江"",""潮州"",""云浮"",""汕尾"",""潮阳"",""肇庆"",""顺德"",""清远""]},{""name"":""广西"",""cities"":[""南宁"",""桂林"",""柳州"",""梧州"",""来宾"",""贵港"",""玉林"",""贺州""]},{""name"":""海南"",""cities"":[""海口"",""三亚""]},{""name"":""重庆"",""cities"":[""渝中"",""大渡口"",""江北"",""沙坪坝"",""九龙坡"",""南岸"",""北碚"",""万盛"",""双桥"",""渝北"",""巴南"",""万州"",""涪陵"",""黔江"",""长寿""]},{""name"":""四川"",""cities"":[""成都"",""达州"",""南充"",""乐山"",""绵阳"",""德阳"",""内江"",""遂宁"",""宜宾"",""巴中"",""自贡"",""康定"",""攀枝花""]},{""name"":""贵州"",""cities"":[""贵阳"",""遵义"",""安顺"",""黔西南"",""都匀""]},{""name"":""云南"",""cities"":[""昆明"",""丽江"",""昭通"",""玉溪"",""临沧"",""文山"",""红河"",""楚雄"",""大理""]},{""name"":""西藏"",""cities"":[""拉萨"",""林芝"",""日喀则"",""昌都""]},{""name"":""陕西"",""cities"":[""西安"",""咸阳"",""延安"",""汉中"",""榆林"",""商南"",""略阳"",""宜君"",""麟游"",""白河""]},{""name"":""甘肃"",""cities"":[""兰州"",""金昌"",""天水"",""武威"",""张掖"",""平凉"",""酒泉""]},{""name"":""青海"",""cities"":[""黄南"",""海南"",""西宁"",""海东"",""海西"",""海北"",""果洛"",""玉树""]},{""name"":""宁夏"",""cities"":[""银川"",""吴忠""]},{""name"":""新疆"",""cities"":[""乌鲁木齐"",""哈密"",""喀什"",""巴音郭楞"",""昌吉"",""伊犁"",""阿勒泰"",""克拉玛依"",""博尔塔拉""]},{""name"":""香港"",""cities"":[""中西区"",""湾仔区"",""东区"",""南区"",""九龙-油尖旺区"",""九龙-深水埗区"",""九龙-九龙城区"",""九龙-黄大仙区"",""九龙-观塘区"",""新界-北区"",""新界-大埔区"",""新界-沙田区"",""新界-西贡区"",""新界-荃湾区"",""新界-屯门区"",""新界-元朗区"",""新界-葵青区"",""新界-离岛区""]},{""name"":""澳门"",""cities"":[""花地玛堂区"",""圣安多尼堂区"",""大堂区"",""望德堂区"",""风顺堂区"",""嘉模堂区"",""圣方济各堂区"",""路氹城""]}]";

        /// <summary>
        /// The property names match the JSON keys name and cities, so both tables deserialize into
        /// this shape.
        /// </summary>
        public class Province
        {
            public string name { get; set; }
            public string[] cities { get; set; }
        }

        /// <summary>
        /// Both inputs must be non-null, because they are lowercased first. Examples:
        /// ("Beijing","Haidian") gives "北京 海淀"; ("Guangdong","Nowhere") gives "广东 nowhere";
        /// ("Mars","X") gives "mars x".
        /// </summary>
        public static string getZnByEn(string pro_en, string city_en)
        {
            // Lowercasing lets mixed-case input match the all-lowercase pinyin in area_en.
            pro_en = pro_en.ToLower();
            city_en = city_en.ToLower();
            JsonSerializer json = new JsonSerializer();
            StringReader en_s = new StringReader(area_en);
            StringReader zn_s = new StringReader(area_zn);
            // Both tables are parsed again on every call; nothing is cached between calls.
            List<Province> en_province = (List<Province>)json.Deserialize(new JsonTextReader(en_s), typeof(List<Province>));
            List<Province> zn_province = (List<Province>)json.Deserialize(new JsonTextReader(zn_s), typeof(List<Province>));
            string str_pro = "";
            string str_city = "";

            // The loop does not stop at a match, but the province names are distinct, so at most
            // one province sets str_pro and str_city.
            for (int i = 0; i < en_province.Count; i++)
            {
                if (en_province[i].name == pro_en)
                {
                    string[] _cities_en = en_province[i].cities;
                    str_pro = zn_province[i].name; //找到对应的中文省份
                    // The city search stays inside the matched province, so a name found in
                    // several provinces, such as chaoyang, resolves to that province's entry.
                    for (int j = 0; j < _cities_en.Length; j++)
                    {
                        if (_cities_en[j] == city_en)
                        {
                            // Only one append can happen, because break stops after the first
                            // match and only one province matches. The result is therefore a
                            // single Chinese city name.
                            str_city += zn_province[i].cities[j];
                            break;
                        }
                    }
                }
            }
            // Each part falls back on its own, so a known province with an unknown city still
            // returns the Chinese province next to the lowercased pinyin city.
            if (string.IsNullOrEmpty(str_pro)) { str_pro = pro_en; }
            if (string.IsNullOrEmpty(str_city)) { str_city = city_en; }
            // The two parts are always joined by one space, even when both fell back to the input.
            return str_pro + " " + str_city;
        }
        #endregion
    }


}
