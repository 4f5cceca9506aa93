/*
 * Code-behind for the ExitIcon control; the constructor only loads its XAML.
 */
namespace CalsaTra.Styles.Assets;

public partial class ExitIcon
{
    public ExitIcon()
    {
        InitializeComponent();
    }
}
