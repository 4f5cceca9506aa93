/*
 * Code-behind for the ChromeIcon control; the constructor only loads its XAML.
 */
namespace CalsaTra.Styles.Assets;

public partial class ChromeIcon
{
    public ChromeIcon()
    {
        InitializeComponent();
    }
}
