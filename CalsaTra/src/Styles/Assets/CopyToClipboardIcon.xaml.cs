/*
 * Code-behind for the CopyToClipboardIcon control; the constructor only loads its XAML.
 */
namespace CalsaTra.Styles.Assets;

public partial class CopyToClipboardIcon
{
    public CopyToClipboardIcon()
    {
        InitializeComponent();
    }
}
