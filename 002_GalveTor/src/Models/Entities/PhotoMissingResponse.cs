using Newtonsoft.Json;
using GalveTor.Base;

namespace GalveTor.Models.Entities
{
	/// <summary>
	/// Represents response to a query that determines if a 
	/// photo has been uploaded correctly and is missing from
	/// the server
	/// </summary>
	public class PhotoMissingResponse :BaseServerResponse
	{
		public PhotoMissingResponse()
		{
		}

		private string _Id;

		[JsonProperty(PropertyName = "Id")]
		public string Id
		{
			get { return _Id; }
			set { SetField(ref _Id, value); }
		}

		private bool _Missing;

		[JsonProperty(PropertyName = "Missing")]
		public bool Missing
		{
			get { return _Missing; }
			set { SetField(ref _Missing, value); }
		}

		public override string ToString()
		{
			return string.Format("[PhotoUploadResponse: Success={0}, ServiceMessage={1}, Id={2}, Missing={3}]", Success, ServiceMessage, Id, Missing);
		}
	}
}
