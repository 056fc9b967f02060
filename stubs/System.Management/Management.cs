// Stand-in for System.Management (WMI queries).
// Answers "SELECT ... FROM class [WHERE prop = 'value' [AND ...]]" (also !=, <> and NULL) on a
// namespace from the <wmi namespace="..."> sections of the machine file named by STANDIN_MACHINE:
// each <object class="..."> with its <p name="...">value</p> properties is one instance.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace System.Management
{
    public class ManagementScope
    {
        public ManagementScope(string path)
        {
            // "\\localhost\root\cimv2" names the namespace root\cimv2 on this machine.
            Path = Regex.Replace(path, @"^\\\\[^\\]+\\", "");
        }

        internal string Path { get; private set; }
    }

    public class ObjectQuery
    {
        public ObjectQuery(string queryString)
        {
            QueryString = queryString;
        }

        internal string QueryString { get; private set; }
    }

    public class SelectQuery : ObjectQuery
    {
        public SelectQuery(string queryString) : base(queryString)
        {
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        static readonly Regex Select = new Regex(@"^\s*SELECT\s+.+?\s+FROM\s+(\w+)(?:\s+WHERE\s+(.+?))?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        /// <summary>
        /// Only =, != and &lt;&gt; joined by AND are understood. WQL also accepts LIKE, OR, &lt;
        /// and &gt;, which make Get throw here.
        /// </summary>
        static readonly Regex Condition = new Regex(@"^\s*(\w+)\s*(!=|<>|=)\s*(?:'([^']*)'|(\S+))\s*$");
        readonly string scope;
        readonly string query;

        public ManagementObjectSearcher(string queryString) : this(@"root\cimv2", queryString)
        {
        }

        public ManagementObjectSearcher(string scope, string queryString)
        {
            this.scope = scope;
            query = queryString;
        }

        public ManagementObjectSearcher(ObjectQuery query) : this(query.QueryString)
        {
        }

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query) : this(scope.Path, query.QueryString)
        {
        }

        public ManagementObjectCollection Get()
        {
            Match select = Select.Match(query);
            // This throws ArgumentException, where System.Management throws a ManagementException
            // for an invalid query.
            if (!select.Success)
                throw new ArgumentException("Invalid query: " + query);
            var conditions = new List<Match>();
            if (select.Groups[2].Success)
            {
                foreach (string part in Regex.Split(select.Groups[2].Value, @"\s+AND\s+", RegexOptions.IgnoreCase))
                {
                    Match condition = Condition.Match(part);
                    if (!condition.Success)
                        throw new ArgumentException("Invalid query: " + query);
                    conditions.Add(condition);
                }
            }
            string machine = Environment.GetEnvironmentVariable("STANDIN_MACHINE");
            if (string.IsNullOrEmpty(machine))
                throw new InvalidOperationException("STANDIN_MACHINE names no machine file");
            // Every property value is a string here, while WMI gives typed values such as UInt32
            // or Boolean.
            IEnumerable<ManagementObject> found = XDocument.Load(machine).Root.Elements("wmi")
                .Where(n => string.Equals((string)n.Attribute("namespace"), scope, StringComparison.OrdinalIgnoreCase))
                .Elements("object")
                .Where(o => string.Equals((string)o.Attribute("class"), select.Groups[1].Value, StringComparison.OrdinalIgnoreCase))
                .Select(o => new ManagementObject(o.Elements("p").ToDictionary(p => (string)p.Attribute("name"), p => (object)p.Value, StringComparer.OrdinalIgnoreCase)))
                .Where(o => conditions.All(c => Matches(o, c)));
            return new ManagementObjectCollection(found.ToList());
        }

        static bool Matches(ManagementObject o, Match condition)
        {
            object actual = o[condition.Groups[1].Value];
            string expected = condition.Groups[3].Success ? condition.Groups[3].Value : condition.Groups[4].Value;
            bool equal = string.Equals(expected, "NULL", StringComparison.OrdinalIgnoreCase) && !condition.Groups[3].Success
                ? actual == null
                : actual != null && string.Equals(actual.ToString(), expected, StringComparison.OrdinalIgnoreCase);
            return condition.Groups[2].Value == "=" ? equal : !equal;
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }
    }

    public class ManagementBaseObject
    {
        readonly Dictionary<string, object> values;

        internal ManagementBaseObject(Dictionary<string, object> values)
        {
            this.values = values;
        }

        /// <summary>A property the machine file does not give is null.</summary>
        public object this[string propertyName]
        {
            // System.Management throws a ManagementException for a property the class lacks. Here
            // any unknown name gives null.
            get
            {
                object value;
                return values.TryGetValue(propertyName, out value) ? value : null;
            }
        }

        public PropertyDataCollection Properties
        {
            get { return new PropertyDataCollection(this); }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(Dictionary<string, object> values) : base(values)
        {
        }
    }

    public class PropertyDataCollection
    {
        readonly ManagementBaseObject owner;

        internal PropertyDataCollection(ManagementBaseObject owner)
        {
            this.owner = owner;
        }

        public PropertyData this[string propertyName]
        {
            get { return new PropertyData(owner[propertyName]); }
        }
    }

    public class PropertyData
    {
        internal PropertyData(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }
    }
}
