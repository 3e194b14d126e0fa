/*
 * Decides whether a channel or device channel matches a set of optional criteria: device config,
 * antenna config, channel type, tuner system and scramble state. Each criterion has an "unset"
 * value that removes it from the test. Match combines the set criteria with the nested SubFilter
 * list under the chosen operand. And requires every set criterion and every sub-filter to match.
 * Or accepts the first criterion or sub-filter that matches. AndNot negates the And result.
 */
using System;
using System.Collections.Generic;
using WELTETIX.TV;
using WELTETIX.TV.Helper;
using WELTETIX.Misc.Media;
using Interop.TaldeVel;

namespace WELTETIX.TV.Channels
{
    public class ChannelFilter : IChannelFilter
    {
        /// <summary>
        /// Every criterion starts at its "unset" value (null, ChannelType.Null, _TUNERTYPE_UNKNOWN,
        /// ScrambleMode.Unknown), so a new filter constrains nothing until properties are assigned;
        /// Operand starts at the enum's default member.
        /// </summary>
        public ChannelFilter()
        {
            Operand = default(FilterOperand);
            Device = null;
            Antenna = null;
            Type = ChannelType.Null;
            Tuner = _TunerType._TUNERTYPE_UNKNOWN;
            ScrambleMode = ScrambleMode.Unknown;
            SqlCondition = null;
            SubFilter = null;
        }
        /// <summary>Filter operand to apply</summary>
        public FilterOperand Operand { get; set; }
        /// <summary>Select only channel belong to this device config, Null = all.</summary>
        public string Device { get; set; }
        /// <summary>Select only channel that are avaiable from this antenna config, Null = all.</summary>
        public string Antenna { get; set; }
        /// <summary>Select only channels of this type, Null = all.</summary>
        public ChannelType Type { get; set; }
        /// <summary>Select only channels for this tuner system, Null = all.</summary>
        public _TunerType Tuner { get; set; }
        /// <summary>Select only scrambled or free channels, Any = all.</summary>
        public ScrambleMode ScrambleMode { get; set; }
        /// <summary>Select only channels that match this sql statement, Null = all.</summary>
        public string SqlCondition { get; set; }
        /// <summary>Filters to combine with this filter. </summary>
        public IList<IChannelFilter> SubFilter { get; set; }

        /// <summary>
        /// Test if a given channel object match this filter.
        /// </summary>
        /// <param name="channelBase"></param>
        /// <returns>True if the channel matches this filter.</returns>
        public bool Match(IChannelBase channelBase)
        {
            // Any Operand value other than And, Or and AndNot falls through the switch and makes
            // Match return false.
            switch (this.Operand)
            {
                case FilterOperand.And:
                    // A device channel has to be tested before a plain channel, because only
                    // device channels carry tuner, device, antenna and scramble data; its service
                    // type is mapped to a ChannelType so it can be compared with Type.
                    IDeviceChannel dc = channelBase as IDeviceChannel;
                    if (dc != null)
                    {
                        if (this.Type != ChannelType.Null && this.Type != ChannelBase.Service2ChannelType(dc.ServiceType)) { return false; }
                        if (this.Tuner != _TunerType._TUNERTYPE_UNKNOWN && this.Tuner != dc.TunerType) { return false; }
                        if (this.Device != null && String.Compare(this.Device, dc.Device) != 0) { return false; }
                        if (this.Antenna != null && String.Compare(this.Antenna, dc.Antenna) != 0) { return false; }
                        if (this.ScrambleMode!= ScrambleMode.Unknown && this.ScrambleMode != dc.Scrambled) { return false; }
                    }
                    else
                    {
                        // A plain IChannel can only be tested against Type; a set Tuner, Device or
                        // Antenna cannot be applied to it and throws. An object that is neither
                        // kind skips the criteria, so only the sub-filters decide.
                        IChannel ch = channelBase as IChannel;
                        if (ch != null)
                        {
                            if (this.Type != ChannelType.Null && this.Type != ch.ChannelType) { return false; }
                            if (this.Tuner != _TunerType._TUNERTYPE_UNKNOWN) { throw new Exception("Unexpected filter criteria Tuner in ChannelFilter!"); }
                            if (this.Device != null) { throw new Exception("Unexpected filter criteria Device in ChannelFilter!"); }
                            if (this.Antenna != null) { throw new Exception("Unexpected filter criteria Antenna in ChannelFilter!"); }
                        }
                    }
                    // Sub-filters are evaluated after this filter's own criteria and short-circuit
                    // on the first one that fails.
                    if (this.SubFilter != null)
                    {
                        foreach (IChannelFilter f in this.SubFilter)
                        {
                            if (!f.Match(channelBase))
                            {
                                return false;
                            }
                        }
                    }
                    return (true);
                case FilterOperand.Or:
                    // Any single set criterion that equals the channel's value is enough. For
                    // example, with Type set to radio and Device set to "A", a TV device channel
                    // on device "A" still matches through the Device test.
                    dc = channelBase as IDeviceChannel;
                    if (dc != null)
                    {
                        if (this.Type != ChannelType.Null && this.Type == ChannelBase.Service2ChannelType(dc.ServiceType)) { return true; }
                        if (this.Tuner != _TunerType._TUNERTYPE_UNKNOWN && this.Tuner == dc.TunerType) { return true; }
                        if (this.Device != null && String.Compare(this.Device, dc.Device) == 0) { return true; }
                        if (this.Antenna != null && String.Compare(this.Antenna, dc.Antenna) == 0) { return true; }
                        if (this.ScrambleMode != ScrambleMode.Unknown && this.ScrambleMode == dc.Scrambled) { return true; }
                    }
                    else
                    {
                        IChannel ch = channelBase as IChannel;
                        if (ch != null)
                        {
                            if (this.Type != ChannelType.Null && this.Type == ch.ChannelType) { return true; }
                            if (this.Tuner != _TunerType._TUNERTYPE_UNKNOWN) { throw new Exception("Unexpected filter criteria Tuner in ChannelFilter!"); }
                            if (this.Device != null) { throw new Exception("Unexpected filter criteria Device in ChannelFilter!"); }
                            if (this.Antenna != null) { throw new Exception("Unexpected filter criteria Antenna in ChannelFilter!"); }
                        }
                    }
                    // If no own criterion matched, the first sub-filter that accepts the channel
                    // makes the whole filter match.
                    if (this.SubFilter != null)
                    {
                        foreach (IChannelFilter f in this.SubFilter)
                        {
                            if (f.Match(channelBase))
                            {
                                return true;
                            }
                        }
                    }
                    // An Or filter with no criteria set and no sub-filters never matches anything.
                    return (false);
                case FilterOperand.AndNot:
                    // A shallow copy switched to And is evaluated and the result negated. The copy
                    // shares the same SubFilter list, so this filter's Operand is left unchanged.
                    ChannelFilter and = (ChannelFilter)MemberwiseClone();
                    and.Operand = FilterOperand.And;
                    return !and.Match(channelBase);
            }
            // Unrecognised operand values end up here.
            return (false);
        }
    }
}
