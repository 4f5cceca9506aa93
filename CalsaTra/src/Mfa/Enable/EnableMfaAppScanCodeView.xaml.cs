/*
 * WPF user control; the constructor only builds the layout from XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace CalsaTra.Mfa.Enable;

public partial class EnableMfaAppScanCodeView : UserControl
{
    public EnableMfaAppScanCodeView()
    {
        InitializeComponent();
    }
}
