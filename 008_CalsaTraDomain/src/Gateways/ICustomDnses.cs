using System.Threading.Tasks;

namespace CalsaTra.Domain.Gateways
{
    public interface ICustomDnses
    {
        Task StartRefresh();
    }
}
