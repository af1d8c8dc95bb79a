/*
 * Subclasses Entry without adding members, so it behaves exactly like Entry.
 */
using Xamarin.Forms;

namespace LanviVio.Code
{
    public class MyEntry : Entry
    {
        public MyEntry()
        {
        }
    }
}
