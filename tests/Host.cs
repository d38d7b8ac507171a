using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Xunit;

// The tests share the process's environment, which names the machine file.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Torritix.TechHub.Plugins.Tests
{
    /// <summary>
    /// Runs the Network Collector as the host does, on a machine file of the tests' own.
    /// </summary>
    internal static class Host
    {
        public static List<CollectionDatatypeItem<T>> Collect<T>(string machine, string itemId = null)
        {
            Environment.SetEnvironmentVariable("TECHHUB_MACHINE", Path.Combine(AppContext.BaseDirectory, "machines", machine));
            return new NetworkCollector(new Agent()).Collect<T>(itemId is null ? ItemId.All : new ItemId(itemId), CancellationToken.None);
        }

        private sealed class Agent : IAgent
        {
        }
    }
}
