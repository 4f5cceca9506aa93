/*
 * Code-behind for the DownloadIcon control; the constructor only loads its XAML.
 */
namespace CalsaTra.Styles.Assets;

public partial class DownloadIcon
{
    public DownloadIcon()
    {
        InitializeComponent();
    }
}
