using System.Threading.Tasks;

namespace CalsaTra.Domain.Repository.Migrations
{
    public interface IDbMigrator
    {
        Task ApplyMigrations();
    }
}
