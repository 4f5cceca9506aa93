/*
 * Asynchronously supplies a preset organization ID as a string.
 */
using System.Threading.Tasks;

namespace CalsaTra.Domain.Organizations
{
    public interface IPresetOrgId
    {
        Task<string> Get();
    }
}
