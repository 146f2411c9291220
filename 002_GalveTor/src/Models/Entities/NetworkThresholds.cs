/*
 * Holds settings for network-quality monitoring: a ping address, a sampling interval and sample
 * count, lower and upper bounds for latency, jitter and error rate, and two on/off switches. Every
 * field has an initializer, so any key missing from the JSON keeps its built-in default.
 */
using Newtonsoft.Json;
using GalveTor.Base;

namespace GalveTor.Models.Entities
{
    public class NetworkThresholds : BaseBindableObject
    {
        /// <summary>
        /// A PingUrl key in the JSON replaces this built-in address.
        /// </summary>
        private string _PingUrl = "https://www.service-host.example/awshealth.html";

		[JsonProperty(PropertyName ="PingUrl")]
		public string PingUrl
		{
			get { return _PingUrl; }
			set { SetField(ref _PingUrl, value); }
		}

		private int _IntervalMs = 2000;

		[JsonProperty(PropertyName ="IntervalMs")]
		public int IntervalMs
		{
			get { return _IntervalMs; }
			set { SetField(ref _IntervalMs, value); }
		}

		private int _NSamples = 3;

		[JsonProperty(PropertyName ="NSamples")]
		public int NSamples
		{
			get { return _NSamples; }
			set { SetField(ref _NSamples, value); }
		}

		/// <summary>
		/// Each metric has a lower and an upper bound, defaulting to 1500 and 2500 ms for latency,
		/// 400 and 1000 ms for jitter, and 5 and 10 percent for error rate; nothing here checks
		/// that a received lower bound stays below its upper one.
		/// </summary>
		private int _LatencyLowerThresholdMs = 1500;

		[JsonProperty(PropertyName ="LatencyLowerThresholdMs")]
		public int LatencyLowerThresholdMs
		{
			get { return _LatencyLowerThresholdMs; }
			set { SetField(ref _LatencyLowerThresholdMs, value); }
		}

		private int _LatencyUpperThresholdMs = 2500;

		[JsonProperty(PropertyName ="LatencyUpperThresholdMs")]
		public int LatencyUpperThresholdMs
		{
			get { return _LatencyUpperThresholdMs; }
			set { SetField(ref _LatencyUpperThresholdMs, value); }
		}

		private int _JitterLowerThresholdMs = 400;

		[JsonProperty(PropertyName ="JitterLowerThresholdMs")]
		public int JitterLowerThresholdMs
		{
			get { return _JitterLowerThresholdMs; }
			set { SetField(ref _JitterLowerThresholdMs, value); }
		}

		private int _JitterUpperThresholdMs = 1000;

		[JsonProperty(PropertyName ="JitterUpperThresholdMs")]
		public int JitterUpperThresholdMs
		{
			get { return _JitterUpperThresholdMs; }
			set { SetField(ref _JitterUpperThresholdMs, value); }
		}

		/// <summary>
		/// Percentages are held as whole ints, not fractions.
		/// </summary>
		private int _ErrorRateLowerThresholdPercentage = 5;

		[JsonProperty(PropertyName ="ErrorRateLowerThresholdPercentage")]
		public int ErrorRateLowerThresholdPercentage
		{
			get { return _ErrorRateLowerThresholdPercentage; }
			set { SetField(ref _ErrorRateLowerThresholdPercentage, value); }
		}

		private int _ErrorRateUpperThresholdPercentage = 10;

		[JsonProperty(PropertyName ="ErrorRateUpperThresholdPercentage")]
		public int ErrorRateUpperThresholdPercentage
		{
			get { return _ErrorRateUpperThresholdPercentage; }
			set { SetField(ref _ErrorRateUpperThresholdPercentage, value); }
		}

		/// <summary>
		/// The monitor switch defaults on and the banner switch defaults off, so a reply lacking
		/// both keys leaves monitoring enabled and the banner disabled.
		/// </summary>
		private bool _NetworkMonitorEnabled = true;

		[JsonProperty(PropertyName ="NetworkMonitorEnabled")]
		public bool NetworkMonitorEnabled
		{
			get { return _NetworkMonitorEnabled; }
			set { SetField(ref _NetworkMonitorEnabled, value); }
		}

		private bool _ShowBannerEnabled;

		[JsonProperty(PropertyName ="ShowBannerEnabled")]
		public bool ShowBannerEnabled
		{
			get { return _ShowBannerEnabled; }
			set { SetField(ref _ShowBannerEnabled, value); }
		}
	}
}
