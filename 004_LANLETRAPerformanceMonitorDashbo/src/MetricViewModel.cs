/*
 * Holds one device's usage and speed for data binding and raises a change notification through
 * NotifyPropertyChanged when a value is set. Usage and speed arrive together through UpdateMetric,
 * while MaxSpeed is set separately. IsSpeedBoosted is derived from speed and max speed, so both of
 * their setters also notify it.
 */
using LANLETRA.PerformanceMonitor.Common;
using System.Windows;

namespace LANLETRA.PerformanceMonitor.Dashboard
{
    public class MetricViewModel : BaseViewModel
    {
        #region constructors

        /// <summary>
        /// MaxSpeed is not set here and starts at 0, so a model built with speed 1200 reports
        /// IsSpeedBoosted true until MaxSpeed is given.
        /// </summary>
        public MetricViewModel(bool isLANLETRA, string id, int usuage, int speed)
        {
            IsLANLETRA = isLANLETRA;

            UpdateMetric(id, usuage, speed);
        }

        #endregion constructors

        #region public functions

        /// <summary>
        /// Usuage and Speed have private setters, so this is the outside path for changing them.
        /// </summary>
        public void UpdateMetric(string id, int usuage, int speed)
        {
            Id = id;
            Usuage = usuage;
            Speed = speed;
        }

        #endregion public functions

        #region private data members

        private int _usuage;
        private int _speed;
        private int _maxSpeed;
        private bool _isLANLETRA;

        #endregion private data members

        #region public data properties

        /// <summary>
        /// Usage of this device
        /// </summary>
        public int Usuage 
        {
            get
            {
                return _usuage;
            }

            // Notifies on every set, even when the value is unchanged, unlike Speed and MaxSpeed.
            private set
            {
                _usuage = value;
                NotifyPropertyChanged("Usuage");
            }
        }

        /// <summary>
        /// Speed of this device
        /// </summary>
        public int Speed
        {
            get 
            {
                return _speed;
            }

            private set
            {
                if (_speed != value)
                {
                    _speed = value;
                    NotifyPropertyChanged("Speed");
                    NotifyPropertyChanged("IsSpeedBoosted");
                }
            }
        }

        /// <summary>
        /// Max Speed of this device
        /// </summary>
        public int MaxSpeed
        {
            get
            {
                return _maxSpeed;
            }

            set
            {
                if (_maxSpeed != value)
                {
                    _maxSpeed = value;
                    NotifyPropertyChanged("MaxSpeed");
                    NotifyPropertyChanged("IsSpeedBoosted");
                }
            }
        }

        /// <summary>
        /// The device is running with higher speed than max speed. 
        /// </summary>
        public bool IsSpeedBoosted 
        {
            get
            {
                // The comparison is strictly greater: Speed 3000 with MaxSpeed 3000 gives false,
                // and 3100 gives true.
                return Speed > MaxSpeed;
            }
        }


        /// <summary>
        /// Is LANLETRA device or not.
        /// </summary>
        public bool IsLANLETRA
        {
            get
            {
                return _isLANLETRA;
            }

            private set
            {
                // The field starts false, so building a model with false raises no notification.
                if (_isLANLETRA != value)
                {
                    _isLANLETRA = value;
                    NotifyPropertyChanged("IsLANLETRA");
                }
            }
        }

        #endregion public data properties

    }
}
