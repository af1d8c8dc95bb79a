/*
 * Turns a click on the view into the public OnToTopTapped event, passing the view itself as sender
 * and the click's EventArgs unchanged.
 */
using System;
using LanviVio.Code;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanviVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GoToTop : ContentView
    {
        public delegate void MyEvent(object sender, EventArgs e);//自定义委托
        public event MyEvent OnToTopTapped;//声明事件
        protected virtual void onToTopTapped(EventArgs e)
        {
            // Skips raising the event when there are no subscribers, which avoids a
            // NullReferenceException.
            if (OnToTopTapped != null)
            {
                OnToTopTapped(this, e);
            }
        }
        
        public GoToTop()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The click's own sender is dropped; subscribers receive this view instead.
        /// </summary>
        private void GoToTop_Clicked(object sender, EventArgs e)
        {
            onToTopTapped(e);
        }
    }
}
