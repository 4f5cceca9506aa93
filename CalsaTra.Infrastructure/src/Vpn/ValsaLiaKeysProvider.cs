/*
 * Keeps one ValsaLia key pair per user session. On the repository-ready event it generates a pair
 * or reuses a stored one, starts a background public-key upload when needed and publishes
 * ValsaLiaKeysChangedEvent. On logout it cancels that upload, deletes the stored pair and
 * publishes an empty event. _areKeysLoaded ties the two handlers together, so deletion runs only
 * after keys were loaded.
 */
using CalsaTra.Domain.Api;
using CalsaTra.Domain.Repository;
using CalsaTra.Domain.User.Events;
using System;
using CalsaTra.Common.Domain.Encryption;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Exceptions;
using CalsaTra.Common.Domain.Log;
using System.Threading.Tasks;
using DalnoTro.Utils;

namespace CalsaTra.Infrastructure.Vpn
{
    /// <summary>
    /// The parameterless constructor sets neither key and signals that no keys are available.
    /// </summary>
    public class ValsaLiaKeysChangedEvent
    {
        public ValsaLiaKeysChangedEvent() { }

        /// <summary>
        /// Rejects null or empty keys, checking the public key first.
        /// </summary>
        public ValsaLiaKeysChangedEvent(B2BSecureString publicKey, B2BSecureString privateKey)
        {
            if (string.IsNullOrEmpty(publicKey))
            {
                throw new ArgumentException("Public key cannot be empty", nameof(publicKey));
            }

            Public = publicKey;

            if (string.IsNullOrEmpty(privateKey))
            {
                throw new ArgumentException("Private key cannot be empty", nameof(privateKey));
            }

            Private = privateKey;
        }

        public Option<B2BSecureString> Public { get; }
        public Option<B2BSecureString> Private { get; }
    }

    /// <summary>
    /// IsPublicUploaded records a finished upload, and IsValid needs both keys to be non-empty.
    /// </summary>
    public class ValsaLiaKeyPair
    {
        public B2BSecureString Private { get; set; }
        public B2BSecureString Public { get; set; }
        public bool IsPublicUploaded { get; set; }
        public bool IsValid => !string.IsNullOrEmpty(Public) && !string.IsNullOrEmpty(Private);
    }

    /// <summary>
    /// Owns the user's ValsaLia key pair: it is loaded or created when the user repository is
    /// ready, uploaded in the background, and deleted on logout.
    /// </summary>
    public class ValsaLiaKeysProvider : IListen<UserRepositoryReadyEvent>, IListen<UserLoggedOutEvent>
    {
        private readonly IUserSettingsAndCacheRepository _userSettingsAndCacheRepository;
        private readonly IValsaLiaApi _valsaLiaApi;
        private readonly IValsaLiaKeyGenerator _valsaLiaKeyGenerator;
        private readonly IEvents _events;
        private readonly ILog _log;
        private readonly Retry _uploadUserPublicKeyRetry;
        private System.Threading.CancellationTokenSource? _lastUploadTaskCts;
        private bool _areKeysLoaded;

        public ValsaLiaKeysProvider(
            IUserSettingsAndCacheRepository userSettingsAndCacheRepository,
            IValsaLiaApi valsaLiaApi,
            IValsaLiaKeyGenerator valsaLiaKeyGenerator,
            IEvents events,
            ILog log)
        {
            _userSettingsAndCacheRepository = userSettingsAndCacheRepository;
            _valsaLiaApi = valsaLiaApi;
            _valsaLiaKeyGenerator = valsaLiaKeyGenerator;
            _events = events;
            _log = log;

            // Retries without practical limit, an hour apart, logging failures as warnings, and
            // retries only on DomainException.
            _uploadUserPublicKeyRetry = new Retry()
                .SetNumOfRetries(int.MaxValue)
                .SetSleepInBetween(TimeSpan.FromMinutes(60))
                .WithLog(log.Warn)
                .RetryOn(ex => ex is DomainException);
        }

