/*
 * Times one HTTP GET against a fixed URL and returns either the elapsed milliseconds or an error
 * text. Each call builds its own client and a token that fires on the caller's cancellation or
 * after the timeout, whichever comes first.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Net.Http;
using System.Threading.Tasks;

namespace GalveTor.Services.InternetConnectivity
{
	public class HttpPing
	{
		private readonly string url;
		private readonly int timeoutMs;


		public HttpPing(string url, int timeoutMs)
		{
			this.url = url;
			this.timeoutMs = timeoutMs;
		}

		public async Task<(long latency, string error)> Ping(CancellationToken cancellationToken)
		{
			long latency = 0;
			string error = null;

			using (var httpClient = new HttpClient())
			{
				using (var linkedCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
				{
					// The timeout covers the whole request, and the linked source makes either
					// trigger end the same await.
					linkedCancellationTokenSource.CancelAfter(TimeSpan.FromMilliseconds(timeoutMs));

					var linkedCancellationToken = linkedCancellationTokenSource.Token;

					try
					{
						var stopwatch = new Stopwatch();
						stopwatch.Start();
						var response = await httpClient.GetAsync(url, linkedCancellationToken);
						stopwatch.Stop();
						if (response.IsSuccessStatusCode)
						{
							// Latency stays 0 for a non-success status, so callers must check the
							// error before using it.
							latency = stopwatch.ElapsedMilliseconds;
						}
						else
						{
							error = $"StatusCode: {response.StatusCode}";
						}
					}
					catch (OperationCanceledException e)
					{
						// Reached by either the timeout or the caller's token, since both flow
						// through the linked token.
						error = $"Exception: {e.GetType()}, {e.Message}, Request Timed Out";
					}
					catch (Exception e)
					{
						error = $"Exception: {e.GetType()}, {e.Message}";

						// Walks the whole inner-exception chain so the root cause of a transport
						// failure stays in the text.
						var innerEx = e.InnerException;
						while (innerEx != null)
						{
							error += $"\nInner Exception:{innerEx.GetType()}, {innerEx.Message}";
							innerEx = innerEx.InnerException;
						}
					}
				}
			}

			return (latency, error);
		}
	}
}
