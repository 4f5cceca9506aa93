/*
 * Declares GoToServiceLogsCmd with no members, so it carries no data or behaviour.
 */
namespace CalsaTra.Infrastructure.Log
{
    public class GoToServiceLogsCmd
    {
    }
}
