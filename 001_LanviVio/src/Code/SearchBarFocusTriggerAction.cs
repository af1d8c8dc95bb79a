/*
 * Trigger action that, each time it fires, focuses the target SearchBar when Focused is true and
 * unfocuses it when false.
 */
using Xamarin.Forms;

namespace LanviVio.Code
{
    public class SearchBarFocusTriggerAction : TriggerAction<SearchBar>
    {
        #region Properties

        public bool Focused { get; set; }

        #endregion Properties

        protected override void Invoke(SearchBar searchBar)
        {
            if (Focused)
            {
                searchBar.Focus();
            }
            else
            {
                searchBar.Unfocus();
            }
        }
    }
}
