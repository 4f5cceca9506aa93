/*
 * Talks to the device security posture endpoints. It downloads the Windows rule set with an
 * expiry, asks for a preliminary allow/block decision for a device, and posts a local check result
 * for evaluation. Both decision calls read the same wire shape, DspInstructionResponse, and pass
 * it through Map, so the response enum never leaves this class. Requests go through the SDK
 * manager base, which supplies the base URL, tokens and error mapping.
 */
using DalnoTro.ClientApiSdk;
using DalnoTro.ClientApiSdk.ApiFormats;
using DalnoTro.ClientApiSdk.Extensions.Authentication;
using DalnoTro.ClientApiSdk.Extensions.Custom;
using DalnoTro.ClientApiSdk.Extensions.Exceptions;
using DalnoTro.ClientApiSdk.Extensions.TokensStorage;
using DalnoTro.ClientApiSdk.Managers;
using Newtonsoft.Json;
using CalsaTra.Common.Domain.DateTime;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Api;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Api.Models.DeviceSecurityPosture;
using CalsaTra.Domain.DeviceSecurityPosture;
using CalsaTra.Infrastructure.Api.Deserializers;
using CalsaTra.Infrastructure.Api.Models;
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaTra.Infrastructure.Api
{
    public class B2BDspApi : ManagerBase<TokensWith2Fa>, IB2BDspApi
    {
        private readonly ILog _log;
        private readonly IDateTime _dateTime;

        /// <summary>
        /// Private wire model for the compliance and evaluate responses; only Status is read.
        /// </summary>
        private class DspInstructionResponse
        {
            public enum DspInstruction
            {
                /// <summary>
                /// Allow and Block follow as 0 and 1, so Allow is also the value Status holds when
                /// it is never set.
                /// </summary>
                Unknown = -1,
                Allow,
                Block
            }

            public DspInstruction Status { get; set; }
        }

        public B2BDspApi(Configuration configuration, ITokensStorageExtension<TokensWith2Fa> tokensStorageExtension, TokensRefreshExtension<TokensWith2Fa> tokensRefreshExtension, ILog log, IDateTime dateTime, ExceptionMapExtension exceptionMapExtension, ICustomHandlersFactory customHandlersFactory)
            : base(configuration, new Uri(configuration.BaseApiUrl), tokensStorageExtension, tokensRefreshExtension, exceptionMapExtension, customHandlersFactory)
        {
            _log = log;
            _dateTime = dateTime;
        }

        public async Task<Expiring<DspRulesResponse>> GetRules(CancellationToken cancellationToken = default)
        {
            return await Get<Expiring<DspRulesResponse>>("/v1/device-security-posture/platforms/windows/rules", null, new ExpiringDataDeserializer<DspRulesResponse>(_log, _dateTime), cancellationToken);
        }

        public async Task<DspInstruction> GetPreliminaryInstruction(string deviceIdentifier, CancellationToken cancellationToken = default)
        {
            // The device identifier is inserted into the path as given.
            var response = await Get<DspInstructionResponse>($"/v1/device-security-posture/devices/{deviceIdentifier}/compliance", null, new DefaultExceptionMapDeserializer<DspInstructionResponse>(_log), cancellationToken);

            return Map(response);
        }

        public async Task<DspInstruction> EvaluateDevice(DspCheckResult result, CancellationToken cancellationToken = default)
        {
            // This call uses the v2 route, unlike the v1 rules and compliance calls; the check
            // result is serialized with the SDK's JSON settings and sent as UTF-8
            // application/json.
            var response = await Send(new HttpRequestMessage(HttpMethod.Post, $"/v2/device-security-posture/device/evaluate")
            {
                Content = new StringContent(JsonConvert.SerializeObject(result, ClientApiFormats.JsonSettings), Encoding.UTF8, "application/json")
            }, new DefaultExceptionMapDeserializer<DspInstructionResponse>(_log), cancellationToken);

            return Map(response);
        }

        /// <summary>
        /// Translates the wire status into the domain enum. Allow and Block map one to one, while
        /// Unknown or any other numeric value falls through to DspInstruction.Unknown; for example,
        /// a status of 5 yields Unknown.
        /// </summary>
        private DspInstruction Map(DspInstructionResponse response)
        {
            return response.Status switch
            {
                DspInstructionResponse.DspInstruction.Allow => DspInstruction.Allow,
                DspInstructionResponse.DspInstruction.Block => DspInstruction.Block,
                _ => DspInstruction.Unknown
            };
        }
    }
}
