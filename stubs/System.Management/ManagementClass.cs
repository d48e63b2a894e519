// Stand-in for the framework's System.Management, which Mono does not implement: the WMI class
// Win32_NetworkAdapterConfiguration, read from this machine's network interfaces. Each interface
// but the loopback gives one object with IPEnabled (up, with an IP address) and MacAddress
// (upper-case hex pairs joined by ':', as WMI writes it; null where the interface has none).
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace System.Management
{
    public class ManagementObject
    {
        readonly Dictionary<string, object> properties;

        internal ManagementObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        public object this[string propertyName] => properties[propertyName];
    }

    public class ManagementObjectCollection : List<ManagementObject> { }

    public class ManagementClass
    {
        readonly string path;

        public ManagementClass(string path)
        {
            this.path = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            if (path != "Win32_NetworkAdapterConfiguration") throw new NotSupportedException(path);
            var instances = new ManagementObjectCollection();
            foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.NetworkInterfaceType == NetworkInterfaceType.Loopback) continue;
                byte[] mac = nic.GetPhysicalAddress().GetAddressBytes();
                instances.Add(new ManagementObject(new Dictionary<string, object>
                {
                    ["IPEnabled"] = nic.OperationalStatus == OperationalStatus.Up && nic.GetIPProperties().UnicastAddresses.Count > 0,
                    ["MacAddress"] = mac.Length == 0 ? null : string.Join(":", mac.Select(b => b.ToString("X2"))),
                }));
            }
            return instances;
        }
    }
}
