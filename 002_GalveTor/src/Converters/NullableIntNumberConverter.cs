/*
 * Two-way converters between nullable ints and editable text. One formats plain grouped numbers
 * and the other whole-pound currency, and both map empty or unparsable text back to null.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace GalveTor.Converters
{
	public class NullableIntNumberConverter : BaseConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
			string retVal = "";

			if (value != null)
			{
				// N0 uses the current culture because no provider is given, so 12345 becomes
				// "12,345" under an English culture. Null shows as empty text.
				retVal = String.Format("{0:N0}", value);
			}

			return retVal;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
			// Empty text clears the bound value to null. A non-string value makes the later cast
			// throw.
			if ("".Equals(value))
				return null;

			// The invariant culture with NumberStyles.Number accepts comma grouping, so "12,345"
			// returns 12345. Text that does not parse returns null.
			if (Int32.TryParse((string)value, NumberStyles.Number, CultureInfo.InvariantCulture, out int intResult))
			{
				return intResult;
			}

			return null;
        }
    }

	public class NullableIntCurrencyConverter : BaseConverter
	{
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			string retVal = "";

			if (value != null)
			{
				// C0 under en-GB rounds to whole pounds and adds the pound sign and grouping, so
				// 12345 becomes "£12,345".
				retVal = String.Format(new CultureInfo("en-GB"), "{0:C0}", value);
			}

			return retVal;
		}

		public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if ("".Equals(value))
				return null;

			// NumberStyles.Currency under en-GB accepts the pound sign and separators, so
			// "£12,345" parses back to 12345.
			if (Int32.TryParse((string)value, NumberStyles.Currency, CultureInfo.GetCultureInfo("en-GB"), out int intResult))
			{
				return intResult;
			}

			return null;
		}
	}
}
