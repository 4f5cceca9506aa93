using System.Windows.Controls;

namespace CalsaTra.Styles.Controls
{
    /// <summary>
    /// Content host for a conducted screen, such as a settings tab.
    /// </summary>
    public class AccessibleContentControl : ContentControl
    {
    }
}
