/*
 * Loads one item's detail for display. GetItemDetail fetches the item and its related items by
 * ItemId. It moves the non-carousel detail images into IMGS with a running Index, leaving only
 * carousel images on ItemDetail, and computes the delivery text in Arrived. Related items go into
 * Items and set HeightRequest for their list.
 */
using LanviVio.Code;
using MyModels;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace LanviVio.ViewModels
{
    public class ItemDetailViewModel : System.ComponentModel.INotifyPropertyChanged
    {


        public int ItemId { get; set; }

       

        public Item ItemDetail { get; set; } = new Item();

        public ObservableCollection<Item> Items { get; set; } = new ObservableCollection<Item>();


        public ObservableCollection<DetailImg> IMGS { get; set; } = new ObservableCollection<DetailImg>();

        SearchReq searchReq { get; set; } = new SearchReq();
      

        string _arrived;
        /// <summary>
        /// 送达时间
        /// </summary>
        public string Arrived { get { return _arrived; } set { _arrived = value; OnPropertyChanged("Arrived"); } }

        public ItemDetailViewModel(int ID)
        {
            ItemId = ID;
        }

        public async Task GetItemDetail()
        {
          

            ItemAndList list = await new HttpHelper().ItemsApi_GetItemDetail(ItemId);

           
            // A null IT leaves every property as it was, including the empty Item assigned at
            // construction.
            if(list.IT!=null)
            {
                ItemDetail = list.IT;
                if (ItemDetail.DetailImages.Count > 0) {
                   
                
                
                    // The filtered sequence is enumerated before RemoveAll, so images are copied
                    // into IMGS before they leave DetailImages. Index runs 0, 1, 2 in list order.
                    var li= ItemDetail.DetailImages.Where(x => !x.IsCarouselImg);


                    int indx =0;
                    foreach (var item in li)
                    {
                        item.Index = indx;
                        indx++;
                        IMGS.Add(item);
                    }

                    ItemDetail.DetailImages.RemoveAll(x=>!x.IsCarouselImg);

                       }

                // The arrival time and the ItemDetail notification run whether or not the item has
                // detail images.
                SetArrivedTime();
                OnPropertyChanged("ItemDetail");
                if (list.Items != null && list.Items.Count > 0)
                {
                    Items.AddRange(list.Items);

                    // The heights are fixed: 165 × 16 = 2640 on iPad, and 285 × 14 = 3990
                    // otherwise.
                    HeightRequest = COM.IsiPAD ? 165 * 16 : 285 * 14;
                    OnPropertyChanged("Items");

                }

            }
        }

        public void SetArrivedTime()
        {
            // With no seller, Arrived stays unchanged.
            if(ItemDetail.Seller != null)
            {

              
                if (ItemDetail.Seller.ID == 4)
                    Arrived = string.Format("21点前下单明早统一配送!");
                else
                { 
                    var Op = ItemDetail.Seller.OpenHour;
                    var ic = ItemDetail.Seller.CloseHour;
                  

                    int now = DateTime.Now.Hour;
               


                    // Inside opening hours, the estimate is the current time plus 30 minutes.
                    // Outside them, it is OpenHour:30, today when before opening and tomorrow when
                    // at or past closing. For example, with OpenHour 8 and CloseHour 21, 22:00
                    // gives 明天8:30 and 06:00 gives 今天8:30.
                    if (now >= Op && now < ic)
                    {
                        var t = DateTime.Now.AddMinutes(30);
                        Arrived = "今天" + t.ToString("HH:mm");
                    }
                    else
                    {
                        string S = now >= ic ? "明天" : "今天";
                        Arrived = S + Op.ToString() + ":30";
                    }

                    Arrived = string.Format("下单预计{0}前送达!",Arrived);
                }
            }
        }


        int _heightRequest;

        public int HeightRequest
        {
            get {
                return _heightRequest;
            }
            set { _heightRequest = value; OnPropertyChanged("HeightRequest"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged([CallerMemberName]  string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
