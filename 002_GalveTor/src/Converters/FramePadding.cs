/*
 * Converts a bound value into a Thickness for padding: five units on every side, except on Android
 * when the value is a VelmeVikModel with at least one of its eight custom reminder due dates set,
 * where the right edge drops to zero.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace GalveTor.Converters
{
    public class FramePadding : BaseConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This default is returned on other platforms, for null or non-model values, and for
            // models with no due date set.
            Thickness framePadding = new Thickness(5, 5, 5, 5);
            if (Device.RuntimePlatform.Equals("Android"))
            {
                if (value != null && value is VelmeVikModel)
                {
                    VelmeVikModel velmeVikModel = ((VelmeVikModel)value);
                    if (velmeVikModel.PVD.CustomReminderData.CustomReminderDueDate1.HasValue ||
                        velmeVikModel.PVD.CustomReminderData.CustomReminderDueDate2.HasValue ||
                        velmeVikModel.PVD.CustomReminderData.CustomReminderDueDate3.HasValue ||
                        velmeVikModel.PVD.CustomReminderData.CustomReminderDueDate4.HasValue ||
                        velmeVikModel.PVD.CustomReminderData.CustomReminderDueDate5.HasValue ||
                        velmeVikModel.PVD.CustomReminderData.CustomReminderDueDate6.HasValue ||
                        velmeVikModel.PVD.CustomReminderData.CustomReminderDueDate7.HasValue ||
                        velmeVikModel.PVD.CustomReminderData.CustomReminderDueDate8.HasValue)
                    {
                        // Only the right edge changes, giving left, top, right, bottom of 5, 5, 0,
                        // 5.
                        framePadding = new Thickness(5, 5, 0, 5);
                    }
                }
            }

            return framePadding;
        }
    }
}
