/*
 * Contract for enabling or disabling the app's automatic start, asynchronously.
 */
using System.Threading.Tasks;

namespace CalsaTra.Domain.AutoStart
{
    public interface IAutoStart
    {
        Task EnableAutoStart();
        Task DisableAutoStart();
    }
}
