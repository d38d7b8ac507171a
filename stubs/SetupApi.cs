// Stand-in for SetupAPI's device enumeration (Windows only) and the SDK's helper over it: the devices of a
// class answer from the stand-in machine file's "Devices" section, by class GUID.
using System;
using System.Collections.Generic;
using System.Text.Json;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Utilities;

namespace Torritix.TechHub.Sdk.Common.Utilities
{
    /// <summary>
    /// A device and its driver.
    /// </summary>
    public class DeviceInformation
    {
        public string DeviceId { get; set; }
        public string Manufacturer { get; set; }
        public string InfFile { get; set; }
        public string DriverProvider { get; set; }
        public string DriverVersion { get; set; }
        public DateTime DriverDate { get; set; }
    }
}

namespace Torritix.TechHub.Sdk.Common.Utilities.Helpers
{
    /// <summary>
    /// Enumerates the devices of a device setup class.
    /// </summary>
    public static class DeviceEnumeration
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

        public static void GetAllDevInfoForClassGuid(string classGuid, List<DeviceInformation> deviceInfoList)
        {
            foreach (var device in StandInMachine.Read().Get("Devices").List(classGuid))
            {
                deviceInfoList.Add(device.Deserialize<DeviceInformation>(Options));
            }
        }
    }
}
