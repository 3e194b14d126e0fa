// Stands in for WMI (System.Management): Mono has no WMI provider. The objects come from the XML file the environment
// variable TVCENTER_WMI names: <Wmi><Object Class="Win32_DiskDrive" DeviceID=".."><Object Class="Win32_PnPEntity" ../></Object></Wmi>;
// attributes are the properties, child elements the related objects. Without the file there are no objects. No events arrive.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace System.Management
{
    /// <summary>
    /// Reads WMI-like objects from the XML file named by TVCENTER_WMI. Searchers match top-level
    /// Object elements by Class and by at most one attribute. ManagementObject.Get searches every
    /// nesting level using a class.key='value' path. GetRelated returns an object's child elements.
    /// </summary>
    public class ManagementException : Exception { public ManagementException(string m) : base(m) { } }

    public class ManagementPath
    {
        internal ManagementPath(string cls) { ClassName = cls; }
        public string ClassName { get; private set; }
        public bool IsClass { get { return ClassName != null; } }
        public override string ToString() { return ClassName; }
    }

    public class ManagementBaseObject
    {
        internal XElement m_Element;
        internal ManagementBaseObject(XElement e) { m_Element = e; }
        /// <summary>
        /// An unknown property gives null in this stub, unlike System.Management, which throws
        /// ManagementException.
        /// </summary>
        public object this[string name] { get { var a = m_Element == null ? null : m_Element.Attribute(name); return a == null ? null : a.Value; } }
        public ManagementPath ClassPath { get { return new ManagementPath(m_Element == null ? null : (string)m_Element.Attribute("Class")); } }
    }

    public class ManagementObject : ManagementBaseObject
    {
        readonly string m_Path;
        internal ManagementObject(XElement e) : base(e) { }
        /// <summary>path: class.key='value'</summary>
        public ManagementObject(string path) : base(null) { m_Path = path; }
        public ManagementPath Path { get { return ClassPath; } }
        public void Get()
        {
            if (m_Element != null) return;
            string[] p = m_Path.Split(new[] { '.', '=' }, 3);
            m_Element = Wmi.All().FirstOrDefault(e => Wmi.Is(e, p[0]) && string.Equals((string)e.Attributes().FirstOrDefault(a => Wmi.EqualsIgnoringCase(a.Name.LocalName, p[1])), p[2].Trim('\''), StringComparison.OrdinalIgnoreCase));
            if (m_Element == null) throw new ManagementException("Not found: " + m_Path);
        }
        public ManagementObjectCollection GetRelated(string relatedClass = null)
        {
            return new ManagementObjectCollection(m_Element.Elements("Object").Where(e => relatedClass == null || Wmi.Is(e, relatedClass)));
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        readonly List<ManagementObject> m_Items;
        internal ManagementObjectCollection(IEnumerable<XElement> e) { m_Items = e.Select(x => new ManagementObject(x)).ToList(); }
        public int Count { get { return m_Items.Count; } }
        public IEnumerator GetEnumerator() { return m_Items.GetEnumerator(); }
    }

    public class SelectQuery { public SelectQuery(string className) { ClassName = className; } public string ClassName { get; private set; } }

    public class ManagementObjectSearcher
    {
        readonly SelectQuery m_Query;
        readonly string m_Key, m_Value;
        public ManagementObjectSearcher(SelectQuery query) { m_Query = query; }
        // "Select * from Class [where Key = 'Value']"
        public ManagementObjectSearcher(string wql)
        {
            // Only the class and one optional key='value' condition are read; any other part of
            // the WQL is ignored, unlike System.Management, which evaluates the whole query.
            var m = System.Text.RegularExpressions.Regex.Match(wql, @"from\s+(\w+)(?:\s+where\s+(\w+)\s*=\s*'([^']*)')?", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            m_Query = new SelectQuery(m.Groups[1].Value);
            if (m.Groups[2].Success) { m_Key = m.Groups[2].Value; m_Value = m.Groups[3].Value; }
        }
        public ManagementObjectCollection Get() { return new ManagementObjectCollection(Wmi.Root().Where(e => Wmi.Is(e, m_Query.ClassName) && (m_Key == null || Wmi.EqualsIgnoringCase((string)e.Attribute(m_Key), m_Value)))); }
    }

    public class ManagementOperationObserver { }
    public class ConnectionOptions { public bool EnablePrivileges { get; set; } }
    public class ManagementScope { public ManagementScope(string path) { Options = new ConnectionOptions(); } public ConnectionOptions Options { get; private set; } }
    public class WqlEventQuery { public string EventClassName { get; set; } public TimeSpan WithinInterval { get; set; } public string Condition { get; set; } }

    public class EventArrivedEventArgs : EventArgs { public ManagementBaseObject NewEvent { get; internal set; } }
    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    public class ManagementEventWatcher
    {
        public ManagementEventWatcher(ManagementScope scope, WqlEventQuery query) { }
        /// <summary>
        /// Handlers are discarded and Start does nothing, so EventArrived is never raised, unlike
        /// System.Management, where a started watcher delivers matching events.
        /// </summary>
        public event EventArrivedEventHandler EventArrived { add { } remove { } }
        public void Start() { }
        public void Stop() { }
    }

    static class Wmi
    {
        internal static bool Is(XElement e, string cls) { return EqualsIgnoringCase((string)e.Attribute("Class"), cls); }
        internal static bool EqualsIgnoringCase(string a, string b) { return string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }
        internal static IEnumerable<XElement> Root()
        {
            string file = Environment.GetEnvironmentVariable("TVCENTER_WMI");
            return string.IsNullOrEmpty(file) || !File.Exists(file) ? Enumerable.Empty<XElement>() : XDocument.Load(file).Root.Elements("Object");
        }
        internal static IEnumerable<XElement> All() { return Root().SelectMany(e => e.DescendantsAndSelf("Object")); }
    }
}
