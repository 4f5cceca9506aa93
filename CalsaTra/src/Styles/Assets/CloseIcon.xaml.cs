/*
 * Code-behind for the CloseIcon control; the constructor only loads its XAML.
 */
namespace CalsaTra.Styles.Assets;

public partial class CloseIcon
{
    public CloseIcon()
    {
        InitializeComponent();
    }
}
