/*
 * Code-behind for the DspIsBlockedIcon control; the constructor only loads its XAML.
 */
namespace CalsaTra.Styles.Assets;

public partial class DspIsBlockedIcon
{
    public DspIsBlockedIcon()
    {
        InitializeComponent();
    }
}
