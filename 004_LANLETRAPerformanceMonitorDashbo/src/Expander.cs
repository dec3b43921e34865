/*
 * Defines a templated WPF control with a toggle header and a body that swaps between two elements.
 * OnApplyTemplate finds four named parts in the template, binds IsExpanded to the header toggle's
 * IsChecked, and then runs the three change handlers once. After that, each property-changed
 * callback copies its value into the matching part. The two integer figures become TextBlock text,
 * and IsExpanded selects BodyContentOpen or BodyContentClosed as the presenter's content.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace LANLETRA.PerformanceMonitor.Dashboard
{
    public class Expander : Control, IDisposable
    {
        /// <summary>
        /// Each template part is null until OnApplyTemplate runs, and stays null if the template
        /// has no element of that name and type, which is why every handler checks for null before
        /// writing to one.
        /// </summary>
        private ToggleButton PART_HeaderToggleButton;
        private ContentPresenter PART_ContentPresenter;
        private TextBlock PART_PerformanceTextBlock;
        private TextBlock PART_TotalTextBlock;

        /// <summary>
        /// The metadata gives no default, so IsExpanded starts false, and it sets no
        /// BindsTwoWayByDefault flag, so bindings to it are one-way unless they ask otherwise.
        /// </summary>
        public static DependencyProperty IsExpandedProperty = DependencyProperty.Register("IsExpanded", typeof(bool), typeof(Expander), new FrameworkPropertyMetadata(HandleIsExpandedPropertyChanged));
        public static DependencyProperty HeaderTitleTextProperty = DependencyProperty.Register("HeaderTitleText", typeof(string), typeof(Expander), new FrameworkPropertyMetadata(string.Empty));
        /// <summary>
        /// Though named as text, these two hold integers; their callbacks turn them into strings,
        /// so setting 42 shows "42" in the matching TextBlock.
        /// </summary>
        public static DependencyProperty HeaderPerformanceTextProperty = DependencyProperty.Register("HeaderPerformanceText", typeof(int), typeof(Expander), new FrameworkPropertyMetadata(0, HeaderPerformanceTextPropertyChanged));
        public static DependencyProperty HeaderTotalTextProperty = DependencyProperty.Register("HeaderTotalText", typeof(int), typeof(Expander), new FrameworkPropertyMetadata(0, HeaderTotalTextPropertyChanged));
        /// <summary>
        /// The two body elements are read only when IsExpanded changes or the template is applied,
        /// so replacing one while it is shown leaves the presenter showing the old element.
        /// </summary>
        public static DependencyProperty BodyContentClosedProperty = DependencyProperty.Register("BodyContentClosed", typeof(FrameworkElement), typeof(Expander), new FrameworkPropertyMetadata(null));
        public static DependencyProperty BodyContentOpenProperty = DependencyProperty.Register("BodyContentOpen", typeof(FrameworkElement), typeof(Expander), new FrameworkPropertyMetadata(null));

        public bool IsExpanded
        {
            get
            {
                return (bool)GetValue(IsExpandedProperty);
            }

            set
            {
                SetValue(IsExpandedProperty, value);
            }
        }

        public string HeaderTitleText
        {
            get
            {
                return (string)GetValue(HeaderTitleTextProperty);
            }

            set
            {
                SetValue(HeaderTitleTextProperty, value);
            }
        }

        public int HeaderPerformanceText
        {
            get
            {
                return (int)GetValue(HeaderPerformanceTextProperty);
            }

            set
            {
                SetValue(HeaderPerformanceTextProperty, value);
            }
        }

        public int HeaderTotalText
        {
            get
            {
                return (int)GetValue(HeaderTotalTextProperty);
            }

            set
            {
                SetValue(HeaderTotalTextProperty, value);
            }
        }

        public FrameworkElement BodyContentClosed
        {
            get
            {
                return (FrameworkElement)GetValue(BodyContentClosedProperty);
            }

            set
            {
                SetValue(BodyContentClosedProperty, value);
            }
        }

        public FrameworkElement BodyContentOpen
        {
            get
            {
                return (FrameworkElement)GetValue(BodyContentOpenProperty);
            }

            set
            {
                SetValue(BodyContentOpenProperty, value);
            }
        }

        static Expander()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Expander), new FrameworkPropertyMetadata(typeof(Expander)));
        }

        /// <summary>
        /// Reads the property from the instance rather than from args, so OnApplyTemplate can call
        /// it with empty event args.
        /// </summary>
        public static void HeaderPerformanceTextPropertyChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            Expander expander = sender as Expander;
            if (expander != null && expander.PART_PerformanceTextBlock != null)
            {
                expander.PART_PerformanceTextBlock.Text = expander.HeaderPerformanceText.ToString();
            }
        }

        public static void HeaderTotalTextPropertyChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            Expander expander = sender as Expander;
            if (expander != null && expander.PART_TotalTextBlock != null)
            {
                expander.PART_TotalTextBlock.Text = expander.HeaderTotalText.ToString();
            }
        }

        public static void HandleIsExpandedPropertyChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            Expander expander = sender as Expander;
            if (expander != null && expander.PART_ContentPresenter != null)
            {
                // Unlike the figure handlers, this reads args.NewValue, so a call with empty args
                // would unbox null and throw.
                bool isExpanded = (bool)args.NewValue;
                expander.PART_ContentPresenter.Content = isExpanded ? expander.BodyContentOpen : expander.BodyContentClosed;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The as casts turn a part of the wrong type into null, the same as a missing one.
            PART_HeaderToggleButton = GetTemplateChild("PART_HeaderToggleButton") as ToggleButton;
            PART_ContentPresenter = GetTemplateChild("PART_ContentPresenter") as ContentPresenter;
            PART_PerformanceTextBlock = GetTemplateChild("PART_PerformanceTextBlock") as TextBlock;
            PART_TotalTextBlock = GetTemplateChild("PART_TotalTextBlock") as TextBlock;

            if (PART_HeaderToggleButton != null)
            {
                var PART_HeaderToggleButtonCheckedBinding = new System.Windows.Data.Binding("IsChecked");
                PART_HeaderToggleButtonCheckedBinding.Source = PART_HeaderToggleButton;
                // SetBinding replaces any local value or earlier binding on IsExpanded, so from
                // here the toggle drives the property; a later direct set of IsExpanded replaces
                // this one-way binding in turn.
                SetBinding(IsExpandedProperty, PART_HeaderToggleButtonCheckedBinding);
            }

            // The figures and the content for the current IsExpanded are pushed once the template
            // loads, so values set before it show without waiting for their next change.
            HeaderPerformanceTextPropertyChanged(this, new DependencyPropertyChangedEventArgs());
            HeaderTotalTextPropertyChanged(this, new DependencyPropertyChangedEventArgs());
            // This runs after the binding is in place, so the content follows the toggle's state
            // rather than a value set before the template loaded.
            HandleIsExpandedPropertyChanged(this, new DependencyPropertyChangedEventArgs(IsExpandedProperty, IsExpanded, IsExpanded));
        }

        /// <summary>
        /// Clears every binding on this control, including the toggle binding, so IsExpanded stops
        /// following the header; the template parts keep their current text and content.
        /// </summary>
        public void Dispose()
        {
            System.Windows.Data.BindingOperations.ClearAllBindings(this);
        }
    }
}
