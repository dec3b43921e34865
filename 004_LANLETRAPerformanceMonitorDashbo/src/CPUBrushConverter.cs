/*
 * Maps a metric view model to the brush that colours its chart line. Convert picks one of two
 * static palettes by the model's IsLANLETRA flag and looks up the brush by the model's Id. Both
 * palettes and a fallback brush are built once by the static constructor and shared by every
 * converter instance. A miss never fails the binding: it logs an error and returns the fallback.
 * ConvertBack throws, so the converter suits one-way bindings only.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Media;

using static LANLETRA.PerformanceMonitor.Common.Settings;

namespace LANLETRA.PerformanceMonitor.Dashboard
{
    [ValueConversion(typeof(MetricViewModel), typeof(Brush))]
    public class CPUBrushConverter : IValueConverter
    {
        #region Attributes

        /// <summary>
        /// Both palettes use the string keys "1" to "8", so the same Id finds a brush in either
        /// one; which palette applies depends only on the flag.
        /// </summary>
        private static IDictionary<string, Brush> LANLETRABrushDictionary;
        private static IDictionary<string, Brush> GenericBrushDictionary;

        /// <summary>
        /// Returned for a null or wrongly typed source and for any Id absent from the chosen
        /// palette; because it is one shared instance, all these cases look alike on screen.
        /// </summary>
        private static SolidColorBrush DefaultSolidColorBrush;

        #endregion

        #region Constructors

        /// <summary>
        /// A static constructor runs once, before the type is first used, so every converter
        /// instance reads the same already-filled dictionaries.
        /// </summary>
        static CPUBrushConverter()
        {
            DefaultSolidColorBrush = new SolidColorBrush(Colors.HotPink);

            GenerateLANLETRABrushDictionary();
            GenerateGenericBrushDictionary();
        }

        #endregion

        #region Methods

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            MetricViewModel metricViewModel = value as MetricViewModel;

            // The 'as' cast turns any value that is not a MetricViewModel into null, so a null
            // source and a wrongly typed source both take this path.
            if (metricViewModel == null)
            {
                string log = "LANLETRA.PerformanceMonitor.Dashboard.CPUBrushConverter.Convert method failed to retreive a Brush definition because the specified source null or not " +
                             "of type MetricViewModel. Instead the default SolidColorBrush with Color {0} is returned.";
                log = string.Format(log, DefaultSolidColorBrush.Color.ToString());
                Logger.Error(log);

                return DefaultSolidColorBrush;
            }

            string key = metricViewModel.Id;
            bool isLANLETRA = metricViewModel.IsLANLETRA;

            // For example, a model with IsLANLETRA true and Id "3" gets the third entry of the
            // LANLETRA palette, while the same Id with the flag false gets the third generic
            // entry.
            IDictionary<string, Brush> dict = isLANLETRA ? LANLETRABrushDictionary : GenericBrushDictionary;

            // An Id such as "9" or "0" lands here, while a null Id makes ContainsKey throw
            // ArgumentNullException rather than reach this branch.
            if (!dict.ContainsKey(key))
            {
                string log = "LANLETRA.PerformanceMonitor.Dashboard.CPUBrushConverter.Convert method failed to retreive a Brush definition for specified key {0}. Instead the default " +
                             "SolidColorBrush with Color {1} is returned.";
                log = string.Format(log, key, DefaultSolidColorBrush.Color.ToString());
                Logger.Error(log);

                return DefaultSolidColorBrush;
            }

            return dict[key];
        }

        /// <summary>
        /// Not supported: a brush cannot be turned back into a view model.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Green shades for cores flagged IsLANLETRA, keyed by core Id. A ninth core needs an entry
        /// here and in the generic palette, or it falls back to the default.
        /// </summary>
        private static void GenerateLANLETRABrushDictionary()
        {
            LANLETRABrushDictionary = new Dictionary<string, Brush>();

            LANLETRABrushDictionary.Add("1", new SolidColorBrush(new Color() { A = 255, R = 000, G = 139, B = 83 }));
            LANLETRABrushDictionary.Add("2", new SolidColorBrush(new Color() { A = 255, R = 000, G = 184, B = 109 }));
            LANLETRABrushDictionary.Add("3", new SolidColorBrush(new Color() { A = 255, R = 060, G = 255, B = 134 }));
            LANLETRABrushDictionary.Add("4", new SolidColorBrush(new Color() { A = 255, R = 000, G = 145, B = 35 }));
            LANLETRABrushDictionary.Add("5", new SolidColorBrush(new Color() { A = 255, R = 000, G = 204, B = 50 }));
            LANLETRABrushDictionary.Add("6", new SolidColorBrush(new Color() { A = 255, R = 137, G = 255, B = 086 }));
            LANLETRABrushDictionary.Add("7", new SolidColorBrush(new Color() { A = 255, R = 082, G = 131, B = 00 }));
            LANLETRABrushDictionary.Add("8", new SolidColorBrush(new Color() { A = 255, R = 113, G = 255, B = 0 }));
        }

        /// <summary>
        /// Used for every model whose IsLANLETRA is false; its keys must stay aligned with the
        /// LANLETRA palette so the same Ids resolve in both.
        /// </summary>
        private static void GenerateGenericBrushDictionary()
        {
            GenericBrushDictionary = new Dictionary<string, Brush>();

            GenericBrushDictionary.Add("1", new SolidColorBrush(new Color() { A = 255, R = 8, G = 96, B = 168 }));
            GenericBrushDictionary.Add("2", new SolidColorBrush(new Color() { A = 255, R = 000, G = 135, B = 245 }));
            GenericBrushDictionary.Add("3", new SolidColorBrush(new Color() { A = 255, R = 101, G = 185, B = 255 }));
            GenericBrushDictionary.Add("4", new SolidColorBrush(new Color() { A = 255, R = 8, G = 40, B = 168 }));
            GenericBrushDictionary.Add("5", new SolidColorBrush(new Color() { A = 255, R = 56, G = 77, B = 255 }));
            GenericBrushDictionary.Add("6", new SolidColorBrush(new Color() { A = 255, R = 121, G = 135, B = 255 }));
            GenericBrushDictionary.Add("7", new SolidColorBrush(new Color() { A = 255, R = 53, G = 0, B = 204 }));
            GenericBrushDictionary.Add("8", new SolidColorBrush(new Color() { A = 255, R = 110, G = 71, B = 255 }));
        }

        #endregion
    }
}
