// The stand-in machine: WMI, SetupAPI and power status answer from the JSON file named by TECHHUB_MACHINE,
// else from machine.json beside this assembly; it is read at each call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Torritix.TechHub.Sdk.Common
{
    internal static class StandInMachine
    {
        internal static JsonElement Read()
        {
            var path = Environment.GetEnvironmentVariable("TECHHUB_MACHINE")
                       ?? Path.Combine(Path.GetDirectoryName(typeof(StandInMachine).Assembly.Location), "machine.json");
            using var document = JsonDocument.Parse(File.ReadAllText(path));
            return document.RootElement.Clone();
        }

        /// <summary>
        /// The value of the property whose name matches case-insensitively, else an undefined element.
        /// </summary>
        internal static JsonElement Get(this JsonElement element, string name)
        {
            return element.ValueKind == JsonValueKind.Object
                ? element.EnumerateObject().FirstOrDefault(property => string.Equals(property.Name, name, StringComparison.OrdinalIgnoreCase)).Value
                : default;
        }

        /// <summary>
        /// The elements of the array under that name; none when there is no such array.
        /// </summary>
        internal static IEnumerable<JsonElement> List(this JsonElement element, string name)
        {
            var list = element.Get(name);
            return list.ValueKind == JsonValueKind.Array ? list.EnumerateArray() : [];
        }
    }
}
