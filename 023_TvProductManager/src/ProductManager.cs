/*
 * Builds a catalogue of PVR devices and remote controls from ProductManager.xml and answers
 * lookups by name. On first access to Global, the private constructor passes the file to XMLLoader
 * with OnReadContent as the callback. That callback checks the root element and version, then
 * sends each Device and Remote element to a builder that copies its attributes into a DeviceInfo
 * or RemoteInfo. Devices are keyed by PvrName and remotes by Name. Localize splits a source name
 * with PvrDeviceHelper and turns it into a display string.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using WELTETIX.QUASL;
using WELTETIX.Misc.Util;
using WELTETIX.TV.Helper;


namespace WELTETIX.TV
{
    /// <summary>
    /// Hardware and manufacturing information about the pvr devices.
    /// </summary>
    public class ProductManager
    {
        /// <summary>
        /// The instance is created on first read, so the XML is parsed then and not at program
        /// start. Every later read returns the same object and its dictionaries.
        /// </summary>
        public static ProductManager Global
        {
            get
            {
                if (s_Global == null)
                {
                    s_Global = new ProductManager();
                }
                return s_Global;
            }
        }
        /// <summary>
        /// This is the highest file version accepted; OnReadContent rejects newer files.
        /// </summary>
        private static Version c_XmlVersion = new Version(1, 0);
        private static ProductManager s_Global = null;

        private ProductManager()
        {
            XMLLoader.Load("ProductManager.xml", OnReadContent);
        }


        private Dictionary<string, DeviceInfo> m_DeviceInfos = new Dictionary<string, DeviceInfo>();
        /// <summary>
        /// Use internal TvEngine names like PciSources[0].
        /// </summary>
        public DeviceInfo GetDeviceInfo(string pvrSourceName)
        {
            // An unknown name yields null instead of a KeyNotFoundException, so callers must check
            // the result.
            if (!m_DeviceInfos.ContainsKey(pvrSourceName))
                return null;
            return m_DeviceInfos[pvrSourceName];
        }
        public DeviceInfo[] DeviceInfos
        {
            get
            {
                // The values are copied into a new array, so callers get a snapshot and changing
                // it leaves the dictionary untouched.
                DeviceInfo[] items = new DeviceInfo[m_DeviceInfos.Count];
                m_DeviceInfos.Values.CopyTo(items, 0);
                return items;
            }
        }

        private Dictionary<string, RemoteInfo> m_RemoteInfos = new Dictionary<string, RemoteInfo>();
        public RemoteInfo GetRemoteInfo(string name)
        {
            if (!m_RemoteInfos.ContainsKey(name))
                return null;
            return m_RemoteInfos[name];
        }
        public RemoteInfo[] RemoteInfos
        {
            get
            {
                RemoteInfo[] items = new RemoteInfo[m_RemoteInfos.Count];
                m_RemoteInfos.Values.CopyTo(items, 0);
                return items;
            }
        }

        /// <summary>
        /// Returns the display name for a source device name, with its index if it is not the first.
        /// </summary>
        public string Localize(string sourceName)
        {
            string devname = PvrDeviceHelper.GetDeviceName(sourceName);
            int devindex = PvrDeviceHelper.GetDeviceIndex(sourceName);
            // The device is looked up by the name part only. The index only affects the suffix:
            // index 0 adds nothing, and index 1 adds " #2", because the suffix counts from one.
            DeviceInfo di = GetDeviceInfo(devname);
            // A device not in the catalogue is shown under its raw source name.
            if (di == null)
                return sourceName;
            devname = di.DisplayName;
            if (devindex > 0)
                devname += string.Format(" #{0}", devindex + 1);
            return devname;
        }

        private void OnReadContent(XmlReader reader)
        {
            if (!reader.IsStartElement("ProductInfo"))
            {
                PTrace.DERR("Invalid XML file {0}!", reader.BaseURI);
                return;
            }
            string strVersion = reader.GetAttribute("Version");
            // A missing or empty Version is accepted, and so are "1.0" and lower versions. A value
            // such as "1.1" or "2.0" stops loading, and new Version throws on a malformed string.
            if (!string.IsNullOrEmpty(strVersion) && c_XmlVersion < new Version(strVersion))
            {
                PTrace.DERR("Invalid version in XML file {0}!", reader.BaseURI);
                return;
            }
            // This scans every later node at any depth, so Device and Remote elements are found
            // wherever they sit under the root.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == "Device")
                        AddDevice(reader);
                    else if (reader.Name == "Remote")
                        AddRemote(reader);
                }
            }
        }

        private void AddDevice(XmlReader reader)
        {
            DeviceInfo info = new DeviceInfo();
            info.InternalName = reader.GetAttribute("InternalName");
            info.ProductName = reader.GetAttribute("ProductName");
            info.PvrName = reader.GetAttribute("PvrName");
            info.DeviceID = reader.GetAttribute("DeviceID");
            info.ImagePath = reader.GetAttribute("ImagePath");
            string value = reader.GetAttribute("RemoteProtocol");
            // Without the attribute, RemoteProtocols is an empty array, not null.
            if (value != null && value != string.Empty)
            {
                List<RemoteProtocol> protocols = new List<RemoteProtocol>();
                // Each comma-separated name is parsed without regard to case, so "rc5,RC6" becomes
                // [RC5, RC6]. An unknown name makes Enum.Parse throw.
                foreach (string strProtocol in value.Split(','))
                {
                    RemoteProtocol protocol = (RemoteProtocol)Enum.Parse(typeof(RemoteProtocol), strProtocol, true);
                    protocols.Add(protocol);
                }
                info.RemoteProtocols = protocols.ToArray();
            }
            else
            {
                info.RemoteProtocols = new RemoteProtocol[0];
            }
            // When the attribute is missing, RemoTermID stays 0. A non-numeric value makes
            // int.Parse throw.
            value = reader.GetAttribute("RemoTermID");
            if (value != null && value != string.Empty)
            {
                info.RemoTermID = int.Parse(value);
            }
            // A second device with the same PvrName makes Dictionary.Add throw ArgumentException.
            m_DeviceInfos.Add(info.PvrName, info);
        }

        private void AddRemote(XmlReader reader)
        {
            RemoteInfo info = new RemoteInfo();
            info.Name = reader.GetAttribute("Name");
            info.ImagePath = reader.GetAttribute("ImagePath");
            string value = reader.GetAttribute("Protocol");
            // A missing or unknown Protocol makes Enum.Parse throw, so every Remote element needs
            // one.
            info.Protocol = (RemoteProtocol)Enum.Parse(typeof(RemoteProtocol), value, true);
            // Here RemoTermID is kept as the raw string, while DeviceInfo parses its RemoTermID to
            // int.
            info.RemoTermID = reader.GetAttribute("RemoTermID");
            // A duplicate remote Name makes Add throw, as for devices.
            m_RemoteInfos.Add(info.Name, info);
        }
    }

    /// <summary>
    /// Description and manufacturing informaton of a pvr device.
    /// </summary>
    public class DeviceInfo
    {
        /// <summary>
        /// The setters are internal, so only code in this assembly, such as AddDevice, fills these
        /// values.
        /// </summary>
        public string InternalName { get; internal set; }
        public string ProductName { get; internal set; }
        public string PvrName { get; internal set; }
        public string DeviceID { get; internal set; }
        public RemoteProtocol[] RemoteProtocols { get; internal set; }
        public int RemoTermID { get; internal set; }
        public string ImagePath { get; internal set; }
        public string DisplayName
        {
            // For ProductName "A" and InternalName "B", this gives "A (B)".
            get { return string.Format("{0} ({1})", ProductName, InternalName); }
        }
        public override string ToString()
        {
            return DisplayName;
        }
    }

    public class RemoteInfo
    {
        public string Name { get; internal set; }
        public RemoteProtocol Protocol { get; internal set; }
        public string RemoTermID { get; internal set; }
        public string ImagePath { get; internal set; }
        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Each value is its own bit, so protocols can be OR-combined, and None (0) means no bit is
    /// set.
    /// </summary>
    [Flags]
    public enum RemoteProtocol
    {
        None = 0,
        RC5 = 0x1,
        RC6 = 0x2,
        RC112 = 0x4,
    }
}
