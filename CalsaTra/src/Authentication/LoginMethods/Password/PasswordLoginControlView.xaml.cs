/*
 * Code-behind that connects the WPF PasswordBox to the password view model: the typed
 * SecurePassword is pushed into the model on each change, and a binding from the model's Password
 * back to the box lets its data errors show there.
 */
using System.Security;
using System.Windows;
using System.Windows.Data;

namespace CalsaTra.Authentication.LoginMethods.Password
{
    public partial class PasswordLoginControlView
    {
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.RegisterAttached(
            "Password", 
            typeof(SecureString), 
            typeof(PasswordLoginControlView)
        );

        public PasswordLoginControlView()
        {
            InitializeComponent();

            // Clears the box on unload so the entered password does not remain in the control.
            Unloaded += (sender, args) => PasswordInput.Clear();

            // Focus goes to the username field each time the view loads.
            Loaded += (sender, args) => Username.Focus();

            DataContextChanged += (sender, args) =>
            {
                if (!(args.NewValue is PasswordLoginControlViewModel))
                {
                    return;
                }
                
                // Rebuilt for each new model so validation errors for Password show on the box;
                // any other data context returns early and leaves the earlier binding in place.
                var binding = new Binding(PasswordProperty.Name)
                {
                    Source = args.NewValue,
                    ValidatesOnDataErrors = true
                };
                PasswordInput.SetBinding(PasswordProperty, binding);
            };
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ((PasswordLoginControlViewModel) DataContext).Password = PasswordInput.SecurePassword;
        }
    }
}
