/*
 * Service message with no fields, in the database migration message group.
 */
using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.DbMigrationToService
{
    [ExcludeFromCodeCoverage]
    public class StartDbMigration : IServiceMessage
    {
    }
}
