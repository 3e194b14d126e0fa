/*
 * Tracks USB memory sticks through WMI. Initialize first enumerates the Win32_DiskDrive instances
 * already present and keeps only those that GetAssociatedPvrId can tie to a PnpNameMap entry. It
 * then starts a watcher that polls for disk drive creation, deletion and modification.
 * DiskEventArrived keeps the two shared collections in step: m_DiskDrives holds the accepted
 * drives, and m_LogicalDisks is the flat union of their logical disks. After each change it raises
 * LogicalDisksChanged and refreshes HasWELTETIXMemoryStick. Initialize must run before any event
 * can arrive, because it is what creates and starts the watcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Diagnostics;
using System.IO;

using System.ComponentModel;
using WELTETIX.QUASL;
using WELTETIX.TV;
using WELTETIX.TV.Events;

namespace WELTETIX.TV.MemoryStick
{
    public class MemoryStickManager : IMemoryStickManager, INotifyPropertyChanged, WELTETIX.TV.IInitializable
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised only from DiskEventArrived, never during Initialize, with an Add or Remove action
        /// and the logical disks affected by that one change.
        /// </summary>
        public event DataChangedEventHandler LogicalDisksChanged;


        /// <summary>
        /// One entry per accepted drive, looked up by its WMI DeviceID through GetFromId.
        /// </summary>
        private DiskDriveCollection m_DiskDrives = new DiskDriveCollection();
        /// <summary>
        /// Every logical disk added to or removed from a tracked drive is mirrored here, so this
        /// list always equals the concatenation of the drives' lists.
        /// </summary>
        private LogicalDiskCollection m_LogicalDisks = new LogicalDiskCollection();
        private ManagementEventWatcher m_Watcher;

        // Memory sticks are recognised by the Pnp names of their disk devices
        private static PnpNameMap[] s_PnpNameMaps = new PnpNameMap[] {
            new PnpNameMap(@"USBSTOR\DISK&VEN_PCTVSYS&PROD_WELTETIX__HS-SD/MMC", "WELTETIX 282e", "WELTETIX 282e"),
            new PnpNameMap(@"USBSTOR\DISK&VEN_GENERIC&PROD_STORAGE_DEVICE", "WELTETIX DVB-T Flash Stick", "Pinnacle WELTETIX Tweety (USB)"),
        };
        /// <summary>
        /// Equals the PvrId of the second map entry, so only drives matched by that entry get the
        /// LMStart.exe check in GetValidDiskDrive.
        /// </summary>
        private  static string s_PvrId280 = "Pinnacle WELTETIX Tweety (USB)";

        #region Property - HasWELTETIXMemoryStick - WELTETIX.TV.IMemoryStickManager
        private bool m_HasWELTETIXMemoryStick = false;
        /// <summary>
        /// The setter compares before assigning, so PropertyChanged fires only on a real change,
        /// not on every recount of m_DiskDrives.
        /// </summary>
        public bool HasWELTETIXMemoryStick
        {
            get
            {
                return m_HasWELTETIXMemoryStick;
            }
            set
            {
                if (m_HasWELTETIXMemoryStick != value)
                {
                    m_HasWELTETIXMemoryStick = value;
                    OnPropertyChanged("HasWELTETIXMemoryStick");

                }
            }
        }
        #endregion

        #region Property - Has280eWithIncompatibleSoftware - WELTETIX.TV.IMemoryStickManager
        private bool m_Has280eWithIncompatibleSoftware = false;
        /// <summary>
        /// Once set to true this flag is never set back to false anywhere in this class, so it
        /// stays true after the stick is unplugged.
        /// </summary>
        public bool Has280eWithIncompatibleSoftware
        {
            get
            {
                return m_Has280eWithIncompatibleSoftware;
            }
            set
            {
                if (m_Has280eWithIncompatibleSoftware != value)
                {
                    m_Has280eWithIncompatibleSoftware = value;
                    OnPropertyChanged("Has280eWithIncompatibleSoftware");

                }
            }
        }
        #endregion

        #region Property - LogicalDisks
        /// <summary>
        /// Returns the internal list itself, so callers see live contents as DiskEventArrived
        /// changes them.
        /// </summary>
        public IList<LogicalDisk> LogicalDisks
        {
            get
            {
                return m_LogicalDisks;
            }
        }
        #endregion

        #region Method - Initialize - WELTETIX.TV.IInitializable
        /// <summary>
        /// The config argument is not read. Only ManagementException is caught. If the enumeration
        /// throws one, it is logged and the watcher is never started. Any other exception type
        /// propagates to the caller.
        /// </summary>
        public void Initialize(WELTETIX.TV.IInitializationData config)
        {
            // Get the drives that are already plugged in
            try
            {
                ManagementObjectSearcher foundDiskDrives = new ManagementObjectSearcher(new SelectQuery(@"win32_diskdrive"));
                foreach (ManagementObject diskDriveMo in foundDiskDrives.Get())
                {
                    DiskDrive diskDrive = GetValidDiskDrive(diskDriveMo);
                    if (diskDrive != null)
                    {
                        m_LogicalDisks.AddRange(diskDrive.LogicalDisks);
                        m_DiskDrives.Add(diskDrive);
                    }
                }

                // Assigned once after all present drives are processed, so startup raises at most
                // one PropertyChanged for this flag.
                HasWELTETIXMemoryStick = m_DiskDrives.Count > 0;

                // Listen for plug and play events on the device manager
                ManagementOperationObserver watcher = new ManagementOperationObserver();
                ManagementScope mgmtScope = new System.Management.ManagementScope(@"root\CIMV2");
                mgmtScope.Options.EnablePrivileges = true;
                WqlEventQuery q;
                q = new WqlEventQuery();
                // __InstanceOperationEvent is the parent class of the creation, deletion and
                // modification events, so this one query delivers all three kinds that
                // DiskEventArrived tells apart.
                q.EventClassName = "__InstanceOperationEvent";
                // Polling interval for the WITHIN clause, so a plug or unplug may be reported up
                // to about a second late.
                q.WithinInterval = new TimeSpan(0, 0, 1);
                // Limits events to Win32_DiskDrive instances, which is why DiskEventArrived can
                // read DeviceID from every TargetInstance.
                q.Condition = @"TargetInstance ISA 'Win32_DiskDrive'";
                m_Watcher = new ManagementEventWatcher(mgmtScope, q);
                m_Watcher.EventArrived += new EventArrivedEventHandler(DiskEventArrived);
                m_Watcher.Start();
            }
            catch (ManagementException err)
            {
                PTrace.DERR("WMIEventMonitor setup failed " + err);
            }
        }
        #endregion

        #region Method - Terminate - WELTETIX.TV.IInitializable
        public void Terminate(WELTETIX.TV.IInitializationData config)
        {
            // no-op
        }
        #endregion


        #region Method - OnPropertyChanged
        /// <summary>
        /// Raises the event PropertyChanged if there are subscribers.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local first means a subscriber detaching between the null
            // check and the call cannot cause a null reference.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
         }
        #endregion

        #region Method - GetValidDiskDrive
        /// <summary>
        /// Returns null when the disk is not a recognised stick. Otherwise it returns a new
        /// DiskDrive filled with its logical disks, each tagged with the unique PVR id. Example: an
        /// id of the form "Pinnacle WELTETIX Tweety (USB) [suffix]" starts with s_PvrId280, so the
        /// software check runs.
        /// </summary>
        private DiskDrive GetValidDiskDrive(ManagementObject diskDriveMo)
        {
            string associatedPvrId = GetAssociatedPvrId(diskDriveMo);
            if (associatedPvrId == null)
            {
                return null;
            }

            // DeviceID becomes the drive's Id, the key that the deletion and modification branches
            // later match against TargetInstance DeviceID.
            DiskDrive diskDrive = new DiskDrive(diskDriveMo["DeviceID"] as string);
            GetLogicalDisks(diskDriveMo, diskDrive, associatedPvrId);

            // The check must run after GetLogicalDisks, because it reads the first logical disk's
            // path.
            if (associatedPvrId.StartsWith(s_PvrId280, StringComparison.InvariantCultureIgnoreCase))
            {
                CheckFor280eWithIncompatibleSoftware(diskDrive);
            }

            return diskDrive;
        }
        #endregion

        #region Method - CheckFor280eWithIncompatibleSoftware
        /// <summary>
        /// Looks for LMStart.exe at the root of the drive's first logical disk. A missing or empty
        /// FileVersion, or one below 6.0, sets the flag. Example: "5.2.1" is less than 6.0 and sets
        /// it, while "6.0" is not less and leaves it unchanged. Any exception is swallowed and
        /// leaves the flag as it was, for example an empty logical disk list making the index
        /// throw.
        /// </summary>
        private void CheckFor280eWithIncompatibleSoftware(DiskDrive diskDrive)
        {
            try
            {
                string drive = diskDrive.LogicalDisks[0].Path;
                // A logical disk path has the form "E:", and Path.Combine("E:", name) would give
                // the drive-relative "E:name". Appending the backslash yields the root path
                // "E:\LMStart.exe".
                string filePath = Path.Combine(drive + "\\", "LMStart.exe");
                if (File.Exists(filePath))
                {
                    FileVersionInfo fileInfo = FileVersionInfo.GetVersionInfo(filePath);
                    if (String.IsNullOrEmpty(fileInfo.FileVersion) || new Version(fileInfo.FileVersion) < new Version(6, 0))
                    {
                        Has280eWithIncompatibleSoftware = true;
                    }
                }
            }
            catch
            {
                // everything else - ignore
            }
        }
        #endregion

        #region Method - GetPnpNameMapForDiskDeviceId
        /// <summary>
        /// The match is a case-insensitive prefix test, and the first matching entry in array order
        /// wins. A null id returns null.
        /// </summary>
        private PnpNameMap GetPnpNameMapForDiskDeviceId(string diskDeviceId)
        {
            if (diskDeviceId == null)
            {
                return null;
            }

            foreach (PnpNameMap pnpNameMap in s_PnpNameMaps)
            {
                if (diskDeviceId.StartsWith(pnpNameMap.DiskDeviceId, StringComparison.InvariantCultureIgnoreCase))
                {
                    return pnpNameMap;
                }
            }

            return null;
        }
        #endregion

        #region Method - GetAssociatedPvrId
        /// <summary>
        /// Walks the WMI associations from disk drive to PnP entity, then to USB controller, then
        /// to every PnP entity on that controller. A match needs the entity's DeviceID to start
        /// with a map's DiskDeviceId and a device on the same controller whose Name starts with
        /// that map's VidName. The result is "PvrId [last segment]". Example: a device id
        /// "A\B\C123" splits to [A, B, C123], giving "PvrId [C123]".
        /// </summary>
        private string GetAssociatedPvrId(ManagementObject diskDrive)
        {
            if (diskDrive == null)
            {
                return null;
            }

            ManagementObjectCollection relatedPnpEntities = diskDrive.GetRelated("Win32_PnPEntity");
            foreach (ManagementObject pnpEntity in relatedPnpEntities)
            {
                string deviceId = pnpEntity["DeviceID"] as string;
                PnpNameMap pnpNameMap = GetPnpNameMapForDiskDeviceId(deviceId);
                if (pnpNameMap == null)
                {
                    continue;
                }

                ManagementObjectCollection relatedUsbControllers = pnpEntity.GetRelated("Win32_USBController");
                // An entity with no associated USB controller cannot be confirmed, so the loop
                // moves on to the disk's next related entity.
                if (relatedUsbControllers == null || relatedUsbControllers.Count == 0)
                {
                    continue;
                }

                foreach (ManagementObject usbController in relatedUsbControllers)
                {
                    ManagementObjectCollection relatedDevices = usbController.GetRelated("Win32_PnPEntity");
                    foreach (ManagementObject relatedDevice in relatedDevices)
                    {
                        string relatedDeviceName = relatedDevice["Name"] as string;
                        if (relatedDeviceName != null && relatedDeviceName.StartsWith(pnpNameMap.VidName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Found a matching VID - that means the disk drive has a card reader attached - i.e. it's the right device
                            string id = relatedDevice["DeviceID"] as string;
                            string[] idTokens = id.Split('\\');
                            // Taking the last backslash-separated segment makes the id differ
                            // between two sticks with the same PvrId.
                            string uniqueId = string.Format("{0} [{1}]", pnpNameMap.PvrId, idTokens[idTokens.Length - 1]);
                            return uniqueId;
                        }
                    }
                }
            }

            return null;
        }
        #endregion

        #region Method - DumpRelated
        /// <summary>
        /// Diagnostic helper that writes the object's path and the path and class of every related
        /// object to the console.
        /// </summary>
        void DumpRelated(ManagementObject mo)
        {
            Console.WriteLine("{0} {1} related :", mo.Path, mo.ClassPath);
            ManagementObjectCollection moc = mo.GetRelated();
            if (moc == null)
            {
                Console.WriteLine("No Related");
                return;
            }
            else
            {
                foreach (ManagementObject m in moc)
                {
                    Console.WriteLine("   {0} {1}", m.Path, m.ClassPath);
                }
            }

            Console.WriteLine();
        }
        #endregion

        #region Method - GetLogicalDisks
        /// <summary>
        /// Clears the list first, so calling it again on the same DiskDrive does not duplicate
        /// entries. It walks partitions to logical disks, and partitions without a Name are
        /// skipped. A drive with no partitions ends with an empty list.
        /// </summary>
        private void GetLogicalDisks(ManagementObject mo, DiskDrive diskDrive, string associatedPvrId)
        {
            diskDrive.LogicalDisks.Clear();

            if(mo != null)
            {
                ManagementObjectCollection moc = mo.GetRelated("Win32_DiskPartition");
                foreach (ManagementObject m in moc)
                {
                    string name = m["Name"] as string;
                    if (name != null)
                    {
                        ManagementObjectCollection moc2 = m.GetRelated("Win32_LogicalDisk");
                        if (moc2 != null)
                        {
                            foreach (ManagementObject m2 in moc2)
                            {
                                // Name is the drive designator such as "E:", which later serves as
                                // the Path used by GetFromPath and the LMStart.exe check.
                                LogicalDisk logicalDisk = new LogicalDisk(m2["Name"] as string, m2["VolumeName"] as string, associatedPvrId);
                                diskDrive.LogicalDisks.Add(logicalDisk);
                            }
                        }
                    }
                }
            }

        }
        #endregion

        #region Method - DiskEventArrived

        /// <summary>
        /// Called when a disk event arrives.
        /// Creates or delete DiskDrive objects based on the event.
        /// 
        /// The specified sender is the object which triggered this event
        /// The specified e is the WMI arguments associated with the event
        /// </summary>
        private void DiskEventArrived(object sender, EventArrivedEventArgs e)
        {
            // do we have a valid event ?
            if (e.NewEvent.ClassPath.IsClass)
            {
                // TargetInstance is the Win32_DiskDrive snapshot carried by the event, and its
                // DeviceID is compared with DiskDrive.Id.
                string deviceID = ((ManagementBaseObject)(e.NewEvent["TargetInstance"]))["DeviceID"] as string;

                // what kind of event is this ?
                if (e.NewEvent.ClassPath.ClassName == "__InstanceCreationEvent")
                {
                    // A creation event for an id that is already tracked is ignored, so repeated
                    // events never add a drive twice.
                    if (m_DiskDrives.GetFromId(deviceID) == null)
                    {
                        // get a ManagementObject from a specific instance of this class
                        // and create a Disk Drive if it is a valid memory stick

                        ManagementObject mo = new ManagementObject(string.Format("win32_diskdrive.deviceid='{0}'", deviceID.Replace(@"\", @"\\")));
                        // The object path above doubles each backslash for WMI path syntax, so
                        // "\\.\PHYSICALDRIVE1" becomes "\\\\.\\PHYSICALDRIVE1". Get loads the
                        // instance before it is validated.
                        mo.Get();

                        DiskDrive diskDrive = GetValidDiskDrive(mo);
                        if (diskDrive != null)
                        {
                            m_LogicalDisks.AddRange(diskDrive.LogicalDisks);
                            m_DiskDrives.Add(diskDrive);

                            // The flag is updated before LogicalDisksChanged fires, so subscribers
                            // that read it see the new state.
                            HasWELTETIXMemoryStick = m_DiskDrives.Count > 0;

                            if (LogicalDisksChanged != null)
                            {
                                // The arguments carry the drive's own list, holding the same
                                // objects just appended to m_LogicalDisks.
                                LogicalDisksChanged(this, new DataChangedEventArgs(DataChangedAction.Add, diskDrive.LogicalDisks));
                            }
                        }
                    }
                }
                else if (e.NewEvent.ClassPath.ClassName == "__InstanceDeletionEvent")
                {
                    // Drives never accepted are not in the collection, so their removal produces
                    // no event.
                    DiskDrive usbDrive = m_DiskDrives.GetFromId(deviceID);
                    if (usbDrive != null)
                    {
                        foreach (LogicalDisk logicalDisk in usbDrive.LogicalDisks)
                        {
                            // Removal is by reference, which works because m_LogicalDisks holds
                            // the same instances as the drive.
                            m_LogicalDisks.Remove(logicalDisk);
                        }

                        m_DiskDrives.Remove(usbDrive);
                        HasWELTETIXMemoryStick = m_DiskDrives.Count > 0;

                        if (LogicalDisksChanged != null)
                        {
                            // usbDrive.LogicalDisks still holds the removed disks, because only
                            // the flat list was changed.
                            LogicalDisksChanged(this, new DataChangedEventArgs(DataChangedAction.Remove, usbDrive.LogicalDisks));
                        }
                    }
                }
                else if (e.NewEvent.ClassPath.ClassName == "__InstanceModificationEvent")
                {
                    // Only tracked drives are refreshed. If re-validation returns null, the drive
                    // keeps its old logical disks and no event fires.
                    DiskDrive existingDiskDrive = m_DiskDrives.GetFromId(deviceID);
                    if (existingDiskDrive != null)
                    {
                        ManagementObject mo = new ManagementObject(string.Format("win32_diskdrive.deviceid='{0}'", deviceID.Replace(@"\", @"\\")));
                        mo.Get();

                        DiskDrive newDiskDrive = GetValidDiskDrive(mo);
                        if (newDiskDrive != null)
                        {
                            // find any new logical disks
                            LogicalDiskCollection newLogicalDisks = new LogicalDiskCollection();
                            LogicalDiskCollection removedLogicalDisks = new LogicalDiskCollection();

                            // Disks are diffed by Path, case-insensitively. Example: existing {E:,
                            // F:} and fresh {F:, G:} gives new {G:} and removed {E:}.
                            foreach (LogicalDisk newLogicalDisk in newDiskDrive.LogicalDisks)
                            {
                                if (existingDiskDrive.LogicalDisks.GetFromPath(newLogicalDisk.Path) == null)
                                {
                                    newLogicalDisks.Add(newLogicalDisk);
                                }
                            }

                            foreach (LogicalDisk existingLogicalDisk in existingDiskDrive.LogicalDisks)
                            {
                                if (newDiskDrive.LogicalDisks.GetFromPath(existingLogicalDisk.Path) == null)
                                {
                                    removedLogicalDisks.Add(existingLogicalDisk);
                                }
                            }

                            if (newLogicalDisks.Count > 0)
                            {
                                foreach (LogicalDisk newLogicalDisk in newLogicalDisks)
                                {
                                    // New disks move into the existing drive, which keeps its
                                    // identity. Paths present in both keep their existing
                                    // LogicalDisk instances, and newDiskDrive is discarded.
                                    existingDiskDrive.LogicalDisks.Add(newLogicalDisk);
                                    m_LogicalDisks.Add(newLogicalDisk);
                                }

                                if (LogicalDisksChanged != null)
                                {
                                    // Additions and removals are reported as two separate events,
                                    // with the Add event first.
                                    LogicalDisksChanged(this, new DataChangedEventArgs(DataChangedAction.Add, newLogicalDisks));
                                }
                            }

                            if (removedLogicalDisks.Count > 0)
                            {
                                foreach (LogicalDisk removedLogicalDisk in removedLogicalDisks)
                                {
                                    // Instances come from the existing drive, so reference removal
                                    // succeeds in both collections.
                                    existingDiskDrive.LogicalDisks.Remove(removedLogicalDisk);
                                    m_LogicalDisks.Remove(removedLogicalDisk);
                                }

                                if (LogicalDisksChanged != null)
                                {
                                    LogicalDisksChanged(this, new DataChangedEventArgs(DataChangedAction.Remove, removedLogicalDisks));
                                }
                            }

                        }

                    }
                }
            }
        }
        #endregion

    }

    #region Class - PnpNameMap
    /// <summary>
    /// DiskDeviceId is a prefix of the disk's PnP DeviceID. VidName is a prefix of a device's Name
    /// on the same USB controller. PvrId starts the unique id given to each logical disk.
    /// </summary>
    class PnpNameMap
    {
        public PnpNameMap(string diskDeviceId, string vidName, string pvrId)
        {
            DiskDeviceId = diskDeviceId;
            VidName = vidName;
            PvrId = pvrId;
        }

        public string DiskDeviceId { get; set; }
        public string VidName { get; set; }
        public string PvrId { get; set; }
    }
    #endregion

    #region Class - DiskDrive
    /// <summary>
    /// Id is the Win32_DiskDrive DeviceID. LogicalDisks is filled by GetLogicalDisks and later
    /// changed in place by DiskEventArrived.
    /// </summary>
    class DiskDrive
    {
        LogicalDiskCollection m_LogicalDisks = new LogicalDiskCollection();

        public DiskDrive(string id)
        {
            Id = id;
        }

        public string Id
        {
            get;
            set;
        }

        public LogicalDiskCollection LogicalDisks
        {
            get
            {
                return m_LogicalDisks;
            }
        }
    }
    #endregion
     #region Class - DiskDriveCollection
    class DiskDriveCollection : System.Collections.Generic.List<DiskDrive>
    {
        /// <summary>
        /// The comparison is exact and case-sensitive. It returns the first match, or null when
        /// none matches.
        /// </summary>
        public DiskDrive GetFromId(string id)
        {
            foreach (DiskDrive diskDrive in this)
            {
                if (diskDrive.Id == id)
                {
                    return diskDrive;
                }
            }
            return null;
        }
    }
    #endregion
    #region Class - LogicalDiskCollection
    class LogicalDiskCollection : System.Collections.Generic.List<LogicalDisk>
    {
        /// <summary>
        /// Paths compare case-insensitively, so "e:" finds a disk stored as "E:". It returns the
        /// first match, or null.
        /// </summary>
        public LogicalDisk GetFromPath(string path)
        {
            foreach (LogicalDisk logicalDisk in this)
            {
                if (logicalDisk.Path.Equals(path,StringComparison.InvariantCultureIgnoreCase))
                {
                    return logicalDisk;
                }
            }
            return null;
        }
    }
    #endregion
}
