/*
 * Contract with a single synchronous NotifyReady signal that returns nothing.
 */
namespace CalsaTra.Boot.DbMigrationToService
{
    public interface IDbMigrateToService
    {
        void NotifyReady();
    }
}
