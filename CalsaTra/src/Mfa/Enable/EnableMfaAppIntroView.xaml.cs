/*
 * WPF user control with no logic beyond loading its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace CalsaTra.Mfa.Enable;

public partial class EnableMfaAppIntroView : UserControl
{
    public EnableMfaAppIntroView()
    {
        InitializeComponent();
    }
}
