// Stand-in for WMI (System.Management can't run on Linux) and the SDK's WMI helpers: the instances of a
// class answer from the stand-in machine file's "Wmi" section, by namespace and class, names case-insensitive.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Text.Json;
using Torritix.TechHub.Sdk.Common;

namespace System.Management
{
    /// <summary>
    /// One WMI instance.
    /// </summary>
    public class ManagementObject
    {
        internal ManagementObject(JsonElement instance)
        {
            Properties = new PropertyDataCollection(instance);
        }

        public PropertyDataCollection Properties { get; }
    }

    /// <summary>
    /// The properties of a WMI instance, by case-insensitive name.
    /// </summary>
    public class PropertyDataCollection
    {
        private readonly JsonElement _instance;

        internal PropertyDataCollection(JsonElement instance)
        {
            _instance = instance;
        }

        public PropertyData this[string name] => new PropertyData(ToValue(_instance.Get(name)));

        private static object ToValue(JsonElement value) => value.ValueKind switch
        {
            JsonValueKind.String => value.GetString(),
            JsonValueKind.Number => value.GetDecimal(),
            JsonValueKind.True or JsonValueKind.False => value.GetBoolean(),
            JsonValueKind.Array => value.EnumerateArray().Select(item => item.ToString()).ToArray(),
            _ => null
        };
    }

    /// <summary>
    /// The value of one property; null when the instance lacks it.
    /// </summary>
    public class PropertyData(object value)
    {
        public object Value { get; } = value;
    }

    /// <summary>
    /// The instances that a WMI query returned.
    /// </summary>
    public sealed class ManagementObjectCollection(IEnumerable<ManagementObject> instances) : List<ManagementObject>(instances), IDisposable
    {
        public void Dispose() => Clear();
    }
}

namespace Torritix.TechHub.Sdk.Common
{
    /// <summary>
    /// Queries the instances of one WMI class.
    /// </summary>
    public class SmarterWmiHelper
    {
        private readonly string _namespace;
        private readonly string _className;

        public SmarterWmiHelper(string className) : this(@"root\cimv2", className)
        {
        }

        public SmarterWmiHelper(string wmiNamespace, string className)
        {
            _namespace = wmiNamespace;
            _className = className;
        }

        public ManagementObjectCollection Get()
        {
            var instances = StandInMachine.Read().Get("Wmi").Get(_namespace).List(_className);
            return new ManagementObjectCollection(instances.Select(instance => new ManagementObject(instance)));
        }
    }
}

namespace Torritix.TechHub.Sdk.Common.Utilities.Extensions
{
    /// <summary>
    /// Reads WMI values.
    /// </summary>
    public static class WmiExtensions
    {
        /// <summary>
        /// The property's value converted to <typeparamref name="T"/>, or the default when the instance has none.
        /// </summary>
        public static T GetValueOrDefault<T>(this ManagementObject managementObject, string name, T defaultValue)
        {
            var value = managementObject.Properties[name].Value;
            return value is null ? defaultValue : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Converts a WMI DMTF date, yyyyMMddHHmmss.ffffff+UUU with the offset in minutes, to a Utc date.
        /// </summary>
        public static DateTime ConvertToUtcDateTime(this string dmtfDate)
        {
            var local = DateTime.ParseExact(dmtfDate[..21], "yyyyMMddHHmmss.ffffff", CultureInfo.InvariantCulture);
            var offsetMinutes = int.Parse(dmtfDate[21..], NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);
            return DateTime.SpecifyKind(local.AddMinutes(-offsetMinutes), DateTimeKind.Utc);
        }
    }
}
