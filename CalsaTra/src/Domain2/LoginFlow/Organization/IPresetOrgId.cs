/*
 * Supplies a preset organization ID asynchronously; the result may be null.
 */
using System.Threading.Tasks;

namespace CalsaTra.Domain2.LoginFlow.Organization
{
    public interface IPresetOrgId
    {
        Task<string?> Get();
    }
}
