/*
 * Declares a contract for retrieving static data for all network adapters.
 */
using System.Collections.Generic;

namespace Torritix.TechHub.Plugins
{
    /// <summary>
    /// Implementations supply static records for every network adapter they find.
    /// </summary>
    public interface INetworkStaticInfoRetriever
    {
        List<NetworkStaticDataEx> GetAllNetworkStaticInfo();
    }
}
