/*
 * Code-behind for the general dialog window; it only loads its XAML markup.
 */
using System.Windows;
using CalsaTra.General.Screens;

namespace CalsaTra.Dialogs
{
    public partial class GeneralDialogView : B2BWindow
    {
        public GeneralDialogView()
        {
            InitializeComponent();
        }
    }
}
