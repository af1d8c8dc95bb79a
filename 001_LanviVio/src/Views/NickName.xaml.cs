/*
 * Edits the user's nickname. The entry starts with the shared user's current name, and saving is
 * enabled only while the text is non-blank and differs from it. Saving sends the whole user object
 * to the server, reports the outcome and closes the page whether or not it succeeded.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanviVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NickName : ContentPage
    {
        public NickName()
        {
            InitializeComponent();
          
            MyNickName.Text=Code.COM.User.NickName;

            // Save starts disabled because the entry holds the unchanged nickname.
            saveButton.IsEnabled = false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // This runs on every disappearance, including the one caused by the save handler's
            // PopAsync.
            Code.COM.PopToRoot_OnDis();

        }

        async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            // The shared user object takes the new nickname before the request is sent, and gets
            // its old one back if the server does not accept it.
            var oldNickName = Code.COM.User.NickName;
            Code.COM.User.NickName = MyNickName.Text;

            var bl = await new Code.HttpHelper().UserInfo_UpdateNickNameOrSex(Code.COM.User);
            if (bl==true)
            {
                Code.COM.HUD.ShowSuccess("修改成功");
               await Navigation.PopAsync();
            }
            else
            {
                Code.COM.User.NickName = oldNickName;
                Code.COM.HUD.ShowError("修改失败");

                // The page is popped on failure too, after the rollback above.
                await Navigation.PopAsync();
            }
        }

        void on_TextChanged(object sender, TextChangedEventArgs e)
        {
            var L = e.NewTextValue;
            if (!String.IsNullOrWhiteSpace(L))
            {
                // The comparison is exact, with no trimming and case-sensitive. If the current
                // name is "Bob", typing "Bob" disables save, while " Bob" or "bob" enables it.
                if (L==Code.COM.User.NickName)
                {
                    saveButton.IsEnabled = false;
                }
                else
                {
                    saveButton.IsEnabled = true;
                }
            }
            else
            {
                saveButton.IsEnabled = false;
            }

        }
    }
}
