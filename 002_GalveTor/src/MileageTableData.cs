/*
 * Represents one row of a mileage history table, pairing display strings with numeric values for
 * the odometer and the difference. The assembly-level XamlCompilation attribute here applies to
 * the whole assembly and tells Xamarin.Forms to compile its XAML, not just XAML tied to this
 * class.
 */
using System.Runtime.CompilerServices;

[assembly: Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]

namespace GalveTor
{
	public class MileageTableData : BaseBindableObject
	{
		/// <summary>
		/// A plain public field, unlike the other members, so assigning it does not go through
		/// SetField.
		/// </summary>
		public bool IsSalvage = false;

		private bool _IsMot = false;
		public bool IsMot
		{
			get { return _IsMot; }
			set { SetField(ref _IsMot, value); }
		}

		private long _TestNumber = 0;
		public long TestNumber
		{
			get { return _TestNumber; }
			set { SetField(ref _TestNumber, value); }
		}

		private string _TestDate;
		public string TestDate
		{
			get { return _TestDate; }
			set { SetField(ref _TestDate, value); }
		}

		/// <summary>
		/// Nothing here ties Odometer to NumericOdometer or Difference to NumericDifference, so
		/// whoever fills a row must set both halves of each pair.
		/// </summary>
		private string _Odometer;
		public string Odometer
		{
			get { return _Odometer; }
			set { SetField(ref _Odometer, value); }
		}

		private long _NumericOdometer = 0;
		public long NumericOdometer
		{
			get { return _NumericOdometer; }
			set { SetField(ref _NumericOdometer, value); }
		}

		private string _Difference;
		public string Difference
		{
			get { return _Difference; }
			set { SetField(ref _Difference, value); }
		}

		private double _NumericDifference = 0;
		public double NumericDifference
		{
			get { return _NumericDifference; }
			set { SetField(ref _NumericDifference, value); }
		}

		private bool _IsKMs = false;
		public bool IsKMs
		{
			get { return _IsKMs; }
			set { SetField(ref _IsKMs, value); }
		}
	}
}
