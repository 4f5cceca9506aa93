using System.Windows.Controls;

namespace CalsaTra.Styles.Animations
{
    /// <summary>
    /// Loading indicator shown while a call runs; its look comes from the app's styles.
    /// </summary>
    public class B2BLoadingIcon : Control
    {
    }
}
