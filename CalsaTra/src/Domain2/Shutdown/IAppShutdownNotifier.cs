/*
 * Contract whose single call, NotifyAndWait, is synchronous, so callers cannot await it.
 */
namespace CalsaTra.Domain2.Shutdown;

public interface IAppShutdownNotifier
{
    void NotifyAndWait();
}
