using System;
using System.Linq;
using Torritix.TechHub.Datatypes;
using Xunit;

namespace Torritix.TechHub.Plugins.Tests
{
    public class DynamicInfoTests
    {
        [Fact]
        public void CollectsAddressesDhcpDataAndRadioStates()
        {
            var items = Host.Collect<NetworkDynamicInfo>("dynamic.json", wlanInterfaces: "Intel(R) Wi-Fi 6 AX201 160MHz=on;Intel(R) Wi-Fi 6 AX201 160MHz #2=off");

            var loopback = items[0].Data;
            Assert.Equal(["127.0.0.1", "", "", ""], items.Select(item => item.Data.IPv4Address));
            Assert.Equal((true, 1073741824UL, 1073L, PowerStatus.Battery), (loopback.ConnectionStatus, loopback.CurrentSpeedInBps, loopback.SpeedInMbps, loopback.PowerStatus));
            Assert.Equal((true, true, "192.0.2.1", true), (loopback.DHCPEnabled, loopback.IPEnabled, loopback.DHCPServer, loopback.HasDHCPServer));
            Assert.Equal(["192.0.2.1", "fe80::1"], loopback.Gateway);
            Assert.Equal(new DateTime(2026, 12, 2, 7, 30, 0, DateTimeKind.Utc), loopback.DHCPLeaseObtainedDateTime.ToDateTime());
            Assert.Equal(new DateTime(2026, 12, 3, 10, 0, 0, DateTimeKind.Utc), loopback.DHCPLeaseExpiryDataTime.ToDateTime());
            Assert.Equal([true, false, false], items.Skip(1).Select(item => item.Data.RadioOn));
        }

        [Fact]
        public void CollectsOneItemAndRefusesAnUnknownOne()
        {
            var item = Assert.Single(Host.Collect<NetworkDynamicInfo>("dynamic.json", "NetworkAdapter_PCI\\WIFI", "Intel(R) Wi-Fi 6 AX201 160MHz=on"));

            Assert.True(item.Data.RadioOn);
            var error = Assert.Throws<ArgumentOutOfRangeException>(() => Host.Collect<NetworkDynamicInfo>("dynamic.json", "NoSuchId"));
            Assert.StartsWith("This itemId NoSuchId does not exist", error.Message);
        }

        [Fact]
        public void KeepsTheWiFiAdapterAndTheFirstCellularOneByNameWithAMac()
        {
            Assert.Equal(["Wi-Fi", "Cellular 2"], Host.Collect<NetworkStaticInfo>("duplicates.json").Select(item => item.Data.AdapterName));
            Assert.Equal([2UL, 5UL], Host.Collect<NetworkDynamicInfo>("duplicates.json").Select(item => item.Data.CurrentSpeedInBps));
        }
    }
}
