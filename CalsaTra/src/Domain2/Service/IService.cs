/*
 * Service control contract with a single asynchronous Restart.
 */
using System.Threading.Tasks;

namespace CalsaTra.Domain2.Service
{
    public interface IService
    {
        Task Restart();
    }
}
