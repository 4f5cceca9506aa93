/*
 * Code-behind for the loading window; InitializeComponent loads its XAML.
 */
using CalsaTra.General.Screens;

namespace CalsaTra.Loading
{
    public partial class LoadingView : B2BWindow
    {
        public LoadingView()
        {
            InitializeComponent();
        }
    }
}
