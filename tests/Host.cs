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
        /// <summary>
        /// Sets a variable where native code reads it; Environment.SetEnvironmentVariable doesn't reach getenv on Linux.
        /// </summary>
        [DllImport("libc", EntryPoint = "setenv")]
        public static extern int SetNativeEnvironmentVariable(string name, string value, int overwrite);

        public static List<CollectionDatatypeItem<T>> Collect<T>(string machine, string itemId = null, string wlanInterfaces = "")
        {
            Environment.SetEnvironmentVariable("TECHHUB_MACHINE", Path.Combine(AppContext.BaseDirectory, "machines", machine));
            SetNativeEnvironmentVariable("WLANAPI_INTERFACES", wlanInterfaces, 1);
            return new NetworkCollector(new Agent()).Collect<T>(itemId is null ? ItemId.All : new ItemId(itemId), CancellationToken.None);
        }

        private sealed class Agent : IAgent
        {
        }
    }
}
