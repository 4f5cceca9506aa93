/*
 * Shows a text message through the operating system and returns a boolean result.
 */
namespace CalsaTra.Service.Domain.OsMessageBox
{
    public interface IOsMessageBox
    {
        bool Show(string message);
    }
}
