using System;
using System.Linq;
using Torritix.TechHub.Datatypes;
using Xunit;

namespace Torritix.TechHub.Plugins.Tests
{
    public class StaticInfoTests
    {
        [Fact]
        public void CollectsEachAdapterWithADeviceAndItsMedium()
        {
            var items = Host.Collect<NetworkStaticInfo>("static.json");

            Assert.Equal(["NetworkAdapter_PCI\\ETH", "NetworkAdapter_PCI\\WIFI", "NetworkAdapter_USB\\LTE", "NetworkAdapter_ROOT\\VIRTUAL"],
                         items.Select(item => item.ItemId.ToString()));
            Assert.Equal([(PhysicalMedium.Ethernet, "Network Card,Ethernet"), (PhysicalMedium.WiFi, "Network Card,Wireless"),
                          (PhysicalMedium.LTE, "Network Card,Wireless"), (PhysicalMedium.Virtual, "Network Card")],
                         items.Select(item => (item.Data.PhysicalMedium, string.Join(",", item.Data.Capability))));
            var ethernet = items[0].Data;
            Assert.Equal("D4:BE:D9:A1:B2:C3", ethernet.MACAddress);
            Assert.Equal(("Intel(R) Ethernet I219-LM", "Intel", 1000000000UL), (ethernet.Name, ethernet.Manufacturer, ethernet.MaxSpeedInBitsPerSecond));
            Assert.Equal(("oem12.inf", "Intel Corporation", "12.19.2.45"), (ethernet.DriverINF, ethernet.DriverProvider, ethernet.DriverVersion));
            Assert.Equal(new DateTime(2024, 5, 1, 0, 0, 0, DateTimeKind.Utc), ethernet.DriverDate.ToDateTime());
        }

        [Fact]
        public void CollectsOneItemAndRefusesAnUnknownOne()
        {
            var item = Assert.Single(Host.Collect<NetworkStaticInfo>("static.json", "NetworkAdapter_USB\\LTE"));

            Assert.Equal("Cellular", item.Data.AdapterName);
            var error = Assert.Throws<ArgumentOutOfRangeException>(() => Host.Collect<NetworkStaticInfo>("static.json", "NoSuchId"));
            Assert.StartsWith("This itemId NoSuchId does not exist", error.Message);
        }
    }
}
