/*
 * Calls the device-security-posture endpoints and serves three interfaces from one class. GetRules
 * fetches the Windows rule set as expiring data. GetPreliminaryInstruction asks the server for a
 * device's compliance by identifier. EvaluateDevice posts a check result as JSON. Both instruction
 * calls deserialize into the private DspInstructionResponse and pass it through Map, so the wire
 * enum never leaves this class.
 */
using DalnoTro.ClientApiSdk;
using DalnoTro.ClientApiSdk.ApiFormats;
using DalnoTro.ClientApiSdk.Extensions.Authentication;
using DalnoTro.ClientApiSdk.Extensions.Custom;
using DalnoTro.ClientApiSdk.Extensions.Exceptions;
using DalnoTro.ClientApiSdk.Extensions.TokensStorage;
using DalnoTro.ClientApiSdk.Managers;
using Newtonsoft.Json;
using Melranex.DependencyInjection.Attributes;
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
    public class DspApi : ManagerBase<TokensWith2Fa>, IDspRulesApi, IDspEvaluationApi, IDspPreliminaryEvaluationApi
    {
        private readonly ILog _log;
        private readonly IDateTime _dateTime;

        public DspApi([NotNull] Configuration configuration,
            ITokensStorageExtension<TokensWith2Fa> tokensStorageExtension,
            TokensRefreshExtension<TokensWith2Fa> tokensRefreshExtension,
            ILog log,
            IDateTime dateTime,
            ExceptionMapExtension exceptionMapExtension,
            ICustomHandlersFactory customHandlersFactory)
            : base(configuration, new Uri(configuration.BaseApiUrl), tokensStorageExtension,
                tokensRefreshExtension, exceptionMapExtension, customHandlersFactory)
        {
            _log = log;
            _dateTime = dateTime;
        }

        public async Task<Expiring<DspRulesResponse>> GetRules(CancellationToken cancellationToken = default)
        {
            // The platform segment is fixed to windows. ExpiringDataDeserializer gets the clock so
            // the result carries expiry fields alongside the rules.
            return await Get<Expiring<DspRulesResponse>>("/v1/device-security-posture/platforms/windows/rules", deserializer: new ExpiringDataDeserializer<DspRulesResponse>(_log, _dateTime), cancellationToken: cancellationToken);
        }

        public async Task<DspInstruction> GetPreliminaryInstruction(string deviceIdentifier, CancellationToken cancellationToken = default)
        {
            var response = await Get<DspInstructionResponse>(
                $"/v1/device-security-posture/devices/{deviceIdentifier}/compliance",
                deserializer: new DefaultExceptionMapDeserializer<DspInstructionResponse>(_log),
                cancellationToken: cancellationToken);
            return Map(response);
        }

        public async Task<DspInstruction> EvaluateDevice(DspCheckResult result, CancellationToken cancellationToken = default)
        {
            // Unlike the form-encoded bodies in the other API classes, the check result is sent as
            // UTF-8 JSON serialized with the client's shared JSON settings.
            var response = await Send<DspInstructionResponse>(
                new HttpRequestMessage(HttpMethod.Post, "/v2/device-security-posture/device/evaluate")
                {
                    Content = new StringContent(JsonConvert.SerializeObject(result, ClientApiFormats.JsonSettings), Encoding.UTF8, "application/json")
                },
                deserializer: new DefaultExceptionMapDeserializer<DspInstructionResponse>(_log),
                cancellationToken: cancellationToken);
            return Map(response);
        }

        private DspInstruction Map(DspInstructionResponse response)
        {
            // Only Allow and Block map across. Any other status, including Unknown (-1) or an
            // undefined numeric value such as 7, becomes the domain Unknown.
            return response.Status switch
            {
                DspInstructionResponse.DspInstruction.Allow => DspInstruction.Allow,
                DspInstructionResponse.DspInstruction.Block => DspInstruction.Block,
                _ => DspInstruction.Unknown
            };
        }

        /// <summary>
        /// This is the private wire model for both instruction endpoints. If the status arrives as
        /// a number, the explicit enum values let 0 bind to Allow and 1 to Block.
        /// </summary>
        private class DspInstructionResponse
        {
            public enum DspInstruction
            {
                Unknown = -1,
                Allow = 0,
                Block = 1
            }

            public DspInstruction Status { get; set; }
        }
    }
}
