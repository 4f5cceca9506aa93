/*
 * Code-behind that, after a resend click, returns focus to the first character of the code input.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace CalsaTra.Mfa.Login;

public partial class LoginMfaSmsView : UserControl
{
    public LoginMfaSmsView()
    {
        InitializeComponent();
    }

    private void OnResendClick(object sender, RoutedEventArgs e)
    {
        // Queued at Input priority instead of running inside the click handler itself.
        Dispatcher.BeginInvoke(
            new System.Action(() => { VerificationCodeInput.FocusFirstChar(); }),
            DispatcherPriority.Input);
    }
}
