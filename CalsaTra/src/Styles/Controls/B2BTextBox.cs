using System.Windows.Controls;

namespace CalsaTra.Styles.Controls
{
    /// <summary>
    /// Text box of the app's forms; its look comes from the app's styles.
    /// </summary>
    public class B2BTextBox : TextBox
    {
    }
}
