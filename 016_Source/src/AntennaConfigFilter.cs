/*
 * Decides whether an antenna configuration passes a filter built from three optional criteria
 * (device config id, PVR connector id, antenna id) plus a list of nested sub-filters. Operand
 * selects how they combine: AND needs every set criterion to equal and every sub-filter to match;
 * OR needs any one of them. A criterion is switched off by leaving it at its sentinel (-1 for the
 * ids, null for the connector id). Sub-filters are called through the interface, so filters can
 * nest to any depth.
 */
using System;
using System.Collections.Generic;
using Interop.TaldeVel;

namespace WELTETIX.TV.Configuration
{
  //
  // AntennaConfigFilter
  //

  public class AntennaConfigFilter : IAntennaConfigFilter
  { 
    /// <summary>
    /// Sentinel meaning "do not compare the device config id"; the parameterless constructor starts
    /// with it.
    /// </summary>
    public static int IgnoreDeviceId = -1;
    public static int IgnoreAntennaId = -1;

    /// <summary>
    /// Starts with every criterion switched off, so the filter's result depends only on Operand and
    /// any SubFilter added later.
    /// </summary>
    public AntennaConfigFilter() : this(default(FilterOperand), IgnoreAntennaId, IgnoreDeviceId)
    {
      PvrConnectorId = null;
      Type = _AntennaType.invalid;
    }

    public AntennaConfigFilter(
      FilterOperand operand,
      int antennaId,
      int deviceId
    )
    {
      Operand = operand;
      AntennaId = antennaId;
      DeviceConfigId = deviceId;
    }

    #region IAntennaConfigFilter Members

    public FilterOperand Operand
    {
      get;
      set;
    }

    public int DeviceConfigId
    {
      get;
      set;
    }

    public string PvrConnectorId
    {
      get;
      set;
    }

    public int AntennaId
    {
      get;
      set;
    }

    public _AntennaType Type
    {
      get;
      set;
    }

    public List<IAntennaConfigFilter> SubFilter
    {
      get;
      set;
    }

    #endregion

    //
    // IFilterMembers
    //
    public bool Match(
      IAntennaConfig antennaConfig
    )
    {
      switch (Operand)
      {
        case FilterOperand.AND:
        {
          // A criterion left at its sentinel is skipped, so an AND filter with nothing set and no
          // sub-filters accepts every config.
          if (DeviceConfigId != IgnoreDeviceId && DeviceConfigId != antennaConfig.DeviceConfigId)
            return false;

          // String == compares by value and is case-sensitive.
          if (PvrConnectorId != null && PvrConnectorId != antennaConfig.PvrConnectorId)
            return false;

          if (AntennaId != IgnoreAntennaId && AntennaId != antennaConfig.AntennaId)
            return false;

          // A null SubFilter counts as "no sub-filters", not as a failure.
          if (SubFilter != null)
          {
            foreach (IAntennaConfigFilter filter in SubFilter)
            {
              if (filter.Match(antennaConfig) == false)
                return false;
            }
          }

          return true;        // All AND tests matched
        }

        case FilterOperand.OR:
        {
          // Example: DeviceConfigId 3 with the other criteria off matches a config whose
          // DeviceConfigId is 3; an OR filter with nothing set matches nothing.
          if (DeviceConfigId != IgnoreDeviceId && DeviceConfigId == antennaConfig.DeviceConfigId)
            return true;

          if (PvrConnectorId != null && PvrConnectorId == antennaConfig.PvrConnectorId)
            return true;

          if (AntennaId != IgnoreAntennaId && AntennaId == antennaConfig.AntennaId)
            return true;

          if (SubFilter != null)
          {
            foreach (IAntennaConfigFilter filter in SubFilter)
            {
              if (filter.Match(antennaConfig))
                return true;
            }
          }

          return false;       // No OR tests matched
        }

        // Any other operand value rejects every config.
        default:
          return false;
      }
    }
  }
}
