/*
 * Code-behind of the SMS phone-number step; it only loads its XAML.
 */
using System.Windows.Controls;

namespace CalsaTra.Mfa.Enable;

public partial class EnableMfaSmsPhoneNumberView : UserControl
{
    public EnableMfaSmsPhoneNumberView()
    {
        InitializeComponent();
    }
}
