/*
 * Receives one text message per call; SecureFolder reports each step and failure through it.
 */
namespace CalsaTra.Install.Shared
{
    public interface ILog
    {
        void Log(string message);
    }
}
