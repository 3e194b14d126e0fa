/*
 * Static helpers for PVR device naming and defaults. Source names have the form "device.index",
 * and a PVR id is built as "device [board]" from the device part and the board name.
 * GetCurrentPvrSourceName walks the live devices through the Interop.TaldeVel enumerator to find
 * the full source name whose rebuilt id matches a stored one. The remaining methods choose the
 * amplifier default and the antenna types allowed for a tuner type.
 */
using System;
using Interop.TaldeVel;

using WELTETIX.QUASL;
using WELTETIX.Misc.Media;
using WELTETIX.Misc.Util;
using WELTETIX.TV.Configuration;
using System.Diagnostics;

namespace WELTETIX.TV.Helper
{
    public abstract class PvrDeviceHelper
    {
        public static string GetDeviceName(string sourceName)
        {
            // The last dot separates the index, so "Card.2" gives "Card"; a name without a dot is
            // returned whole.
            int pos = sourceName.LastIndexOf('.');
            if (pos < 0) return sourceName;

            return sourceName.Substring(0, pos);
        }

        public static int GetDeviceIndex(string sourceName)
        {
            int pos = sourceName.LastIndexOf('.');
            if (pos < 0) return -1;

            string index = sourceName.Substring(pos + 1);
            // "Card.2" gives 2; a suffix that is not a number makes int.Parse throw.
            return int.Parse(index);
        }

        ///--- calculate pvr id from sourceName and boardName
        public static string GetPvrId(string sourceName, string boardName)
        {
            sourceName = GetDeviceName(sourceName);
            // For these models the last four characters of the board name are masked, so "X
            // 2000i.1" with board "AB123456" gives "X 2000i [AB12xxxx]"; the board name needs at
            // least four characters here.
            if (sourceName.Contains("2000i"))
            {
                boardName = boardName.Substring(0, boardName.Length - 4) + "xxxx";
            }
            if (sourceName.Contains("4000i"))
            {
                boardName = boardName.Substring(0, boardName.Length - 4) + "xxxx";
            }
            if (sourceName.Contains("7010i"))
            {
                // For this model a name containing "Satellite" is stored with "Terra" instead.
                sourceName = sourceName.Replace("Satellite", "Terra");
            }
            return String.Format("{0} [{1}]", sourceName, boardName);
        }

        public static string GetSourceName(string pvrId)
        {
            int k = pvrId.LastIndexOf('[');
            // Takes the text before the last '[' and drops the space GetPvrId puts before it, so
            // "X 2000i [AB12xxxx]" gives "X 2000i"; the id must contain a '['.
            return pvrId.Substring(0, k - 1);
        }

        public static string GetBoardName(string pvrId)
        {
            int k = pvrId.LastIndexOf('[');
            // The result keeps the brackets: "[AB12xxxx]".
            return pvrId.Substring(k);
        }

        /// <summary>
        /// Get the Pvr DeviceName
        /// </summary>
        /// <param name="pvrId"></param>
        /// <returns>null, if not found</returns>
        public static string GetCurrentPvrSourceName(string pvrId)
        {
            string _Id1 = GetSourceName(pvrId);
            string _Id2 = GetBoardName(pvrId);

            IPvr3 pvr = new Pvr3Class();
            IPvrDeviceEnumerator pPvrDeviceEnumerator;
            pvr.GetDeviceEnumerator(out pPvrDeviceEnumerator);
            // The enumerator is told the current process id before its Sources are read.
            pPvrDeviceEnumerator.RegisterClient(System.Diagnostics.Process.GetCurrentProcess().Id);
            ISources sources = pPvrDeviceEnumerator.Sources;

            // Sources and inputs are indexed from 1 up to Count inclusive.
            for (int j = 1; j <= sources.Count; j++)
            {
                IDeviceSource source = sources[j] as IDeviceSource;
                // Sources are first filtered by device name without the index, then confirmed by
                // rebuilding the full id below.
                if (!PvrDeviceHelper.GetDeviceName(source.Name).Equals(_Id1))
                    continue;

                IInputs inputs = source.Inputs;
                for (int i = 1; i <= inputs.Count; i++)
                {
                    IAntennaConfig4 antConfig = inputs[i] as IAntennaConfig4;
                    if (antConfig == null)
                        continue;
                    string s = string.Empty;
                    // The board name is read from the first antenna connector of each input that
                    // implements IAntennaConfig4.
                    IGetSetParamDisp objgetsetparamdisp = antConfig.AntennaConnectors[1] as IGetSetParamDisp;
                    objgetsetparamdisp.GetStringParam((int)_ConnectorProperty.propConnectorDeviceBoard, ref s);
                    if (PvrDeviceHelper.GetPvrId(source.Name, s) == pvrId)
                    {
                        // Returns the full source name including its ".index" part.
                        return source.Name;
                    }
                }
            }
            return null;
        }



        public static AmplifierMode GetDefaultAmplifierMode(string sourceName, _TunerType tuner)
        {
            // Name checks come before the tuner check, so an "80e" device is enabled and a "74e"
            // device is undefined whatever its tuner; otherwise only cable tuners default to
            // enabled.
            if (sourceName.Contains("80e"))
            {
                return AmplifierMode.Enabled;
            }
            if (sourceName.Contains("74e"))
            {
                return AmplifierMode.Undefined;
            }
            if (tuner == _TunerType.C)
            {
                return AmplifierMode.Enabled;
            }
            return AmplifierMode.Disabled;
        }

        /// <summary>
        /// Get all antenna type, dependent on tuner type
        /// </summary>
        /// <param name="tuner"></param>
        public static _AntennaType[] GetAntennaTypes(_TunerType tuner)
        {
            // Each call returns a new array; terrestrial and analog tuners share the same list,
            // and an unknown tuner type gives an empty array, not null.
            switch (tuner)
            {
                case _TunerType.T:
                    return new _AntennaType[] { _AntennaType.Cable, _AntennaType.Air, _AntennaType.UHFVHF };
                case _TunerType.AnalogTv:
                    return new _AntennaType[] { _AntennaType.Cable, _AntennaType.Air, _AntennaType.UHFVHF };
                case _TunerType.C:
                    return new _AntennaType[] { _AntennaType.Cable, _AntennaType.UHFVHF };
                case _TunerType.S:
                case _TunerType.S2:
                    return new _AntennaType[] { _AntennaType.Satelite };
                case _TunerType.T2:
                case _TunerType.C2:
                    return new _AntennaType[] { _AntennaType.Air, _AntennaType.UHFVHF };   //DVB-T2, DVB-C2
                default:
                    return new _AntennaType[] { };
            }
        }
    }
}
