/*
 * One uninstall step; Program calls Run on each selected one and ignores any exception it throws.
 */
namespace CalsaTra.Uninstall.UninstallActions
{
    public interface IUninstallAction
    {
        void Run();
    }
}
