/*
 * Collects network information as two kinds of data, dynamic and static, each taken from its own
 * retriever that the constructor builds with the base class's log. Both collection methods follow
 * the same path. Each fetches the full set from its retriever and returns an empty list if that
 * set is null. For the "all" id it wraps every entry as a CollectionDatatypeItem. For any other id
 * it keeps only entries with an equal ItemId and throws when none match.
 */
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.Utilities.BaseClasses;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Sdk.Common.Identifiers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Torritix.TechHub.Plugins
{
    /// <summary>
    /// Network Collector
    /// </summary>
    [DtpPlugin("{7b361a6a-aa05-42e3-a03d-0f7782bb3e54}", "Network Collector Plugin", "Collect network data")]
    public class NetworkCollector : BaseCollectorPlugin
    {
        private const string Id = "{7b361a6a-aa05-42e3-a03d-0f7782bb3e54}";
        private const string Name = "Network Collector Plugin";
        private const string LogId = "NetColl";
        private const string Description = "Collect network data";

        private readonly INetworkDynamicInfoRetriever _dynamicRetriever;
        private readonly INetworkStaticInfoRetriever _staticRetriever;

        /// <summary>
        /// Network Collector constructor
        /// </summary>
        /// <param name="agent"></param>
        public NetworkCollector(IAgent agent) : base(LogId)
        {
            // Both retrievers reuse _log, which the base constructor has already set up from LogId
            // before this body runs.
            _dynamicRetriever = new NetworkDynamicInfoRetriever(_log);
            _staticRetriever = new NetworkStaticInfoRetriever(_log);
        }

        /// <summary>
        /// Collect Dynamic info
        /// </summary>
        /// <param name="itemId"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        [CollectionMethod()]
        private List<CollectionDatatypeItem<NetworkDynamicInfo>> CollectDynamicInfo(ItemId itemId, CancellationToken cancellationToken)
        {
            // The whole set is fetched on every call, even when one item is asked for; filtering
            // happens afterwards in memory.
            var networkDynamicInfos = _dynamicRetriever.GetNetworkDynamicInfo();

            // A null set from the retriever becomes an empty list rather than an error, so callers
            // never get null back.
            if (networkDynamicInfos is null)
            {
                return [];
            }

            // The "all" request skips the existence check, so a non-null but empty set still
            // returns an empty list without throwing.
            if (itemId.IsAll)
            {
                return networkDynamicInfos.Select((networkDynamicInfo) => new CollectionDatatypeItem<NetworkDynamicInfo>(networkDynamicInfo.Data, networkDynamicInfo.ItemId, networkDynamicInfo.CollectionTime)).ToList();
            }

            // Every entry whose ItemId equals the request is kept, so duplicates all come back:
            // entries with ids A, B, A and a request for A yield two items.
            var result = networkDynamicInfos.Where((networkDynamicInfo) => networkDynamicInfo.ItemId == itemId).Select((networkDynamicInfo) => new CollectionDatatypeItem<NetworkDynamicInfo>(networkDynamicInfo.Data, networkDynamicInfo.ItemId, networkDynamicInfo.CollectionTime)).ToList();

            // A specific id with no match is treated as a bad argument, unlike the null-set case
            // above.
            if (!result.Any())
            {
                throw new ArgumentOutOfRangeException(nameof(itemId), $"This itemId {itemId} does not exist");
            }
            
            return result;
        }

        /// <summary>
        /// Collect Static info
        /// </summary>
        /// <param name="itemId"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [CollectionMethod()]
        private List<CollectionDatatypeItem<NetworkStaticInfo>> CollectStaticInfo(ItemId itemId, CancellationToken cancellationToken)
        {
            // Same fetch-then-filter path as the dynamic method, with the same null, "all" and
            // no-match handling.
            var networkStaticInfos = _staticRetriever.GetAllNetworkStaticInfo();

            if (networkStaticInfos is null)
            {
                return [];
            }

            if (itemId.IsAll)
            {
                return networkStaticInfos.Select((networkStaticData) => new CollectionDatatypeItem<NetworkStaticInfo>(networkStaticData.Data, networkStaticData.ItemId, networkStaticData.CollectionTime)).ToList();
            }

            var result = networkStaticInfos.Where((networkStaticData) => networkStaticData.ItemId == itemId).Select((networkStaticData) => new CollectionDatatypeItem<NetworkStaticInfo>(networkStaticData.Data, networkStaticData.ItemId, networkStaticData.CollectionTime)).ToList();

            if (!result.Any())
            {
                throw new ArgumentOutOfRangeException(nameof(itemId), $"This itemId {itemId} does not exist");
            }

            return result;
        }

        internal const string ErrorMessage = "Failure during the collection of Network information.";
    }

    /// <summary>
    /// Holds the ItemId, CollectionTime and Data trio that the collection methods read, plus a
    /// MacAddress and AdapterName that may be null.
    /// </summary>
    public class NetworkDynamicDataEx
    {
        public ItemId ItemId { get; set; }
        public DateTimeOffset CollectionTime { get; set; }
        public NetworkDynamicInfo Data { get; set; }

        public string? MacAddress { get; set; }

        public string? AdapterName { get; set; }
    }
}
