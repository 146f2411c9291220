/*
 * Summarises a garage update as success and failure counts, an overall result flag and a server
 * message; it derives from BaseBindableObject rather than BaseServerResponse and declares no
 * JsonProperty names.
 */
using GalveTor.Base;

namespace GalveTor.Models.Entities
{
	public class GarageUpdateResponse : BaseBindableObject
	{
		public GarageUpdateResponse()
		{
		}

		private int _NumberOfSuccessfulVehicleUpdates;

		public int NumberOfSuccessfulVehicleUpdates
		{
			get { return _NumberOfSuccessfulVehicleUpdates; }
			set { SetField(ref _NumberOfSuccessfulVehicleUpdates, value); }
		}

		private int _NumberofFailedVehicleUpdates;

		public int NumberofFailedVehicleUpdates
		{
			get { return _NumberofFailedVehicleUpdates; }
			set { SetField(ref _NumberofFailedVehicleUpdates, value); }
		}

		/// <summary>
		/// UpdateResult is set on its own; nothing here derives it from the two counts.
		/// </summary>
		private bool _UpdateResult;

		public bool UpdateResult
		{
			get { return _UpdateResult; }
			set { SetField(ref _UpdateResult, value); }
		}

		private string _ServerMessage;

		public string ServerMessage
		{
			get { return _ServerMessage; }
			set { SetField(ref _ServerMessage, value); }
		}
	}
}
