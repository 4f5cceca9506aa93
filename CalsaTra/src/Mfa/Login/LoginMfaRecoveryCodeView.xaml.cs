/*
 * WPF user control code-behind; construction loads the control's XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace CalsaTra.Mfa.Login;

public partial class LoginMfaRecoveryCodeView : UserControl
{
    public LoginMfaRecoveryCodeView()
    {
        InitializeComponent();
    }
}
