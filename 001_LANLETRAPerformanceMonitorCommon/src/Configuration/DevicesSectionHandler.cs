namespace LANLETRA.PerformanceMonitor.Common.Configuration {
    using System.Configuration;
    using System.Xml;
    using System.Xml.Serialization;

    /// <summary>
    /// This class implements the all-important <b>IConfigurationSectionHandler</b> interface, which allows the configuration
    /// section to be processed by the <b>System.Configuration.dll</b> library.  It provides a single <b>Create</b> method
    /// (below), which will be used to parse the configuration section.
    /// </summary>
    public class DevicesSectionHandler : IConfigurationSectionHandler {
        #region IConfigurationSectionHandler Members

        /// <summary>
        /// Parses a configuration section and creates a new configuration handler object
        /// </summary>
        /// <param name="parent">The configuration settings in a corresponding parent configuration section.</param>
        /// <param name="configContext">The configuration context when called from the ASP.NET configuration system. Otherwise, this parameter is reserved and is <b>null</b>.</param>
        /// <param name="section">The XmlNode that contains the configuration information from the configuration file. Provides direct access to the XML contents of the configuration section.</param>
        public object Create(object parent, object configContext, XmlNode section) {
            // The serializer is built on every call, but the configuration system caches the
            // returned section, so this runs once per section read. The XML must use the devices
            // namespace declared on DevicesSection, or deserialization fails.
            var serializer = new XmlSerializer(typeof(DevicesSection));
            // The returned object is what ConfigurationManager.GetSection hands back, and
            // DevicesSection.Instance casts it to DevicesSection.
            return serializer.Deserialize(new XmlNodeReader(section));
        }

        #endregion
    }
}
