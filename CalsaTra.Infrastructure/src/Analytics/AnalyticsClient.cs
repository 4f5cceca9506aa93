/*
 * Sends analytics events as form-encoded POSTs to the /v1/events path of the configured URL, and
 * routes each send through an ActionsQueue. TriggerEvent builds the fields from screen size and
 * app title, which are fixed at construction, and from values set later. The nested proxy sets the
 * OS name and the device-id provider when it is built, and it updates the country code on each IP
 * insights change. Flush drains any sends that are still queued.
 */
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Os;
using CalsaTra.Domain.DeviceId;
using CalsaTra.Domain.IpInsights;
using CalsaTra.Domain.Analytics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaTra.Infrastructure.Analytics
{
	public class AnalyticsClient : IAnalyticsClient
	{
		private readonly HttpClient _httpClient;
		private readonly ActionsQueue _actionsQueue;

		private IDeviceId _deviceId;
		private string _countryCode;
		private string _osVersion = Environment.OSVersion.VersionString;
		private readonly double _screenWidth;
		private readonly double _screenHeight;
		private readonly string _appTitle;

		public AnalyticsClient(string url, double screenWidth, double screenHeight, Version version, string appTitle)
		{
			// SendRequest catches all exceptions from PostAsync, so this filter only causes
			// retries for failures that escape SendRequest.
			_actionsQueue = new ActionsQueue(ex => true); // try handling every exception

			_screenWidth = screenWidth;
			_screenHeight = screenHeight;
			_appTitle = appTitle;

			_httpClient = HttpClientFactory.Create(new Uri(url));
			_httpClient.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue("CalsaTra",
				$"{version?.Major ?? 0}.{version?.Minor ?? 0}.{version?.Build ?? 0}"));
		}

		public async Task TriggerEvent(string category, string action, string label, Action<string> logErrorAction)
		{
			await _actionsQueue.Enqueue(async() =>
			{
				// The fields are read when the queued action runs, not when TriggerEvent is
				// called, so a country code or device id set in between is sent.
				var fields = new Dictionary<string, string>
				{
					{ "platform", "windows" },
					{ "t", "event" },
					{ "dh", _appTitle ?? "" },
					{ "cid", _deviceId?.Get() ?? "" },
					{ "ua", _osVersion ?? "" },
					{ "sr", $"{_screenWidth}x{_screenHeight}" },
					{ "geoid", _countryCode ?? "" },
					{ "z", new Random().Next().ToString() },
					{ "ec", category },
					{ "ea", action },
					{ "el", label },
				};

				await SendRequest(fields, logErrorAction);
			});
		}

		public async Task Flush()
		{
			await _actionsQueue.Flush();
		}

		private async Task SendRequest(Dictionary<string, string> fields, Action<string> logErrorAction)
		{
			// Drops keys whose values are null or empty, so an unset country code, device id or
			// label is not posted at all.
			fields = fields.Where(kvp => !string.IsNullOrEmpty(kvp.Value)).ToDictionary(k => k.Key, v => v.Value);

			// A POST is cancelled after 15 seconds; the cancellation lands in the catch below and
			// is logged like any other failure instead of being retried.
			using (var cancellationSource = new CancellationTokenSource(TimeSpan.FromSeconds(15)))
			{
				try
				{
					await _httpClient.PostAsync("/v1/events", new FormUrlEncodedContent(fields),
						cancellationSource.Token);
				}
				catch (Exception ex)
				{
					// Logs "category+action label: message ---> inner message". An absent key
					// gives an empty part, because FirstOrDefault returns a default pair whose
					// Value is null.
					logErrorAction(fields.FirstOrDefault(kvp => kvp.Key == "ec").Value + "+" +
								   fields.FirstOrDefault(kvp => kvp.Key == "ea").Value + " " +
								   fields.FirstOrDefault(kvp => kvp.Key == "el").Value + ": " +
								   ex.Message.Replace("lytic", "") + " ---> " + ex.InnerException?.Message.Replace("lytic", ""));
				}
			}
		}

		/// <summary>
		/// Keeps only the country code of the new IP insights value, which later TriggerEvent calls
		/// send as geoid.
		/// </summary>
		private Task Handle(IpInsightsChangedEvent e)
			=> SyncTask.Run(() => _countryCode = e.NewValue.CountryCode);

		private void SetOsFriendlyName(string friendlyName)
		{
			_osVersion = friendlyName;
		}

		private void SetDeviceIdProvider(IDeviceId deviceId)
		{
			_deviceId = deviceId;
		}

		/// <summary>
		/// Nested so it can call the client's private setters; its constructor wires in the OS name
		/// and the device-id provider, and it forwards IP insights changes.
		/// </summary>
		public class AnalyticsClientEventsProxy : IListen<IpInsightsChangedEvent>
		{
			private readonly AnalyticsClient _analyticsClient;

			public AnalyticsClientEventsProxy(AnalyticsClient analyticsClient, IOsInfo osInfo,
				IDeviceId deviceId)
			{
				_analyticsClient = analyticsClient;
				_analyticsClient.SetOsFriendlyName(osInfo.FriendlyName);
				_analyticsClient.SetDeviceIdProvider(deviceId);
			}

			public Task Handle(IpInsightsChangedEvent e)
			{
				return _analyticsClient.Handle(e);
			}
		}
	}
}
