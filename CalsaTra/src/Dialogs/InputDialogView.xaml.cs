/*
 * Code-behind for the input dialog window; it only loads its XAML markup.
 */
using CalsaTra.General.Screens;

namespace CalsaTra.Dialogs
{
    public partial class InputDialogView : B2BWindow
    {
        public InputDialogView()
        {
            InitializeComponent();
        }
    }
}
