/*
 * Builds the HTTP pipeline pieces that an SDK client plugs in through ICustomHandlersFactory: a
 * final HttpClientHandler that checks the server's public key against a pinned value, and a chain
 * of delegating handlers chosen by Options. The constructor names each log after the handler that
 * will use it, then keeps every dependency for later calls. Each enumeration of
 * CreateCustomHandlers yields fresh handler instances, so per-handler state, such as the request
 * limiter's history, is not shared between enumerations. The two MFA handlers receive the same
 * MfaSetupTokenStorage instance, so both work on one stored token.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.Os;
using CalsaTra.Common.Domain.DateTime;
using DalnoTro.ClientApiSdk.Extensions.Custom;
using DalnoTro.ClientApiSdk.Extensions.TokensStorage;
using CalsaTra.Infrastructure.Api.Models;
using CalsaTra.Domain.DeviceId;

namespace CalsaTra.Infrastructure.Api.Handlers
{
    public class B2BHandlersFactory : ICustomHandlersFactory
    {
        /// <summary>
        /// Compared by exact string equality with X509Certificate.GetPublicKeyString(), which gives
        /// the key as hex text, so this value must be in that same form, letters included.
        /// </summary>
        private readonly string _pinnedPublicKey;
        private readonly MfaSetupTokenStorage _mfaSetupTokenStorage;
        private readonly ITokensStorageExtension<TokensWith2Fa> _tokensStorageExtension;
        private readonly ILog _finalExceptionsLog;
        private readonly ILog _requestLog;
        private readonly ILog _limiterLog;
        private readonly ILog _certValidationLog;
        private readonly IDateTime _dateTime;
        private readonly Version _version;
        private readonly IOsInfo _osInfo;
        private readonly IDeviceId _deviceId;
        private readonly Options _options;

        public B2BHandlersFactory(string pinnedPublicKey,
                                  ILog finalExceptionsLog,
                                  ILog requestLog,
                                  ILog limiterLog,
                                  ILog certValidationLog,
                                  IDateTime dateTime,
                                  MfaSetupTokenStorage mfaSetupTokenStorage,
                                  ITokensStorageExtension<TokensWith2Fa> tokensStorageExtension,
                                  Version version,
                                  IOsInfo osInfo,
                                  IDeviceId deviceId,
                                  Options options)
        {
            // Each log is initialised with a category before it is stored; the certificate log
            // gets a fixed name because no handler type owns it.
            finalExceptionsLog.Init(nameof(FinalApiExceptionMapHandler));
            requestLog.Init(nameof(RequestLoggingHandler));
            limiterLog.Init(nameof(RequestLimitingHandler));
            certValidationLog.Init("CertValidation");
            _pinnedPublicKey = pinnedPublicKey;
            _finalExceptionsLog = finalExceptionsLog;
            _requestLog = requestLog;
            _limiterLog = limiterLog;
            _certValidationLog = certValidationLog;
            _dateTime = dateTime;
            _mfaSetupTokenStorage = mfaSetupTokenStorage;
            _tokensStorageExtension = tokensStorageExtension;
            _version = version;
            _osInfo = osInfo;
            _deviceId = deviceId;
            _options = options;
        }

        public HttpClientHandler CreateFinalMessageHandler()
        {
            var result = new HttpClientHandler();
            // The check is attached only to this handler, so every TLS connection opened through
            // it runs the pin check.
            result.ServerCertificateCustomValidationCallback += OnServerCertificateCustomValidationCallback;
            return result;
        }

        /// <summary>
        /// The delegating handlers in front of the SDK's own, outermost first; the optional ones
        /// join as the options say.
        /// </summary>
        public IEnumerable<DelegatingHandler> CreateCustomHandlers()
        {
            // Position in this sequence sets nesting, so the exception-map handler, when enabled,
            // wraps every handler after it.
            if (_options.AddFinalApiExceptionMapHandler)
            {
                yield return new FinalApiExceptionMapHandler(_finalExceptionsLog);
            }
            yield return new UserAgentHandler(_version, _osInfo);
            if (_options.AddXDeviceHeadersHandler)
            {
                yield return new XDeviceHeadersHandler(_deviceId);
            }
            // Logging comes before the limiter, so a request that will be delayed is logged on
            // entry, before its wait.
            yield return new RequestLoggingHandler(_requestLog);
            yield return new RequestLimitingHandler(_dateTime, _limiterLog);
            if (_options.AddDefaultRetryHandler)
            {
                yield return new DefaultRetryHandler();
            }
            // The save handler comes before the apply handler, so it wraps it and sees what the
            // apply handler and everything after it return or throw.
            if (_options.AddMfaSaveSetupTokenHandler)
            {
                yield return new MfaSaveSetupTokenHandler(_mfaSetupTokenStorage);
            }
            if (_options.AddMfaApplySetupTokenHandler)
            {
                yield return new MfaApplySetupTokenHandler(_mfaSetupTokenStorage);
            }
        }

        private bool OnServerCertificateCustomValidationCallback(HttpRequestMessage message,
                                                                 X509Certificate2 certificate,
                                                                 X509Chain chain,
                                                                 System.Net.Security.SslPolicyErrors errors)
        {
            // The pin result is computed even when the platform already reported errors, so the
            // log line can show both outcomes.
            var pinCheck = certificate.GetPublicKeyString() == _pinnedPublicKey;
            // Both checks must pass: a matching key with a chain error is rejected, and so is a
            // clean chain whose key differs from the pinned one.
            var valid = errors == System.Net.Security.SslPolicyErrors.None && pinCheck;
            if (!valid)
            {
                // Only failures are logged, with the SslPolicyErrors flags and the pin result side
                // by side.
                _certValidationLog.Error($"Invalid certificate: initial validation result was '{errors}' and additional was '{pinCheck}'");
            }
            return valid;
        }

        /// <summary>
        /// Switches for the optional handlers; UserAgent, logging and limiting handlers are always
        /// added whatever these say.
        /// </summary>
        public class Options
        {
            /// <summary>
            /// Parameter order differs from property order, so callers passing the flags
            /// positionally must follow this list: device headers, exception map, retry, save,
            /// apply.
            /// </summary>
            public Options(
                bool addXDeviceHeadersHandler,
                bool addFinalApiExceptionMapHandler,
                bool addDefaultRetryHandler,
                bool addMfaSaveSetupTokenHandler,
                bool addMfaApplySetupTokenHandler)
            {
                AddXDeviceHeadersHandler = addXDeviceHeadersHandler;
                AddFinalApiExceptionMapHandler = addFinalApiExceptionMapHandler;
                AddMfaSaveSetupTokenHandler = addMfaSaveSetupTokenHandler;
                AddMfaApplySetupTokenHandler = addMfaApplySetupTokenHandler;
                AddDefaultRetryHandler = addDefaultRetryHandler;
            }

            public bool AddXDeviceHeadersHandler { get; }
            public bool AddFinalApiExceptionMapHandler { get; }
            public bool AddMfaSaveSetupTokenHandler { get; }
            public bool AddMfaApplySetupTokenHandler { get; }
            public bool AddDefaultRetryHandler { get; }
        }
    }
}
