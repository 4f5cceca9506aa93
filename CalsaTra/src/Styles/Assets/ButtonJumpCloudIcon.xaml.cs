/*
 * Code-behind for the ButtonJumpCloudIcon control; the constructor only loads its XAML.
 */
namespace CalsaTra.Styles.Assets;

public partial class ButtonJumpCloudIcon
{
    public ButtonJumpCloudIcon()
    {
        InitializeComponent();
    }
}
