/*
 * Copies application-wide and per-user data from a serialized DTO, received over messaging, into
 * this service's repository. The constructor subscribes two handlers. Migrate skips the work when
 * its Id is already in the stored DbMigrations.Completed list. Otherwise it sends StartDbMigration
 * and waits on a TaskCompletionSource, which DbMigrateDtoHandler completes when the DTO arrives.
 * MigrateData then writes each serialized entry, either under a fixed application key or under the
 * current user's id held in a shared field. Every write runs through SafeExecute, so one failing
 * item is logged and the remaining items are still written.
 */
using DalnoTro.Utils;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Repository;
using CalsaTra.Domain.Repository.Migrations;
using CalsaTra.Common.Domain.Boot;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.Repository;
using CalsaTra.Service.Communication.AppMessagesHandling;
using CalsaTra.Service.Communication.ServiceEvents;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using JsonExtensions = CalsaTra.Common.Infra.Serialization.Json.Json;

namespace CalsaTra.Service.Boot.DbMigrations
{
    public class DbMigrateToService : IAppContextDbMigration
    {
        /// <summary>
        /// Repository key for every application-wide record, for both reads (AppGet) and writes.
        /// Per-user records are keyed by the user id instead.
        /// </summary>
        private const string AppContextId = "DbConstantId";

        private readonly IMessagingServer _messagingServer;
        private readonly IMessagingClient _messagingClient;
        private readonly IRepository _repository;
        private readonly IDataUnprotect _dataUnprotect;
        private readonly ILog _log;

        /// <summary>
        /// Shared between MigrateData and OverwriteData. The write lambda reads this field rather
        /// than taking a parameter, so it must hold the right user id before that user's writes
        /// start.
        /// </summary>
        private string _currentUserId;

        /// <summary>
        /// Marker looked up in DbMigrations.Completed to decide whether this migration has already
        /// run.
        /// </summary>
        public string Id => "4.0.0_DbToServiceMigration";
        public DateTime Timestamp => new DateTime(2025, 12, 09);

        /// <summary>
        /// Completed by DbMigrateDtoHandler and awaited by Migrate. It is never replaced, so an
        /// instance uses only the first DTO it receives.
        /// </summary>
        private TaskCompletionSource<ServiceContracts.DbMigrationToService.DbMigrateSerializedDto> _waitForMigrationDataTcs =
            new TaskCompletionSource<ServiceContracts.DbMigrationToService.DbMigrateSerializedDto>();

        /// <summary>
        /// Handlers are subscribed here, before Migrate can send StartDbMigration. A DTO that
        /// arrives before Migrate reaches its await is still held by the completion source.
        /// </summary>
        public DbMigrateToService(IMessagingServer messagingServer,
            IMessagingClient messagingClient,
            IRepository repository,
            IDataUnprotect dataUnprotect,
            ILog log)
        {
            _repository = repository;
            _messagingServer = messagingServer;
            _messagingClient = messagingClient;
            _dataUnprotect = dataUnprotect;
            _log = log;

            SubscribeToEvents();
        }

        /// <summary>
        /// The repository argument is ignored; all reads and writes go through the injected
        /// repository.
        /// </summary>
        public async Task Migrate(IAppContextRepository _)
        {
            if (await IsAlreadyMigrated())
            {
                return;
            }

            _log.Info("Sending StartDbMigration event.");
            await _messagingClient.Send(new ServiceContracts.DbMigrationToService.StartDbMigration());
            // Returns at once if the DTO already arrived; otherwise Migrate does not continue
            // until DbMigrateDtoHandler supplies one.
            var dtoToMigrate = await _waitForMigrationDataTcs.Task;
            _log.Info("Starting data migration.");
            await MigrateData(dtoToMigrate);
            _log.Info("Finished data migration.");
        }

