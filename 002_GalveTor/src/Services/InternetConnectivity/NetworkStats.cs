/*
 * Keeps a sliding window of recent ping samples and derives error rate, mean latency and jitter
 * from it. It also counts each distinct error text over its whole lifetime.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalveTor.Services.InternetConnectivity
{
	public class NetworkStats
	{
		public List<(string error, int count)> Errors;

		private List<(long? latency, bool isError)> samples;
		private int maxSamples;

		public NetworkStats() { }

		public NetworkStats(int maxSamples)
		{
			this.maxSamples = maxSamples;

			samples = new List<(long? latency, bool isError)>(maxSamples);
			Errors = new List<(string error, int count)>();
		}

		public bool HasErrors()
		{
			return Errors.Count() > 0;
		}

		public void AddSample(long? latency, string error)
		{
			bool isError = error != null;
			samples.Add((latency, isError));

			// Drops the oldest samples so the window never exceeds maxSamples. The error tally is
			// not trimmed.
			while (samples.Count > maxSamples)
				samples.RemoveAt(0);

			if (isError)
			{
				var existingIndex = Errors.FindIndex((u) => u.error == error);
				if (existingIndex >= 0)
				{
					Errors[existingIndex] = (error, Errors[existingIndex].count + 1);
					return;
				}
				else
				{
					Errors.Add((error, 1));
				}
			}
		}

		public int CurrentErrorRate()
		{
			var total = samples.Count();
			var failed = samples.Where(x => x.isError).Count();

			if (total > 0)
			{
				// Integer percent rounded down: 1 failure in 3 samples gives 33.
				return failed * 100 / total;
			}
			else
			{
				return 0;
			}
		}

		public int AverageLatency()
		{
			// using old-style linq

			var times =
			(from x in samples
			 where x.latency.HasValue && !x.isError
			 select x.latency
			 ).ToList();

			// Error samples are excluded, so the mean covers successful pings only. An empty
			// window gives 0.
			if (times.Count() > 0)
			{
				long? average = times.Sum() / times.Count();
				if (average.HasValue)
				{
					return (int)average;
				}
			}
			return 0;
		}

		public int Jitter()
		{
			var times =
						(from x in samples
						 where x.latency.HasValue && !x.isError
						 select x.latency
						 ).ToList();

			if (times.Count() > 0)
			{
				var averageResponseTime = times.Sum() / times.Count();
				// Population standard deviation of successful latencies around an integer mean.
				// Samples of 100 and 200 give a mean of 150 and a jitter of 50.
				return (int)Math.Sqrt(times.Sum(rt => Math.Pow(rt.Value - averageResponseTime.Value, 2)) / times.Count());
			}
			return 0;
		}

	}
}
