/*
 * Reports what a user-deletion request removed on the server: whether the user record went fully,
 * and counts of images, backups, linked vehicle checks and sessions. Each property binds to a
 * shorter JSON key than its own name, and counts stay 0 when a key is absent.
 */
using Newtonsoft.Json;
using GalveTor.Base;

namespace GalveTor.Models.Entities
{
	public class GdprDeleteUserResponse : BaseServerResponse
	{
		public GdprDeleteUserResponse()
		{
		}
		private bool _DeletedUser;

		/// <summary>
		/// The JSON key is "DeletedUser"; the property name adds Fully.
		/// </summary>
		[JsonProperty(PropertyName = "DeletedUser")]
		public bool DeletedUserFully
		{
			get { return _DeletedUser; }
			set { SetField(ref _DeletedUser, value); }
		}

		private int _ImagesDeleted;

		[JsonProperty(PropertyName = "Images")]
		public int ImagesDeleted
		{
			get { return _ImagesDeleted; }
			set { SetField(ref _ImagesDeleted, value); }
		}

		private int _BackupsDeleted;

		[JsonProperty(PropertyName = "Backups")]
		public int BackupsDeleted
		{
			get { return _BackupsDeleted; }
			set { SetField(ref _BackupsDeleted, value); }
		}

		private int _VehicleChecksDetectedViaEmail;

		[JsonProperty(PropertyName = "VehicleChecksEmail")]
		public int VehicleChecksDetectedViaEmail
		{
			get { return _VehicleChecksDetectedViaEmail; }
			set { SetField(ref _VehicleChecksDetectedViaEmail, value); }
		}

		private int _VehicleChecksDetectedViaUserId;

		[JsonProperty(PropertyName = "VehicleChecksId")]
		public int VehicleChecksDetectedViaUserId
		{
			get { return _VehicleChecksDetectedViaUserId; }
			set { SetField(ref _VehicleChecksDetectedViaUserId, value); }
		}

		private int _SessionsDeleted;

		[JsonProperty(PropertyName = "Sessions")]
		public int SessionsDeleted
		{
			get { return _SessionsDeleted; }
			set { SetField(ref _SessionsDeleted, value); }
		}

		public override string ToString()
		{
			// Joins all six values into one line: true, 3, 1, 0, 2, 4 give "Deleted User:True,
			// Images:3, Backups:1, Vehicle Checks linked via email:0 via id:2, http sessions:4".
			return string.Format("Deleted User:{0}, Images:{1}, Backups:{2}, Vehicle Checks linked via email:{3} via id:{4}, http sessions:{5}",this.DeletedUserFully, this.ImagesDeleted, this.BackupsDeleted, this.VehicleChecksDetectedViaEmail, this.VehicleChecksDetectedViaUserId, this.SessionsDeleted);
		}
	}
}
