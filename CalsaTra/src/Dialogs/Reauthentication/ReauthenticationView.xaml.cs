/*
 * Code-behind for the reauthentication window: one handler minimizes it, and another puts focus
 * back on the code input after a resend click.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using CalsaTra.General.Screens;

namespace CalsaTra.Dialogs.Reauthentication;

public partial class ReauthenticationView : B2BWindow
{
    public ReauthenticationView()
    {
        InitializeComponent();
    }

    private void MinimizeWindow(object sender, RoutedEventArgs e)
    {
        WindowState = WindowState.Minimized;
    }

    private void OnResendClick(object sender, RoutedEventArgs e)
    {
        // Queued at Input priority so the focus moves after the click has been handled.
        Dispatcher.BeginInvoke((() => { VerificationCodeInput.FocusFirstChar(); }), DispatcherPriority.Input);
    }
}
