using System.Windows.Controls;

namespace CalsaTra.Authentication.LoginMethods.Multiple
{
    public partial class MultipleLoginView : UserControl
    {
        /// <summary>
        /// View for MultipleLoginViewModel. It lists the authentication methods.
        /// </summary>
        public MultipleLoginView()
        {
            InitializeComponent();
        }
    }
}
