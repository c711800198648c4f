// Stand-in for Windows WMI (System.Management), which Mono does not implement.
// Rows come from the JSON file that the environment variable WMI_DATA names:
//   { "Win32_PnPEntity": [ { "Caption": "...", "DeviceID": "..." } ], ... }
// Class names compare case-insensitively, as WMI does; a query's WHERE condition
// (Prop = 'value' [AND ...]) is evaluated over those rows.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace System.Management
{
    public class SelectQuery
    {
        public SelectQuery(string queryOrClassName)
        {
            Match m = Regex.Match(queryOrClassName, @"^\s*select\s+.+?\s+from\s+(\w+)(?:\s+where\s+(.+))?\s*$", RegexOptions.IgnoreCase);
            if (m.Success)
            {
                ClassName = m.Groups[1].Value;
                Condition = m.Groups[2].Success ? m.Groups[2].Value : null;
            }
            else
                ClassName = queryOrClassName;
        }

        public string ClassName { get; set; }
        public string Condition { get; set; }

        internal bool Matches(ManagementBaseObject row)
        {
            if (string.IsNullOrWhiteSpace(Condition))
                return true;
            foreach (string part in Regex.Split(Condition, @"\s+and\s+", RegexOptions.IgnoreCase))
            {
                Match m = Regex.Match(part, @"^\s*(\w+)\s*=\s*'((?:[^']|'')*)'\s*$");
                if (!m.Success)
                    throw new ManagementException("Invalid query: " + Condition);
                object value = row.Properties.Cast<PropertyData>()
                    .FirstOrDefault(p => string.Equals(p.Name, m.Groups[1].Value, StringComparison.OrdinalIgnoreCase))?.Value;
                if (!string.Equals(value?.ToString(), m.Groups[2].Value.Replace("''", "'"), StringComparison.OrdinalIgnoreCase))
                    return false;
            }
            return true;
        }
    }

    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message) { }
    }

    public class ManagementObjectSearcher
    {
        private readonly SelectQuery query;

        public ManagementObjectSearcher(SelectQuery query) { this.query = query; }

        public ManagementObjectSearcher(string queryString) : this(new SelectQuery(queryString)) { }

        public ManagementObjectCollection Get()
        {
            var rows = new List<ManagementObject>();
            string file = Environment.GetEnvironmentVariable("WMI_DATA");
            if (!string.IsNullOrEmpty(file) && File.Exists(file))
            {
                foreach (JProperty cls in JObject.Parse(File.ReadAllText(file)).Properties())
                {
                    if (!string.Equals(cls.Name, query.ClassName, StringComparison.OrdinalIgnoreCase))
                        continue;
                    foreach (JObject item in cls.Value.Children<JObject>())
                    {
                        var row = new ManagementObject(item.Properties()
                            .Select(p => new PropertyData(p.Name, (p.Value as JValue)?.Value)).ToList());
                        if (query.Matches(row))
                            rows.Add(row);
                    }
                }
            }
            return new ManagementObjectCollection(rows);
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> rows;

        internal ManagementObjectCollection(List<ManagementObject> rows) { this.rows = rows; }

        public int Count => rows.Count;

        public IEnumerator GetEnumerator() => rows.GetEnumerator();
    }

    public class PropertyData
    {
        internal PropertyData(string name, object value) { Name = name; Value = value; }

        public string Name { get; }
        public object Value { get; }
    }

    public class ManagementBaseObject
    {
        private readonly List<PropertyData> properties;

        internal ManagementBaseObject(List<PropertyData> properties) { this.properties = properties; }

        public IEnumerable Properties => properties;

        public object this[string propertyName] => GetPropertyValue(propertyName);

        public object GetPropertyValue(string propertyName)
        {
            PropertyData p = properties.FirstOrDefault(x => string.Equals(x.Name, propertyName, StringComparison.OrdinalIgnoreCase));
            if (p == null)
                throw new ManagementException("Not found: " + propertyName);
            return p.Value;
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(List<PropertyData> properties) : base(properties) { }
    }
}
