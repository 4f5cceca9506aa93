/*
 * Exercises the LiteDB-backed repository against a real database file in a temp folder, opened
 * with a password. xUnit builds a new instance per test, so each test starts from an empty
 * database. Dispose awaits the repository's shutdown before it removes the folder. The tests cover
 * values stored by id and type, Option handling, list values, conditional Modify, shutdown during
 * a write, the multi-row interface and the caching decorator. Tests that check _log expect the
 * repository to have logged nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Repository;
using CalsaTra.Common.Infra.Repository;
using DalnoTro.Utils;

namespace CalsaTra.Common.Infra.Tests
{
    public class LiteDbRepositoryTests : IDisposable
    {
        /// <summary>
        /// Unknown at -1 makes Basic 0 and Premium 1, so a stored Premium is not the enum's default
        /// and a round trip can tell it apart.
        /// </summary>
        public enum Tier { Unknown = -1, Basic, Premium }

        /// <summary>
        /// Mixes plain strings, Options (one nesting the class's own type) and the types the test
        /// name calls registered, so one round trip covers each kind.
        /// </summary>
        public class Profile
        {
            public string Name { get; set; }
            public Option<string> Nickname { get; set; }
            public Option<Profile> Manager { get; set; }
            public GeoCoordinate Location { get; set; }
            public IPAddress Dns { get; set; }
            public Version AppVersion { get; set; }
            public Tier Tier { get; set; }
        }

        /// <summary>
        /// Implementing IId lets the multi-row API key each row by its Id.
        /// </summary>
        public class Row : IId<string>
        {
            public string Id { get; set; }
            public int Count { get; set; }
        }

        private readonly TempFolder _folder = new TempFolder();
        private readonly RecordingLog _log = new RecordingLog();
        private readonly LiteDbRepository _repository;

        public LiteDbRepositoryTests()
        {
            // The database folder does not exist yet: the repository creates it.
            _repository = new LiteDbRepository(_log, new LiteDbRepository.Options(Path.Combine(_folder.Path, "db", "data.db"), "secret"));
        }

        public void Dispose()
        {
            // Shutdown is awaited first, so the repository has finished before its folder is
            // deleted.
            _repository.Dispose().Wait();
            _folder.Dispose();
        }

        [Fact]
        public async Task Overwrite_ThenGet_RoundTripsOptionsAndRegisteredTypes()
        {
            var profile = new Profile
            {
                Name = "ann",
                Nickname = "annie",
                Manager = Option<Profile>.None,
                Location = GeoCoordinate.Create(54.68, 25.28).Value,
                Dns = IPAddress.Parse("192.0.2.53"),
                AppVersion = new Version(1, 2, 3),
                Tier = Tier.Premium
            };

            // The explicit cast fixes T as Profile; C# type inference does not consider the
            // implicit conversion to Option.
            await _repository.Overwrite("me", (Option<Profile>)profile);
            var read = (await _repository.Get<Profile>("me")).Value;

            Assert.Equal("ann", read.Name);
            Assert.Equal(Option<string>.Some("annie"), read.Nickname);
            Assert.False(read.Manager.HasValue);
            Assert.Equal(54.68, read.Location.Latitude);
            Assert.Equal(25.28, read.Location.Longitude);
            Assert.Equal(profile.Dns, read.Dns);
            Assert.Equal(profile.AppVersion, read.AppVersion);
            Assert.Equal(Tier.Premium, read.Tier);
            // After a single write the id list is exactly "me".
            Assert.Equal(new List<string> { "me" }, await _repository.GetIds<Profile>());
            Assert.Empty(_log.Lines);
        }

        [Fact]
        public async Task MissingValue_AndOverwriteWithNone_ReadAsNone()
        {
            Assert.False((await _repository.Get<Profile>("nobody")).HasValue);

            await _repository.Overwrite("me", (Option<Profile>)new Profile { Name = "ann" });
            // Overwriting with None removes the value, so the Delete below finds nothing and
            // returns false.
            await _repository.Overwrite("me", Option<Profile>.None);

            Assert.False((await _repository.Get<Profile>("me")).HasValue);
            Assert.False(await _repository.Delete<Profile>("me"));
        }

        [Fact]
        public async Task Enumerables_AreStoredThroughTheWrapper()
        {
            // A list is expected to round-trip through the same calls as a class value; Delete
            // then reports true once, and Get gives None.
            await _repository.Overwrite("names", (Option<List<string>>)new List<string> { "a", "b" });

            Assert.Equal(new List<string> { "a", "b" }, (await _repository.Get<List<string>>("names")).Value);
            Assert.True(await _repository.Delete<List<string>>("names"));
            Assert.False((await _repository.Get<List<string>>("names")).HasValue);
        }

        [Fact]
        public async Task Modify_WritesOnlyWhenTheFlagIsSet()
        {
            await _repository.Overwrite("me", (Option<Profile>)new Profile { Name = "ann" });

            // With the flag false the returned value is discarded: Modify returns false and the
            // stored name stays "ann".
            Assert.False(await _repository.Modify<Profile>("me", old => (new Profile { Name = "ignored" }, false)));
            Assert.Equal("ann", (await _repository.Get<Profile>("me")).Value.Name);

            // old is the stored value; with the flag true, "ann" + "!" = "ann!" is written.
            Assert.True(await _repository.Modify<Profile>("me", old => (new Profile { Name = old.Value.Name + "!" }, true)));
            Assert.Equal("ann!", (await _repository.Get<Profile>("me")).Value.Name);
        }

        [Fact]
        public async Task ShutdownDuringAWrite_WaitsForTheWriteAndKeepsIt()
        {
            await _repository.Overwrite("me", (Option<Profile>)new Profile { Name = "ann" });
            await _repository.Overwrite("boss", (Option<Profile>)new Profile { Name = "eve" });
            // Two events hand control back and forth: inside signals that the modify callback is
            // running, and release lets it finish.
            using var inside = new System.Threading.ManualResetEventSlim();
            using var release = new System.Threading.ManualResetEventSlim();

            // The callback blocks until release is set, so the write is still in progress when
            // shutdown starts.
            var write = _repository.Modify<Profile>("me", old => { inside.Set(); release.Wait(); return (new Profile { Name = "bob" }, true); });
            inside.Wait();
            // Shutdown starts while the write is blocked; the test expects it to wait for the
            // write rather than cut it off.
            var shutdown = _repository.Act();
            // Only now can the callback return and the write complete.
            release.Set();
            await shutdown;

            Assert.True(await write);
            // The modified record and the untouched one are both present afterwards.
            Assert.Equal("bob", (await _repository.Get<Profile>("me")).Value.Name);
            Assert.Equal("eve", (await _repository.Get<Profile>("boss")).Value.Name);
            Assert.Empty(_log.Lines);
        }

        [Fact]
        public async Task BlankId_IsRejected()
        {
            // An id of only whitespace counts as blank and throws ArgumentNullException, not
            // ArgumentException.
            await Assert.ThrowsAsync<ArgumentNullException>(() => _repository.Get<Profile>(" "));
        }

        [Fact]
        public async Task MultiRow_OverwriteQueryModifyDelete()
        {
            IMultiRowRepository rows = _repository;
            // Both rows are written in one call, keyed by their own Id.
            await rows.Overwrite<string, Row>(new Row { Id = "a", Count = 1 }, new Row { Id = "b", Count = 5 });

            // Only "b" has a Count above 2 (5 against 1), so it is the only key returned.
            var big = await rows.Get<string, Row>(r => r.Count > 2);
            Assert.Equal(new[] { "b" }, big.Keys);

            // Here Modify receives the row and returns it changed, with no change flag, unlike the
            // single-value Modify.
            await rows.Modify<string, Row>("a", r => { r.Count = 10; return r; });
            Assert.Equal(10, (await rows.Get<string, Row>())["a"].Count);

            // Three ids are asked for but only two exist, so the count is 2; the missing "c" is
            // not an error.
            Assert.Equal(2, await rows.Delete<string, Row>("a", "b", "c"));
            Assert.Empty(await rows.Get<string, Row>());
        }

        [Fact]
        public async Task CacheDecorator_ServesCachedReadsUntilItsOwnWrite()
        {
            // The decorator wraps the same repository, so writes made straight to _repository
            // bypass its cache.
            var cached = new RepositoryCacheDecorator(_repository);
            // This first read caches None for "me".
            Assert.False((await cached.Get<Profile>("me")).HasValue);

            await _repository.Overwrite("me", (Option<Profile>)new Profile { Name = "behind the cache" });
            // The direct write is not seen; the cached None is still served.
            Assert.False((await cached.Get<Profile>("me")).HasValue);

            // Even a Modify that reports no change is expected to refresh the cache, so the next
            // read shows the value written behind it.
            await cached.Modify<Profile>("me", old => (old, false));
            Assert.Equal("behind the cache", (await cached.Get<Profile>("me")).Value.Name);

            await cached.Overwrite("me", (Option<Profile>)new Profile { Name = "ann" });
            Assert.Equal("ann", (await cached.Get<Profile>("me")).Value.Name);

            Assert.True(await cached.Delete<Profile>("me"));
            // After a Delete through the decorator, the next read gives None, not a stale cached
            // value.
            Assert.False((await cached.Get<Profile>("me")).HasValue);
        }
    }
}
