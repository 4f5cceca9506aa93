/*
 * Code-behind for the ArrowDownIcon control; the constructor only loads its XAML.
 */
namespace CalsaTra.Styles.Assets;

public partial class ArrowDownIcon
{
    public ArrowDownIcon()
    {
        InitializeComponent();
    }
}
