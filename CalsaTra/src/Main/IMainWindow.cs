/*
 * Contract that exposes only whether the main window is visible.
 */
namespace CalsaTra.Main
{
    public interface IMainWindow
    {
        bool IsVisible { get; }
    }
}
