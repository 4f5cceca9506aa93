/*
 * Contract returning a large System.Drawing Icon for a relative path.
 */
using System.Drawing;

namespace CalsaTra.OsNotifications
{
    public interface IIconFromPath
    {
        Icon GetLargeIcon(string customIconRelativePath);
    }
}
