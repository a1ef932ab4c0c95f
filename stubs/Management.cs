// Stand-in for System.Management (WMI), which Mono does not implement: the class RunCard reads,
// Win32_NetworkAdapterConfiguration, answered with IPEnabled and MacAddress for this machine's
// adapters from System.Net.NetworkInformation.
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace System.Management
{
    /// <summary>
    /// Stub note: any class other than Win32_NetworkAdapterConfiguration throws
    /// NotSupportedException here, whereas WMI can list the instances of any class.
    /// </summary>
    public class ManagementClass
    {
        private readonly string path;

        public ManagementClass(string path)
        {
            this.path = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            if (path != "Win32_NetworkAdapterConfiguration")
                throw new NotSupportedException(path);
            ManagementObjectCollection adapters = new ManagementObjectCollection();
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                byte[] mac = adapter.GetPhysicalAddress().GetAddressBytes();
                // Stub note: loopback adapters and adapters without a six-byte MAC are left out,
                // whereas WMI also lists adapters whose MacAddress is null.
                if (adapter.NetworkInterfaceType == NetworkInterfaceType.Loopback || mac.Length != 6)
                    continue;
                ManagementObject item = new ManagementObject();
                item.Properties["IPEnabled"] = adapter.OperationalStatus == OperationalStatus.Up
                    && adapter.GetIPProperties().UnicastAddresses.Count > 0;
                item.Properties["MacAddress"] = string.Join(":", mac.Select(b => b.ToString("X2")));
                adapters.Add(item);
            }
            return adapters;
        }
    }

    public class ManagementObjectCollection : List<ManagementObject>
    {
    }

    public class ManagementObject
    {
        internal readonly Dictionary<string, object> Properties = new Dictionary<string, object>();

        public object this[string propertyName]
        {
            get { return Properties[propertyName]; }
        }
    }
}
