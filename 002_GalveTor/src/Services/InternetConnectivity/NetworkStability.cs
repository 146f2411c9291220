/*
 * Tracks how usable the connection is and raises NetworkStabilityChanged with a status, a
 * connection type and the latest measurements. Without the monitor, status comes straight from the
 * platform's connectivity state on each connectivity change. After EnableMonitor stores thresholds
 * and StartNetworkMonitor is called, a background loop pings a URL every interval. It feeds a
 * rolling NetworkStats window, grades the results against lower and upper thresholds into Good,
 * Poor or None, and passes the figures to NetworkAnalytics. Events are raised from thread-pool
 * tasks, so handlers are invoked on background threads.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace GalveTor.Services.InternetConnectivity
{
	public class NetworkStability
	{
		/// <summary>
		/// Single shared instance. Its constructor hooks connectivity changes and runs a first
		/// refresh.
		/// </summary>
		private static NetworkStability current = new NetworkStability();
		public event NetworkStabilityChangedEventHandler NetworkStabilityChanged;

		public NetworkStatus Status { get; private set; }
		public NetworkType NetworkType { get; private set; }
		public NetworkMeasurements NetworkMeasurements = null;

		private CancellationTokenSource cancellationTokenSource;
		private Task runningTask = null;
		/// <summary>
		/// A non-null task means a monitor loop has been started and not yet stopped. RefreshStatus
		/// uses this to leave the monitor's status alone.
		/// </summary>
		private bool IsMonitorRunning { get { return runningTask != null; } }
		private HttpPing httpPing;
		private NetworkStats stats;
		private NetworkAnalytics analytics;

		private int latencyLowerThresholdMs;
		private int latencyUpperThresholdMs;
		private int jitterLowerThresholdMs;
		private int jitterUpperThresholdMs;
		private int errorRateLowerThresholdPercentage;
		private int errorRateUpperThresholdPercentage;
		private bool networkMonitorEnabled;
		private bool showBannerEnabled;

		private int monitorIntervalMs;
		private int numSamples;
		private string pingUrl;

		public NetworkStability()
		{
			Status = NetworkStatus.None;
			NetworkType = NetworkType.Unknown;
			networkMonitorEnabled = false;

			Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;

			RefreshStatus();
		}

		public bool IsNetworkMonitorEnabled
		{
			get { return networkMonitorEnabled; }
		}

		public static NetworkStability Current
		{
			get => current;
		}

		private bool HasInternet
		{
			// Constrained access still counts as usable, so the ping is attempted.
			get { return Connectivity.NetworkAccess == NetworkAccess.Internet || Connectivity.NetworkAccess == NetworkAccess.ConstrainedInternet; }
		}

		public void DisableMonitor()
		{
			networkMonitorEnabled = false;
			StopNetworkMonitor();
		}


		/// <summary>
		/// Only stores settings and builds fresh ping, stats and analytics helpers. It does not
		/// start the loop, so StartNetworkMonitor must follow. Calling it again with identical
		/// settings while enabled does nothing and keeps the existing window.
		/// </summary>
		public void EnableMonitor(int latencyLowerThresholdMs, int latencyUpperThresholdMs, int jitterLowerThresholdMs, int jitterUpperThresholdMs,
			int errorRateLowerThresholdPercentage, int errorRateUpperThresholdPercentage, int numSamples, int monitorIntervalMs,
			string pingUrl, bool showBannerEnabled)
		{
			var unchangedSettings = this.latencyLowerThresholdMs == latencyLowerThresholdMs
						&& this.latencyUpperThresholdMs == latencyUpperThresholdMs
						&& this.jitterLowerThresholdMs == jitterLowerThresholdMs
						&& this.jitterUpperThresholdMs == jitterUpperThresholdMs
						&& this.errorRateLowerThresholdPercentage == errorRateLowerThresholdPercentage
						&& this.errorRateUpperThresholdPercentage == errorRateUpperThresholdPercentage
						&& this.showBannerEnabled == showBannerEnabled
						&& this.monitorIntervalMs == monitorIntervalMs
						&& this.numSamples == numSamples
						&& this.pingUrl == pingUrl;

			if (!networkMonitorEnabled || !unchangedSettings)
			{
				// Stops first so a running loop never reads helpers that are being replaced. After
				// a settings change the monitor stays stopped until it is started again.
				StopNetworkMonitor();

				this.latencyLowerThresholdMs = latencyLowerThresholdMs;
				this.latencyUpperThresholdMs = latencyUpperThresholdMs;
				this.jitterLowerThresholdMs = jitterLowerThresholdMs;
				this.jitterUpperThresholdMs = jitterUpperThresholdMs;
				this.errorRateLowerThresholdPercentage = errorRateLowerThresholdPercentage;
				this.errorRateUpperThresholdPercentage = errorRateUpperThresholdPercentage;
				this.showBannerEnabled = showBannerEnabled;
				this.monitorIntervalMs = monitorIntervalMs;
				this.numSamples = numSamples;
				this.pingUrl = pingUrl;
				networkMonitorEnabled = true;

				httpPing = new HttpPing(pingUrl, monitorIntervalMs);
				stats = new NetworkStats(numSamples);
				analytics = new NetworkAnalytics();

			}
		}

		private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
		{
			RefreshStatus();
		}

		private void RefreshNetworkType()
		{
			var wifi = false;
			var cell = false;
			foreach (var ct in Connectivity.ConnectionProfiles)
			{
				// Ethernet is reported as WiFi, and either one wins over cellular when several
				// profiles are active.
				wifi |= (ct == ConnectionProfile.WiFi);
				wifi |= (ct == ConnectionProfile.Ethernet);
				cell |= (ct == ConnectionProfile.Cellular);
			}
			if (wifi)
			{
				NetworkType = NetworkType.WiFi;
			}
			else if (cell)
			{
				NetworkType = NetworkType.Cell;
			}
			else
			{
				NetworkType = NetworkType.Unknown;
			}
		}

		public void RefreshStatus()
		{
			// Runs on a background task, so callers return immediately and exceptions are reported
			// instead of thrown.
			Task.Run(async () =>
			{
				try
				{
					RefreshNetworkType();

					// While the monitor runs it owns Status, so a connectivity change only
					// refreshes the type and reissues the event.
					if (!IsMonitorRunning)
					{
						RefreshNetworkStatusFromEssentials();
					}
					GenerateStatusEvent();
				}
				catch (Exception e)
				{
					AnalyticsManager.HandleException("RefreshStatus Exception", this, e);
				}
			});
		}

		private void RefreshNetworkStatusFromEssentials()
		{
			// Unknown access is treated as Good, and only constrained access as Poor.
			if (Connectivity.NetworkAccess == NetworkAccess.Internet || Connectivity.NetworkAccess == NetworkAccess.Unknown)
			{
				Status = NetworkStatus.Good;
			}
			else if (Connectivity.NetworkAccess == NetworkAccess.ConstrainedInternet)
			{
				Status = NetworkStatus.Poor;
			}
			else
			{
				Status = NetworkStatus.None;
			}
		}

		private void GenerateStatusEvent()
		{
			NetworkStabilityChangedEventArgs eventArgs = new NetworkStabilityChangedEventArgs
			{
				NetworkMeasurements = this.NetworkMeasurements,
				Status = this.Status,
				NetworkType = this.NetworkType
			};

			NetworkStabilityChanged?.Invoke(this, eventArgs);

			Logger.LogDebug($"\n{eventArgs}");
		}

		public void StartNetworkMonitor()
		{
			try
			{
				// A restart is allowed once the previous task has completed. A loop that is still
				// running is left alone.
				if (networkMonitorEnabled && (runningTask == null || runningTask.IsCompleted))
				{
					Logger.LogDebug("Running Network Monitor");

					cancellationTokenSource = new CancellationTokenSource();
					var cancellationToken = cancellationTokenSource.Token;
					runningTask = Task.Run(async () =>
					{
						while (!cancellationToken.IsCancellationRequested)
						{
							await StatCheck(cancellationToken);
							try
							{
								// A cancelled delay is swallowed so the loop ends through its own
								// condition instead of faulting.
								await Task.Delay(monitorIntervalMs, cancellationToken);
							}
							catch (TaskCanceledException)
							{

							}
						}
					}, cancellationToken);
				}
				else
				{
					Logger.LogDebug($"Did not start due to: networkMonitorEnabled={networkMonitorEnabled}, runningTask={runningTask}, runningTask.IsCompleted={runningTask?.IsCompleted}");
				}
			}
			catch (Exception e)
			{
				AnalyticsManager.HandleException("StartNetworkMonitor Exception", this, e);
			}
		}

		public void StopNetworkMonitor()
		{
			try
			{
				if (cancellationTokenSource != null)
				{
					if (runningTask != null && !runningTask.IsCompleted)
					{
						Logger.LogDebug("Stopping...");

						cancellationTokenSource.Cancel();
						// The source is copied to a local so the continuation disposes this
						// instance even if a new monitor replaces the field.
						var cts = cancellationTokenSource;

						runningTask.ContinueWith((task) =>
						{
							cts.Dispose();
							RefreshStatus();
							Logger.LogDebug("Stopped.");
						});
					}
					else
					{
						cancellationTokenSource.Dispose();
						RefreshStatus();
						Logger.LogDebug("Task was already completed.");
					}

					// Cleared at once so IsMonitorRunning turns false and StartNetworkMonitor can
					// create a new loop without waiting for the old one.
					runningTask = null;
				}
				else
				{
					Logger.LogDebug("Wasn't running");
				}
			}
			catch (Exception e)
			{
				AnalyticsManager.HandleException("StopNetworkMonitor Exception", this, e);
			}
		}

		private async Task StatCheck(CancellationToken cancellationToken)
		{
			if (HasInternet)
			{
				(long latency, string error) = await httpPing.Ping(cancellationToken);

				if (!String.IsNullOrEmpty(error))
				{
					Logger.LogDebug("Error: " + error);
					// A failed ping is stored as latency 0 flagged as an error, and no network
					// stores no latency. Both count only toward the error rate.
					stats.AddSample(0, error);
				}
				else
					stats.AddSample(latency, null);
			}
			else
			{
				Logger.LogDebug("Error: No Network");
				stats.AddSample(null, "No Network");
			}
			var errorRate = stats.CurrentErrorRate();
			var averageLatency = stats.AverageLatency();
			var jitter = stats.Jitter();

			NetworkMeasurements = new NetworkMeasurements
			{
				LastSampled = DateTime.UtcNow,
				ErrorRate = errorRate,
				AverageLatencyMs = averageLatency,
				JitterMs = jitter
			};

			// Any metric in its middle band makes the status Poor. None requires some metric at or
			// above its upper limit and no metric in a middle band. With latency thresholds 500
			// and 1000, an average of 700 gives Poor and 1200 gives None.
			var newStatus = NetworkStatus.Good;

			if (averageLatency < latencyLowerThresholdMs && jitter < jitterLowerThresholdMs && errorRate < errorRateLowerThresholdPercentage)
			{
				newStatus = NetworkStatus.Good;
			}
			else if ((averageLatency >= latencyLowerThresholdMs && averageLatency < latencyUpperThresholdMs) ||
						(jitter >= jitterLowerThresholdMs && jitter < jitterUpperThresholdMs) ||
						(errorRate >= errorRateLowerThresholdPercentage && errorRate < errorRateUpperThresholdPercentage))
			{
				newStatus = NetworkStatus.Poor;
			}
			else if (averageLatency >= latencyUpperThresholdMs || jitter >= jitterUpperThresholdMs || errorRate >= errorRateUpperThresholdPercentage)
			{
				newStatus = NetworkStatus.None;
			}

			if (Status != newStatus)
			{
				Logger.LogDebug($"Network: {Status} -> {newStatus}");
				// With the banner disabled the change is only logged. Status keeps its old value,
				// so the same change is logged again on each later check.
				if (showBannerEnabled)
				{
					Status = newStatus;
					GenerateStatusEvent();
				}
				else
				{
					Logger.LogDebug("Banner Control Disabled");
				}
			}

			// Analytics receive every round's figures, and NetworkAnalytics filters out unchanged
			// brackets.
			analytics.Log(averageLatency, jitter, errorRate);
		}
	}
}
