/*
 * Code-behind for a UserControl whose constructor only calls InitializeComponent to load its XAML
 * content.
 */
using System.Windows.Controls;
using static CalsaTra.AttachedProperties.Accessibility;

namespace CalsaTra.Authentication.LoginMethods.Azure
{
    public partial class AzureLoginView : UserControl
    {
        public AzureLoginView()
        {
            InitializeComponent();
        }
    }
}
