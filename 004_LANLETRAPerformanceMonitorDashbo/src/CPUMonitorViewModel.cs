using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Media;

using LANLETRA.PerformanceMonitor.Common;

namespace LANLETRA.PerformanceMonitor.Dashboard
{
    /// <summary>
    /// The CPU panel: one MetricViewModel and one usage series per core, and the integrated GPU when
    /// the processor has one. The header shows the average core usage and the cores' rated speed.
    /// </summary>
    public class CPUMonitorViewModel : BaseViewModel
    {
        private const string LANLETRAIdentifier = "AuthenticLANLETRA";

        private static readonly CPUBrushConverter CoreBrushConverter = new CPUBrushConverter();
        private static readonly GPUBrushConverter IntegratedGPUBrushConverter = new GPUBrushConverter();

        private MetricViewModel _integratedGPUMetric;
        private int _usuage;
        private int _total;

        public ObservableCollection<MetricViewModel> CoreMetrics { get; } = new ObservableCollection<MetricViewModel>();

        public MetricViewModel IntegratedGPUMetric
        {
            get { return _integratedGPUMetric; }
            private set
            {
                _integratedGPUMetric = value;
                NotifyPropertyChanged("IntegratedGPUMetric");
            }
        }

        /// <summary>
        /// The usage series of each core by its Id, and of the integrated GPU. They are added with
        /// the first reading, which the dashboard hands on before the window binds to them.
        /// </summary>
        public Dictionary<string, DataSeries> Series { get; } = new Dictionary<string, DataSeries>();

        public int Usuage
        {
            get { return _usuage; }
            private set
            {
                _usuage = value;
                NotifyPropertyChanged("Usuage");
            }
        }

        public int Total
        {
            get { return _total; }
            private set
            {
                _total = value;
                NotifyPropertyChanged("Total");
            }
        }

        /// <summary>
        /// A core or integrated GPU seen for the first time gets its view model and series.
        /// </summary>
        public void ProcessMetric(CPUMetric metric)
        {
            bool isLANLETRA = metric.Manufacturer == LANLETRAIdentifier;

            foreach (MetricSample sample in metric.CoreMetricSamples)
            {
                MetricViewModel core = CoreMetrics.FirstOrDefault(viewModel => viewModel.Id == sample.Id);
                if (core == null)
                {
                    core = new MetricViewModel(isLANLETRA, sample.Id, sample.Usuage, sample.Speed);
                    CoreMetrics.Add(core);
                    Brush brush = (Brush)CoreBrushConverter.Convert(core, typeof(Brush), null, CultureInfo.CurrentCulture);
                    Series.Add(sample.Id, new DataSeries() { Brush = brush });
                }

                core.UpdateMetric(sample.Id, sample.Usuage, sample.Speed);
                core.MaxSpeed = sample.MaxSpeed;
                Series[sample.Id].Add(sample.Usuage);
            }

            GPUMetric gpuMetric = metric.IntegratedGPUMetric;
            if (gpuMetric != null)
            {
                if (IntegratedGPUMetric == null)
                {
                    IntegratedGPUMetric = new MetricViewModel(false, gpuMetric.Id, gpuMetric.CoreSample.Usuage, gpuMetric.CoreSample.Speed);
                    Brush brush = (Brush)IntegratedGPUBrushConverter.Convert(GPUBrushConverter.IntegratedGPUId, typeof(Brush), null, CultureInfo.CurrentCulture);
                    Series.Add(GPUBrushConverter.IntegratedGPUId, new DataSeries() { Brush = brush });
                }

                IntegratedGPUMetric.UpdateMetric(gpuMetric.Id, gpuMetric.CoreSample.Usuage, gpuMetric.CoreSample.Speed);
                IntegratedGPUMetric.MaxSpeed = gpuMetric.CoreSample.MaxSpeed;
                Series[GPUBrushConverter.IntegratedGPUId].Add(gpuMetric.CoreSample.Usuage);
            }

            Usuage = (int)CoreMetrics.Average(core => core.Usuage);
            Total = CoreMetrics.Max(core => core.MaxSpeed);
        }
    }
}
