// Stand-in for the agent that hosts the plug-ins: the one agent of the process and its plug-in manager.
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;

namespace Torritix.Client.Framework.Interfaces
{
    public interface IAgent
    {
    }

    public interface IPluginManagerExposer
    {
        Agent.PluginManager PluginManager { get; }
    }
}

namespace Torritix.Client.Framework.Common
{
    public class PluginsStartedEventArgs(IEnumerable<object> changedPlugins) : EventArgs
    {
        public IEnumerable<object> ChangedPlugins { get; } = changedPlugins;
    }
}

namespace Torritix.Client.Framework.Common.Annotations
{
    [AttributeUsage(AttributeTargets.Class)]
    public class DependencyKnownTypesAttribute : Attribute
    {
        public DependencyKnownTypesAttribute(params Type[] types)
        {
        }
    }
}

namespace Torritix.Client.Framework.Agent
{
    public static class AgentInstance
    {
        public static IAgent Current { get; } = new HostAgent();

        private sealed class HostAgent : IAgent, IPluginManagerExposer
        {
            public PluginManager PluginManager { get; } = new();
        }
    }

    public class PluginManager
    {
        private readonly List<object> _plugins = new();

        public event EventHandler<PluginsStartedEventArgs>? PluginsStarted;

        public object? FindPluginByType(Type type) => _plugins.FirstOrDefault(type.IsInstanceOfType);

        public IEnumerable<T> FindPluginsByType<T>() => _plugins.OfType<T>().ToList();

        /// <summary>
        /// The host's part: keeps the given plug-ins and tells the subscribers that they started.
        /// </summary>
        public void StartPlugins(params object[] plugins)
        {
            _plugins.AddRange(plugins);
            PluginsStarted?.Invoke(this, new PluginsStartedEventArgs(plugins));
        }
    }
}
