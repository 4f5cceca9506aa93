/*
 * Wraps a base deserializer's result in Expiring<T>, adding how long the data stays valid. The
 * lifetime is the HTTP Expires content header minus the Date response header. The local expiry is
 * the injected clock's Now plus that span.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using DalnoTro.ClientApiSdk.Managers;
using CalsaTra.Common.Domain.DateTime;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Api.Models;

namespace CalsaTra.Infrastructure.Api.Deserializers
{
    public class ExpiringDataDeserializer<T> : IDeserializer<Expiring<T>> where T : class, new()
    {
        private readonly IDeserializer<T> _baseDeserializer;
        private readonly ILog _log;
        private readonly IDateTime _dateTime;

        public ExpiringDataDeserializer(ILog log, IDateTime dateTime)
        {
            _baseDeserializer = new DefaultExceptionMapDeserializer<T>(log);
            _log = log;
            _dateTime = dateTime;
        }

        public async Task<Expiring<T>> Deserialize(HttpResponseMessage response)
        {
            var data = await _baseDeserializer.Deserialize(response);

            // The lifetime is read after the body. When it is null, both ExpiresIn and
            // LocalExpiresAt stay null, but Data is still returned.
            var expiresIn = this.GetExpiresInFromHeaders(response);
            return new Expiring<T>
            {
                ExpiresIn = expiresIn,
                LocalExpiresAt = expiresIn.HasValue ? (DateTime?) _dateTime.Now.Add(expiresIn.Value) : default,
                Data = data
            };
        }

        private TimeSpan? GetExpiresInFromHeaders(HttpResponseMessage response)
        {
            // This subtracts two nullable DateTimeOffset values, so if either header is absent the
            // result is null. For example, Date 12:00:00 and Expires 12:05:00 give five minutes.
            TimeSpan? expiresIn = response.Content.Headers.Expires - response.Headers.Date;

            if (expiresIn == null)
            {
                _log.Warn($"Couldn't parse ExpiresIn: Expires = '{response.Content.Headers.Expires}', " +
                    $"Date = '{response.Headers.Date}'");
            }

            return expiresIn;
        }
    }
}
