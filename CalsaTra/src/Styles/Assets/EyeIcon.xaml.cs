/*
 * Code-behind for the EyeIcon control; the constructor only loads its XAML.
 */
namespace CalsaTra.Styles.Assets;

public partial class EyeIcon
{
    public EyeIcon()
    {
        InitializeComponent();
    }
}
