using System;
using System.Collections.Generic;
namespace WELTETIX.TV.PvrManager
{
   // information about what services a device has open, and what caps those services need
   [Serializable]
   class DeviceInfo
   {
      public enum Service
      {
         None,
         Scanner,
         Recorder,
         Player,
         EpgDecoder,
         VbiDecoder,
      };

      /// <summary>
      /// This is indexed by enum value. Its size and both table sizes assume VbiDecoder is the last
      /// member, so adding a service means resizing all three.
      /// </summary>
      ushort[] m_Services = new ushort[(int)Service.VbiDecoder + 1]; // how many instances of each service are using the device

      public void AddService(Service s)
      {
         m_Services[(int)s]++;
      }

      public void RemoveService(Service s)
      {
         m_Services[(int)s]--;
      }

      public ushort GetServiceCount(Service s)
      {
         return m_Services[(int)s];
      }

      public Service GetPredominantService(PvrMgrObj obj)
      {  
         // With no object, no type is excluded, so every use counts.
         Service excluded_servicetype = (obj != null) ? obj.GetServiceType() : Service.None;

         // Services are checked in a fixed priority order: Scanner, Recorder, Player, EpgDecoder,
         // VbiDecoder. The first one in use wins.
         if (OtherServiceInUse(Service.Scanner, excluded_servicetype))
            return Service.Scanner;
         else if (OtherServiceInUse(Service.Recorder, excluded_servicetype))
            return Service.Recorder;
         else if (OtherServiceInUse(Service.Player, excluded_servicetype))
            return Service.Player;
         else if (OtherServiceInUse(Service.EpgDecoder, excluded_servicetype))
            return Service.EpgDecoder;
         else if (OtherServiceInUse(Service.VbiDecoder, excluded_servicetype))
            return Service.VbiDecoder;
         else
            return Service.None;
      }

      /// <summary>
      /// Rows are the service to start and columns the running one. Starting Scanner while Player
      /// runs gives true; starting Recorder while Recorder runs gives false.
      /// </summary>
      public static bool MustStopService(Service svcRunning, Service svcToStart)
      {
         // "Must" is a bit of a misnomer; this is really just what the original PvrCore does
         return m_StopServiceTab[(int)svcToStart, (int)svcRunning];
      }

      public static PvrMgrObjCaps GetAvailableCaps(Service current, Service desired)
      {
         // The row is the running service and the column the desired one. Player running with
         // Recorder desired yields M | F | I | R. With Scanner running, every request yields no
         // caps.
         PvrMgrObjCaps allowed = m_Tab[(int)current, (int)desired]; // see below
         return allowed;
      }
      /// <summary>
      /// Entries follow Scanner through VbiDecoder. None has no entry, so there are five, not six.
      /// </summary>
      public static readonly PvrMgrObjCaps[] BaseCaps = new PvrMgrObjCaps[] { // mapping PvrMgrObj service->base caps
            PvrMgrObjCaps.BDA,
            PvrMgrObjCaps.DShow,
            PvrMgrObjCaps.VTune,
            PvrMgrObjCaps.EpgDecoder,
            PvrMgrObjCaps.VbiDecoder,
         };

      // This is simply what PvrCore does.
      const PvrMgrObjCaps _ = (PvrMgrObjCaps)0;     // no cap in this mode
      const PvrMgrObjCaps M = PvrMgrObjCaps.Master; // shortcuts to make the table very regular
      const PvrMgrObjCaps F = PvrMgrObjCaps.Filter;
      const PvrMgrObjCaps I = PvrMgrObjCaps.IpTv;
      const PvrMgrObjCaps S = PvrMgrObjCaps.BDA;
      const PvrMgrObjCaps R = PvrMgrObjCaps.DShow;
      const PvrMgrObjCaps P = PvrMgrObjCaps.VTune;
      const PvrMgrObjCaps E = PvrMgrObjCaps.EpgDecoder;
      const PvrMgrObjCaps V = PvrMgrObjCaps.VbiDecoder;

      static readonly PvrMgrObjCaps[,] m_Tab = new PvrMgrObjCaps[(int)Service.VbiDecoder + 1, (int)Service.VbiDecoder + 1] {
   /*               None, Scanner,       Recorder,      Player,        EpgDecoder,    VbiDecoder    */
   /*None*/       {_,    M | F | I | S, M | F | I | R, M | F | I | P, M | F | I | E, M | F | I | V},
   /*Scanner*/    {_,    _,             _,             _,             _,             _            },
   /*Recorder*/   {_,    _,             _,             P,             E,             V            },
   /*Player*/     {_,    M | F | I | S, M | F | I | R, M | P,         E,             V            },
   /*EpgDecoder*/ {_,    M | F | I | S, M | F | I | R, M | F | I | P, _,             _            },
   /*VbiDecoder*/ {_,    M | F | I | S, M | F | I | R, M | F | I | P, _,             _            },
      };
      
      // This is simply what PvrCore does.
      static readonly bool[,] m_StopServiceTab = new bool[(int)Service.VbiDecoder + 1, (int)Service.VbiDecoder + 1] {
   /*             None, Scanner, Recorder,      Player,       EpgDecoder, VbiDecoder    */
   /*None*/       {false, false, false, false, false, false},
   /*Scanner*/    {false, true, false, true, true, true},
   /*Recorder*/   {false, true, false, false, true, false},
   /*Player*/     {false, false, false, false, true, false},
   /*EpgDecoder*/ {false, false, false, false, true, false},
   /*VbiDecoder*/ {false, false, false, false, false, true},
      };

      bool OtherServiceInUse(Service id, Service self)
      {
         ushort use = m_Services[(int)id];
         // The caller's own type counts only when another instance shares it. Recorder used once
         // with self Recorder gives false; used twice, it gives true.
         return use != 0 && (use != 1 || id != self);
      }
   }
   [Serializable]
   class DeviceInfoList
   {
      Dictionary<string, DeviceInfo> m_Devices = new Dictionary<string, DeviceInfo>();
      public DeviceInfo this[string name] {
         get {
            DeviceInfo device;
            // Reading an unknown name creates and stores an empty DeviceInfo. The getter therefore
            // never returns null, and every lookup can grow the dictionary.
            if (!m_Devices.TryGetValue(name, out device)) {
               device = new DeviceInfo();
               m_Devices.Add(name, device);
            }
            return device;
         }
      }
   }
}
