/*
 * Code-behind for the ButtonEntraIdIcon control; the constructor only loads its XAML.
 */
namespace CalsaTra.Styles.Assets;

public partial class ButtonEntraIdIcon
{
    public ButtonEntraIdIcon()
    {
        InitializeComponent();
    }
}
