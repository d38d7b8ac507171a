// Stand-in for the SDK's power status helper (Windows' GetSystemPowerStatus): the power status answers from
// the stand-in machine file's "PowerStatus" ("AC" or "Battery").
using System;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Sdk.Common;

namespace Torritix.TechHub.Common.Utilities.Helpers
{
    /// <summary>
    /// Reads the machine's power status.
    /// </summary>
    public static class PowerStatusHelper
    {
        public static PowerStatus GetCurrentPowerStatus()
        {
            return Enum.Parse<PowerStatus>(StandInMachine.Read().Get("PowerStatus").GetString());
        }
    }
}
