// Stand-in for WMI's objects in System.Management, which exist on Windows alone: a
// ManagementObject holds named properties, filled with Add, read through Properties[name].Value.
using System.Collections.Generic;

namespace System.Management
{
    /// <summary>
    /// A WMI object: its properties.
    /// </summary>
    public class ManagementObject
    {
        private readonly PropertyDataCollection properties = new PropertyDataCollection();

        /// <summary>
        /// The object's properties.
        /// </summary>
        public PropertyDataCollection Properties
        {
            get { return properties; }
        }
    }

    /// <summary>
    /// The properties of a WMI object, by name.
    /// </summary>
    public class PropertyDataCollection
    {
        private readonly Dictionary<string, PropertyData> items = new Dictionary<string, PropertyData>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The property of that name; ManagementException when the object holds none.
        /// </summary>
        public PropertyData this[string propertyName]
        {
            get
            {
                PropertyData data;
                if (!items.TryGetValue(propertyName, out data))
                {
                    throw new ManagementException(propertyName);
                }

                return data;
            }
        }

        /// <summary>
        /// Adds a property with its value.
        /// </summary>
        public void Add(string propertyName, object propertyValue)
        {
            items.Add(propertyName, new PropertyData(propertyValue));
        }
    }

    /// <summary>
    /// One property of a WMI object.
    /// </summary>
    public class PropertyData
    {
        internal PropertyData(object value)
        {
            Value = value;
        }

        /// <summary>
        /// The property's value.
        /// </summary>
        public object Value { get; }
    }

    /// <summary>
    /// A failed WMI operation.
    /// </summary>
    public class ManagementException : SystemException
    {
        internal ManagementException(string message) : base(message)
        {
        }
    }
}