        /// <summary>
        /// Order is app-wide records, then tokens and credentials, then each user's records. A DTO
        /// whose HasData is false causes no writes at all.
        /// </summary>
        private async Task MigrateData(ServiceContracts.DbMigrationToService.DbMigrateSerializedDto dto)
        {
            if (!dto.HasData)
            {
                return;
            }

            await OverwriteAppData<CalsaTra.Domain.User.User.OrganizationInfo>(dto, dto => dto.OrganizationInfoSerialized);

            await OverwriteAppData<UserInfo>(dto, dto => dto.UserInfoSerialized);
            await OverwriteAppData<CalsaTra.Domain.User.Models.DeviceInfo>(dto, dto => dto.DeviceInfoSerialized);
            await OverwriteAppData<CalsaTra.Domain.User.Models.PrivacyPolicyState>(dto, dto => dto.PrivacyPolicyStateSerialized);
            await OverwriteAppData<CalsaTra.Domain.Settings.AutoStart.IsAutoStartDisabled>(dto, dto => dto.IsAutoStartDisabledSerialized);
            // This is the record IsAlreadyMigrated reads, so its migrated contents decide whether
            // later runs skip.
            await OverwriteAppData<CalsaTra.Domain.Repository.DbMigrations>(dto, dto => dto.DbMigrationsSerialized);

            await OverwriteAppDataTokens(dto);
            await OverwriteAppDataServiceCredentials(dto);

            foreach (var userData in dto.SerializedUserData)
            {
                // Must run before this user's OverwriteUserUserData calls, because OverwriteData
                // picks up the key from the field.
                _currentUserId = userData.UserId;
                await OverwriteUserUserData<Expiring<List<Gateway>>>(userData, dto => dto.UserGatewaysSerialized);
                await OverwriteUserUserData<Expiring<UserCentralizedSettings>>(userData, dto => dto.UserCentralizedSettingsSerialized);
                await OverwriteUserUserData<Expiring<List<UserService>>>(userData, dto => dto.UserServicesSerialized);
                await OverwriteUserUserData<CalsaTra.Domain.DeviceSecurityPosture.DspBlocking.DspInstructionDto>(userData, dto => dto.DspInstructionDtoSerialized);
                await OverwriteUserUserData<CalsaTra.Domain.Settings.SettingsModel>(userData, dto => dto.SettingsModelSerialized);
                await OverwriteUserUserData<CalsaTra.Domain.User.Models.TosState>(userData, dto => dto.TosStateSerialized);
                await OverwriteUserUserData<CalsaTra.Domain.Repository.DbMigrations>(userData, dto => dto.DbMigrationsSerialized);
            }
        }

        /// <summary>
        /// A subscription failure is logged, not rethrown, so construction succeeds even if no
        /// handler got registered.
        /// </summary>
        private void SubscribeToEvents()
        {
            try
            {
                _log.Info("Subscribing DbMigrateToService handlers.");
                _messagingServer.Subscribe<ServiceContracts.DbMigrationToService.AppIsReadyToStartDbMigration>(AppStartedHandler);
                _messagingServer.Subscribe<ServiceContracts.DbMigrationToService.DbMigrateSerializedDto>(DbMigrateDtoHandler);
            }
            catch (Exception ex)
            {
                _log.Error("Failed to subscribe DbMigrateToService handlers.", ex);
            }
        }

        /// <summary>
        /// Each readiness message from the app triggers another StartDbMigration request, unless
        /// this migration is already complete.
        /// </summary>
        private async Task AppStartedHandler(ServiceContracts.DbMigrationToService.AppIsReadyToStartDbMigration _)
        {
            if (await IsAlreadyMigrated())
            {
                _log.Info($"Migration {Id} already completed, ignoring {nameof(ServiceContracts.DbMigrationToService.AppIsReadyToStartDbMigration)}.");
                return;
            }

            await _messagingClient.Send(new ServiceContracts.DbMigrationToService.StartDbMigration());
        }

        /// <summary>
        /// TrySetResult keeps only the first DTO. Later ones leave the completion source unchanged
        /// and no exception is thrown.
        /// </summary>
        private async Task DbMigrateDtoHandler(ServiceContracts.DbMigrationToService.DbMigrateSerializedDto dto)
        {
            if (await IsAlreadyMigrated())
            {
                _log.Info($"Migration {Id} already completed, ignoring {nameof(ServiceContracts.DbMigrationToService.DbMigrateSerializedDto)}.");
                return;
            }

            _waitForMigrationDataTcs.TrySetResult(dto);
        }

        /// <summary>
        /// Example: a stored Completed list of ["4.0.0_DbToServiceMigration"] gives true. A null
        /// Completed list gives null through ?. and then false through ?? false.
        /// </summary>
        private async Task<bool> IsAlreadyMigrated()
        {
            return (await AppGet<CalsaTra.Domain.Repository.DbMigrations>()).IfNull(new CalsaTra.Domain.Repository.DbMigrations()).Completed?.Contains(Id) ?? false;
        }

