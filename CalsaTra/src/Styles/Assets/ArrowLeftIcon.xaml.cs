/*
 * Code-behind for the ArrowLeftIcon control; the constructor only loads its XAML.
 */
namespace CalsaTra.Styles.Assets;

public partial class ArrowLeftIcon
{
    public ArrowLeftIcon()
    {
        InitializeComponent();
    }
}
