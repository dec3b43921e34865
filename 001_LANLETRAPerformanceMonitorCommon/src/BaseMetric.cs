/*
 * Abstract metric holding an identifier; subclasses supply their property names and values as
 * delimiter-joined strings.
 */
namespace LANLETRA.PerformanceMonitor.Common
{
    public abstract class BaseMetric
    {
        public string Id { get; set; }

        public BaseMetric(string id)
        {
            this.Id = id;
        }

        /// <summary>
        /// Subclasses decide the order of names, which the values from GetPropertyValues presumably
        /// should match.
        /// </summary>
        public abstract string GetPropertyNames(string delimiter);

        public abstract string GetPropertyValues(string delimiter);

    }
}
