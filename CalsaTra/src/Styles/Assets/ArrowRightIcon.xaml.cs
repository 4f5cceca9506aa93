/*
 * Code-behind for the ArrowRightIcon control; the constructor only loads its XAML.
 */
namespace CalsaTra.Styles.Assets;

public partial class ArrowRightIcon
{
    public ArrowRightIcon()
    {
        InitializeComponent();
    }
}
