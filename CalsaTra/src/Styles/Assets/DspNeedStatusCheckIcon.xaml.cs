/*
 * Code-behind for the DspNeedStatusCheckIcon control; the constructor only loads its XAML.
 */
namespace CalsaTra.Styles.Assets;

public partial class DspNeedStatusCheckIcon
{
    public DspNeedStatusCheckIcon()
    {
        InitializeComponent();
    }
}
