/*
 * Code-behind for the SMS verification control; on resend click it queues focusing the code
 * input's first character at Input dispatcher priority.
 */
using System.Windows;
using System.Windows.Controls;

namespace CalsaTra.Mfa.Enable;

public partial class EnableMfaSmsVerifyView : UserControl
{
    public EnableMfaSmsVerifyView()
    {
        InitializeComponent();
    }

    private void OnResendClick(object sender, RoutedEventArgs e)
    {
        Dispatcher.BeginInvoke(() => { VerificationCodeInput.FocusFirstChar(); }, System.Windows.Threading.DispatcherPriority.Input);
    }
}
