/*
 * Code-behind for the ButtonOneLoginIcon control; the constructor only loads its XAML.
 */
namespace CalsaTra.Styles.Assets;

public partial class ButtonOneLoginIcon
{
    public ButtonOneLoginIcon()
    {
        InitializeComponent();
    }
}
