using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Data;

namespace LANLETRA.PerformanceMonitor.Dashboard
{
    /// <summary>
    /// Maps a GPU id string to the brush used to colour that GPU; ids not in the dictionary fall
    /// back to a red default.
    /// </summary>
    [ValueConversion(typeof(string), typeof(Brush))]
    public class GPUBrushConverter : IValueConverter
    {
        #region Const

        public const string DiscreteGPUId = "DiscreteGPU";
        public const string IntegratedGPUId = "IntegratedGPU";

        #endregion Const

        #region static member

        /// <summary>
        /// Use this dictionary to convert GPU Id to Brush
        /// </summary>
        static Dictionary<string, Brush> GPUBrushDictionary;

        /// <summary>
        /// Default Brush when none of above can be found in GPUBrushDictionary
        /// </summary>
        static SolidColorBrush DefaultSolidColorBrush;

        #endregion static member

        #region static functions

        /// <summary>
        /// class constructor
        /// </summary>
        static GPUBrushConverter()
        {
            // The fallback brush has the same colour (192, 0, 0) as the discrete GPU entry, so
            // unknown ids look like discrete ones.
            DefaultSolidColorBrush = new SolidColorBrush()
            {
                Color = new System.Windows.Media.Color()
                {
                    A = 255,
                    R = 192,
                    G = 00,
                    B = 00
                }
            };

            // Runs once per AppDomain before first use; Convert relies on the dictionary being
            // filled here.
            GenerateGPUBrushDictionary();
        }

        #endregion static functions

        #region IValueConverter Members

        /// <summary>
        /// Convert GPU Device Id to corresponding Brush
        /// </summary>
        /// <param name="value">GPU Device Id in string type</param>
        /// <param name="targetType">Not used in current implementation</param>
        /// <param name="parameter">If not null, using parameter.ToString() as key in dictionary; Else using value.ToString() as key.</param>
        /// <param name="culture">Not used in current implementation.</param>
        /// <returns>Target GPU Color Brush</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            String id = null;
            // A converter parameter overrides the bound value, so a fixed id in the markup gives
            // one colour whatever is bound.
            if (parameter != null)
            {
                id = parameter.ToString();
            }
            else
            {
                // With no parameter a null value reads as an empty id and gets the default brush;
                // the lookup is also case sensitive, so "discretegpu" gets it too.
                id = System.Convert.ToString(value);
            }

            Brush brush;
            if (GPUBrushDictionary.TryGetValue(id, out brush))
            {
                return brush;
            }
            return DefaultSolidColorBrush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion

        /// <summary>
        /// Generate Data member GPUBrushDictionary
        /// </summary>
        static void GenerateGPUBrushDictionary()
        {
            // Add throws on a duplicate key, so each id constant must be distinct.
            GPUBrushDictionary = new Dictionary<string, Brush>();

            // These brushes are shared across every conversion and every element that uses them.
            GPUBrushDictionary.Add(DiscreteGPUId, new SolidColorBrush()
            {
                Color = new System.Windows.Media.Color()
                {
                    A = 255,
                    R = 192,
                    G = 00,
                    B = 00
                }
            });

            GPUBrushDictionary.Add(IntegratedGPUId, new SolidColorBrush()
            {
                Color = new System.Windows.Media.Color()
                {
                    A = 255,
                    R = 255,
                    G = 00,
                    B = 00
                }
            });
        }

    }
}
