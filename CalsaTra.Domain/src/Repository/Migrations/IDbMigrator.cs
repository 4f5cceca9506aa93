using System.Threading.Tasks;

namespace CalsaTra.Domain.Repository.Migrations
{
    /// <summary>
    /// Applies the database migrations not yet applied.
    /// </summary>
    public interface IDbMigrator
    {
        Task ApplyMigrations();
    }
}
