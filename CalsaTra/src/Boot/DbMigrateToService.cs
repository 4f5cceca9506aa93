/*
 * Moves app-side stored data into the service once the service asks for it. NotifyReady subscribes
 * to StartDbMigration and announces readiness; the handler runs TryMigrate under a lock.
 * TryMigrate fills one DbMigrateSerializedDto with app-wide records and one entry per user found
 * in the SettingsModel rows, sends it as a command, then deletes the migrated records from the
 * local repository. Each load step is wrapped in SafeExecute, so a failing record is logged and
 * left empty in the DTO instead of stopping the migration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Boot.DbMigrationToService;
using CalsaTra.Common.Domain.Encryption;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.Repository;
using CalsaTra.Common.Infra.Serialization.Json;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.DeviceSecurityPosture;
using CalsaTra.Domain.Repository;
using CalsaTra.Domain.Settings;
using CalsaTra.Domain.Settings.AutoStart;
using CalsaTra.Domain.User.Models;
using CalsaTra.Domain2.DataProtect;
using CalsaTra.Infra.EventsFromService;
using CalsaTra.Infra.ServiceCommunication;
using CalsaTra.ServiceContracts.DbMigrationToService;
using Expiring = CalsaTra.Domain.Api.Models.Expiring<System.Collections.Generic.List<CalsaTra.Domain.Api.Models.Gateway>>;
using ExpiringSettings = CalsaTra.Domain.Api.Models.Expiring<CalsaTra.Domain.Api.Models.UserCentralizedSettings>;
using ExpiringUserServices = CalsaTra.Domain.Api.Models.Expiring<System.Collections.Generic.List<CalsaTra.Domain.Api.Models.UserService>>;

namespace CalsaTra.Boot;

public class DbMigrateToService : IDbMigrateToService
{
	/// <summary>
	/// Repository key under which all app-wide records are stored, as opposed to per-user records
	/// keyed by user id.
	/// </summary>
	private const string AppContextId = "DbConstantId";

	private readonly IRepository _repository;
	private readonly IMultiRowRepository _multiRowRepository;
	private readonly IMessagingClient _messagingClient;
	private readonly IMessagingServer _messagingServer;
	private readonly IDataProtect _dataProtect;
	private readonly ILog _log;

	/// <summary>
	/// Single accumulator shared by every load step; app-wide fields are set directly and per-user
	/// entries are appended to SerializedUserData.
	/// </summary>
	private readonly DbMigrateSerializedDto _dbMigrateDto = new();
	/// <summary>
	/// Serializes TryMigrate so concurrent StartDbMigration messages cannot interleave loading,
	/// sending and deleting.
	/// </summary>
	private readonly AsyncLock _lock = new();

	/// <summary>
	/// Doubles as the key for per-user reads and deletes and as the "already migrated" marker
	/// checked in TryMigrate; it is only set once a user id is loaded, so with no users a later
	/// StartDbMigration runs the migration again.
	/// </summary>
	private string? _currentUserId;

	public DbMigrateToService(
		IRepository repository,
		IMessagingClient messagingClient,
		IDataProtect dataProtect,
		IMessagingServer messagingServer,
		ILog log,
		IMultiRowRepository multiRowRepository)
	{
		_repository = repository;
		_messagingClient = messagingClient;
		_messagingServer = messagingServer;
		_dataProtect = dataProtect;
		_log = log;
		_multiRowRepository = multiRowRepository;
	}

	public void NotifyReady()
	{
		// Subscribing before sending the ready command means a StartDbMigration reply cannot
		// arrive before a handler exists.
		_messagingServer.Subscribe<StartDbMigration>(e => HandleStartDbMigration(e));
		_messagingClient.Command(new AppIsReadyToStartDbMigration());
	}

	private Task HandleStartDbMigration(StartDbMigration e)
		=> SyncTask.Run(() => Task.Run(TryMigrate));

	private async Task TryMigrate()
	{
		using var l = await _lock.LockAsync();

		// Checked inside the lock, so a second request that waited on the lock sees the value left
		// by the first run and returns.
		if (_currentUserId is not null) return; // Do not run migration twice.

		_log.Info("Starting migration.");

		await LoadAppContext();

		// Loading user data.
		var allUserIds = (await _multiRowRepository.Get<string, SettingsModel>()).Keys;

		foreach (var userId in allUserIds)
			await LoadUserData(userId);

		_log.Info("Sending data to service.");

		// Awaited before any deletion and not wrapped in SafeExecute: if sending throws,
		// TryMigrate ends here and no local data is deleted.
		await _messagingClient.Command(_dbMigrateDto);

		_log.Info("Deleting data.");

		// Delete data from app.
		_ = AppContextDelete<B2BTokens>();
		_ = AppContextDelete<OrganizationInfo>();
		_ = AppContextDelete<DeviceInfo>();
		_ = AppContextDelete<PrivacyPolicyState>();
		_ = AppContextDelete<IsAutoStartDisabled>();
		_ = AppContextDelete<ServiceCredentials>();
		_ = AppContextDelete<DbMigrations>();

		// Delete user-specific data.
		foreach (var userId in allUserIds)
		{
			// Each UserContextDelete reads _currentUserId when it is called, so setting it first
			// makes the deletes below target this user's rows.
			_currentUserId = userId;

			_ = AppContextDelete<UserInfo>();

			_ = UserContextDelete<Expiring>();
			_ = UserContextDelete<ExpiringSettings>();
			_ = UserContextDelete<ExpiringUserServices>();
			_ = UserContextDelete<DspInstructionDto>();
			_ = UserContextDelete<TosState>();
			_ = UserContextDelete<DbMigrations>();
		}
	}

	private async Task LoadAppContext()
	{
		// Organization info
		await LoadAppData<OrganizationInfo>(dto => dto.OrganizationInfoSerialized);

		// B2B tokens
		await LoadAppDataTokens();

		// User info
		await LoadAppData<UserInfo>(dto => dto.UserInfoSerialized);

		// Device info
		await LoadAppData<DeviceInfo>(dto => dto.DeviceInfoSerialized);

		// Privacy policy
		await LoadAppData<PrivacyPolicyState>(dto => dto.PrivacyPolicyStateSerialized);

		// Auto start
		await LoadAppData<IsAutoStartDisabled>(dto => dto.IsAutoStartDisabledSerialized);

		// DB migrations
		await LoadAppData<DbMigrations>(dto => dto.DbMigrationsSerialized);

		// Service credentials
		await LoadAppDataServiceCredentials();
	}

	private async Task LoadUserData(string userId)
	{
		// Sets _currentUserId at the same time, because LoadUserData<T> reads the key from that
		// field rather than from userId.
		var dto = new DbMigrateSerializedDto.UserDataSerialized { UserId = _currentUserId = userId };

		// Gateways
		await LoadUserData<Expiring>(dto => dto.UserGatewaysSerialized, dto);

		// User centralized settings
		await LoadUserData<ExpiringSettings>(dto => dto.UserCentralizedSettingsSerialized, dto);

		// User services
		await LoadUserData<ExpiringUserServices>(dto => dto.UserServicesSerialized, dto);

		// Dsp instructions
		await LoadUserData<DspInstructionDto>(dto => dto.DspInstructionDtoSerialized, dto);

		// User-specific settings
		await LoadUserData<SettingsModel>(dto => dto.SettingsModelSerialized, dto);

		// TosState
		await LoadUserData<TosState>(dto => dto.TosStateSerialized, dto);

		// DbMigrations
		await LoadUserData<DbMigrations>(dto => dto.DbMigrationsSerialized, dto);

		// Added even when every step failed or found nothing, so the service still receives an
		// entry for each user id.
		_dbMigrateDto.SerializedUserData.Add(dto);
	}

	private Task<Option<T>> AppContextGet<T>()
		where T : class
		=> _repository.Get<T>(AppContextId);

	private Task<bool> AppContextDelete<T>()
		where T : class
		=> _repository.Delete<T>(AppContextId);

	private Task<bool> UserContextDelete<T>()
		where T : class
		=> _repository.Delete<T>(_currentUserId!);

	private Task LoadAppDataTokens()
		=> SafeExecute(async () =>
	{
		var tokensOption = await AppContextGet<B2BTokens>();

		if (!tokensOption.HasValue) return;

		// Tokens go through IDataProtect as bytes instead of being serialized to JSON like the
		// other records.
		_dbMigrateDto.TokenProtected = Protect(tokensOption.Value.Token);
		_dbMigrateDto.RefreshTokenProtected = Protect(tokensOption.Value.RefreshToken);
	});

	private Task LoadAppDataServiceCredentials()
		=> SafeExecute(async () =>
	{
		var tokensOption = await AppContextGet<ServiceCredentials>();

		if (!tokensOption.HasValue) return;

		_dbMigrateDto.VpnUserNameProtected = Protect(tokensOption.Value.Username);
		_dbMigrateDto.VpnPasswordProtected = Protect(tokensOption.Value.Password);
	});

	private Task LoadAppData<T>(Expression<Func<DbMigrateSerializedDto, string>> propertyExpression)
		where T : class
		=> LoadData<T, DbMigrateSerializedDto>(propertyExpression, _dbMigrateDto, false);

	private Task LoadUserData<T>(
		Expression<Func<DbMigrateSerializedDto.UserDataSerialized, string>> propertyExpression,
		DbMigrateSerializedDto.UserDataSerialized dto)
		where T : class
		=> LoadData<T, DbMigrateSerializedDto.UserDataSerialized>(propertyExpression, dto, true);

	/// <summary>
	/// Reads record T under the app or current-user key and stores its JSON in the DTO property
	/// named by the lambda; a missing record leaves that property unset.
	/// </summary>
	private Task LoadData<T, TDto>(
		Expression<Func<TDto, string>> propertyExpression,
		TDto dto,
		bool isUserData)
		where T : class
		=> SafeExecute(async () =>
	{
		var valueOption = await _repository.Get<T>(isUserData ? _currentUserId! : AppContextId);

		if (!valueOption.HasValue) return;

		// The lambda must be a direct property access such as dto => dto.TosStateSerialized; any
		// other shape makes these casts throw, which SafeExecute logs as a failed step.
		var property = (PropertyInfo)((MemberExpression)propertyExpression.Body).Member;

		property.SetValue(dto, Serialize(valueOption.Value));
	});

	private string Serialize<T>(T data)
		where T : class
		=> JsonSerializer.Serialize(data, Json.Options);

	private byte[] Protect(B2BSecureString secret)
		=> _dataProtect.Protect(secret.ToUnprotectedBytes());

	/// <summary>
	/// Catches every exception from one step so the remaining steps and the send still run.
	/// </summary>
	private async Task SafeExecute(Func<Task> func)
	{
		try
		{
			await func();
		}
		catch (Exception e)
		{
			_log.Warn("Db migration step failed.", e);
		}
	}
}
