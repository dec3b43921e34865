using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;

namespace LANLETRA.PerformanceMonitor.Dashboard
{
    /// <summary>
    /// The dashboard window. Its DashboardViewModel starts polling once the window has loaded and is
    /// disposed when the window closes.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly DashboardViewModel _viewModel;

        public MainWindow()
        {
            InitializeComponent();

            _viewModel = new DashboardViewModel();
            DataContext = _viewModel;
        }

        private void HandleLoaded(object sender, RoutedEventArgs e)
        {
            _viewModel.Activate();
        }

        private void HandleClosed(object sender, EventArgs e)
        {
            _viewModel.Dispose();
        }

        private void HandleRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.AbsoluteUri);
            e.Handled = true;
        }
    }
}
