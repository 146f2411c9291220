/*
 * Snapshot of the monitor's rolling figures. Its text starts with a comma so it can be appended to
 * a status line.
 */
using System;

namespace GalveTor.Services.InternetConnectivity
{
	public class NetworkMeasurements
	{
		public DateTime LastSampled;
		public long? AverageLatencyMs;
		public double? JitterMs;
		public double? ErrorRate;

		public override string ToString()
		{
			return $", Latency: {AverageLatencyMs}ms, Jitter: {JitterMs}ms, ErrorRate: {ErrorRate}%";
		}
	}
}
