using System.Linq;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Xunit;
using static Torritix.TechHub.Plugins.PInvoke.WlanApi;

namespace Torritix.TechHub.Plugins.Tests
{
    public class WlanClientTests
    {
        [Fact]
        public void ListsTheInterfacesAndTheirRadioStates()
        {
            Host.SetNativeEnvironmentVariable("WLANAPI_INTERFACES", "Intel(R) Wi-Fi 6 AX201=on;USB WLAN=off", 1);
            using var client = new WlanClient(new StandardErrorLog("Test"));

            var interfaces = client.Interfaces;

            Assert.Equal(["Intel(R) Wi-Fi 6 AX201", "USB WLAN"], interfaces.Select(wlan => wlan.InterfaceInfo.InterfaceDescription));
            Assert.Equal([Dot11RadioState.On, Dot11RadioState.Off], interfaces.Select(wlan => wlan.RadioState.PhyRadioState[0].Dot11SoftwareRadioState));

            Host.SetNativeEnvironmentVariable("WLANAPI_INTERFACES", "", 1);
            Assert.Null(interfaces[1].RadioState.PhyRadioState);
        }
    }
}
