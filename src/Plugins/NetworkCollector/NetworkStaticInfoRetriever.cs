/*
 * Collects static details for network adapters by reading MSFT_NetAdapter objects through WMI and
 * pairing each one with the device-enumeration entry, under the network class GUID, whose device
 * ID matches the adapter's PnPDeviceID. CreateNetworkStaticDataEx turns each matched pair into a
 * NetworkStaticDataEx, formatting the MAC address and deriving the physical medium and capability
 * tags. Entries that share an ItemId are then reduced to at most one per ItemId. Failures inside
 * the builder are logged and that adapter is skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using static Torritix.TechHub.Sdk.Common.Utilities.Helpers.DeviceEnumeration;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Google.Protobuf.WellKnownTypes;

namespace Torritix.TechHub.Plugins
{
    /// <summary>
    /// This Class gets the static information exposed by the MSFT_NetAdapter 
    /// </summary>
    public class NetworkStaticInfoRetriever : INetworkStaticInfoRetriever
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="log">the log instance that will be used to log messages</param>
        public NetworkStaticInfoRetriever(IDtpLog log)
        {
            _log = log;
        }

        /// <summary>
        /// The log instance used to log messages
        /// </summary>
        private readonly IDtpLog _log;
        //
        // GUID for network adapter
        // http://msdn.microsoft.com/en-us/library/windows/hardware/ff553426(v=vs.85).aspx
        //
        private const string NetworkGuid = "{4d36e972-e325-11ce-bfc1-08002be10318}";

        /// <inheritdoc />
        public List<NetworkStaticDataEx> GetAllNetworkStaticInfo()
        {
            // The using declaration disposes the returned collection when the method exits, after
            // every adapter object has been read.
            using var adapterObjects = new SmarterWmiHelper(@"root\StandardCimv2", "MSFT_NetAdapter").Get();

            // Null, not an empty list, is returned when no adapters are found, and the device
            // check below does the same.
            if (adapterObjects == null || adapterObjects.Count() == 0)
            {
                return null;
            }

            var deviceInfoList = new List<DeviceInformation>();
            // Fills deviceInfoList with the devices registered under the network class GUID; these
            // supply the manufacturer and driver fields.
            DeviceEnumeration.GetAllDevInfoForClassGuid(NetworkGuid, deviceInfoList);

            if (deviceInfoList == null || deviceInfoList.Count == 0)
            {
                return null;
            }


            var netAdapterList = new List<NetworkStaticDataEx>(adapterObjects.Count());

            foreach (var adapterObj in adapterObjects)
            {
                // PnPDeviceID is the only join key to the device list, so adapters without one
                // cannot be matched and are skipped.
                string adapterInstanceId = adapterObj.GetValueOrDefault("PnPDeviceID", (string) null);

                if (string.IsNullOrEmpty(adapterInstanceId))
                {
                    continue;
                }

                // Linear search: the first device whose ID equals the adapter's ID, ignoring case,
                // is used, and the inner loop stops after it either way.
                foreach (DeviceInformation device in deviceInfoList)
                {
                    string driverInstanceId = device.DeviceId;

                    if (string.IsNullOrEmpty(adapterInstanceId) || !string.Equals(adapterInstanceId, driverInstanceId, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    
                    var netAdapterData = CreateNetworkStaticDataEx(adapterObj, device);

                    if (netAdapterData == null)
                    {
                        // A null result means the builder already caught and logged an exception;
                        // this adds the adapter ID at debug level and drops the adapter.
                        _log.Error("Failure during the collection of Network information.")
                         .Debug($"GetAllNetworkStaticInfo: Fail to get this product {adapterInstanceId} info, skip to next.");
                        break;
                    }
                    netAdapterList.Add(netAdapterData);
                    break;
                }
            }


            // ItemId is built from the instance ID, so adapter objects sharing an ID fall into one
            // group, and groups are kept in order of first appearance.
            var result = new List<NetworkStaticDataEx>();
            foreach (var group in netAdapterList.GroupBy(r => r.ItemId))
            {
                // The group's first entry decides the branch. Cellular entries are sorted by name
                // and the first with a non-blank MAC is kept; a group with none contributes
                // nothing.
                if (group.First().Data.AdapterName.StartsWith("Cellular", StringComparison.OrdinalIgnoreCase))
                {
                    result.AddRange(group
                               .OrderBy(cellular => cellular.Data.AdapterName)
                               .Where(cellular => !string.IsNullOrWhiteSpace(cellular.Data.MACAddress)).Take(1));
                }
                else
                {
                    // A multi-entry group prefers an entry named Wi-Fi, case ignored; otherwise,
                    // and for single-entry groups, the first entry is kept. Example: entries
                    // Ethernet 2 then Wi-Fi yield Wi-Fi.
                    result.Add((group.Count() > 1 ? group.FirstOrDefault(adapter => string.Equals(adapter.Data.AdapterName, "Wi-Fi", StringComparison.OrdinalIgnoreCase)) 
                                                     : null) ?? group.First());
                }
            }

            return result;
        }

        /// <summary>
        /// Missing WMI properties fall back to the defaults passed to GetValueOrDefault; any
        /// exception is logged and becomes a null return, which the caller treats as a skip.
        /// </summary>
        private NetworkStaticDataEx CreateNetworkStaticDataEx(ManagementObject adapterObj, DeviceInformation driverObj)
        {
            try
            {
                bool isVirtual = adapterObj.GetValueOrDefault("Virtual", false);

                uint interfaceType = adapterObj.GetValueOrDefault("InterfaceType", (uint)0);

                var adapterInstanceId = adapterObj.GetValueOrDefault("PnPDeviceID", (string) null);

                string adapterMacAddress = adapterObj.GetValueOrDefault("PermanentAddress", (string) null);

                // add ":" every two digits
                for (int i = 2; i < adapterMacAddress?.Length; i += 3)
                {
                    // Each insert lengthens the string by one, so stepping by 3 lands after every
                    // pair: AABBCCDDEEFF gets colons at 2, 5, 8, 11 and 14, giving
                    // AA:BB:CC:DD:EE:FF. A null address fails the loop test and stays null.
                    adapterMacAddress = adapterMacAddress.Insert(i, ":");
                }

                // The fallback ID feeds both the ItemId the caller groups by and the
                // DeviceInstanceId field.
                adapterInstanceId = !string.IsNullOrWhiteSpace(adapterInstanceId) ? adapterInstanceId : adapterObj.GetValueOrDefault("DeviceInstanceId", (string) null);

                var netAdapterData = new NetworkStaticDataEx
                {
                    ItemId = new ItemId($"NetworkAdapter_{adapterInstanceId}"),
                    CollectionTime = DateTimeOffset.UtcNow
                };

                // Timestamp.FromDateTime rejects a DateTime whose Kind is not Utc, so the driver
                // date is marked UTC without shifting its value. A virtual adapter is always
                // Virtual; otherwise any interface type besides 6, 243 and 244, including the
                // default 0 when the property is absent, maps to WiFi.
                var staticInfo = new NetworkStaticInfo
                {
                    Name = adapterObj.GetValueOrDefault("InterfaceDescription", (string) null),
                    Manufacturer = driverObj.Manufacturer,
                    Description = "Network",
                    DeviceInstanceId = adapterInstanceId,
                    MACAddress = adapterMacAddress,
                    MaxSpeedInBitsPerSecond = adapterObj.GetValueOrDefault("Speed", (ulong)0),
                    AdapterName = adapterObj.GetValueOrDefault("Name", (string) null),
                    DriverINF = driverObj.InfFile,
                    DriverProvider = driverObj.DriverProvider,
                    DriverVersion = driverObj.DriverVersion,
                    DriverDate = Timestamp.FromDateTime
                    (
                        DateTime.SpecifyKind(driverObj.DriverDate, DateTimeKind.Utc)
                    ),
                    DriverName = adapterObj.GetValueOrDefault("DriverName", (string) null),
                    AdapterIndex = adapterObj.GetValueOrDefault("InterfaceIndex", 0),
                    DeviceSystemName = adapterObj.GetValueOrDefault("DeviceName", (string) null),
                    IsVirtual = isVirtual,
                    MaximumTransmissionUnitInBytes = adapterObj.GetValueOrDefault("MtuSize", 0),
                    MaxReceiveSpeedInBitsPerSecond = adapterObj.GetValueOrDefault("ReceiveLinkSpeed", 0L),
                    MaxTransmitSpeedInBitsPerSecond = adapterObj.GetValueOrDefault("TransmitLinkSpeed", 0L),
                    PhysicalMedium = isVirtual ? PhysicalMedium.Virtual :
                    interfaceType switch
                    {
                        //Ethernet - 6
                        6      => PhysicalMedium.Ethernet,
                        //Wwan - 243,244
                        243 or 244 => PhysicalMedium.LTE,
                        _     => PhysicalMedium.WiFi
                    }
                };

                // The switch below adds Ethernet, or Wireless for WiFi and LTE; virtual adapters
                // keep only this tag.
                staticInfo.Capability.Add("Network Card");

                netAdapterData.Data = staticInfo;

                switch (netAdapterData.Data.PhysicalMedium)
                {
                    case PhysicalMedium.Ethernet:
                        netAdapterData.Data.Capability.Add("Ethernet");
                        break;
                    case PhysicalMedium.WiFi or PhysicalMedium.LTE:
                        netAdapterData.Data.Capability.Add("Wireless");
                        break;
                }

                return netAdapterData;
            }
            catch (Exception e)
            {
                _log.Error("Failure during the collection of Network information.")
                     .Debug(e);
            }

            return null;
        }
    }
}
