using System.Windows.Controls;

namespace CalsaTra.Styles.Controls
{
    /// <summary>
    /// Items host for a list of options, such as the VPN protocols.
    /// </summary>
    public class AccessibleItemsControl : ItemsControl
    {
    }
}
