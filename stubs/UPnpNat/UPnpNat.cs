// Stands in for the router's UPnP NAT port mapping (NATUPnPLib's UPnPNAT): no Internet gateway device is found here.
using System;
using System.Collections.Generic;

namespace WELTETIX.Misc.RemoteTv
{
    public class PortMappingInfo
    {
        public string Description { get; set; }
        public string Protocol { get; set; }
        public int ExternalPort { get; set; }
    }

    public class UPnpNat
    {
        public bool HasUPnpNatSupport { get { return false; } }

        public IList<PortMappingInfo> PortMappings { get { return new List<PortMappingInfo>(); } }

        public void Add(string protocol, int externalPort, int internalPort, string internalClient, bool enabled, string description)
        {
            throw new NotSupportedException("No UPnP NAT device");
        }

        public void Remove(string protocol, int externalPort)
        {
            throw new NotSupportedException("No UPnP NAT device");
        }
    }
}
