using System;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.TechHub.Plugins
{
    /// <summary>
    /// Data structure for
    /// <see cref="NetworkStaticInfo"/> data
    /// </summary>
    public class NetworkStaticDataEx
    {
        /// <summary>
        /// Gets or sets the NIC WMI Static data.
        /// </summary>
        public NetworkStaticInfo Data { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier for a Nic.
        /// </summary>
        public ItemId ItemId { get; set; }

        /// <summary>
        /// Gets or sets the date the NIC Data was collected
        /// </summary>
        public DateTimeOffset CollectionTime { get; set; }
    }
}
