/*
 * A templated control that draws each registered DataSeries as a chain of Line shapes on the
 * PART_Canvas found in its template. Values are read as percentages: 0 plots at the bottom of the
 * canvas, 100 at the top, and the newest point always sits at the right edge. Any change to a
 * series, the control's size or MaximumPointsDisplayed clears that series' lines and redraws it in
 * full, trimming the series itself to the visible window.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

using static LANLETRA.PerformanceMonitor.Common.Settings;

namespace LANLETRA.PerformanceMonitor.Dashboard
{
    public class LineSeriesChart : System.Windows.Controls.Control, IDisposable
    {
        #region Constants

        public const int DefaultMaximumPointsDisplayed = 50;//seconds

        #endregion

        #region Attributes

        private Canvas PART_Canvas;

        private IList<DataSeries> _series;
        /// <summary>
        /// Holds the Line shapes drawn for each series, so they can be taken off the canvas before
        /// a redraw or on removal.
        /// </summary>
        private IDictionary<DataSeries, IList<Line>> _seriesLinesDictionary;

        /// <summary>
        /// Canvas height, with the width below, is captured on each resize and all coordinates are
        /// derived from them; before the first SizeChanged both are zero, so every line collapses
        /// to the top-left corner.
        /// </summary>
        private double _dependentAxisMaximum;
        private double _independentAxisMaximum;
        /// <summary>
        /// Horizontal gap between neighbouring points: canvas width divided by
        /// MaximumPointsDisplayed.
        /// </summary>
        private double _independentAxisInterval;

        #endregion

        #region Properties
        public static DependencyProperty MaximumPointsDisplayedProperty = 
            DependencyProperty.Register("MaximumPointsDisplayed", typeof(int), typeof(LineSeriesChart),
            new FrameworkPropertyMetadata(DefaultMaximumPointsDisplayed, HandleMaximumPointsDisplayedPropertyChanged));
        public int MaximumPointsDisplayed
        {
            get  { return (int)GetValue(MaximumPointsDisplayedProperty); }
            set { SetValue(MaximumPointsDisplayedProperty, value); }
        }
        #endregion

        #region Constructors

        static LineSeriesChart()
        {
            // Points the control to the default style keyed by its own type, which is where the
            // template supplying PART_Canvas comes from.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(LineSeriesChart), new FrameworkPropertyMetadata(typeof(LineSeriesChart)));
        }

        public LineSeriesChart()
        {
            this.SizeChanged += HandleSizeChanged;
            _series = new List<DataSeries>();
            _seriesLinesDictionary = new Dictionary<DataSeries, IList<Line>>();
        }

        public void Dispose()
        {
            // Iterates over a copy because RemoveSeries removes from _series, which would
            // otherwise invalidate the enumeration.
            foreach (DataSeries series in new List<DataSeries>(_series))
            {
                RemoveSeries(series);
            }
        }

        #endregion

        #region Methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            PART_Canvas = Template.FindName("PART_Canvas", this) as Canvas;
        }

        public void AddSeries(DataSeries series)
        {
            // The check keeps a series from being subscribed twice and stops the dictionary Add
            // from throwing on a duplicate key.
            if (!_series.Contains(series))
            {
                series.CollectionChanged += HandleSeriesCollectionChanged;

                _series.Add(series);
                _seriesLinesDictionary.Add(series, new List<Line>());

                PlotSeries(series);
            }
        }

        public void RemoveSeries(DataSeries series)
        {
            series.CollectionChanged -= HandleSeriesCollectionChanged;
            _series.Remove(series);

            // The indexer throws KeyNotFoundException for a series that was never added.
            IList<Line> seriesLines = _seriesLinesDictionary[series];
            ClearSeriesLines(seriesLines);
            _seriesLinesDictionary.Remove(series);

        }

        private void PlotSeries(DataSeries series)
        {
            // Before the template is applied nothing is drawn; the series is drawn on its next
            // change or resize.
            if (PART_Canvas == null) return;

            // Keeps MaximumPointsDisplayed + 1 points, which give exactly MaximumPointsDisplayed
            // segments; the oldest values are removed from the series itself, and each removal
            // raises CollectionChanged.
            while (series.Count > (MaximumPointsDisplayed + 1))
            {
                series.RemoveAt(0);
            }

            IList<Line> seriesLines = _seriesLinesDictionary[series];
            ClearSeriesLines(seriesLines);

            if (series.Count > 0)
            {
                // Places the oldest point so that the newest one lands on the right edge. For
                // example, a width of 500 and 50 points displayed give an interval of 10, so a
                // full series of 51 points starts at 500 - 50 * 10 = 0.
                double prevPtIndependentAxisCoordinate = _independentAxisMaximum - (series.Count - 1) * _independentAxisInterval;
                // Inverts the percentage because canvas Y grows downward: on a canvas 200 high, a
                // value of 25 gives 200 - 25 / 100 * 200 = 150.
                double prevPtDependentAxisCoordinate = _dependentAxisMaximum - (series[0] / 100d * _dependentAxisMaximum);

                for (int i = 1; i < series.Count; i++)
                {
                    double currPtIndependentAxisCoordinate = prevPtIndependentAxisCoordinate + _independentAxisInterval;
                    double currPtDependentAxisCoordinate = _dependentAxisMaximum - (series[i] / 100d * _dependentAxisMaximum);

                    Line line = new Line() 
                    {
                        Stroke = series.Brush, 
                        StrokeThickness = 2.0, 
                        X1 = prevPtIndependentAxisCoordinate, 
                        Y1 = prevPtDependentAxisCoordinate, 
                        X2 = currPtIndependentAxisCoordinate, 
                        Y2 = currPtDependentAxisCoordinate 
                    };

                    PART_Canvas.Children.Add(line);
                    seriesLines.Add(line);

                    prevPtIndependentAxisCoordinate = currPtIndependentAxisCoordinate;
                    prevPtDependentAxisCoordinate = currPtDependentAxisCoordinate;
                }

            }
        }

        private void ClearSeriesLines(IList<Line> seriesLines)
        {
            foreach (Line line in seriesLines)
            {
                PART_Canvas.Children.Remove(line);
            }

            seriesLines.Clear();
        }

        private static void HandleMaximumPointsDisplayedPropertyChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            LineSeriesChart chart = sender as LineSeriesChart;

            // Assigning the default re-enters this callback with a valid value, which then
            // recomputes the interval and redraws.
            if (chart.MaximumPointsDisplayed <= 0)
            {
                string log = "LANLETRA.PerformanceMonitor.Dashboard.LineSeriesChart.MaximumPointsDisplayed property was set to a value out of bounds (ie. less than or equal to 0). " +
                             "By default, the MaximumPointsDisplayed property is set to {0}.";
                log = string.Format(log, DefaultMaximumPointsDisplayed);
                Logger.Error(log);

                chart.MaximumPointsDisplayed = LineSeriesChart.DefaultMaximumPointsDisplayed;
            }
            else
            {
                // The point interval follows the new count, as it does on a resize.
                chart._independentAxisInterval = chart._independentAxisMaximum / chart.MaximumPointsDisplayed;
                foreach (DataSeries serie in chart._series)
                {
                    chart.PlotSeries(serie);
                }
            }

        }

        private void HandleSeriesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            DataSeries DataSeries = sender as DataSeries;
            if (DataSeries != null)
            {
                // Unsubscribes while redrawing because PlotSeries trims the series with RemoveAt,
                // which would otherwise raise this handler again from inside itself.
                DataSeries.CollectionChanged -= HandleSeriesCollectionChanged;
                PlotSeries(DataSeries);
                DataSeries.CollectionChanged += HandleSeriesCollectionChanged;
            }
        }

        private void HandleSizeChanged(object sender, SizeChangedEventArgs e)
        {
            _dependentAxisMaximum = PART_Canvas.ActualHeight;
            _independentAxisMaximum = PART_Canvas.ActualWidth;
            _independentAxisInterval = PART_Canvas.ActualWidth / MaximumPointsDisplayed;

            foreach (DataSeries series in _series)
            {
                PlotSeries(series);
            }
        }
        #endregion
    }
}
