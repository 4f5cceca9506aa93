/*
 * Stores typed objects in a password-protected LiteDB file, keyed by id, offering single-value
 * operations through Option and multi-row operations on entities that carry their own Id. Every
 * public call takes one async lock, runs on a thread-pool thread, opens the database lazily if
 * needed, and then runs the work inside three nested retry policies. The innermost policy retries
 * file access errors. The middle one handles LiteDB "ENSURE" failures by reopening the file at
 * first and deleting it later. The outermost deletes and recreates the file on data or mapping
 * errors, and when retries run out the call yields default. A static constructor installs
 * process-wide BSON mappings for several framework types, for enums that define -1, and for Option
 * members.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using DalnoTro.Utils;
using JetBrains.Annotations;
using LiteDB;
using CalsaTra.Common.Domain.Boot;
using CalsaTra.Common.Domain.Exceptions;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.Repository;
using Void = DalnoTro.Utils.Void;
using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;

#nullable enable

namespace CalsaTra.Common.Infra.Repository
{
    // Please be very carefull when modifying this class, because of concurrency in nature LiteDb
    // will throw lots of different exceptions, so retries and recover mechanism should be propper configured.
    public class LiteDbRepository : IRepository, IIdRepository, IMultiRowRepository, IActOnShutDown
    {
        /// <summary>
        /// Carries the database file path and password used for the connection string; null for
        /// either is rejected at construction.
        /// </summary>
        public class Options
        {
            public Options(string dbLocation, string password)
            {
                DbLocation = dbLocation ?? throw new ArgumentNullException(nameof(dbLocation));
                Password = password ?? throw new ArgumentNullException(nameof(password));
            }

            public string DbLocation { get; }
            public string Password { get; }
        }

        /// <summary>
        /// Serialises every database access, including disposal, so only one operation at a time
        /// reads or replaces _db.
        /// </summary>
        private readonly AsyncLock _asyncLock = new AsyncLock();
        /// <summary>
        /// Enums already given a name-based mapping by the ResolveMember hook. The list is static
        /// because BsonMapper.Global is process-wide, so each enum is registered once for all
        /// instances.
        /// </summary>
        private static readonly List<Type> _dynamicallyRegisteredTypes;

        private readonly string _password;
        private readonly string _dbLocation;
        /// <summary>
        /// Directory part of the file path, created on demand each time the database is opened.
        /// </summary>
        private readonly string _dbDirectoryPath;

        private readonly ILog _log;
        /// <summary>
        /// Retries IOException and UnauthorizedAccessException up to 10 times one second apart; it
        /// wraps database work, file deletion and reopening alike.
        /// </summary>
        private readonly Retry _ioOperationRetry;
        /// <summary>
        /// Retries data, mapping and decryption exceptions three times 200 ms apart with DeleteDb
        /// as its error handler, so an unreadable file is discarded and recreated empty.
        /// </summary>
        private readonly Retry _dbActionRetryWithDelete;
        /// <summary>
        /// Recognises LiteDB internal assertion failures only by their "LiteDB ENSURE" message
        /// prefix and passes them to OnLiteDbEnsureError, which escalates from reopening to
        /// deleting.
        /// </summary>
        private readonly Retry _dbEnsureExceptionRetryFirstReInitLaterDelete;

        /// <summary>
        /// Open database, or null before first use and after DisposeInternal;
        /// SafelyExecuteDbOperationAsync reopens it on the next call.
        /// </summary>
        private LiteDatabase? _db;

        /// <summary>
        /// Raised with the main file path and its -log companion, separated by a newline, when a
        /// retry policy gives up or access is denied.
        /// </summary>
        public event EventHandler<string>? RepositoryInaccessible;
        /// <summary>
        /// Raised after DeleteDb has removed the files and before an empty database is opened, so
        /// listeners learn that stored data is gone.
        /// </summary>
        public event EventHandler? RepositoryDeleted;

        /// <summary>
        /// Runs once per process before any instance exists, because the mapper setup mutates the
        /// global BsonMapper.
        /// </summary>
        static LiteDbRepository()
        {
            _dynamicallyRegisteredTypes = new List<Type>();
            ConfigBsonMapper();
        }

        public LiteDbRepository(ILog log, Options options)
        {
            _password = options.Password;
            _dbLocation = options.DbLocation;
            _dbDirectoryPath = Path.GetDirectoryName(_dbLocation);
            _log = log;
            _ioOperationRetry = new Retry()
                                .SetNumOfRetries(10)
                                .SetSleepInBetween(TimeSpan.FromSeconds(1))
                                .WithLog(_log.Warn)
                                .RetryOn(ex => ex is IOException || ex is UnauthorizedAccessException)
                                .OnFinalError(() => RepositoryInaccessible?.Invoke(this, $"{_dbLocation}\n{_dbLocation}-log"));

            _dbActionRetryWithDelete = new Retry()
                                       .SetNumOfRetries(3)
                                       .SetSleepInBetween(TimeSpan.FromMilliseconds(200))
                                       .WithLog(_log.Warn)
                                       .RetryOn(ex => ex is NotSupportedException ||
                                                      ex is LiteException ||
                                                      ex is InvalidCastException ||
                                                      ex is EncryptionException ||
                                                      ex is KeyNotFoundException ||
                                                      ex is ArgumentException)
                                       .OnError(DeleteDb)
                                       .OnFinalError(() => RepositoryInaccessible?.Invoke(this, $"{_dbLocation}\n{_dbLocation}-log"));

            _dbEnsureExceptionRetryFirstReInitLaterDelete = new Retry()
                                                            .SetNumOfRetries(5)
                                                            .SetSleepInBetween(TimeSpan.FromMilliseconds(200))
                                                            .WithLog(_log.Error)
                                                            .RetryOn(ex => ex.Message.StartsWith("LiteDB ENSURE"))
                                                            .OnError(OnLiteDbEnsureError)
                                                            .OnFinalError(() => RepositoryInaccessible?.Invoke(this, $"{_dbLocation}\n{_dbLocation}-log"));
        }

        /// <summary>
        /// Projects only the _id field, so documents are not fully deserialised, and reads each id
        /// back with AsString.
        /// </summary>
        public async Task<List<string>> GetIds<T>() where T : class
        {
            return await SafelyExecuteDbOperationAsync(
                db => GetCollection<T>(db)
                    .Query()
                    .Select("$._id")
                    .ToEnumerable()
                    .Select(x => x["_id"].AsString)
                    .ToList());
        }

        [NotNull]
        public async Task<Option<T>> Get<T>(string id) where T : class
        {
            // Blank ids are rejected before the lock is taken, so they cause no database work and
            // no retries.
            if (string.IsNullOrWhiteSpace(id))
                throw new ArgumentNullException(nameof(id));

            // The nullable lookup result is converted to an Option before the lock is released.
            return await SafelyExecuteDbOperationAsync(db => GetValue<T, string>(db, id).ToOption());
        }

        public async Task<bool> Delete<T>(string id) where T : class
        {
            if (string.IsNullOrWhiteSpace(id))
                throw new ArgumentNullException(nameof(id));

            return await SafelyExecuteDbOperationAsync(db => DeleteValue<T, string>(db, id));
        }

        /// <summary>
        /// An empty option deletes the entry and a present one upserts it, as decided in
        /// UpdateOptionValue.
        /// </summary>
        public async Task Overwrite<T>(string id, Option<T> newValue) where T : class
        {
            if (string.IsNullOrWhiteSpace(id))
                throw new ArgumentNullException(nameof(id));

            await SafelyExecuteDbOperationAsync(db => UpdateOptionValue(db, id, newValue));
        }

        public async Task<bool> Modify<T>(string id, Func<Option<T>, (Option<T>, bool)> modifyFunc) where T : class
        {
            if (string.IsNullOrWhiteSpace(id))
                throw new ArgumentNullException(nameof(id));

            // The read, the callback and the optional write all happen inside one locked
            // operation, so no other repository call can change the value in between. The flag
            // returned by modifyFunc decides whether anything is written and is passed back to the
            // caller. Returning an empty option with true deletes the entry.
            return await SafelyExecuteDbOperationAsync(db =>
            {
                var old = GetValue<T, string>(db, id);
                var (value, _overwriteValue) = modifyFunc(old);

                if (_overwriteValue)
                    UpdateOptionValue(db, id, value);

                return _overwriteValue;
            });
        }

        public async Task<Dictionary<TKey, T>> Get<TKey, T>(Expression<Func<T, bool>>? whereClause)
            where T : class, IId<TKey>
        {
            // SafelyExecuteDbOperationAsync yields null when every retry failed or the database
            // could not be opened, so callers then get an empty dictionary instead.
            return await SafelyExecuteDbOperationAsync(db => GetUnsafe<TKey, T>(db, whereClause)) ?? new Dictionary<TKey, T>();
        }

        public async Task<int> Delete<TKey, T>(params TKey[] ids) where T : class, IId<TKey> =>
            await SafelyExecuteDbOperationAsync(db =>
            {
                try
                {
                    // All deletions share one transaction. The count includes only ids that
                    // existed: ids {a, b, missing} return 2. A null id throws mid-transaction, and
                    // the exception is rethrown into the retry policies.
                    var col = GetCollection<T>(db);
                    db.BeginTrans();

                    var result = ids.Count(id => col.Delete(db.Mapper.Serialize(id ?? throw new ArgumentNullException(nameof(id)))));

                    db.Commit();

                    return result;
                }
                catch (Exception)
                {
                    _db?.Rollback();
                    throw;
                }
            });

        /// <summary>
        /// Writes any number of entities in one transaction, each under its own Id.
        /// </summary>
        public async Task Overwrite<TKey, T>(params T[] newValues) where T : class, IId<TKey>
        {
            await SafelyExecuteDbOperationAsync(db => OverwriteUnsafe<TKey, T>(db, newValues));
        }

        public async Task Modify<TKey, T>(Expression<Func<T, bool>> whereClause, Func<Dictionary<TKey, T>, T[]> modifyFunc)
            where T : class, IId<TKey>
        {
            // The query and the write happen in one locked call. modifyFunc receives the matching
            // rows keyed by Id, and the array it returns is upserted. Rows it leaves out are
            // neither changed nor deleted.
            await SafelyExecuteDbOperationAsync(db => OverwriteUnsafe<TKey, T>(db, modifyFunc(GetUnsafe<TKey, T>(db, whereClause))));
        }

        public async Task Modify<TKey, T>(TKey id, Func<T, T> modifyFunc)
            where T : class, IId<TKey>
        {
            // Loads one entity by id, lets modifyFunc transform it and upserts the result under
            // the result's own Id, not necessarily the id passed in.
            await SafelyExecuteDbOperationAsync(db => OverwriteUnsafe<TKey, T>(db, modifyFunc(GetValue<T, TKey>(db, id)!)));
        }

        /// <summary>
        /// Waits for any running operation before closing, and leaves _db null so a later call
        /// opens the file again.
        /// </summary>
        public async Task Dispose()
        {
            using var _ = await _asyncLock.LockAsync();
            DisposeInternal();
        }

        /// <summary>
        /// Shutdown hook that closes the database exactly as Dispose does.
        /// </summary>
        public async Task Act()
        {
            using var _ = await _asyncLock.LockAsync();
            DisposeInternal();
        }

        /// <summary>
        /// Owns the transaction, so any failure, including a null Id, rolls back every upsert made
        /// so far before rethrowing. It returns Void so it fits the generic operation delegate.
        /// </summary>
        private Void OverwriteUnsafe<TKey, T>(LiteDatabase db, params T[] newValues) where T : class, IId<TKey>
        {
            try
            {
                db.BeginTrans();

                foreach (var item in newValues)
                {
                    UpdateOptionValue(db, item.Id ?? throw new ArgumentNullException(nameof(IId<TKey>.Id)), item.ToOption());
                }

                db.Commit();

                return Void.Singleton;
            }
            catch (Exception)
            {
                db.Rollback();
                throw;
            }
        }

        /// <summary>
        /// Without a filter every document is loaded; with one, the expression goes through
        /// LiteDB's query. ToDictionary throws ArgumentException if two rows share an Id.
        /// </summary>
        private Dictionary<TKey, T> GetUnsafe<TKey, T>(LiteDatabase db, Expression<Func<T, bool>>? whereClause)
            where T : class, IId<TKey>
        {
            var query = whereClause == null ? GetCollection<T>(db).FindAll() : GetCollection<T>(db).Query().Where(whereClause).ToEnumerable();
            return query.ToDictionary(x => x.Id);
        }

        /// <summary>
        /// Closes the database first so its file handles are released, then deletes the main and
        /// -log files under IO retries. It then notifies RepositoryDeleted and opens an empty
        /// database in the same place.
        /// </summary>
        private void DeleteDb(Exception ex, int countOfRetry)
        {
            _log.Error($"Exception while trying to read/write UserSettings, will delete broken file (retry count = {countOfRetry})", ex);

            DisposeInternal();

            _ioOperationRetry.IgnoreIfAllFail(
                () =>
                {
                    if (File.Exists(_dbLocation))
                        File.Delete(_dbLocation);

                    if (File.Exists(_dbLocation + "-log"))
                        File.Delete(_dbLocation + "-log");
                });

            RepositoryDeleted?.Invoke(this, EventArgs.Empty);

            _ioOperationRetry.IgnoreIfAllFail(InitNewDb);
        }

        /// <summary>
        /// Creates the directory and opens the file, creating it if absent. Upgrade lets LiteDB
        /// convert an older file format, and the password is applied to the file.
        /// </summary>
        private void InitNewDb()
        {
            _dbDirectoryPath.EnsureDirectoryExists();

            var connectionString = new ConnectionString
            {
                Filename = _dbLocation,
                Upgrade = true,
                Password = _password
            };

            _db = new LiteDatabase(connectionString);

            // strongly encourage utc date handle
            if (!_db.Pragma("UTC_DATE").AsBoolean)
                _db.Pragma("UTC_DATE", true);
        }

        /// <summary>
        /// Attempts 1 to 3 only close and reopen the file, which keeps its data; from attempt 4 on,
        /// DeleteDb removes it. Reopening is wrapped in both the IO and the data-error retries, and
        /// anything that still escapes is only logged.
        /// </summary>
        private void OnLiteDbEnsureError(Exception ex, int countOfRetry)
        {
            if (countOfRetry > 3) // it is a test to see why in some cases LiteDb can't be recovered
            {
                DeleteDb(ex, countOfRetry);
                return;
            }

            DisposeInternal();

            try
            {
                _dbActionRetryWithDelete.IgnoreIfAllFail(() => _ioOperationRetry.IgnoreIfAllFail(InitNewDb));
            }
            catch (Exception disposeEx)
            {
                _log.Error("Exception at OnLiteDbEnsureError() -> InitNewDb()", disposeEx);
            }
        }

        /// <summary>
        /// The lock is held for the whole Task.Run, so blocking LiteDB work runs off the caller's
        /// thread without overlapping other calls; the database is opened lazily before the
        /// operation runs.
        /// </summary>
        private async Task<T> SafelyExecuteDbOperationAsync<T>(Func<LiteDatabase, T?> operation)
        {
            using var _ = await _asyncLock.LockAsync();
            return await Task.Run(() =>
            {
                // if db is initialized, we want the next db operations executed immediately
                _dbActionRetryWithDelete.IgnoreIfAllFail(() => { _ioOperationRetry.IgnoreIfAllFail(() => { if (_db == null) { InitNewDb(); } }); });
                // If opening failed, _db is still null here and the operation below returns
                // default without calling the delegate.
                return SafelyExecuteDbOperation(operation);
            });
        }

        /// <summary>
        /// Nesting order sets which policy sees an exception first: IO retries innermost, ENSURE
        /// handling next, and data errors with deletion outermost. Each level falls back to default
        /// when its retries are exhausted, so the result can be null for reference types or the
        /// default value for value types.
        /// </summary>
        private T? SafelyExecuteDbOperation<T>(Func<LiteDatabase, T?> operation)
        {
            try
            {
                return _dbActionRetryWithDelete.FallbackIfAllFail(
                    () => _dbEnsureExceptionRetryFirstReInitLaterDelete.FallbackIfAllFail(
                        () => _ioOperationRetry.FallbackIfAllFail(
                            () =>
                            {
                                try
                                {
                                    return _db != null
                                        ? operation(_db)
                                        : default(T);
                                }
                                catch (Exception ex) when (ex is InvalidCastException)
                                {
                                    _log.Warn($"Could not perform db operation {operation.Method} on type {typeof(T)}", null);
                                    throw;
                                }
                            },
                            default),
                        default),
                    default);
            }
            catch (Exception e) when (e is UnauthorizedAccessException || e is System.Security.SecurityException)
            {
                // Access-denied and security errors that escape every policy end the call with
                // default after the log entry and RepositoryInaccessible notification.
                _log.Error("File access exception while trying read/write UserSettings", e);
                RepositoryInaccessible?.Invoke(this, $"{_dbLocation}\n{_dbLocation}-log");
                return default;
            }
        }

        /// <summary>
        /// Dispose failures are only logged, and _db is cleared regardless, so a broken handle does
        /// not block reopening. caller names the invoking method in the log message.
        /// </summary>
        private void DisposeInternal([CallerMemberName] string caller = "")
        {
            try
            {
                _db?.Dispose();
            }
            catch (Exception ex)
            {
                _log.Error($"Exception at {caller}() -> Dispose()", ex);
            }

            _db = null;
        }

        /// <summary>
        /// A present option upserts the value; an empty one deletes that id, and a missing id is
        /// not an error because Delete's result is ignored.
        /// </summary>
        private static Void UpdateOptionValue<T, TKey>(LiteDatabase db, TKey id, Option<T> value) where T : class
        {
            if (value.HasValue)
                UpsertValue(db, id, value.Value!);
            else
                DeleteValue<T, TKey>(db, id);
            return Void.Singleton;
        }

        /// <summary>
        /// Values whose type implements IEnumerable, string included, are kept in a separate
        /// EnumerableWrapper&lt;T&gt; collection. GetValue, UpsertValue and DeleteValue must all
        /// take the same branch for a type, or they would look in different collections.
        /// </summary>
        private static T? GetValue<T, TKey>(LiteDatabase db, TKey id) where T : class
        {
            if (typeof(IEnumerable).IsAssignableFrom(typeof(T)))
            {
                // if data is stored as IEnumerable, we need to use EnumerableWrapper class to reconstruct object
                var result = GetCollection<EnumerableWrapper<T>>(db).FindById(db.Mapper.Serialize(id));
                return result == null ? default : result.Value;
            }

            return GetCollection<T>(db).FindById(db.Mapper.Serialize(id));
        }

        private static void UpsertValue<T, TKey>(LiteDatabase db, TKey id, T value) where T : class
        {
            if (typeof(IEnumerable).IsAssignableFrom(typeof(T)))
            {
                // For example, a List<string> is upserted into the collection named
                // EnumerableWrapper_List_String, with the list stored under the wrapper's Value.
                GetCollection<EnumerableWrapper<T>>(db).Upsert(db.Mapper.Serialize(id), new EnumerableWrapper<T> { Value = value });
                return;
            }

            GetCollection<T>(db).Upsert(db.Mapper.Serialize(id), value);
        }

        private static bool DeleteValue<T, TKey>(LiteDatabase db, TKey id) where T : class
        {
            if (typeof(IEnumerable).IsAssignableFrom(typeof(T)))
                return GetCollection<EnumerableWrapper<T>>(db).Delete(db.Mapper.Serialize(id));

            return GetCollection<T>(db).Delete(db.Mapper.Serialize(id));
        }

        /// <summary>
        /// Non-generic types use LiteDB's default collection name for the type. Generic types get a
        /// name built by GetName, with ObjectId as the auto-id type.
        /// </summary>
        private static ILiteCollection<T> GetCollection<T>(LiteDatabase db)
        {
            if (typeof(T).IsGenericType)
                return db.GetCollection<T>(GetName(typeof(T), new StringBuilder()).ToString(), BsonAutoId.ObjectId);

            return db.GetCollection<T>();
        }

        /// <summary>
        /// Drops the generic arity suffix, appends '_' after each generic type name and appends the
        /// arguments recursively without separators. Example: Dictionary&lt;string,
        /// List&lt;int&gt;&gt; becomes "Dictionary_" + "String" + "List_" + "Int32" =
        /// Dictionary_StringList_Int32.
        /// </summary>
        private static StringBuilder GetName(Type t, StringBuilder sb)
        {
            if (t.IsGenericType)
            {
                sb.Append(t.Name.Substring(0, t.Name.IndexOf('`')));
                sb.Append('_');

                t.GenericTypeArguments.Apply(gt => { GetName(gt, sb); });
            }
            else
            {
                sb.Append(t.Name);
            }

            return sb;
        }

        /// <summary>
        /// The registrations go to BsonMapper.Global, so they apply to every database in the
        /// process that uses the global mapper.
        /// </summary>
        private static void ConfigBsonMapper()
        {
            BsonMapper.Global.RegisterType<Uri>(uri => new BsonValue(uri.ToString()), bson =>
            {
                // Accepts both relative and absolute URIs; any other stored text throws
                // InvalidDataException on read.
                if (!Uri.TryCreate(bson.AsString, UriKind.RelativeOrAbsolute, out var uri))
                    throw new InvalidDataException("Could not create Uri from " + bson.AsString);

                return uri;
            });

            // Stored as local clock ticks plus offset ticks, not as one instant, so the exact
            // offset comes back: 10:00 at +02:00 keeps ticks for 10:00 and an Offset of 2 hours.
            BsonMapper.Global.RegisterType<DateTimeOffset>(dateTimeOffset => new BsonDocument
            {
                ["DateTime"] = dateTimeOffset.DateTime.Ticks,
                ["Offset"] = dateTimeOffset.Offset.Ticks
            }, bson => new DateTimeOffset(bson["DateTime"].AsInt64, TimeSpan.FromTicks(bson["Offset"].AsInt64)));

            // Stored as text and parsed back; IPAddress.Parse throws on malformed text.
            BsonMapper.Global.RegisterType<IPAddress>(ip => new BsonValue(ip.ToString()), bson => IPAddress.Parse(bson.AsString));

            // Also stored as text; Version.Parse throws on malformed text.
            BsonMapper.Global.RegisterType<Version>(version => new BsonValue(version.ToString()), bson => Version.Parse(bson.AsString));

            // A null location is written with NaN coordinates, and reading passes whatever doubles
            // are stored to GeoCoordinate.Create.
            BsonMapper.Global.RegisterType<GeoCoordinate>(location => new BsonDocument
            {
                ["Latitude"] = new BsonValue(location?.Latitude ?? double.NaN),
                ["Longitude"] = new BsonValue(location?.Longitude ?? double.NaN)
            }, bson => GeoCoordinate.Create(
                bson.AsDocument["Latitude"].AsDouble,
                bson.AsDocument["Longitude"].AsDouble));

            // register enums
            // third party dependencies will not initialize (create static constructor) default type mappers
            // this means that private field values needed for mapping would not be acessible
            BsonMapper.Global.ResolveMember += (type, memberInfo, member) =>
            {
                // Only enums that define the value -1 get a name-based mapping, and unknown names
                // read back as -1. For example, a stored name that no longer exists in the enum
                // becomes -1.
                if (member.UnderlyingType.IsEnum && Enum.IsDefined(member.UnderlyingType, -1) && !_dynamicallyRegisteredTypes.Contains(member.UnderlyingType))
                {
                    var enumType = member.UnderlyingType;
                    BsonMapper.Global.RegisterType(enumType, x => new BsonValue(x.ToString()),
                        x => Enum.IsDefined(enumType, x.AsString) ? Enum.Parse(enumType, x.AsString) : Enum.ToObject(enumType, -1));

                    _dynamicallyRegisteredTypes.Add(enumType);
                    return;
                }

                // register option<T>
                if (!member.DataType.IsGenericType || member.DataType.GetGenericTypeDefinition() != typeof(Option<>))
                    return;

                // These reflection lookups run once per resolved member and are captured by the
                // delegates below: the FakeOption<T> type, its Value setter, Option<T>.None and
                // Option<T>.Some.
                var fakeOptionGenericType = typeof(FakeOption<>).MakeGenericType(member.DataType.GenericTypeArguments[0]);
                var fakeOptionValueSetMethod = fakeOptionGenericType.GetProperty("Value", BindingFlags.Instance | BindingFlags.Public).GetSetMethod();
                var optionNone = member.DataType.GetProperty("None", BindingFlags.Static | BindingFlags.Public).GetGetMethod().Invoke(null, null);
                var optionSomeMethod = member.DataType.GetMethod("Some", BindingFlags.Static | BindingFlags.Public);

                // Delegate.Combine keeps any existing serializer, but a multicast delegate returns
                // the last delegate's result, so this one decides what is stored. An option is
                // written as a document {Value: x}, with null for an empty option.
                member.Serialize = (Func<object, BsonMapper, BsonValue>)Delegate.Combine(member.Serialize, new Func<object, BsonMapper, BsonValue>((o, mapper) =>
                {
                    var fakeObject = Activator.CreateInstance(fakeOptionGenericType);
                    fakeOptionValueSetMethod.Invoke(fakeObject, new object?[] { ((dynamic)o).HasValue ? ((dynamic)o).Value : null });
                    return mapper.ToDocument(fakeObject);
                }));

                member.Deserialize = (Func<BsonValue, BsonMapper, object>)Delegate.Combine(member.Deserialize, new Func<BsonValue, BsonMapper, object>((v, mapper) =>
                {
                    // Accepts both the wrapped document form and a bare value. A document without
                    // Value, or a value that deserialises to null, yields None: {Value: "a"} gives
                    // Some("a"), and {} gives None.
                    var actualObjectValue = v.IsDocument ? ((BsonDocument)v).TryGetValue("Value", out var value) ? value : BsonValue.Null : v;
                    var valueObject = mapper.Deserialize(fakeOptionGenericType.GenericTypeArguments[0], actualObjectValue);
                    return valueObject != null ? optionSomeMethod.Invoke(null, new[] { valueObject }) : optionNone;
                }));
            };
        }

        /// <summary>
        /// Document shape used to write Option&lt;T&gt; members with a single Value field; its
        /// public members exist for BsonMapper.
        /// </summary>
        [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
        private class FakeOption<T>
            where T : class
        {
            public T? Value { get; set; }
        }

        /// <summary>
        /// Document shape that holds an enumerable value under Value, so collections can be stored
        /// as documents with an id.
        /// </summary>
        [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
        private class EnumerableWrapper<T>
            where T : class
        {
            public T? Value { get; set; }
        }
    }
}
