/*
 * Payload of the stability event. Its text gives the status and type, followed by the measurements
 * once a monitor sample exists.
 */
using System;

namespace GalveTor.Services.InternetConnectivity
{
	public class NetworkStabilityChangedEventArgs : EventArgs
	{
		public NetworkStatus Status;
		public NetworkType NetworkType;
		public NetworkMeasurements NetworkMeasurements;

		public override string ToString()
		{
			var message = $"Network: {Status}, Type: {NetworkType}";
			if (NetworkMeasurements != null)
			{
				message += NetworkMeasurements.ToString();
			}

			return message;
		}
	}
}
