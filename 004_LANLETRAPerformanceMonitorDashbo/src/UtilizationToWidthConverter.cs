/*
 * Turns a utilization percentage into a width: the share of the monitor width given to one
 * data-window slot, scaled by the percentage.
 */
using System;
using System.Windows.Data;

using static LANLETRA.PerformanceMonitor.Common.Settings;

namespace LANLETRA.PerformanceMonitor.Dashboard
{
    [ValueConversion(typeof(int), typeof(double))]
    public class UtilizationToWidthConverter : IMultiValueConverter
    {
        #region Methods

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double returnWidth = 0;

            try
            {
                // The unboxing casts require exactly int, int and double in that order; any other
                // type, or fewer than three values, throws and is caught, which leaves the width
                // at 0.
                int dataPercentage = (int)values[0];
                int datawindowWidth = (int)values[1];
                double monitorWidth = (double)values[2];

                // Example: a monitor 300 wide, a data window of 50 and 40 percent give 300 / 50 *
                // 0.4 = 2.4.
                returnWidth = (monitorWidth / datawindowWidth) * ((double)dataPercentage / 100) ;
            }
            catch (Exception exc)
            {
                string log = "LANLETRA.PerformanceMonitor.Dashboard.UtilizationToWidthConverter.Convert failed to calculate a return width based on the values specified. Instead, a default value of {0} is returned.";
                log = string.Format(log, returnWidth);
                Logger.Error(string.Format("{0}\n{1}", log, exc.ToString()));
            }

            return returnWidth;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
