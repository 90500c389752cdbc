// Stand-in for the System.Management package (WMI), which works only on Windows. It serves the
// instances of a WMI class from the text file named by the environment variable WMI_DATA: a line
// "[Class]" starts one instance of that class, and each "Name=Value" line under it sets one
// property. A property not given reads as null; without WMI_DATA there are no instances.
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
    /// <summary>
    /// ManagementClass and ManagementObjectSearcher both build a ManagementObjectCollection, which
    /// rereads the data file on each call; its rows serve the indexer and Properties from one
    /// dictionary.
    /// </summary>
    public class ManagementClass
    {
        private readonly string className;

        public ManagementClass(string path)
        {
            className = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            return new ManagementObjectCollection(className);
        }
    }

    public class ManagementObjectSearcher
    {
        private readonly string className;

        // Takes "SELECT * FROM <Class>": the class is the last word.
        public ManagementObjectSearcher(string queryString)
        {
            className = queryString.Substring(queryString.LastIndexOf(' ') + 1);
        }

        public ManagementObjectCollection Get()
        {
            return new ManagementObjectCollection(className);
        }
    }

    public class ManagementObjectCollection
    {
        private readonly List<ManagementObject> instances = new List<ManagementObject>();

        internal ManagementObjectCollection(string className)
        {
            string path = Environment.GetEnvironmentVariable("WMI_DATA");
            if (String.IsNullOrEmpty(path)) return;
            ManagementObject instance = null;
            foreach (string line in File.ReadAllLines(path))
            {
                if (line.Trim().Length == 0) continue;
                if (line.StartsWith("["))
                {
                    instance = line.Trim() == "[" + className + "]" ? new ManagementObject() : null;
                    if (instance != null) instances.Add(instance);
                }
                else if (instance != null)
                {
                    int equals = line.IndexOf('=');
                    instance.values[line.Substring(0, equals)] = line.Substring(equals + 1);
                }
            }
        }

        public ManagementObjectEnumerator GetEnumerator()
        {
            return new ManagementObjectEnumerator(instances);
        }

        public class ManagementObjectEnumerator : IDisposable
        {
            private readonly List<ManagementObject> instances;
            private int index = -1;

            internal ManagementObjectEnumerator(List<ManagementObject> instances)
            {
                this.instances = instances;
            }

            public ManagementObject Current
            {
                get { return instances[index]; }
            }

            public bool MoveNext()
            {
                return ++index < instances.Count;
            }

            public void Dispose()
            {
            }
        }
    }

    public class ManagementObject
    {
        internal readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public object this[string propertyName]
        {
            // Values come back as strings, where WMI gives typed values such as integers, and a
            // missing property gives null here, where System.Management throws a
            // ManagementException.
            get { return values.TryGetValue(propertyName, out string value) ? value : null; }
        }

        public PropertyDataCollection Properties
        {
            get { return new PropertyDataCollection(this); }
        }
    }

    public class PropertyDataCollection
    {
        private readonly ManagementObject instance;

        internal PropertyDataCollection(ManagementObject instance)
        {
            this.instance = instance;
        }

        public PropertyData this[string propertyName]
        {
            get { return new PropertyData(instance[propertyName]); }
        }
    }

    public class PropertyData
    {
        internal PropertyData(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }
}
