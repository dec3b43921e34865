// Stand-in for System.Management (WMI) where the OS is not Windows. It answers the monitor's
// "SELECT <property> FROM <class>" queries from wmi.xml in the application's base directory: one
// element a row, named by its class, one attribute a property.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        private const string DataFileName = "wmi.xml";

        /// <summary>
        /// The CIM types of the numeric properties the monitor reads; every other property is a string.
        /// </summary>
        private static readonly IDictionary<string, Type> PropertyTypes = new Dictionary<string, Type>
        {
            { "AddressWidth", typeof(UInt16) },
            { "Speed", typeof(UInt32) },
            { "Capacity", typeof(UInt64) }
        };

        private readonly string property;
        private readonly string className;

        public ManagementObjectSearcher(string queryString)
        {
            Match match = Regex.Match(queryString, @"^\s*SELECT\s+(\w+)\s+FROM\s+(\w+)\s*$", RegexOptions.IgnoreCase);
            if (!match.Success)
            {
                throw new ArgumentException("Unsupported query: " + queryString, "queryString");
            }

            property = match.Groups[1].Value;
            className = match.Groups[2].Value;
        }

        /// <summary>
        /// No data file, or no row of the class, gives an empty collection.
        /// </summary>
        public ManagementObjectCollection Get()
        {
            var rows = new List<ManagementObject>();
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DataFileName);
            if (File.Exists(path))
            {
                foreach (XElement row in XDocument.Load(path).Root.Elements(className))
                {
                    XAttribute attribute = row.Attribute(property);
                    object value = null;
                    if (attribute != null)
                    {
                        Type type;
                        value = PropertyTypes.TryGetValue(property, out type)
                            ? Convert.ChangeType(attribute.Value, type, CultureInfo.InvariantCulture)
                            : attribute.Value;
                    }
                    rows.Add(new ManagementObject(property, value));
                }
            }
            return new ManagementObjectCollection(rows);
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly IList<ManagementObject> rows;

        internal ManagementObjectCollection(IList<ManagementObject> rows)
        {
            this.rows = rows;
        }

        public int Count
        {
            get { return rows.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return rows.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// One row; like a WMI query result, it holds only the selected property, null when the row has none.
    /// </summary>
    public class ManagementObject : IDisposable
    {
        private readonly string property;
        private readonly object value;

        internal ManagementObject(string property, object value)
        {
            this.property = property;
            this.value = value;
        }

        public object this[string propertyName]
        {
            get
            {
                if (!string.Equals(propertyName, property, StringComparison.OrdinalIgnoreCase))
                {
                    throw new ArgumentException("Not found: " + propertyName, "propertyName");
                }
                return value;
            }
        }

        public void Dispose()
        {
        }
    }
}
