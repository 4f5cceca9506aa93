/*
 * Listens on an MQTT connection for server notifications and turns them into cache-expiry
 * commands, a forced device posture send or a user logout. Each received message is parsed as JSON
 * for its event type and message id. It is acknowledged by publishing the id to the "delivered"
 * topic and then mapped to integer flags. After every message a 1 ms timer callback atomically
 * clears each set flag and publishes the matching ExpireDataCmd, so events that arrive close
 * together collapse into one command per data type. Disconnects are forwarded through the
 * Disconnected event.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.Utils;
using MQTTnet;
using MQTTnet.Diagnostics.Logger;
using MQTTnet.Protocol;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Exceptions;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Api;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Api.Models.DeviceSecurityPosture;
using CalsaTra.Domain.ApiNotify;
using CalsaTra.Domain.DeviceSecurityPosture;
using CalsaTra.Domain.FeatureFlags;
using CalsaTra.Domain.Timer;
using CalsaTra.Domain.User;

using IMqttClient = MQTTnet.IMqttClient;
using ITimer = CalsaTra.Domain.Timer.ITimer;

namespace CalsaTra.Infrastructure.ApiNotify
{
	public partial class MqttNotificationsService : IApiNotificationsService
	{
		/// <summary>
		/// Compared with the server certificate's public key string in
		/// CertificateValidationHandler.
		/// </summary>
		private readonly string _pinnedPublicKey;
		private readonly ILog _log;
		private readonly IEvents _events;
		private readonly ITimer _timer;
		private readonly IUser _user;
		private readonly IDspCheckResultsSender _dspCheck;
		private readonly MqttClientFactory _mqttFactory;
		private readonly MqttClientSubscribeOptions _mqttClientSubscribeOptions;
		private IMqttClient _mqttClient;
		/// <summary>
		/// These flags hold only 0 or 1 and change only through Interlocked: PublishMessage sets
		/// one to 1, and PublishMessageQueue swaps it back to 0 and acts only when the old value
		/// was 1.
		/// </summary>
		private int _gatewaysChanged;
		private int _userServicesChanged;
		private int _userRemoteSettingsChanged;
		private int _threatBlockDnsChanged;
		private int _serviceCredentialsChanged;
		private int _dspRulesChanged;
		private int _dspResultsChanged;
		private int _featureFlagsChanged;
		private int _threatProtectionConfigurationChanged;

		/// <summary>
		/// The client is built here; StartListening connects it with the subscribe options and the
		/// certificate handler.
		/// </summary>
		public MqttNotificationsService(string pinnedPublicKey, ILog log, IEvents events, ITimer timer, IUser user, IDspCheckResultsSender dspCheck)
		{
			_pinnedPublicKey = pinnedPublicKey;
			_log = log;
			_events = events;
			_timer = timer;
			_user = user;
			_dspCheck = dspCheck;
			_mqttFactory = new MqttClientFactory(new MqttLoggerAdapter(log));

			// Subscribes to eleven topics, all at QoS 1 (at least once), so a notification can
			// arrive more than once; a repeated flag event only sets the same flag again.
			_mqttClientSubscribeOptions = _mqttFactory.CreateSubscribeOptionsBuilder()
				.WithTopicFilter(f => f.WithTopic("gateway_events").WithAtLeastOnceQoS())
				.WithTopicFilter(f => f.WithTopic("server_events").WithAtLeastOnceQoS())
				.WithTopicFilter(f => f.WithTopic("team_gateway_events").WithAtLeastOnceQoS())
				.WithTopicFilter(f => f.WithTopic("member_events").WithAtLeastOnceQoS())
				.WithTopicFilter(f => f.WithTopic("team_member_events").WithAtLeastOnceQoS())
				.WithTopicFilter(f => f.WithTopic("subscription_events").WithAtLeastOnceQoS())
				.WithTopicFilter(f => f.WithTopic("settings_events").WithAtLeastOnceQoS())
				.WithTopicFilter(f => f.WithTopic("dns_events").WithAtLeastOnceQoS())
				.WithTopicFilter(f => f.WithTopic("dsp_events").WithAtLeastOnceQoS())
				.WithTopicFilter(f => f.WithTopic("threat_protection").WithAtLeastOnceQoS())
				.WithTopicFilter(f => f.WithTopic("device_events").WithAtLeastOnceQoS())
				.Build();

			// The client is created once, with its message and disconnect handlers attached.
			_mqttClient = CreateMqttClient();
		}

		public async Task Stop()
		{
			// Only a connected client is disconnected. The three listed exception types are logged
			// and swallowed, and any other exception reaches the caller.
			if (_mqttClient.IsConnected)
			{
				try
				{
					await _mqttClient.DisconnectAsync();
				}
				catch (Exception ex) when (ex is NullReferenceException or MQTTnet.Exceptions.MqttCommunicationException or ObjectDisposedException)
				{
					_log.Error("MQTTnet.MqttClient.DisconnectAsync() exception", ex);
				}
			}
		}

		private IMqttClient CreateMqttClient()
		{
			IMqttClient mqttClient = _mqttFactory.CreateMqttClient();
			mqttClient.ApplicationMessageReceivedAsync += OnMessageReceived;
			mqttClient.DisconnectedAsync += OnDisconnected;
			return mqttClient;
		}

		private async Task OnMessageReceived(MqttApplicationMessageReceivedEventArgs e)
		{
			// A missing or empty payload gives a null JObject, which makes eventType and messageId
			// null; the message is still acknowledged, and a null type matches no case. Non-JSON
			// text makes JObject.Parse throw before any acknowledgement.
			string payload = e.ApplicationMessage?.ConvertPayloadToString();
			JObject jPayload = !string.IsNullOrEmpty(payload) ? JObject.Parse(payload) : null;
			string eventType = jPayload?["message"]?["data"]?["event"]?["type"]?.Value<string>();
			string messageId = jPayload?["message"]?["data"]?["metadata"]?["message_id"]?.Value<string>();
			_log.Info($"Got '{eventType}' ({messageId})");

			// The acknowledgement is awaited first, but its failures are only logged, so
			// PublishMessage runs either way.
			await AcknowledgeMessage(messageId);
			PublishMessage(eventType);
		}

		private Task OnDisconnected(MqttClientDisconnectedEventArgs e)
			=> SyncTask.Run(() => Disconnected?.Invoke(this, e));

		public event EventHandler<EventArgs> Disconnected;

		/// <summary>
		/// Publishes {"message_id":"&lt;id&gt;"} without whitespace to the "delivered" topic at QoS
		/// 1 on a thread-pool task, and logs the broker's reason code.
		/// </summary>
		private Task AcknowledgeMessage(string messageId)
			=> Task.Run(async () =>
			{
				try
				{
					MqttApplicationMessage applicationMessage = new MqttApplicationMessageBuilder().WithTopic("delivered")
						.WithPayload(Encoding.UTF8.GetBytes(new JObject { ["message_id"] = messageId }.ToString(Formatting.None)))
						.WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtLeastOnce)
						.Build();

					var res = await _mqttClient.PublishAsync(applicationMessage);
					_log.Info($"Confirm result {res.ReasonCode} ({messageId})");
				}
				catch (Exception ex)
				{
					// This is non-critical operation. Ignore exceptions.
					_log.Warn("Exception, while acknowledging message, ignoring.", ex);
				}
			});

		private void PublishMessage(string eventType)
		{
			if (eventType == "calsatra.threat_protection.settings_changed")
			{
				Interlocked.Exchange(ref _threatProtectionConfigurationChanged, 1);
			}
			else
			{
				// Unlisted event types set no flag. Member activation sets both the gateway flag
				// and the user service flag. Suspension, removal, deactivation and both logout
				// events log the user out at once instead of setting a flag.
				switch (eventType)
				{
					case "lorberel_teams.gateway.created":
					case "lorberel_teams.gateway.removed":
					case "lorberel_teams.gateway.updated":
					case "lorberel_teams.server.activated":
					case "lorberel_teams.server.created":
					case "lorberel_teams.server.updated":
					case "lorberel_teams.server.removed":
					case "lorberel_teams.server.gateway_attached":
					case "lorberel_teams.server.gateway_detached":
					case "lorberel_teams.team.gateway_attached":
					case "lorberel_teams.team.gateway_detached":
					case "lorberel_teams.team.member_attached":
					case "lorberel_teams.team.member_detached":
						Interlocked.Exchange(ref _gatewaysChanged, 1);
						break;
					case "lorberel_teams.subscription.created":
					case "lorberel_teams.subscription.renewed":
					case "lorberel_teams.subscription.updated":
						Interlocked.Exchange(ref _userServicesChanged, 1);
						break;
					case "lorberel_teams.setting.saved":
						Interlocked.Exchange(ref _userRemoteSettingsChanged, 1);
						break;
					case "lorberel_teams.member.activated":
						Interlocked.Exchange(ref _userServicesChanged, 1);
						Interlocked.Exchange(ref _gatewaysChanged, 1);
						break;
					case "lorberel_teams.member.suspended":
					case "calsatra.device_events.logout":
					case "lorberel_teams.member.removed":
					case "lorberel_teams.member.logout":
					case "lorberel_teams.member.deactivated":
						_user.Logout(true);
						break;
					case "lorberel_teams.dns_server.updated":
						Interlocked.Exchange(ref _threatBlockDnsChanged, 1);
						break;
					case "lorberel_teams.member.service_credentials_changed":
						Interlocked.Exchange(ref _serviceCredentialsChanged, 1);
						break;
					case "lorberel_teams.device_security_posture.rules.updated":
						Interlocked.Exchange(ref _dspRulesChanged, 1);
						break;
					case "lorberel_teams.device_security_posture.device.confirmed":
						Interlocked.Exchange(ref _dspResultsChanged, 1);
						break;
					case "calsatra.feature-flags.updated":
						Interlocked.Exchange(ref _featureFlagsChanged, 1);
						break;
				}
			}

			// The callback is scheduled after every message, including ones that set no flag, and
			// it simply skips the flags that are unset.
			_timer.ScheduleOnce(TimeSpan.FromMilliseconds(1), PublishMessageQueue);
		}

		private Task PublishMessageQueue()
			=> SyncTask.Run(() =>
			{
				// CompareExchange returns the old value and writes 0 only if that value was 1. A
				// flag set while this runs is therefore handled either now or by the callback
				// scheduled with it, and is never lost.
				if (Interlocked.CompareExchange(ref _gatewaysChanged, 0, 1) == 1)
				{
					_events.PublishAndForget(new ExpireDataCmd<List<Gateway>>());
				}

				if (Interlocked.CompareExchange(ref _userServicesChanged, 0, 1) == 1)
				{
					_events.PublishAndForget(new ExpireDataCmd<List<UserService>>());
				}

				if (Interlocked.CompareExchange(ref _userRemoteSettingsChanged, 0, 1) == 1)
				{
					_events.PublishAndForget(new ExpireDataCmd<UserCentralizedSettings>());
				}

				if (Interlocked.CompareExchange(ref _threatBlockDnsChanged, 0, 1) == 1)
				{
					_events.PublishAndForget(new ExpireDataCmd<CalsaTra.Domain.ThreatBlock.ThreatBlockConfiguration>());
				}

				if (Interlocked.CompareExchange(ref _serviceCredentialsChanged, 0, 1) == 1)
				{
					_events.PublishAndForget(new ExpireDataCmd<ServiceCredentials>());
				}

				if (Interlocked.CompareExchange(ref _dspRulesChanged, 0, 1) == 1)
				{
					_events.PublishAndForget(new ExpireDataCmd<DspRulesResponse>());
				}

				if (Interlocked.CompareExchange(ref _dspResultsChanged, 0, 1) == 1)
				{
					// Device confirmation triggers a forced posture results send instead of an
					// expiry command.
					CheckDspCompliance();
				}

				if (Interlocked.CompareExchange(ref _threatProtectionConfigurationChanged, 0, 1) == 1)
				{
					_events.PublishAndForget(new ExpireDataCmd<CalsaTra.Domain.ThreatProtection.Models.ThreatProtectConfig>());
				}

				if (Interlocked.CompareExchange(ref _featureFlagsChanged, 0, 1) == 1)
				{
					// A feature flag update expires both the public and the private flag data.
					_events.PublishAndForget(new ExpireDataCmd<PublicFeatureFlagsDto>());
					_events.PublishAndForget(new ExpireDataCmd<PrivateFeatureFlagsDto>());
				}
			});

		/// <summary>
		/// Cancellation is logged as an error and a DomainException as a warning; any other
		/// exception is not caught here.
		/// </summary>
		private async Task CheckDspCompliance()
		{
			try
			{
				await _dspCheck.ForceSend(CancellationToken.None);
			}
			catch (OperationCanceledException e)
			{
				_log.Error("Got MQTT event device confirmed, but task was canceled.", e);
			}
			catch (DomainException e)
			{
				_log.Warn("Got MQTT event device confirmed, but could not check dsp compliance.", e);
			}
		}


		/// <summary>
		/// Accepts the server certificate only when TLS reports no policy errors and its public key
		/// string exactly equals the pinned key.
		/// </summary>
		private bool CertificateValidationHandler(MqttClientCertificateValidationEventArgs e)
			=> e.SslPolicyErrors == System.Net.Security.SslPolicyErrors.None &&
			   e.Certificate.GetPublicKeyString() == _pinnedPublicKey;

		/// <summary>
		/// Sends every MQTTnet log entry, whatever its level, to ILog.Info, with the MQTTnet level
		/// written into the text.
		/// </summary>
		private class MqttLoggerAdapter : IMqttNetLogger
		{
			private readonly ILog _log;

			public bool IsEnabled { get; } = true;

			public MqttLoggerAdapter(ILog log)
			{
				_log = log;
			}

			public void Publish(MqttNetLogLevel logLevel, string source, string message, object[] parameters, Exception exception)
			{
				_log.Info($"[{logLevel}] {source}: {message}", exception);
			}
		}
	}
}
