// Stand-in for the framework's System.Management (WMI), which Mono lacks: only the types and
// members that the product's code calls. It answers the code's queries from this machine, through
// Machine.cs; a WHERE clause may join with AND the conditions "x IS [NOT] NULL", "[NOT] x LIKE 'p%'"
// and "x = value". Copied beside the test and example executables, where Mono loads it instead of
// its own System.Management.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementException : SystemException
    {
        public ManagementException(string message) : base(message)
        {
        }
    }

    public class ManagementBaseObject : IDisposable
    {
        internal IDictionary<string, object> Properties;

        /// <summary>
        /// Every property this stand-in knows for the class, whatever the query selected; null
        /// where this machine doesn't have it.
        /// </summary>
        public object this[string propertyName] => GetPropertyValue(propertyName);

        public object GetPropertyValue(string propertyName)
        {
            if (Properties == null)
            {
                Bind();
            }
            return Machine.Value(Properties, propertyName);
        }

        internal virtual void Bind()
        {
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        readonly string path;

        internal ManagementObject(IDictionary<string, object> properties)
        {
            Properties = properties;
        }

        /// <summary>
        /// An object path such as Win32_Process.Handle='42'; a \\host\namespace: prefix is ignored.
        /// </summary>
        public ManagementObject(string path)
        {
            this.path = path;
        }

        public void Get()
        {
            var m = Regex.Match(path ?? "", @"(\w+)\.(\w+)=(['""]?)(.*)\3$");
            if (!m.Success)
            {
                throw new ManagementException("Invalid object path");
            }
            Properties = Machine.Instances(m.Groups[1].Value).FirstOrDefault(p =>
                Convert.ToString(Machine.Value(p, m.Groups[2].Value), CultureInfo.InvariantCulture) == m.Groups[4].Value);
            if (Properties == null)
            {
                throw new ManagementException("Not found");
            }
        }

        internal override void Bind() => Get();
    }

    public class ManagementObjectSearcher
    {
        readonly string query;

        public ManagementObjectSearcher(string queryString)
        {
            query = queryString;
        }

        public ManagementObjectCollection Get()
        {
            var m = Regex.Match(query, @"^\s*SELECT\s+.+?\s+FROM\s+(\w+)(?:\s+WHERE\s+(.+))?$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!m.Success)
            {
                throw new ManagementException("Invalid query");
            }
            var conditions = m.Groups[2].Success
                ? Regex.Split(m.Groups[2].Value, @"\s+AND\s+", RegexOptions.IgnoreCase).Select(Condition).ToList()
                : new List<Func<IDictionary<string, object>, bool>>();
            return new ManagementObjectCollection(Machine.Instances(m.Groups[1].Value)
                .Where(p => conditions.All(c => c(p))).Select(p => new ManagementObject(p)).ToList());
        }

        static Func<IDictionary<string, object>, bool> Condition(string text)
        {
            var m = Regex.Match(text.Replace("(", "").Replace(")", "").Trim(),
                @"^(NOT\s+)?(\w+)\s+(?:IS\s+(NOT\s+)?NULL|LIKE\s+'([^']*)'|=\s*'?([^']*?)'?)$", RegexOptions.IgnoreCase);
            if (!m.Success)
            {
                throw new ManagementException("Invalid query");
            }
            bool not = m.Groups[1].Success;
            string name = m.Groups[2].Value;
            if (m.Groups[4].Success)
            {
                // As in WQL, a null property matches neither LIKE nor NOT LIKE.
                string pattern = "^" + Regex.Escape(m.Groups[4].Value).Replace("%", ".*") + "$";
                return p => Machine.Value(p, name) is object v && Regex.IsMatch(v.ToString(), pattern, RegexOptions.IgnoreCase) != not;
            }
            if (m.Groups[5].Success)
            {
                return p => Machine.Value(p, name) is object v &&
                    string.Equals(Convert.ToString(v, CultureInfo.InvariantCulture), m.Groups[5].Value, StringComparison.OrdinalIgnoreCase) != not;
            }
            return p => (Machine.Value(p, name) != null) == (m.Groups[3].Success != not);
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public ManagementObjectEnumerator GetEnumerator() => new ManagementObjectEnumerator(objects);

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public class ManagementObjectEnumerator : IEnumerator, IDisposable
        {
            readonly List<ManagementObject> objects;
            int index = -1;

            internal ManagementObjectEnumerator(List<ManagementObject> objects)
            {
                this.objects = objects;
            }

            public ManagementBaseObject Current => objects[index];

            object IEnumerator.Current => Current;

            public bool MoveNext() => ++index < objects.Count;

            public void Reset() => index = -1;

            public void Dispose()
            {
            }
        }
    }

    /// <summary>
    /// WMI's datetime text: yyyymmddHHMMSS.mmmmmm followed by the offset from UTC in minutes (+060).
    /// </summary>
    public static class ManagementDateTimeConverter
    {
        public static DateTime ToDateTime(string dmtfDate)
        {
            var time = DateTime.ParseExact(dmtfDate.Substring(0, 21), "yyyyMMddHHmmss.ffffff", CultureInfo.InvariantCulture);
            int offset = int.Parse(dmtfDate.Substring(21), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);
            return DateTime.SpecifyKind(time.AddMinutes(-offset), DateTimeKind.Utc).ToLocalTime();
        }

        internal static string ToDmtfDateTime(DateTime date)
        {
            int offset = (int)TimeZoneInfo.Local.GetUtcOffset(date).TotalMinutes;
            return date.ToString("yyyyMMddHHmmss.ffffff", CultureInfo.InvariantCulture) + (offset < 0 ? "-" : "+") + Math.Abs(offset).ToString("000", CultureInfo.InvariantCulture);
        }
    }
}
