/*
 * Contract exposing a single read-only flag, IsActive, for the current connection.
 */
namespace CalsaTra.Domain2.VpnStatus;

public interface ICurrentConnection
{
    bool IsActive { get; }
}
