using System;
using System.Threading.Tasks;

namespace CalsaTra.Domain.Repository.Migrations
{
    /// <summary>
    /// Migrations run once each, ordered by Timestamp and remembered by Id.
    /// </summary>
    public interface IAppContextDbMigration
    {
        string Id { get; }
        DateTime Timestamp { get; }
        Task Migrate(IAppContextRepository repository);
    }
}
