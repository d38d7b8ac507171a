/*
 * Collects runtime data for each network adapter on Windows. It starts from the MSFT_NetAdapter
 * WMI class and matches each adapter by name to a .NET NetworkInterface. One NetworkDynamicInfo is
 * then filled from three sources: interface statistics and addresses, WINS settings, and DHCP
 * details from Win32_NetworkAdapterConfiguration. Wireless radio state is read afterwards through
 * WlanClient, matching on the interface description. GetNetworkDynamicInfo builds one record per
 * WMI adapter through CreateNetworkDynamicDataEx, drops records that failed, and collapses records
 * that share an ItemId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Torritix.TechHub.Common.Utilities.Helpers;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Plugins
{
    /// <summary>
    /// Nic Retriever class
    /// </summary>
    public class NetworkDynamicInfoRetriever : INetworkDynamicInfoRetriever
    {
        /// <summary>
        /// Logger used by every parse step and handed to each WlanClient created; failures are
        /// written as an error line followed by debug detail.
        /// </summary>
        private readonly IDtpLog _log;

        /// <summary>
        /// Initializes a new instance of <see cref="NetworkDynamicInfoRetriever"/> class.
        /// </summary>
        public NetworkDynamicInfoRetriever(IDtpLog log)
        {
            _log = log;
        }

        /// <summary>
        /// Copies traffic counters and unicast addresses from one NetworkInterface into
        /// dynamicInfo. Any exception is logged and swallowed, so fields written before the failure
        /// stay set and the caller goes on with its other parse steps.
        /// </summary>
        private void ParseNetworkInterface(NetworkDynamicInfo dynamicInfo, NetworkInterface currentInterface)
        {
            if (currentInterface == null)
            {
                return;
            }

            try
            {
                var unicastAddresses = currentInterface.GetIPProperties()?.UnicastAddresses;
                var currentInterfaceStats = currentInterface.GetIPStatistics();
                if (currentInterfaceStats != null)
                {
                    dynamicInfo.NumberOfPacketsReceived = currentInterfaceStats.UnicastPacketsReceived;
                    dynamicInfo.NumberOfPacketsSent = currentInterfaceStats.UnicastPacketsSent;
                    dynamicInfo.BytesReceived = currentInterfaceStats.BytesReceived;
                    dynamicInfo.BytesSent = currentInterfaceStats.BytesSent;
                    dynamicInfo.NumberOfOutPacketsDiscarded = currentInterfaceStats.OutgoingPacketsDiscarded;
                    dynamicInfo.NumberOfOutPacketsError = currentInterfaceStats.OutgoingPacketsWithErrors;
                    dynamicInfo.NumberOfInPacketsDiscarded = currentInterfaceStats.IncomingPacketsDiscarded;
                    dynamicInfo.NumberOfInPacketsError = currentInterfaceStats.IncomingPacketsWithErrors;
                    // BytesTotal is the sum of both directions, e.g. 1,500 bytes received and 500
                    // sent gives 2,000.
                    dynamicInfo.BytesTotal = currentInterfaceStats.BytesReceived + currentInterfaceStats.BytesSent;
                }
                // With no unicast addresses the counters above are kept, but the mask and address
                // fields stay unset.
                if (unicastAddresses == null || unicastAddresses.Any() == false)
                {
                    return;
                }
                // The mask is taken from the last unicast entry, whatever its address family.
                dynamicInfo.IPv4Mask = unicastAddresses.Last()?.IPv4Mask?.ToString();
                IEnumerable<IPAddress> ipAddresses = unicastAddresses.Select(x => x.Address);

                foreach (var ipAddress in ipAddresses)
                {
                    if (ipAddress == null)
                    {
                        continue;
                    }

                    // Each IPv4 match overwrites IPv4Address, so only the last one in the list is
                    // kept, while every IPv6 address is appended to the list.
                    if (ipAddress.AddressFamily == AddressFamily.InterNetwork)
                    {
                        _log.Debug($"Device IPv4 Address : {ipAddress}");
                        dynamicInfo.IPv4Address = ipAddress.ToString();
                    }
                    else if (ipAddress.AddressFamily == AddressFamily.InterNetworkV6)
                    {
                        _log.Debug($"Device IPv6 Address : {ipAddress}");
                        dynamicInfo.IPv6Address.Add(ipAddress.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("Failure during the collection of Network information.").Debug(ex, nameof(ParseNetworkInterface));
            }
        }

        /// <summary>
        /// Scans every Win32_NetworkAdapterConfiguration instance and uses those whose Description
        /// equals deviceName, ignoring case, to fill the DHCP, IP-enabled and gateway fields. It
        /// then derives the lease lifetime from the .NET unicast addresses. There is no catch here,
        /// so a failure goes to the caller's handler.
        /// </summary>
        private static void ParseDHCPData(NetworkDynamicInfo dynamicinfo, NetworkInterface currentInterface, string deviceName)//single instance
        {
            using var managementObjects = new SmarterWmiHelper("Win32_NetworkAdapterConfiguration").Get();
            if (managementObjects == null)
            {
                return;
            }
            foreach (var objMO in managementObjects)
            {
                // Each matching instance overwrites the scalar fields and appends its gateways to
                // the list.
                if (string.Equals(deviceName, objMO.GetValueOrDefault("Description", (string)null), StringComparison.OrdinalIgnoreCase))
                {
                    dynamicinfo.DHCPEnabled = objMO.GetValueOrDefault("DHCPEnabled", false);

                    dynamicinfo.IPEnabled = objMO.GetValueOrDefault("IPEnabled", false);

                    var leaseExpires = objMO.GetValueOrDefault("DHCPLeaseExpires", (string)null);
                    // A missing or empty lease string leaves the protobuf timestamp null; any
                    // other string goes through ConvertToUtcDateTime before conversion.
                    dynamicinfo.DHCPLeaseExpiryDataTime = string.IsNullOrEmpty(leaseExpires) ? null : Google.Protobuf.WellKnownTypes.Timestamp.FromDateTime(leaseExpires.ConvertToUtcDateTime());

                    var LeaseObtainedDateTime = objMO.GetValueOrDefault("DHCPLeaseObtained", (string)null);
                    dynamicinfo.DHCPLeaseObtainedDateTime = string.IsNullOrEmpty(LeaseObtainedDateTime) ? null : Google.Protobuf.WellKnownTypes.Timestamp.FromDateTime(LeaseObtainedDateTime.ConvertToUtcDateTime());

                    dynamicinfo.DHCPServer = objMO.GetValueOrDefault("DHCPServer", (string)null);
                    // HasDHCPServer only reflects whether a non-empty server string was returned.
                    dynamicinfo.HasDHCPServer = !string.IsNullOrEmpty(dynamicinfo.DHCPServer);

                    // DefaultIPGateway holds an array; when it is null the gateway list is left
                    // unchanged.
                    var gatewayProperties = objMO.Properties["DefaultIPGateway"].Value;

                    if (gatewayProperties != null)
                    {
                        foreach (string gateway in (Array)gatewayProperties)
                        {
                            dynamicinfo.Gateway.Add(gateway);
                        }
                    }
                }
            }

            // The first address with a non-zero DHCP lease lifetime ends the loop and marks the
            // lease obtained. If none has one, the fields hold the zero of the last address and
            // DHCPLeaseObtained is false. With no addresses, both fields keep their defaults.
            foreach (var ip in currentInterface.GetIPProperties().UnicastAddresses)
            {
                if (ip.DhcpLeaseLifetime != 0)
                {
                    dynamicinfo.DHCPLeasedTimeInSeconds = ip.DhcpLeaseLifetime;
                    dynamicinfo.DHCPLeaseObtained = true;
                    break;
                }
                else
                {
                    dynamicinfo.DHCPLeasedTimeInSeconds = ip.DhcpLeaseLifetime;
                    dynamicinfo.DHCPLeaseObtained = false;
                }
            }
        }

        /// <summary>
        /// Fills the WINS fields. WINS counts as available only when the interface supports IPv4
        /// and its IPv4 properties report UsesWins. Otherwise every availability flag is cleared
        /// and every address is set to an empty string. Exceptions are logged and swallowed.
        /// </summary>
        private void ParseInterface(NetworkDynamicInfo dynamicinfo, NetworkInterface currentInterface)
        {
            try
            {   // Update device availability to windows internet name service
                IPInterfaceProperties ip = currentInterface?.GetIPProperties();
                if (currentInterface?.Supports(NetworkInterfaceComponent.IPv4) == true && ip?.GetIPv4Properties()?.UsesWins == true)
                {
                    _log.Debug("WindowsInternetNameService: AVAILABLE");
                    dynamicinfo.WindowsInternetNameServiceAvailability = true;

                    // index counts only non-empty addresses, so blank entries do not shift the
                    // primary or secondary slot. With addresses A, B, C and D, A is primary, B is
                    // secondary, and Other ends as D because each later entry overwrites it.
                    int index = 0;
                    foreach (var winsAddressIp in ip?.WinsServersAddresses?.Select(x => x?.ToString()))
                    {
                        if (!string.IsNullOrEmpty(winsAddressIp))
                        {
                            if (index == 0)
                            {
                                _log.Debug("Primary WindowsInternetNameService: AVAILABLE");
                                dynamicinfo.PrimaryWindowsInternetNameServiceAvailablity = true;
                                _log.Debug("Primary WindowsInternetNameService Address: " + winsAddressIp);
                                dynamicinfo.PrimaryWindowsInternetNameServiceAddress = winsAddressIp;
                            }
                            else if (index == 1)
                            {
                                _log.Debug("Secondary WindowsInternetNameService: AVAILABLE");
                                dynamicinfo.SecondaryWindowsInternetNameServiceAvailablity = true;
                                _log.Debug("Secondary WindowsInternetNameService Address: " + winsAddressIp);
                                dynamicinfo.SecondaryWindowsInternetNameServiceAddress = winsAddressIp;
                            }
                            else
                            {
                                _log.Debug($"Other > [{index}] WindowsInternetNameService Address: {winsAddressIp}");
                                dynamicinfo.OtherWindowsInternetNameServiceAddress = winsAddressIp;
                            }

                            index = index + 1;
                        }
                    }
                }
                else
                {
                    _log.Debug("WindowsInternetNameService: UNAVAILABLE");
                    dynamicinfo.WindowsInternetNameServiceAvailability = false;
                    dynamicinfo.PrimaryWindowsInternetNameServiceAvailablity = false;
                    dynamicinfo.SecondaryWindowsInternetNameServiceAvailablity = false;
                    dynamicinfo.OtherWindowsInternetNameServiceAddress = string.Empty;
                    dynamicinfo.PrimaryWindowsInternetNameServiceAddress = string.Empty;
                    dynamicinfo.SecondaryWindowsInternetNameServiceAddress = string.Empty;
                }
            }
            catch (Exception ex)
            {
                _log.Error("Failure during the collection of Network information.").Debug(ex, nameof(ParseInterface));
            }
        }

        /// <summary>
        /// Return the dynmaic data for Nics
        /// </summary>
        public List<NetworkDynamicDataEx> GetNetworkDynamicInfo()
        {
            // Adapters are listed from MSFT_NetAdapter in the root\StandardCimv2 namespace; when
            // none are found, the method returns null rather than an empty list.
            using var managementObjects = new SmarterWmiHelper("root\\StandardCimv2", "MSFT_NetAdapter").Get();
            if (managementObjects == null || managementObjects.Any() == false)
            {
                return null;
            }

            var networkInfos = new List<NetworkDynamicDataEx>(managementObjects.Count());
            foreach (var adapterObj in managementObjects)
            {
                var networkInfo = CreateNetworkDynamicDataEx(adapterObj);
                // A null record means CreateNetworkDynamicDataEx failed outside its inner handler;
                // that adapter is left out of the result.
                if (networkInfo == null)
                {
                    _log.Error("Failure during the collection of Network information.").Debug("GetNetworkDynamicInfo: Fail to get this product info, skip to next.");
                    continue;
                }

                networkInfos.Add(networkInfo);
            }

            // Clean up the list by removing duplicate devices
            var distinctNetworkInfos = new List<NetworkDynamicDataEx>();
            // ItemId is built from the PnP device ID, so adapters reporting the same device ID
            // fall into one group and yield at most one entry.
            var filteredNetworkInfos = networkInfos.GroupBy(r => r.ItemId);
            foreach (var device in filteredNetworkInfos)
            {
                // A group counts as cellular when its first record's name starts with Cellular. It
                // keeps the alphabetically first record that has a MAC address, so a group whose
                // MACs are all blank adds nothing.
                if (device.First().AdapterName.StartsWith("Cellular", StringComparison.OrdinalIgnoreCase))
                {
                    distinctNetworkInfos.AddRange(device.OrderBy(cellular => cellular.AdapterName).Where(cellular => !string.IsNullOrWhiteSpace(cellular.MacAddress)).Take(1)); // only need 1 device for cellular device
                }
                else if (device.Count() > 1)
                {
                    // For other groups with several records, the one named exactly Wi-Fi (ignoring
                    // case) is kept, falling back to the group's first record.
                    var wlanInterface = device.FirstOrDefault(adapter => string.Equals(adapter.AdapterName, "Wi-Fi", StringComparison.OrdinalIgnoreCase));
                    distinctNetworkInfos.Add(wlanInterface ?? device.First());  // only show "Wi-Fi" adapter
                }
                else
                {
                    distinctNetworkInfos.Add(device.First());
                }
            }

            return distinctNetworkInfos;
        }

        /// <summary>
        /// Builds one record for a WMI adapter. Identity fields are read before the inner try, so
        /// they survive a failure there; that failure is logged and a record is still returned with
        /// whatever was filled. Only a failure outside the inner try returns null.
        /// </summary>
        NetworkDynamicDataEx CreateNetworkDynamicDataEx(ManagementObject adapterObj)
        {
            try
            {
                var dynamic = new NetworkDynamicInfo();

                var connected = false;

                string pnpId = adapterObj.GetValueOrDefault("PnPDeviceID", (string)null);
                int connectstatus = adapterObj.GetValueOrDefault("MediaConnectState", 0);
                string Adapter_MACAddress = adapterObj.GetValueOrDefault("PermanentAddress", (string)null);
                string Adapter_Name = adapterObj.GetValueOrDefault("Name", (string)null);
                string deviceName = string.Empty;

                // MediaConnectState 1 means connected; any other value, including the default 0
                // when the property is missing, is reported as disconnected.
                connected = (connectstatus == 1); // If MediaConnectstatus is connected (1) then it is connected.

                try
                {
                    dynamic.CurrentSpeedInBps = adapterObj.GetValueOrDefault("Speed", 0UL);
                    // Speed is in bits per second, and integer division gives whole megabits:
                    // 1,000,000,000 becomes 1000, and 999,999 becomes 0.
                    dynamic.SpeedInMbps = adapterObj.GetValueOrDefault("Speed", 0L) / 1000000L;
                    dynamic.PowerStatus = PowerStatusHelper.GetCurrentPowerStatus();
                    deviceName = adapterObj.GetValueOrDefault("InterfaceDescription", (string)null);
                    // Find matching network information
                    bool found = false;
                    // The WMI Name is compared with NetworkInterface.Name ignoring case, and only
                    // the first match is parsed.
                    foreach (var adapter in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        if (string.Equals(Adapter_Name, adapter.Name, StringComparison.OrdinalIgnoreCase))
                        {
                            found = true;
                            // Fill in network data that is default to NetworkInterface API
                            ParseNetworkInterface(dynamic, adapter);
                            
                            // Fill in network data that is default to ManagementObject API
                            ParseInterface(dynamic, adapter);

                            // DHCP data
                            ParseDHCPData(dynamic, adapter, adapter.Description);

                            break;
                        }
                    }

                    // With no matching interface these fields are set explicitly, and the rest
                    // keep the defaults of a new NetworkDynamicInfo.
                    if (!found)
                    {
                        dynamic.IPv4Address = string.Empty;
                        dynamic.WindowsInternetNameServiceAvailability = false;
                        dynamic.DHCPEnabled = false;
                    }

                    using WlanClient client = new WlanClient(_log);
                    {
                        // The WLAN interface is matched on the WMI InterfaceDescription, so an
                        // adapter with no WLAN match keeps the default RadioOn.
                        WlanClient.WlanInterface clientInterface = client.Interfaces.Where(x => string.Equals(deviceName, x.InterfaceInfo.InterfaceDescription,
                                                                                           StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                        if (clientInterface != null)
                        {
                            // Only the first PHY is checked, by looking for On in the name of its
                            // software radio state value.
                            dynamic.RadioOn = clientInterface.RadioState.PhyRadioState[0].Dot11SoftwareRadioState.ToString().Contains("On");
                        }
                    }
                }
                catch (Exception ex)
                {
                    _log.Error("Failure during the collection of Network information.").Debug(ex, $"Dynamic Data Collection for {deviceName} - Network Adapter");
                }

                // The result carries a new NetworkDynamicInfo with each scalar copied over;
                // ConnectionStatus comes from the WMI connect state, not from the parsed data.
                var networkDynamicDataEx = new NetworkDynamicDataEx
                {
                    ItemId = new ItemId($"NetworkAdapter_{pnpId}"),
                    CollectionTime = DateTimeOffset.UtcNow,
                    AdapterName = Adapter_Name,
                    MacAddress = Adapter_MACAddress,
                    Data = new NetworkDynamicInfo
                    {
                        ConnectionStatus = connected,
                        DHCPEnabled = dynamic.DHCPEnabled,
                        IPv4Address = dynamic.IPv4Address,
                        NumberOfPacketsSent = dynamic.NumberOfPacketsSent,
                        NumberOfPacketsReceived = dynamic.NumberOfPacketsReceived,
                        BytesReceived = dynamic.BytesReceived,
                        BytesSent = dynamic.BytesSent,
                        NumberOfOutPacketsDiscarded = dynamic.NumberOfOutPacketsDiscarded,
                        NumberOfOutPacketsError = dynamic.NumberOfOutPacketsError,
                        NumberOfInPacketsDiscarded = dynamic.NumberOfInPacketsDiscarded,
                        NumberOfInPacketsError = dynamic.NumberOfInPacketsError,
                        DHCPLeasedTimeInSeconds = dynamic.DHCPLeasedTimeInSeconds,
                        WindowsInternetNameServiceAvailability = dynamic.WindowsInternetNameServiceAvailability,
                        PrimaryWindowsInternetNameServiceAvailablity = dynamic.PrimaryWindowsInternetNameServiceAvailablity,
                        PrimaryWindowsInternetNameServiceAddress = dynamic.PrimaryWindowsInternetNameServiceAddress,
                        SecondaryWindowsInternetNameServiceAvailablity = dynamic.SecondaryWindowsInternetNameServiceAvailablity,
                        SecondaryWindowsInternetNameServiceAddress = dynamic.SecondaryWindowsInternetNameServiceAddress,
                        OtherWindowsInternetNameServiceAddress = dynamic.OtherWindowsInternetNameServiceAddress,
                        IPv4Mask = dynamic.IPv4Mask,
                        DHCPLeaseObtained = dynamic.DHCPLeaseObtained,
                        CurrentSpeedInBps = dynamic.CurrentSpeedInBps,
                        DHCPLeaseExpiryDataTime = dynamic.DHCPLeaseExpiryDataTime,
                        DHCPLeaseObtainedDateTime = dynamic.DHCPLeaseObtainedDateTime,
                        HasDHCPServer = dynamic.HasDHCPServer,
                        DHCPServer = dynamic.DHCPServer,
                        IPEnabled = dynamic.IPEnabled,
                        SpeedInMbps = dynamic.SpeedInMbps,
                        PowerStatus = dynamic.PowerStatus,
                        BytesTotal = dynamic.BytesTotal,
                        RadioOn = dynamic.RadioOn,
                    },
                };
                // IPv6 addresses and gateways are collections, so their items are added after
                // construction instead of being assigned in the initializer.
                networkDynamicDataEx.Data.IPv6Address.Add(dynamic.IPv6Address);
                networkDynamicDataEx.Data.Gateway.Add(dynamic.Gateway);
                return networkDynamicDataEx;
            }
            catch (Exception ex)
            {
                // GetNetworkDynamicInfo skips the null returned here.
                _log.Error("Failure during the collection of Network information.").Debug(ex, $"{nameof(CreateNetworkDynamicDataEx)}: An exception occurred while creating {nameof(CreateNetworkDynamicDataEx)}");
                return null;
            }
        }
    }
}
