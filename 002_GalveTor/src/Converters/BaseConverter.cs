/*
 * Provides an abstract IValueConverter base. Subclasses implement only Convert, and ConvertBack
 * throws NotSupportedException unless overridden, so these converters support one-way bindings
 * only. A shared helper pulls a VelmeVikModel out of a converter parameter that is either a page
 * or a cell.
 */
using System;
using Xamarin.Forms;

namespace GalveTor.Converters
{
    public abstract class BaseConverter : IValueConverter
    {
        public abstract object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture);

        public virtual object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the page's Vdm for a BaseContentPage, or the cell's BindingContext when that is
        /// a VelmeVikModel. A null parameter, any other type, or a cell bound to something else
        /// gives null.
        /// </summary>
        protected VelmeVikModel getVdmFromParameter(Object parameter)
        {
            if (parameter is BaseContentPage)
            {
                return ((BaseContentPage)parameter).Vdm;
            }
            else if (parameter is ViewCell)
            {
                var _BindingContext = ((ViewCell)parameter).BindingContext;
                if(_BindingContext is VelmeVikModel)
                {
                    return (VelmeVikModel)_BindingContext;
                }
            }

            return null;
        }
    }
}
