/*
 * Wraps the server's marketing preferences reply around one MarketingPreferences object.
 */
using Newtonsoft.Json;
using GalveTor.Base;

namespace GalveTor.Models.Entities
{
	public class MarketingPreferencesResponse : BaseServerResponse
	{
		public MarketingPreferencesResponse()
		{
		}

		private MarketingPreferences _MarketingPreferences = new MarketingPreferences();

		/// <summary>
		/// The field starts as a new instance and Ignore skips a JSON null, so a null or missing
		/// key leaves that instance in place.
		/// </summary>
		[JsonProperty(PropertyName = "MarketingPreferences", NullValueHandling = NullValueHandling.Ignore)]
		public MarketingPreferences MarketingPreferences
		{
			get { return _MarketingPreferences; }
			set { SetField(ref _MarketingPreferences, value); }
		}
	}
}
