/*
 * Code-behind for a UserControl whose constructor does nothing beyond calling InitializeComponent
 * to load its XAML content.
 */
using System.Windows.Controls;
using static CalsaTra.AttachedProperties.Accessibility;

namespace CalsaTra.Authentication.LoginMethods.Google
{
    public partial class GoogleLoginView : UserControl
    {
        public GoogleLoginView()
        {
            InitializeComponent();
        }
    }
}
