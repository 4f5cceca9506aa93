/*
 * Code-behind for the organization entry view, which puts keyboard focus on the OrganizationId
 * control once the view has loaded.
 */
using System.Windows;
using System.Windows.Controls;

namespace CalsaTra.Authentication.Organization
{
    public partial class OrganizationView : UserControl
    {
        public OrganizationView()
        {
            InitializeComponent();

            Loaded += (sender, args) => OrganizationId.Focus();
        }
    }
}
