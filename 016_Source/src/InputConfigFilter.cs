/*
 * Decides whether an input configuration satisfies a tree of criteria: each filter compares its
 * set fields (device config id, source name, input name) to the configuration, then recurses into
 * its sub-filters, combining results with And or Or.
 */
using System.Collections.Generic;
using WELTETIX.TV;

namespace WELTETIX.TV.Configuration
{
    public class InputConfigFilter : IInputConfigFilter
    {
        public InputConfigFilter()
        {
            // Starts with no operand, so Match returns false until Operand is set to And or Or.
            Operand = FilterOperand.None;
            // -1 marks the id as unset, so it is skipped in both modes.
            DeviceConfigId = -1;
            PvrInputName = null;
        }

        public FilterOperand Operand { get; set; }

        public int DeviceConfigId { get; set; }

        public string PvrSourceName { get; set; }

        public string PvrInputName { get; set; }

        public List<IInputConfigFilter> SubFilter { get; set; }

        public bool Match(IInputConfig inputConfig)
        {
            switch (Operand)
            {
                // And fails at the first set criterion that differs; with nothing set, it returns
                // true.
                case FilterOperand.And:
                    if (DeviceConfigId != -1 && DeviceConfigId != inputConfig.DeviceConfigId)
                        return false;
                    if (PvrSourceName != null && PvrSourceName != inputConfig.PvrSourceName)
                        return false;
                    if (PvrInputName != null && PvrInputName != inputConfig.PvrInputName)
                        return false;
                    if (SubFilter != null)
                    {
                        foreach (IInputConfigFilter subFilter in SubFilter)
                            if (!subFilter.Match(inputConfig)) return false;
                    }
                    return true;
                // Or succeeds at the first set criterion that equals; with nothing set, it returns
                // false.
                case FilterOperand.Or:
                    if (DeviceConfigId != -1 && DeviceConfigId == inputConfig.DeviceConfigId)
                        return true;
                    if (PvrSourceName != null && PvrSourceName == inputConfig.PvrSourceName)
                        return true;
                    if (PvrInputName != null && PvrInputName == inputConfig.PvrInputName)
                        return true;
                    if (SubFilter != null)
                    {
                        foreach (IInputConfigFilter subFilter in SubFilter)
                            if (subFilter.Match(inputConfig)) return true;
                    }
                    return false;
            }
            return false;
        }
    }
}
