// Stand-in for the Torritix Harvester SDK (the maker's, not to be had here): the plug-in's host interface,
// attributes and base class, the collected item and its id, and the log, with the members the plug-in calls.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.Client.Framework.Interfaces
{
    /// <summary>
    /// The Harvester agent that the host hands to a plug-in.
    /// </summary>
    public interface IAgent
    {
    }
}

namespace Torritix.TechHub.Common.Attributes
{
    /// <summary>
    /// Marks a class as a Harvester plug-in.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DtpPluginAttribute(string id, string name, string description) : Attribute
    {
        public string Id { get; } = id;
        public string Name { get; } = name;
        public string Description { get; } = description;
    }

    /// <summary>
    /// Marks a plug-in method that the host runs to collect one datatype.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CollectionMethodAttribute : Attribute
    {
    }
}

namespace Torritix.TechHub.Common
{
    /// <summary>
    /// One collected item of a datatype.
    /// </summary>
    public sealed record CollectionDatatypeItem<T>(T Data, ItemId ItemId, DateTimeOffset CollectionTime);
}

namespace Torritix.TechHub.Common.Utilities.BaseClasses
{
    /// <summary>
    /// Base class of collector plug-ins: their log, and the host's call of their collection methods.
    /// </summary>
    public abstract class BaseCollectorPlugin
    {
        protected readonly IDtpLog _log;

        protected BaseCollectorPlugin(string logId)
        {
            _log = new StandardErrorLog(logId);
        }

        /// <summary>
        /// Runs the [CollectionMethod] that returns items of <typeparamref name="T"/>, as the host does.
        /// </summary>
        public List<CollectionDatatypeItem<T>> Collect<T>(ItemId itemId, CancellationToken cancellationToken)
        {
            foreach (var method in GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (method.IsDefined(typeof(CollectionMethodAttribute)) && method.ReturnType == typeof(List<CollectionDatatypeItem<T>>))
                {
                    return (List<CollectionDatatypeItem<T>>)method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, [itemId, cancellationToken], null);
                }
            }

            throw new NotSupportedException($"{GetType().Name} has no collection method for {typeof(T).Name}");
        }
    }
}

namespace Torritix.TechHub.Sdk.Common.Identifiers
{
    /// <summary>
    /// Identifies one collected item, or all of them.
    /// </summary>
    public sealed record ItemId(string Value)
    {
        public static readonly ItemId All = new ItemId("*");

        public bool IsAll => this == All;

        public override string ToString() => Value;
    }
}

namespace Torritix.TechHub.Sdk.Common.Utilities.Logging
{
    /// <summary>
    /// The plug-in's log; each call returns the log for chaining.
    /// </summary>
    public interface IDtpLog
    {
        IDtpLog Error(string message);

        IDtpLog Debug(string message);

        IDtpLog Debug(Exception exception);

        IDtpLog Debug(Exception exception, string message);
    }

    /// <summary>
    /// A log that writes to standard error.
    /// </summary>
    public sealed class StandardErrorLog(string logId) : IDtpLog
    {
        private readonly string _logId = logId;

        public IDtpLog Error(string message) => Write("ERROR", message);

        public IDtpLog Debug(string message) => Write("DEBUG", message);

        public IDtpLog Debug(Exception exception) => Write("DEBUG", exception.ToString());

        public IDtpLog Debug(Exception exception, string message) => Write("DEBUG", $"{message}: {exception}");

        private IDtpLog Write(string level, string message)
        {
            Console.Error.WriteLine($"[{_logId}] {level} {message}");
            return this;
        }
    }
}
