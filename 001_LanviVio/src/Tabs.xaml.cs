/*
 * Shell page code-behind; its XAML is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanviVio
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Tabs : Shell
    {
        public Tabs()
        {
            // Builds the shell content from the XAML.
            InitializeComponent();
        }
    }
}
