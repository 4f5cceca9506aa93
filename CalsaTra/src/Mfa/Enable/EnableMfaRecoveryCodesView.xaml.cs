/*
 * WPF user control holding no logic; its constructor only loads the XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace CalsaTra.Mfa.Enable;

public partial class EnableMfaRecoveryCodesView : UserControl
{
    public EnableMfaRecoveryCodesView()
    {
        InitializeComponent();
    }
}
