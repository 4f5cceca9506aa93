/*
 * Code-behind for the Okta login view; it only loads the XAML-defined controls.
 */
using System.Windows.Controls;

namespace CalsaTra.Authentication.LoginMethods.Okta
{
    public partial class OktaLoginView : UserControl
    {
        public OktaLoginView()
        {
            InitializeComponent();
        }
    }
}
