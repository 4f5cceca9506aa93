/*
 * Code-behind for the ButtonPasswordIcon control; the constructor only loads its XAML.
 */
namespace CalsaTra.Styles.Assets;

public partial class ButtonPasswordIcon
{
    public ButtonPasswordIcon()
    {
        InitializeComponent();
    }
}
