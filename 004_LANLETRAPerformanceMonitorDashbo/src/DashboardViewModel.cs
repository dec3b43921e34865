/*
 * Drives the dashboard. The constructor polls the metric provider once to decide which CPU, GPU
 * and RAM view models exist. After Activate, a one-second timer polls again on a thread-pool
 * thread. While recording is on, each sample is first written to the persistence provider and then
 * marshalled to the UI dispatcher, where DistributeMetric hands each part of the sample to its
 * view model. The record command toggles the persistence session, and Dispose stops the timer and
 * closes any open session.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

using LANLETRA.PerformanceMonitor.Common;
using LANLETRA.PerformanceMonitor.Common.Configuration;
using static LANLETRA.PerformanceMonitor.Common.Settings;
using LANLETRA.PerformanceMonitor.DataProvider;
using LANLETRA.PerformanceMonitor.PersistenceProvider;

namespace LANLETRA.PerformanceMonitor.Dashboard
{
    public class DashboardViewModel : BaseViewModel, IDisposable
    {
        /// <summary>
        /// Interval of the System.Timers.Timer, so one sample is taken per second and, while
        /// recording, one is persisted per second.
        /// </summary>
        private const double PollFrequencyMilliSeconds = 1000.0d;

        #region Attributes

        private readonly Timer _updateTimer;

        private readonly IMetricDataProvider _metricDataProvider;
        private readonly IPersistenceProvider _persistenceProvider;

        private CPUMonitorViewModel _CPUMonitorDataContext;
        private ObservableCollection<GPUMonitorViewModel> _GPUMonitorDataContexts;

        private RAMMonitorViewModel _RAMMonitorDataContext;

        /// <summary>
        /// Set only by HandleCommandRecord and Dispose; the timer checks it together with
        /// IsSessionActive before each persist.
        /// </summary>
        private bool _isRecording;
        private ICommand _commandRecord;

        #endregion

        #region Properties

        public CPUMonitorViewModel CPUMonitorDataContext
        {
            get { return _CPUMonitorDataContext; }
            set
            {
                _CPUMonitorDataContext = value;
                NotifyPropertyChanged("CPUMonitorDataContext");
            }
        }

        public ObservableCollection<GPUMonitorViewModel> GPUMonitorDataContexts
        {
            get { return _GPUMonitorDataContexts; }
            set
            {
                _GPUMonitorDataContexts = value;
                NotifyPropertyChanged("GPUMonitorDataContexts");
            }
        }

        public RAMMonitorViewModel RAMMonitorDataContext
        {
            get { return _RAMMonitorDataContext; }
            set
            {
                _RAMMonitorDataContext = value;
                NotifyPropertyChanged("RAMMonitorDataContext");
            }
        }

        /// <summary>
        /// Returns null when the devices section or its InfoUri is missing; otherwise the value
        /// must be an absolute URI, since the Uri constructor throws UriFormatException for a
        /// relative one.
        /// </summary>
        public Uri DualGraphicsUri
        {
            get
            {
                string uri = null;
                if (DevicesSection.Instance != null)
                    uri = DevicesSection.Instance.InfoUri;

                if (uri == null)
                    return null;

                return new Uri(DevicesSection.Instance.InfoUri, UriKind.Absolute);
            }
        }

        public string DualGraphicsText
        {
            get
            {
                string text = null;
                if (DevicesSection.Instance != null)
                    text = DevicesSection.Instance.InfoText;

                return text;
            }
        }

        public ICommand CommandRecord
        {
            get { return _commandRecord; }
            set
            {
                _commandRecord = value;
                NotifyPropertyChanged("CommandRecord");
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Order matters: the providers must exist before InitializeMonitorViewModels polls them,
        /// and the timer is created disabled so no Elapsed event fires before Activate.
        /// </summary>
        public DashboardViewModel()
        {
            CommandRecord = new RelayCommand(HandleCommandRecord);
            _isRecording = false;

            _metricDataProvider = new MetricDataProvider();
            _persistenceProvider = new CsvPersistenceProvider();

            InitializeMonitorViewModels();

            _updateTimer = new Timer();
            _updateTimer.Interval = PollFrequencyMilliSeconds;
            _updateTimer.AutoReset = true;
            _updateTimer.Enabled = false;

            _updateTimer.Elapsed += HandleUpdateTimerElapsed;
        }

        public void Activate()
        {
            _updateTimer.Start();
        }

        public void Dispose()
        {
            if (_updateTimer != null)
            {
                _updateTimer.Stop();
                _updateTimer.Elapsed -= HandleUpdateTimerElapsed;
                _updateTimer.Dispose();
            }

            // A recording still on is closed, so its file is released with the window.
            if (_isRecording)
            {
                _persistenceProvider.CloseSession();
                _isRecording = false;
            }
        }

        /// <summary>
        /// Builds the view models from the shape of the first sample, so a CPU, RAM or GPU missing
        /// at startup gets no view model, and the GPU count is fixed from then on. The backing
        /// fields are set directly, so no PropertyChanged is raised. The first sample then goes
        /// through DistributeMetric so the monitors start with data.
        /// </summary>
        private void InitializeMonitorViewModels()
        {
            // The 'as' cast yields null if Poll returns another type, and the next line then
            // throws.
            Metric metric = _metricDataProvider.Poll() as Metric;
            CPUMetric cpuMetric = metric.CPUMetric;
            IList<GPUMetric> gpuMetrics = metric.GPUMetrics;
            RAMMetric ramMetric = metric.RAMMetric;

            if (cpuMetric != null)
            {
                _CPUMonitorDataContext = new CPUMonitorViewModel() { Id = cpuMetric.Id };
            }

            if (gpuMetrics != null && gpuMetrics.Count > 0)
            {
                _GPUMonitorDataContexts = new ObservableCollection<GPUMonitorViewModel>();

                foreach (GPUMetric gpuMetric in gpuMetrics)
                {
                    GPUMonitorViewModel gpuMonitorViewModel = new GPUMonitorViewModel() { Id = gpuMetric.Id };
                    _GPUMonitorDataContexts.Add(gpuMonitorViewModel);
                }
            }

            if (ramMetric != null)
            {
                _RAMMonitorDataContext = new RAMMonitorViewModel() { Id = ramMetric.Id };
            }

            DistributeMetric(metric);
        }

        /// <summary>
        /// Takes object because it is also invoked through the dispatcher as an
        /// Action&lt;object&gt;; when reached from the timer it runs on the UI thread, so view
        /// model updates reach bound controls from the thread that owns them.
        /// </summary>
        private void DistributeMetric(object param)
        {
            Metric metric = (Metric)param;
            CPUMetric cpuMetric = metric.CPUMetric;
            IList<GPUMetric> gpuMetrics = metric.GPUMetrics;
            RAMMetric ramMetric = metric.RAMMetric;

            if (cpuMetric != null)
            {
                _CPUMonitorDataContext.ProcessMetric(cpuMetric);
            }

            if (gpuMetrics != null && gpuMetrics.Count > 0)
            {
                // GPU samples are matched to view models by position: the i-th view model gets
                // gpuMetrics[i], so each poll must list the GPUs in the same order and list at
                // least as many as at startup.
                int i = 0;
                foreach (GPUMonitorViewModel gpuMonitorViewModel in _GPUMonitorDataContexts)
                {
                    gpuMonitorViewModel.ProcessMetric(gpuMetrics[i]);
                    i++;
                }
            }

            if (ramMetric != null)
            {
                _RAMMonitorDataContext.ProcessMetric(ramMetric);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, since System.Timers.Timer raises Elapsed there when no
        /// synchronizing object is set; the sample is persisted here, before the UI update is
        /// queued.
        /// </summary>
        private void HandleUpdateTimerElapsed(object sender, ElapsedEventArgs e)
        {
            Metric metric = _metricDataProvider.Poll() as Metric;

            if (_isRecording && _persistenceProvider.IsSessionActive())
            {
                _persistenceProvider.Persist(metric);
            }

            try
            {
                // BeginInvoke queues the update and returns at once, so the timer thread never
                // waits on the UI; any exception here, such as one raised while the application
                // shuts down, is only logged at debug level.
                Application.Current.Dispatcher.BeginInvoke((Action<object>)DistributeMetric, metric);
            }
            catch (Exception exc)
            {
                string log = "LANLETRA.PerformanceMonitor.Dashboard.DashboardViewModel.HandleUpdateTimerElapsed method failed to distribute the retreived metric to each monitor. Origin of this error may stem " +
                             "from closing the application before the UI Thread has finished updating.";
                Logger.Debug(string.Format("{0}\n{1}", log, exc.ToString()));
            }
        }

        /// <summary>
        /// Toggles recording: a second invocation closes the session opened by the first, and each
        /// start opens a new session through BeginSession.
        /// </summary>
        private void HandleCommandRecord(object parameter)
        {
            if (_isRecording)
            {
                _persistenceProvider.CloseSession();
                _isRecording = false;
                return;
            }

            _persistenceProvider.BeginSession();
            _isRecording = true;
        }
        #endregion
    }
}
