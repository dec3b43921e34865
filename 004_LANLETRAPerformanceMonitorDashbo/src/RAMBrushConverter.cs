/*
 * Returns the brush for a RAM chart series, looked up by a string key. The static palette holds a
 * single entry, "RAMUsedDataSeries", and any other key logs an error and gets the shared fallback
 * brush. The palette and fallback are built once by the static constructor and shared by all
 * instances, and ConvertBack throws.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Media;

using static LANLETRA.PerformanceMonitor.Common.Settings;

namespace LANLETRA.PerformanceMonitor.Dashboard
{
    [ValueConversion(typeof(MetricViewModel), typeof(Brush))]
    public class RAMBrushConverter : IValueConverter
    {
        #region Attributes

        private static IDictionary<string, Brush> GenericBrushDictionary;

        private static SolidColorBrush DefaultSolidColorBrush;

        #endregion

        #region Constructors

        static RAMBrushConverter()
        {
            DefaultSolidColorBrush = new SolidColorBrush(Colors.HotPink);

            GenerateGenericBrushDictionary();
        }

        #endregion

        #region Methods

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The direct cast throws InvalidCastException for a value that is not a string, and a
            // null key makes ContainsKey throw, so only a non-null string reaches the lookup.
            string key = (string)value;

            if (!GenericBrushDictionary.ContainsKey(key))
            {
                string log = "LANLETRA.PerformanceMonitor.Dashboard.RAMBrushConverter.Convert method failed to retreive a Brush definition for specified key {0}. Instead the default " +
                             "SolidColorBrush with Color {1} is returned.";
                log = string.Format(log, key, DefaultSolidColorBrush.Color.ToString());
                Logger.Error(log);

                return DefaultSolidColorBrush;
            }

            // Every binding with the same key receives the same Brush instance.
            return GenericBrushDictionary[key];
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private static void GenerateGenericBrushDictionary()
        {
            GenericBrushDictionary = new Dictionary<string, Brush>();

            GenericBrushDictionary.Add("RAMUsedDataSeries", new SolidColorBrush(new Color() { A = 255, R = 255, G = 137, B = 026 }));
        }

        #endregion
    }
}
