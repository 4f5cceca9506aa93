/*
 * Defines a configuration whose only operation is deleting it.
 */
namespace CalsaTra.Service.Domain.ExternallyManagedConfig
{
    public interface IExternallyManagedConfig
    {
        void Delete();
    }
}
