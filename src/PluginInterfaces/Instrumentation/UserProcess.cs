namespace Torritix.TechHub.Common.PluginInterfaces.Instrumentation;

/// <summary>
/// Reaches the agent's process in the user's session; the agent's plug-in manager hands it in.
/// </summary>
public interface IUserProcessProxy
{
    bool IsFunctional { get; }
}

public interface IUserProcess
{
}
