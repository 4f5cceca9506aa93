/*
 * Turns a click on one of the listed authentication methods into the matching navigation command,
 * which the view model publishes together with the click's event arguments.
 */
using System.Windows;
using System.Windows.Controls;
using CalsaTra.Authentication.Events;
using CalsaTra.Domain2.LoginFlow;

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

        /// <summary>
        /// The chosen method is read from the clicked element's data context, which is the list
        /// item it was generated for.
        /// </summary>
        private void SelectMethod(object sender, RoutedEventArgs e)
        {
            // Does nothing unless this view is bound to the view model and the sender carries an
            // authentication method value.
            if (DataContext is MultipleLoginViewModel viewModel && sender is FrameworkElement { DataContext: AuthenticationMethodType type })
            {
                // Any method value without its own case falls back to the email and password
                // command.
                viewModel.PublishMessage(type switch
                {
                    AuthenticationMethodType.Google => new GoToGoogleCmd(),
                    AuthenticationMethodType.AzureAd => new GoToAzureCmd(),
                    AuthenticationMethodType.Okta => new GoToOktaCmd(),
                    AuthenticationMethodType.OneLogin => new GoToOneLoginCmd(),
                    AuthenticationMethodType.Jumpcloud => new GoToJumpCloudCmd(),
                    _ => new GoToEmailPasswordCmd(),
                }, e);
            }
        }
    }
}
