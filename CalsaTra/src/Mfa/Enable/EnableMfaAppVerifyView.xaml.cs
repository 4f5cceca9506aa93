/*
 * WPF user control whose constructor just loads its XAML-declared layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace CalsaTra.Mfa.Enable;

public partial class EnableMfaAppVerifyView : UserControl
{
    public EnableMfaAppVerifyView()
    {
        InitializeComponent();
    }
}
