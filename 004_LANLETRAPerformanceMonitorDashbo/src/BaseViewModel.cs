using System.ComponentModel;

namespace LANLETRA.PerformanceMonitor.Dashboard
{
    /// <summary>
    /// Base of the dashboard's view models: change notification for bindings, and the Id that names
    /// the device. Id is a plain property and raises no notification.
    /// </summary>
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string Id { get; set; }

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
