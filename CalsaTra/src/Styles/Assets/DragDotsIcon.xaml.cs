/*
 * Code-behind for the DragDotsIcon control; the constructor only loads its XAML.
 */
namespace CalsaTra.Styles.Assets;

public partial class DragDotsIcon
{
    public DragDotsIcon()
    {
        InitializeComponent();
    }
}
