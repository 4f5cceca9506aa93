using System.Threading.Tasks;

namespace CalsaTra.Domain.AutoConnect
{
    /// <summary>
    /// Connects to the auto-connect gateway unless a connection is already active.
    /// </summary>
    public interface IAutomaticConnection
    {
        Task EnsureConnection();
    }
}