        public async Task Handle(UserRepositoryReadyEvent e)
        {
            // An online login always generates and stores a fresh pair, and otherwise a stored
            // pair is reused together with its uploaded flag.
            var keyPair = e.IsLoginOnline
                ? await GenerateKeyPair()
                : await GetOrCreateKeyPair();
            // Set before the validity check, so logout still deletes the stored entry after an
            // invalid load.
            _areKeysLoaded = true;

            if (!keyPair.IsValid)
            {
                _events.PublishAndForget(new ValsaLiaKeysChangedEvent());
                return;
            }

            if (!keyPair.IsPublicUploaded)
            {
                // Not awaited, so the keys are published while the upload runs.
                BeginUploadingTask(keyPair);
            }

            _events.PublishAndForget(new ValsaLiaKeysChangedEvent(keyPair.Public!, keyPair.Private!));
        }

        public async Task Handle(UserLoggedOutEvent e)
        {
            // Cancelling first lets a running upload skip writing the pair back after it has been
            // deleted.
            _lastUploadTaskCts?.Cancel();
            _lastUploadTaskCts = null;
            await DeleteKeyPair();
            _areKeysLoaded = false;

            _events.PublishAndForget(new ValsaLiaKeysChangedEvent());
        }

        private async Task<ValsaLiaKeyPair> GetOrCreateKeyPair()
        {
            var optionalValsaLiaKeys = await _userSettingsAndCacheRepository.Get<ValsaLiaKeyPair>();
            return optionalValsaLiaKeys.HasValue
                ? optionalValsaLiaKeys.Value
                : await GenerateKeyPair();
        }

        private async Task DeleteKeyPair()
        {
            // A false result from Delete is logged as an error, not thrown.
            if (_areKeysLoaded
                && !await _userSettingsAndCacheRepository.Delete<ValsaLiaKeyPair>())
            {
                _log.Error("Failed to delete ValsaLia keys on user logout",
                    new Exception("Failed to delete ValsaLia keys on user logout"));
            }
        }

        private async Task<ValsaLiaKeyPair> GenerateKeyPair()
        {
            var generatedKeyPair = Map(await _valsaLiaKeyGenerator.GenerateKeys());

            // An invalid pair is not stored but is still returned, so Handle publishes the empty
            // event.
            if (generatedKeyPair.IsValid)
            {
                await _userSettingsAndCacheRepository.Overwrite<ValsaLiaKeyPair>(generatedKeyPair);
            }

            return generatedKeyPair;
        }

        private void BeginUploadingTask(ValsaLiaKeyPair keyPair)
        {
            _lastUploadTaskCts?.Cancel();
            _lastUploadTaskCts = new System.Threading.CancellationTokenSource();
            // Captured locally so that a later upload replacing _lastUploadTaskCts does not affect
            // this upload's checks.
            var localCancelToken = _lastUploadTaskCts.Token;

            _uploadUserPublicKeyRetry.IgnoreIfAllFail(async () =>
            {
                // Checked at the start of every attempt, so a retry after cancellation ends
                // without uploading.
                if (localCancelToken.IsCancellationRequested)
                {
                    return;
                }

                // Cancellation thrown by the API call is swallowed here, ending the attempt
                // quietly instead of reaching the retry.
                try
                {
                    await _valsaLiaApi.UploadValsaLiaPublicKey(keyPair.Public!, localCancelToken);

                    // Checked again so that a task cancelled during the upload does not mark the
                    // pair as uploaded.
                    if (localCancelToken.IsCancellationRequested)
                    {
                        return;
                    }

                    // Stores a copy flagged as uploaded, so the next offline start reuses the pair
                    // without uploading it again.
                    await _userSettingsAndCacheRepository.Overwrite<ValsaLiaKeyPair>(CloneWithChangedUploadedState(keyPair, true));
                }
                catch (OperationCanceledException)
                { }
            });
        }

        private static ValsaLiaKeyPair Map((string PublicKey, string PrivateKey) keys)
        {
            return new ValsaLiaKeyPair
            {
                Public = keys.PublicKey,
                Private = keys.PrivateKey,
                IsPublicUploaded = false
            };
        }

        private static ValsaLiaKeyPair CloneWithChangedUploadedState(ValsaLiaKeyPair keyPair, bool newIsPublicUploaded)
        {
            return new ValsaLiaKeyPair
            {
                Public = keyPair.Public,
                Private = keyPair.Private,
                IsPublicUploaded = newIsPublicUploaded
            };
        }
    }
}
