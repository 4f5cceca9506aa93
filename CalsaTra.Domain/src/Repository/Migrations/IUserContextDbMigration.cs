using System;
using System.Threading.Tasks;

namespace CalsaTra.Domain.Repository.Migrations
{
    /// <summary>
    /// Migrations run once per user each, ordered by Timestamp and remembered by Id.
    /// </summary>
    public interface IUserContextDbMigration
    {
        string Id { get; }
        DateTime Timestamp { get; }
        Task Migrate(IUserSettingsAndCacheRepository repository);
    }
}
