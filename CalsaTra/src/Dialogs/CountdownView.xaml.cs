/*
 * Code-behind for a WPF user control; it only loads its XAML markup.
 */
using System.Windows.Controls;

namespace CalsaTra.Dialogs;

public partial class CountdownView : UserControl
{
    public CountdownView()
    {
        InitializeComponent();
    }
}
