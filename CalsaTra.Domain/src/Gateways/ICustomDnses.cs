using System.Threading.Tasks;

namespace CalsaTra.Domain.Gateways
{
    /// <summary>
    /// Starts refreshing the custom DNS servers per gateway.
    /// </summary>
    public interface ICustomDnses
    {
        Task StartRefresh();
    }
}
