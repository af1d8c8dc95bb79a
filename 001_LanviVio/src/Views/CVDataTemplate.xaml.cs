using System;
using LanviVio.Code;
using MyModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanviVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CVDataTemplate : ContentView
    {
        public delegate void MyEvent(object sender, EventArgs e);
        public event MyEvent OnAddCallParent;
        public CVDataTemplate()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Write-only; the sales label stays hidden unless a parent sets this to true.
        /// </summary>
        public bool ShowSalses
        {
            set
            {
                Sales.IsVisible = value;
            }
        }

        async void GoToItemDetail_Tapped(object sender, EventArgs e)
        {
            // The parameter is the bound ID from the tap recognizer's CommandParameter; int.Parse
            // throws if ID is null or not an integer.
            var id = int.Parse(((TappedEventArgs)e).Parameter.ToString());

            // Offline, EmptyPage gets the same id so navigation still lands somewhere.
            if (COM.IsConnectedNetWork)
            {
                await Navigation.PushAsync(new ItemDetail(id));
            }
            else
            {
                await Navigation.PushAsync(new EmptyPage(id));
            }

        }



        private void Add_Tapped(object sender, EventArgs e)
        {
            OnAddCart(e);
        }

        private void CachedImage_Error(object sender, FFImageLoading.Forms.CachedImageEvents.ErrorEventArgs e)
        {
            var cachedImage = sender as FFImageLoading.Forms.CachedImage;
            // Replaces a failed download with the embedded error image; the resource name must
            // match the assembly's embedded path.
            if (cachedImage != null) cachedImage.Source = ImageSource.FromResource("LanviVio.Images.error.png");
        }

        protected virtual void OnAddCart(EventArgs e)
        {
            // Raises nothing when no parent has subscribed.
            if (OnAddCallParent != null)
            {
                //When invoking the event, the caller must also pass an EventArgs argument
                //and an argument representing the sender of the event.
                //The event subscriber receives the event information as an instance of
                //the EventArgs defined in the delegate signature.
                OnAddCallParent(this, e);
            }

        }
    }
}
