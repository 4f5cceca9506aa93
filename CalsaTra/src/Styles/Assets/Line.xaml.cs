/*
 * Code-behind for the Line control; the constructor only loads its XAML.
 */
namespace CalsaTra.Styles.Assets;

public partial class Line
{
    public Line()
    {
        InitializeComponent();
    }
}
