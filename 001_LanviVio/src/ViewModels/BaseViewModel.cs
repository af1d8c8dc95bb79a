/*
 * Holds the paging state shared by the item-list view models that derive from it. This covers the
 * Items collection, the searchReq request whose PageIndex and TotalAmount drive each subclass's
 * ListLoadMore, and bindable flags for page counters, end-of-list and network retry. Subclasses
 * append pages to Items, copy page numbers into PageCurrent and PageTotalAmount, and call
 * SetNoMore when paging stops.
 */
using LanviVio.Code;
using LanviVio.Pages;
using MyModels;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace LanviVio.ViewModels
{
    public  class BaseViewModel : INotifyPropertyChanged
    {
       
        public ObservableCollection<Item> Items { get; set; } = new ObservableCollection<Item>();


        public SearchReq searchReq { get; set; } = new SearchReq();

        int _PageTotalAmount;
        /// <summary>
        /// 页总数
        /// </summary>
        public int PageTotalAmount
        {

            get { return _PageTotalAmount; }
            set { _PageTotalAmount = value; OnPropertyChanged("PageTotalAmount"); }
        }

        int _PageCurrent;
        /// <summary>
        /// 当前页数
        /// </summary>
        public int PageCurrent
        {
            get { return _PageCurrent; }
            set { _PageCurrent = value; OnPropertyChanged("PageCurrent"); }
        }

        bool _NoMore;

        public bool NoMore
        {
            get { return _NoMore;}
            set { _NoMore = value; OnPropertyChanged("NoMore"); }
        }

        int _RemainingItems = 3;

        public int RemainingItems
        {
            get
            {
                return _RemainingItems;
            }

            set
            {
                _RemainingItems = value;
                OnPropertyChanged("RemainingItems");
            }
        }

        bool _ShowBottomReTryNetWork;

        public bool ShowBottomReTryNetWork
        {
            get { return _ShowBottomReTryNetWork;}
            set { _ShowBottomReTryNetWork = value;OnPropertyChanged("ShowBottomReTryNetWork"); }
        }

        public BaseViewModel()
        {
          
        }

       

        /// <summary>
        /// Subclasses pass true when every item has been loaded and false when the network is
        /// unavailable. Both set RemainingItems to -1, so only NoMore tells the two cases apart.
        /// </summary>
        protected  void SetNoMore( bool hasNetWork = true)
        {
            RemainingItems = -1;
            NoMore = hasNetWork;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Protected virtual, so subclasses can raise notifications by name, as their
        /// ItemsPropertyChanged helpers do for Items.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

    }
}
