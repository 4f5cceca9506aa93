/*
 * Declares two empty classes, ShowAppCmd and ShutdownAppCmd, that carry no data.
 */
namespace CalsaTra.Shell
{
    public class ShowAppCmd
    {
    }

    public class ShutdownAppCmd
    {
    }
}
