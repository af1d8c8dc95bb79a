/*
 * Wraps the collection MyCollect, whose tapped items open an add-to-cart box; while that box is
 * shown the go-to-top button is hidden, and it reappears when the box closes. A retry tap is
 * passed on to subscribers of OnCallReTry. On iPad the grid layout shows three columns.
 */
using LanviVio.Code;
using MyModels;
using FFImageLoading.Forms;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanviVio.Views {
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class CV : ContentView {
    public delegate void MyEvent(object sender, EventArgs e);

    public CV() {
      InitializeComponent();

      if (COM.IsiPAD) {
        GridItemsLayoutSpan.Span = 3;
      }
    }

    protected virtual void CallParentReTr(EventArgs e) {
      // The null check skips raising when nothing is subscribed.
      if (OnCallReTry != null)
        OnCallReTry(this, e);
    }

    public DataTemplate h;

    public event MyEvent OnCallReTry;

    public DataTemplate HeadTemp {
      set {
        h = value;
        // The same template becomes both Header and HeaderTemplate.
        MyCollect.Header = value;
        MyCollect.HeaderTemplate = value;
      }
      get {
        return h;
      }
    }

    private void CallParentReTry_Tapped(object sender, EventArgs e) {
      CallParentReTr(e);
    }

    private void OnAddCart(object sender, EventArgs e) {
      // The cast throws unless e is TappedEventArgs; a non-Item parameter gives null.
      Item item = ((TappedEventArgs)e).Parameter as Item;

      AddCartBox.CurrentItem = item;

      AddCartBox.IsVisible = true;
      GoToTop.IsVisible = false;

      COM.FB.FeedbackMedium();
    }

    private void GoToTop_Clicked(object sender, EventArgs e) {
      MyCollect.ScrollTo(0, -1, ScrollToPosition.Start);
    }

    private void AddCartBox_OnCloseCartBox(object sender, EventArgs e) {
      GoToTop.IsVisible = true;
    }
  }
}
