/*
 * WPF user control code-behind; the constructor builds its XAML-defined layout through
 * InitializeComponent.
 */
using CalsaTra.Styles.Animations;
using System.Windows;
using System.Windows.Controls;

namespace CalsaTra.Mfa.Login;

public partial class LoginMfaAppView : UserControl
{
    public LoginMfaAppView()
    {
        InitializeComponent();
    }
}
