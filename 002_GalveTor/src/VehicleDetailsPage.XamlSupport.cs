/*
 * Supports the vehicle details page and a carousel template selector. The page's constructor only
 * builds the XAML-declared controls, and LoadEmptyItemTemplate returns a bare StackLayout. The
 * selector maps a boxed integer to one of three templates.
 */
namespace GalveTor
{
    using System;
    using System.Runtime.CompilerServices;

    using PCLStorage;

    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class VehicleDetailsPage : BaseContentPage
    {
        #region XAML NEEDS
        public VehicleDetailsPage()
        {
            this.InitializeComponent();
        }

        private static object LoadEmptyItemTemplate()
        {
            return new StackLayout();
        }
        #endregion
    }

    public class ConfusedCaroselTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ViewEmptyTemplate { get; set; }
        public DataTemplate ViewOneTemplate { get; set; }
        public DataTemplate ViewTwoTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The item must be a boxed int or this cast throws. 0 selects ViewOneTemplate, 1
            // selects ViewTwoTemplate, and any other number selects ViewEmptyTemplate.
            var viewTye = (int)item;
            if(viewTye.Equals(0))
            {
                return ViewOneTemplate;
            }
            else if(viewTye.Equals(1))
            {
                return ViewTwoTemplate;
            }

            return ViewEmptyTemplate;
        }
    }
}
