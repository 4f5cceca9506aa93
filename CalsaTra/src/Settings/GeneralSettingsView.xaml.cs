/*
 * Code-behind for the general settings view: when the update button is hidden while it holds
 * keyboard focus, the containing settings window is asked to focus its active item instead.
 */
using System.Windows;

namespace CalsaTra.Settings
{
    public partial class GeneralSettingsView
    {
        public GeneralSettingsView()
        {
            InitializeComponent();
        }

        private void OnUpdateButtonVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is bool visible &&
                !visible &&
                sender is System.Windows.Controls.Button updateButton &&
                updateButton.IsKeyboardFocused &&
                Window.GetWindow(this) is SettingsWindowView window)
                window.FocusActiveItem();
        }
    }
}
