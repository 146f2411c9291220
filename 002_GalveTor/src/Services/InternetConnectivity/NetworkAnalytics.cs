/*
 * Turns each round of network figures into analytics events, but only when a figure moves into a
 * different bracket from the last one reported. Latency, jitter and error rate each keep their own
 * ascending bracket list and last bracket. The work runs on a background task, so the caller does
 * not wait.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GalveTor.Services.InternetConnectivity
{
	public class NetworkAnalytics
	{
		private long lastLatencyBracket;
		private List<long> latencyBrackets;
		private double lastJitterBracket;
		private List<double> jitterBrackets;
		private double lastErrorRateBracket;
		private List<double> errorRateBrackets;

		public NetworkAnalytics()
		{
			lastLatencyBracket = 0;
			latencyBrackets = new List<long>() { 500, 1000, 1500, 2000, 2500, 3000, 3500, 4000, 4500, 5000 };

			lastJitterBracket = 0;
			jitterBrackets = new List<double>() { 50, 100, 150, 200, 250, 300, 350, 400, 450, 500 };

			lastErrorRateBracket = 0;
			errorRateBrackets = new List<double>() { 5, 10, 15, 20, 25, 30, 35, 40, 45, 50, 60, 70, 80, 90, 100 };
		}

		public void Log(long? avgLatency, double jitter, double errorRate)
		{
			Task.Run(() =>
			{
				// Zero values are skipped, so a round with no data never reports a bracket.
				if (avgLatency != null && avgLatency != 0)
				{
					CheckAndLog(ref lastLatencyBracket, avgLatency.Value, latencyBrackets, Constants.ANALYTIC_EVENT_NETWORK_LATENCY);
				}

				if (jitter != 0)
				{
					CheckAndLog(ref lastJitterBracket, jitter, jitterBrackets, Constants.ANALYTIC_EVENT_NETWORK_JITTER);
				}

				if (errorRate != 0)
				{
					CheckAndLog(ref lastErrorRateBracket, errorRate, errorRateBrackets, Constants.ANALYTIC_EVENT_NETWORK_ERROR_RATE);
				}
			});
		}

		private void CheckAndLog<T>(ref T lastBracket, T value, List<T> brackets, string eventName) where T : IComparable<T>
		{
			T foundBracket = default;

			// catch the rest and assume if it reaches that bracket it is that.
			foundBracket = brackets.Last();

			// Picks the first bracket at or above the value. Anything above the top bracket keeps
			// the last one. For latency 1200 that gives 1500, and 7000 falls into 5000.
			for (var i = 0; i < brackets.Count; i++)
			{
				var bracket = brackets[i];
				if (value.CompareTo(bracket) <= 0)
				{
					foundBracket = bracket;
					break;
				}
			}

			// The default value means nothing has been reported yet, so the first call always
			// sends an event. Later calls send one only when the bracket changes.
			if (EqualityComparer<T>.Default.Equals(lastBracket, default) || !lastBracket.Equals(foundBracket))
			{
				lastBracket = foundBracket;

				AnalyticsManager.RegisterEvent(this, eventName, new Dictionary<string, string>
				{
					{ "Bracket", $"{lastBracket}" }
				});
			}
		}
	}
}
