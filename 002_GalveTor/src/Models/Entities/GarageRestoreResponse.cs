/*
 * Carries the vehicle list the server sends under the "Vehicles" key beside the inherited response
 * fields; the list is null when the key is absent.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using GalveTor.Base;

namespace GalveTor.Models.Entities
{
	public class GarageRestoreResponse: BaseServerResponse
	{
		public GarageRestoreResponse() { 
		}

		private List<VelmeVikModel> _Vehicles;

		[JsonProperty(PropertyName = "Vehicles")]
		public List<VelmeVikModel> Vehicles
		{
			get { return _Vehicles; }
			set { SetField(ref _Vehicles, value); }
		}
	}
}
