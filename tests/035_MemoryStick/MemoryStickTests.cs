/*
 * Feeds MemoryStickManager a WMI object tree written as XML. The tree goes to a temporary file
 * whose path is put in TVCENTER_WMI before Initialize. The finally block clears the variable and
 * deletes the file so no other test picks it up.
 */
using System;
using System.IO;
using System.Linq;
using WELTETIX.TV;
using WELTETIX.TV.MemoryStick;
using Xunit;

namespace Tests.MemoryStick
{
    public class MemoryStickTests
    {
        [Fact]
        public void FindsTheWeltetixStickAndSkipsOtherDisks()
        {
            string file = Path.Combine(Path.GetTempPath(), "tvc-wmi-" + Guid.NewGuid().ToString("N") + ".xml");
            // Two disk drives are listed. The first is USB storage whose controller has a named
            // USB device and which holds one partition with logical disk E:. The second is an IDE
            // disk with no partitions, and it must not show up among the logical disks.
            File.WriteAllText(file, @"<Wmi>
  <Object Class='Win32_DiskDrive' DeviceID='\\.\PHYSICALDRIVE1'>
    <Object Class='Win32_PnPEntity' DeviceID='USBSTOR\DISK&amp;VEN_GENERIC&amp;PROD_STORAGE_DEVICE&amp;REV_1.00\0001'>
      <Object Class='Win32_USBController'>
        <Object Class='Win32_PnPEntity' Name='WELTETIX DVB-T Flash Stick' DeviceID='USB\VID_2304&amp;PID_0236\4711'/>
      </Object>
    </Object>
    <Object Class='Win32_DiskPartition' Name='Disk #1, Partition #0'>
      <Object Class='Win32_LogicalDisk' Name='E:' VolumeName='TVCENTER'/>
    </Object>
  </Object>
  <Object Class='Win32_DiskDrive' DeviceID='\\.\PHYSICALDRIVE0'>
    <Object Class='Win32_PnPEntity' DeviceID='IDE\DISKSAMSUNG\0'/>
  </Object>
</Wmi>");
            Environment.SetEnvironmentVariable("TVCENTER_WMI", file);
            try
            {
                var m = new MemoryStickManager();
                m.Initialize(null);
                Assert.True(m.HasWELTETIXMemoryStick);
                Assert.False(m.Has280eWithIncompatibleSoftware);
                LogicalDisk disk = m.LogicalDisks.Single();
                Assert.Equal("E:", disk.Path);
                Assert.Equal("TVCENTER", disk.VolumeName);
                // The pvr id ends in "[4711]", the last segment of the USB device's DeviceID.
                Assert.Equal("Pinnacle WELTETIX Tweety (USB) [4711]", disk.AssociatedPvrId);
            }
            finally
            {
                Environment.SetEnvironmentVariable("TVCENTER_WMI", null);
                File.Delete(file);
            }
        }
    }
}
