/*
 * Code-behind for the DownIcon control; the constructor only loads its XAML.
 */
namespace CalsaTra.Styles.Assets;

public partial class DownIcon
{
    public DownIcon()
    {
        InitializeComponent();
    }
}
