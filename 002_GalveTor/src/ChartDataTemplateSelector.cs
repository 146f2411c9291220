/*
 * Chooses among five chart templates by unboxing each bound item as an integer and matching 1 to
 * 4; the templates are settable properties, so an unassigned one yields null.
 */
using System;
using Xamarin.Forms;

namespace GalveTor
{
    public class ChartDataTemplateSelector : DataTemplateSelector 
    {
        public DataTemplate ViewEmptyTemplate
        { get; set; }
         
        public DataTemplate ViewOneTemplate 
        { get; set; }

        public DataTemplate ViewTwoTemplate
        { get; set; }

        public DataTemplate ViewThreeTemplate
        { get; set; }

        public DataTemplate ViewFourTemplate
        { get; set; }
         
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The item must be a boxed int; any other type, or null, throws here.
            var value = (int)item;

            if (value.Equals(1))
            {
                return ViewOneTemplate;
            }
            else if (value.Equals(2))
            {
                return ViewTwoTemplate;
            }
            else if (value.Equals(3))
            {
                return ViewThreeTemplate;
            }
            else if (value.Equals(4))
            {
                return ViewFourTemplate;
            }
            // Reached for 0, negatives and anything above 4.
            return ViewEmptyTemplate;
        }
    }
}
