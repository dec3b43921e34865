using System.Windows;

// The default templates of Expander and LineSeriesChart are in this assembly's themes/generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace LANLETRA.PerformanceMonitor.Dashboard
{
    /// <summary>
    /// The program: it opens MainWindow.
    /// </summary>
    public partial class App : Application
    {
    }
}
