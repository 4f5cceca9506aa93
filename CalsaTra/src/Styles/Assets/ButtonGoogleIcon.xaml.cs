/*
 * Code-behind for the ButtonGoogleIcon control; the constructor only loads its XAML.
 */
namespace CalsaTra.Styles.Assets;

public partial class ButtonGoogleIcon
{
    public ButtonGoogleIcon()
    {
        InitializeComponent();
    }
}
