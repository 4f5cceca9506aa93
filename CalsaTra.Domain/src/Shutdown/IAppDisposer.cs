/*
 * Single-method contract for releasing application resources, called synchronously.
 */
namespace CalsaTra.Domain.Shutdown
{
    public interface IAppDisposer
    {
        void ReleaseResources();
    }
}
