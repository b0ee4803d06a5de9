/*
 * Defines an attribute that marks classes or methods with the identity they execute under and
 * whether default collection applies. It also defines a static helper for calling into the
 * user-session process through a proxy plugin. The helper finds the proxy lazily and caches it,
 * checks that it is functional, and wraps the call so that any failure becomes a logged error and
 * a false result instead of an exception.
 */
using System.Diagnostics;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Common.Utilities.UserSession;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
public sealed class UserSessionAttribute : Attribute
{
    public UserIdentity ExecutionIdentity { get; }
    public bool DefaultCollection { get; }

    public enum UserIdentity
    {
        Admin = 1,
        CurrentUser = 2
    }

    public UserSessionAttribute(UserIdentity Id = UserIdentity.CurrentUser, bool DefaultCollection = true)
    {
        ExecutionIdentity = Id;
        this.DefaultCollection = DefaultCollection;
    }
}

public static class Helper
{
    /// <summary>
    /// Computed once at type initialization; session 0 is the non-interactive Windows services
    /// session.
    /// </summary>
    private static readonly bool _inSessionZero = Process.GetCurrentProcess().SessionId == 0;
    /// <summary>
    /// A failed lookup assigns null again, so later calls retry the search.
    /// </summary>
    private static IUserProcessProxy? _proxy;
    private static IUserProcess? _plugin;

    public static bool InSessionZero => _inSessionZero;

    public static bool InvokeInUserProcess<TResult>(Func<IUserProcessProxy, TResult> invocation, IAgent agent, IDtpLog log, out TResult value)
    {
        // Callers get default(TResult) whenever false is returned.
        value = default(TResult)!;

        var proxy = GetProxyInstance(agent);

        if (proxy is null)
        {
            log.Error("Cannot find the plugin instance of IUserProcessProxy");
            return false;
        }

        if (!proxy.IsFunctional)
        {
            log.Error("Cannot communicate with the user session agent");
            return false;
        }

        try
        {
            value = invocation(proxy);
            return true;
        }
        catch (Exception ex)
        {
            log.Error(ex, "Failed to call to the user session agent");
            return false;
        }
    }

    /// <summary>
    /// Wraps the action so it returns null, then discards that result and reports only success.
    /// </summary>
    public static bool InvokeInUserProcess(Action<IUserProcessProxy> invocation, IAgent agent, IDtpLog log)
        => InvokeInUserProcess<object?>(p =>
        {
            invocation(p);
            return null;
        }, agent, log, out _);

    /// <summary>
    /// The agent must implement IPluginManagerExposer or the cast throws; the first matching plugin
    /// is used.
    /// </summary>
    public static IUserProcessProxy? GetProxyInstance(IAgent agent) => _proxy ??= ((IPluginManagerExposer) agent).PluginManager?.FindPluginsByType<IUserProcessProxy>()?.FirstOrDefault();

    public static IUserProcess? GetPluginInstance(IAgent agent) => _plugin ??= ((IPluginManagerExposer) agent).PluginManager?.FindPluginsByType<IUserProcess>()?.FirstOrDefault();
}
