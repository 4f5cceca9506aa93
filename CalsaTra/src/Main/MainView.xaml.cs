using System.Windows;
using CalsaTra.Domain2.Gateways;
using CalsaTra.General.Screens;

namespace CalsaTra.Main
{
    public partial class MainView : B2BWindow
    {
        public MainView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Connects to the clicked gateway, or disconnects when it is the active one.
        /// </summary>
        private void ToggleGateway(object sender, RoutedEventArgs e)
        {
            if (DataContext is MainViewModel viewModel && sender is FrameworkElement { DataContext: Gateway gateway })
            {
                viewModel.ToggleGateway(gateway);
            }
        }

        /// <summary>
        /// Pins the clicked shared gateway, or unpins it when it is already pinned.
        /// </summary>
        private void TogglePinnedGateway(object sender, RoutedEventArgs e)
        {
            if (DataContext is MainViewModel viewModel && sender is FrameworkElement { DataContext: Gateway gateway })
            {
                if (!viewModel.PinnedSharedGateways.Remove(gateway))
                {
                    viewModel.PinnedSharedGateways.Add(gateway);
                }
            }
        }

        /// <summary>
        /// Keeps the view model's IsVisible in step with the window, so notifications know whether
        /// the state is already on screen.
        /// </summary>
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext is MainViewModel viewModel)
            {
                viewModel.IsVisible = (bool)e.NewValue;
            }
        }
    }
}
