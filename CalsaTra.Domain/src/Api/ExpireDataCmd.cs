/*
 * Empty command type; handling it in ExpiringDataRefresh<T> schedules a refresh in 10 ms.
 */
namespace CalsaTra.Domain.Api
{
    public class ExpireDataCmd<T>
    {
    }
}
