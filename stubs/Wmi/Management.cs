// Stand-in for Windows WMI (System.Management), which Mono does not implement.
// Rows come from the JSON file that the environment variable WMI_DATA names:
//   { "Win32_PnPEntity": [ { "Caption": "...", "DeviceID": "..." } ], ... }
// Class names compare case-insensitively, as WMI does; a query's WHERE condition
// (Prop = 'value' or "value" [AND ...]) is evaluated over those rows.
// Event watchers re-read the file every second (or every WITHIN n seconds) and report the rows
// that appeared (__InstanceCreationEvent ... ISA 'Class', Win32_DeviceChangeEvent EventType = 2)
// or disappeared (Win32_DeviceChangeEvent EventType = 3) since the last reading.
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
                Match m = Regex.Match(part, @"^\s*(\w+)\s*=\s*(?:'((?:[^']|'')*)'|""([^""]*)"")\s*$");
                if (!m.Success)
                    throw new ManagementException("Invalid query: " + Condition);
                object value = row.Properties.Cast<PropertyData>()
                    .FirstOrDefault(p => string.Equals(p.Name, m.Groups[1].Value, StringComparison.OrdinalIgnoreCase))?.Value;
                string expected = m.Groups[2].Success ? m.Groups[2].Value.Replace("''", "'") : m.Groups[3].Value;
                if (!string.Equals(value?.ToString(), expected, StringComparison.OrdinalIgnoreCase))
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

        /// <summary>The scope (WMI namespace) is not used: the data file holds a single namespace.</summary>
        public ManagementObjectSearcher(string scope, string queryString) : this(new SelectQuery(queryString)) { }

        public ManagementObjectCollection Get()
        {
            return new ManagementObjectCollection(Read_rows()
                .Where(r => string.Equals(r.Key, query.ClassName, StringComparison.OrdinalIgnoreCase) && query.Matches(r.Value))
                .Select(r => r.Value).ToList());
        }

        /// <summary>All rows of the data file, each with its class name.</summary>
        internal static List<KeyValuePair<string, ManagementObject>> Read_rows()
        {
            var rows = new List<KeyValuePair<string, ManagementObject>>();
            string file = Environment.GetEnvironmentVariable("WMI_DATA");
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
                return rows;
            foreach (JProperty cls in JObject.Parse(File.ReadAllText(file)).Properties())
                foreach (JObject item in cls.Value.Children<JObject>())
                    rows.Add(new KeyValuePair<string, ManagementObject>(cls.Name, new ManagementObject(item.Properties()
                        .Select(p => new PropertyData(p.Name, (p.Value as JValue)?.Value)).ToList(), item.ToString())));
            return rows;
        }
    }

    /// <summary>
    /// Only keeps the query text; the System.Management class also parses it into properties such
    /// as EventClassName, WithinInterval and Condition, which this stub lacks, so
    /// ManagementEventWatcher reads the text with regular expressions instead.
    /// </summary>
    public class WqlEventQuery
    {
        public WqlEventQuery() { }
        public WqlEventQuery(string queryString) { QueryString = queryString; }
        public string QueryString { get; set; }
    }

    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    public class EventArrivedEventArgs : EventArgs
    {
        internal EventArrivedEventArgs(ManagementBaseObject newEvent) { NewEvent = newEvent; }
        public ManagementBaseObject NewEvent { get; }
    }

    public class ManagementEventWatcher
    {
        private readonly WqlEventQuery query;
        private System.Threading.Timer timer;
        private List<KeyValuePair<string, ManagementObject>> last_rows;

        public ManagementEventWatcher(WqlEventQuery query) { this.query = query; }

        public event EventArrivedEventHandler EventArrived;

        public void Start()
        {
            Match within = Regex.Match(query.QueryString, @"\bwithin\s+(\d+)", RegexOptions.IgnoreCase);
            int period = within.Success ? int.Parse(within.Groups[1].Value) * 1000 : 1000;
            last_rows = ManagementObjectSearcher.Read_rows();
            timer = new System.Threading.Timer(o => Poll(), null, period, period);
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }

        void Poll()
        {
            List<KeyValuePair<string, ManagementObject>> rows = ManagementObjectSearcher.Read_rows();
            var added = rows.Where(r => !last_rows.Any(l => l.Key == r.Key && l.Value.Text == r.Value.Text)).ToList();
            var removed = last_rows.Where(l => !rows.Any(r => l.Key == r.Key && l.Value.Text == r.Value.Text)).ToList();
            last_rows = rows;
            Match isa = Regex.Match(query.QueryString, @"\bisa\s+'(\w+)'", RegexOptions.IgnoreCase);
            Match change = Regex.Match(query.QueryString, @"\bEventType\s*=\s*(\d+)", RegexOptions.IgnoreCase);
            // Each event object carries only TargetInstance or EventType, while real WMI events
            // also have __Event properties such as TIME_CREATED; a change query also gets one
            // event per reading however many rows came or went.
            if (isa.Success)
            {
                foreach (var row in added.Where(r => string.Equals(r.Key, isa.Groups[1].Value, StringComparison.OrdinalIgnoreCase)))
                    EventArrived?.Invoke(this, new EventArrivedEventArgs(new ManagementBaseObject(new List<PropertyData> { new PropertyData("TargetInstance", row.Value) })));
            }
            else if (change.Success && ((change.Groups[1].Value == "2" && added.Count > 0) || (change.Groups[1].Value == "3" && removed.Count > 0)))
                EventArrived?.Invoke(this, new EventArrivedEventArgs(new ManagementBaseObject(new List<PropertyData> { new PropertyData("EventType", int.Parse(change.Groups[1].Value)) })));
        }
    }

    /// <summary>
    /// Holds six of the real CimType members, at the real values; others such as SInt32 or DateTime
    /// are missing, so no property here reports them.
    /// </summary>
    public enum CimType { None = 0, Real64 = 5, String = 8, Boolean = 11, Object = 13, SInt64 = 20 }

    /// <summary>
    /// Neither this collection nor ManagementObjectSearcher is IDisposable, unlike the
    /// System.Management classes, so code that wraps them in using blocks does not compile against
    /// this stub.
    /// </summary>
    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> rows;

        internal ManagementObjectCollection(List<ManagementObject> rows) { this.rows = rows; }

        public int Count => rows.Count;

        public List<ManagementObject>.Enumerator GetEnumerator() => rows.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => rows.GetEnumerator();
    }

    public class PropertyData
    {
        internal PropertyData(string name, object value) { Name = name; Value = value; }

        public string Name { get; }
        public object Value { get; }

        /// <summary>The CIM type, taken from the value read from the data file.</summary>
        public CimType Type
        {
            get
            {
                switch (Value)
                {
                    case string _: return CimType.String;
                    case bool _: return CimType.Boolean;
                    case long _: case int _: return CimType.SInt64;
                    case double _: return CimType.Real64;
                    case ManagementBaseObject _: return CimType.Object;
                    default: return CimType.None;
                }
            }
        }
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
        internal ManagementObject(List<PropertyData> properties, string text) : base(properties) { Text = text; }

        /// <summary>The row as read from the data file (rows compare by it between two readings).</summary>
        internal string Text { get; }
    }
}
