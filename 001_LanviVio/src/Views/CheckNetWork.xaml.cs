/*
 * A network-check view that only loads its XAML markup.
 */
using LanviVio.Code;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanviVio.Views {
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class CheckNetWork : ContentView {
    public CheckNetWork() {
      InitializeComponent();
    }
  }
}
