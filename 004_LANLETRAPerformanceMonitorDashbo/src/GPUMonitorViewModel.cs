/*
 * Turns each discrete-GPU reading into bindable properties and one usage series. The constructor
 * creates the series under the discrete-GPU key before any reading arrives, so Series is ready to
 * bind from the start. ProcessMetric creates CoreMetric on the first reading. On every call it
 * refreshes the core usage, speed and max speed, copies the memory speed, fan speed and
 * temperature, and appends the core usage to the series. Each setter raises PropertyChanged under
 * its own property name.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Media;

using LANLETRA.PerformanceMonitor.Common;

namespace LANLETRA.PerformanceMonitor.Dashboard
{
    /// <summary>
    /// A discrete GPU's panel: its core usage, speed and max speed, the readings that it reports of
    /// memory speed, fan speed and temperature (null where not reported), and its usage series.
    /// </summary>
    public class GPUMonitorViewModel : BaseViewModel
    {
        private static readonly GPUBrushConverter DiscreteGPUBrushConverter = new GPUBrushConverter();

        private MetricViewModel _coreMetric;
        private int? _memorySpeed;
        private int? _fanSpeed;
        private int? _temperature;

        public GPUMonitorViewModel()
        {
            // The converter is given the discrete-GPU key rather than a view model, as the CPU
            // panel does for its integrated GPU, so the brush depends only on that key.
            Brush brush = (Brush)DiscreteGPUBrushConverter.Convert(GPUBrushConverter.DiscreteGPUId, typeof(Brush), null, CultureInfo.CurrentCulture);
            Series = new Dictionary<string, DataSeries>() { { GPUBrushConverter.DiscreteGPUId, new DataSeries() { Brush = brush } } };
        }

        public Dictionary<string, DataSeries> Series { get; }

        public MetricViewModel CoreMetric
        {
            get { return _coreMetric; }
            private set
            {
                _coreMetric = value;
                NotifyPropertyChanged("CoreMetric");
            }
        }

        public int? MemorySpeed
        {
            get { return _memorySpeed; }
            private set
            {
                _memorySpeed = value;
                NotifyPropertyChanged("MemorySpeed");
            }
        }

        public int? FanSpeed
        {
            get { return _fanSpeed; }
            private set
            {
                _fanSpeed = value;
                NotifyPropertyChanged("FanSpeed");
            }
        }

        public int? Temperature
        {
            get { return _temperature; }
            private set
            {
                _temperature = value;
                NotifyPropertyChanged("Temperature");
            }
        }

        public void ProcessMetric(GPUMetric metric)
        {
            if (CoreMetric == null)
            {
                // The first reading builds the view model from its own values. UpdateMetric below
                // then applies those values again, and later readings only go through
                // UpdateMetric.
                CoreMetric = new MetricViewModel(false, metric.Id, metric.CoreSample.Usuage, metric.CoreSample.Speed);
            }

            CoreMetric.UpdateMetric(metric.Id, metric.CoreSample.Usuage, metric.CoreSample.Speed);
            CoreMetric.MaxSpeed = metric.CoreSample.MaxSpeed;
            // A GPU without a memory sample, like the passive card in SampleMetrics, gets null
            // here rather than keeping the previous memory speed.
            MemorySpeed = metric.MemorySample != null ? metric.MemorySample.Speed : (int?)null;
            FanSpeed = metric.FanSpeed;
            Temperature = metric.Temperature;
            // Adds one point per call, so the chart's history is exactly the sequence of
            // ProcessMetric calls.
            Series[GPUBrushConverter.DiscreteGPUId].Add(metric.CoreSample.Usuage);
        }
    }
}
