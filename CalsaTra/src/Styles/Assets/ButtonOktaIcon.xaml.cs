/*
 * Code-behind for the ButtonOktaIcon control; the constructor only loads its XAML.
 */
namespace CalsaTra.Styles.Assets;

public partial class ButtonOktaIcon
{
    public ButtonOktaIcon()
    {
        InitializeComponent();
    }
}
