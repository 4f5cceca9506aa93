using System;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet;
using CalsaTra.Domain.Api.Models;

namespace CalsaTra.Infrastructure.ApiNotify
{
	public partial class MqttNotificationsService
	{
		/// <summary>
		/// Connects to the broker the tokens name (mqtt:// plain, mqtts:// with the pinned
		/// certificate check) under the given client id, then subscribes to the event topics.
		/// </summary>
		public async Task StartListening(NotificationTokens notificationTokens, string clientId, CancellationToken cancellationToken)
		{
			var endpoint = new Uri(notificationTokens.Endpoint);
			MqttClientOptions options = new MqttClientOptionsBuilder()
				.WithConnectionUri(endpoint)
				.WithTlsOptions(o => o.UseTls(endpoint.Scheme != "mqtt").WithCertificateValidationHandler(CertificateValidationHandler))
				.WithClientId(clientId)
				.WithCredentials(notificationTokens.Username, notificationTokens.Password)
				.Build();

			await Stop();
			await _mqttClient.ConnectAsync(options, cancellationToken);
			await _mqttClient.SubscribeAsync(_mqttClientSubscribeOptions, cancellationToken);
		}
	}
}
