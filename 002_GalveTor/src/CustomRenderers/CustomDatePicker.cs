/*
 * Adds no members and behaves exactly like the DatePicker it extends.
 */
using Xamarin.Forms;

namespace GalveTor.CustomRenderers
{
    public class CustomDatePicker : DatePicker
    {
        public CustomDatePicker()
        {
        }
    }
}
