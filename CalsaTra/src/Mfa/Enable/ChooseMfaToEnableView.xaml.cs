/*
 * WPF user control whose constructor only loads its XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace CalsaTra.Mfa.Enable;

public partial class ChooseMfaToEnableView : UserControl
{
    public ChooseMfaToEnableView()
    {
        InitializeComponent();
    }
}
