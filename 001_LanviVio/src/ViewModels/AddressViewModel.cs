/*
 * Wraps an AddRess model for display. The constructor copies Village, NickName, Phone and
 * AddDetail into plain auto-properties and keeps the model itself in ADD; none of these properties
 * raise PropertyChanged.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace LanviVio.ViewModels
{
    public class AddressViewModel:INotifyPropertyChanged
    {
        public MyModels.AddRess ADD { get; set; }

        public string Village { get; set; }

        public string AddDetail { get; set; }

        public string NickName { get; set; }

        public string Phone { get; set; }
        /// <summary>
        /// add must not be null, because each field is read from it once, here.
        /// </summary>
        public   AddressViewModel(MyModels.AddRess add)
        {
            ADD = add;
            Village = add.Village;
            NickName = add.NickName;
            Phone = add.Phone;
            AddDetail = add.AddDetail;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
