/*
 * Code-behind for the Link control; the constructor only loads its XAML.
 */
namespace CalsaTra.Styles.Assets;

public partial class Link
{
    public Link()
    {
        InitializeComponent();
    }
}
