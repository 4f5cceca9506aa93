/*
 * Code-behind for the OneLogin view; it only loads the XAML-defined controls.
 */
using System.Windows.Controls;

namespace CalsaTra.Authentication.LoginMethods.OneLogin
{
    public partial class OneLoginView : UserControl
    {
        public OneLoginView()
        {
            InitializeComponent();
        }
    }
}
