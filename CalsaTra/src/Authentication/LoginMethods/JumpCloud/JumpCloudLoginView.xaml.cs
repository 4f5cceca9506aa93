/*
 * Code-behind for a UserControl whose constructor only calls InitializeComponent to load its XAML
 * content.
 */
using System.Windows.Controls;
using CalsaTra.AttachedProperties;

namespace CalsaTra.Authentication.LoginMethods.JumpCloud
{
    public partial class JumpCloudLoginView : UserControl
    {
        public JumpCloudLoginView()
        {
            InitializeComponent();
        }
    }
}
