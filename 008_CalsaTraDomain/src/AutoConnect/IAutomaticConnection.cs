using System.Threading.Tasks;

namespace CalsaTra.Domain.AutoConnect
{
    public interface IAutomaticConnection
    {
        Task EnsureConnection();
    }
}