        /// <summary>
        /// Writes one application-wide record, keyed by AppContextId.
        /// </summary>
        private Task OverwriteAppData<T>(ServiceContracts.DbMigrationToService.DbMigrateSerializedDto dto, Expression<Func<ServiceContracts.DbMigrationToService.DbMigrateSerializedDto, string?>> propertyExpression)
            where T : class
        {
            return OverwriteData<T, ServiceContracts.DbMigrationToService.DbMigrateSerializedDto>(dto, propertyExpression, isUserData: false);
        }

        /// <summary>
        /// Writes one record for the user whose id is currently in _currentUserId.
        /// </summary>
        private Task OverwriteUserUserData<T>(ServiceContracts.DbMigrationToService.DbMigrateSerializedDto.UserDataSerialized dto, Expression<Func<ServiceContracts.DbMigrationToService.DbMigrateSerializedDto.UserDataSerialized, string?>> propertyExpression)
            where T : class
        {
            return OverwriteData<T, ServiceContracts.DbMigrationToService.DbMigrateSerializedDto.UserDataSerialized>(dto, propertyExpression, isUserData: true);
        }

        /// <summary>
        /// Reads the property named by the lambda through reflection. The expression body must be a
        /// direct property access such as dto =&gt; dto.UserInfoSerialized; any other shape fails
        /// the casts, and SafeExecute then logs it.
        /// </summary>
        private Task OverwriteData<T, TDto>(TDto dto, Expression<Func<TDto, string?>> propertyExpression, bool isUserData)
            where T : class
        {
            return SafeExecute(async () =>
            {
                var data = (string?)((PropertyInfo)((MemberExpression)propertyExpression.Body).
                    Member).
                    GetValue(dto);

                // A null or empty string writes nothing, so any value already stored under that
                // key is kept.
                if (string.IsNullOrEmpty(data))
                {
                    return;
                }

                var item = Deserialize<T>(data);
                await _repository.Overwrite<T>((isUserData ? _currentUserId : AppContextId), item);
            });
        }

        /// <summary>
        /// Both strings are unprotected and UTF-8 decoded before anything is written. If either
        /// Unprotect call throws, no token record is stored.
        /// </summary>
        private Task OverwriteAppDataTokens(ServiceContracts.DbMigrationToService.DbMigrateSerializedDto dto)
        {
            return SafeExecute(() =>
            {
                var item = new B2BTokens()
                {
                    Token = Encoding.UTF8.GetString(Unprotect(dto.TokenProtected)),
                    RefreshToken = Encoding.UTF8.GetString(Unprotect(dto.RefreshTokenProtected))
                };
                return AppOverride<B2BTokens>(item);
            });
        }

        /// <summary>
        /// Same pattern as the tokens: a failure on either field leaves the credentials record
        /// unwritten.
        /// </summary>
        private Task OverwriteAppDataServiceCredentials(ServiceContracts.DbMigrationToService.DbMigrateSerializedDto dto)
        {
            return SafeExecute(() =>
            {
                var item = new ServiceCredentials()
                {
                    Username = Encoding.UTF8.GetString(Unprotect(dto.VpnUserNameProtected)),
                    Password = Encoding.UTF8.GetString(Unprotect(dto.VpnPasswordProtected))
                };
                return AppOverride<ServiceCredentials>(item);
            });
        }

        private Task<Option<T>> AppGet<T>()
            where T : class
        {
            return _repository.Get<T>(AppContextId);
        }

        private Task AppOverride<T>(Option<T> data)
            where T : class
        {
            return _repository.Overwrite(AppContextId, data);
        }

        /// <summary>
        /// Uses the shared JSON options. Malformed JSON throws, and the calling SafeExecute catches
        /// and logs it.
        /// </summary>
        private T Deserialize<T>(string data)
        {
            return JsonSerializer.Deserialize<T>(data, JsonExtensions.Options)!;
        }

        private byte[] Unprotect(byte[] secret)
        {
            return _dataUnprotect.Unprotect(secret);
        }

        /// <summary>
        /// Swallows every exception after logging a warning, so Migrate completes normally even
        /// when some items failed to migrate.
        /// </summary>
        private async Task SafeExecute(Func<Task> func)
        {
            try
            {
                await func();
            }
            catch (Exception ex)
            {
                _log.Warn("Some operation ended with exception.", ex);
            }
        }
    }
}
