/*
 * Code-behind for the EyeCrossedIcon control; the constructor only loads its XAML.
 */
namespace CalsaTra.Styles.Assets;

public partial class EyeCrossedIcon
{
    public EyeCrossedIcon()
    {
        InitializeComponent();
    }
}
