/*
 * Subclass of the Xamarin.Forms Entry control that adds no behavior of its own.
 */
using Xamarin.Forms;

namespace tougou_core.Common
{
    public class CustomEntry : Entry
    {
        public CustomEntry()
        {
        }
    }
}
