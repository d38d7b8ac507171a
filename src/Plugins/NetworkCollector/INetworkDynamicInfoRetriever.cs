/*
 * Declares a contract for retrieving dynamic network adapter data records.
 */
using System.Collections.Generic;

namespace Torritix.TechHub.Plugins
{
    /// <summary>
    /// Implementations supply a list of dynamic network adapter records.
    /// </summary>
    public interface INetworkDynamicInfoRetriever
    {
        List<NetworkDynamicDataEx> GetNetworkDynamicInfo();
    }
}
