/*
 * Contract with one synchronous call, ReleaseResources, that takes no input and returns nothing.
 */
namespace CalsaTra.Domain2.Shutdown;

public interface IAppDisposer
{
    void ReleaseResources();
}
