/*
 * Binds properties of an owner object to global values from a system-globals provider plugin and
 * sets them through reflection. The constructor attaches to the provider at once if the plugin
 * manager already has it; otherwise it waits for the plugins-started event. SubscribeToProperty
 * checks the property against SupportedProperties and the owner's type, then stores its setter.
 * Provider update events and background initial-value fetches both pass through those stored
 * setters. Values arrive as JSON text paired with a type and are deserialized before the setter is
 * called; failures are logged, not thrown.
 */
using System.Reflection;
using Torritix.Client.Framework.Agent;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Newtonsoft.Json;

namespace Torritix.TechHub.Common.Utilities;

[DependencyKnownTypes(typeof(ISystemGlobalsProvider))]
public class SystemGlobalsSubscriber : ISystemGlobalsSubscriber
{
    private readonly IDtpLog? _log;
    private readonly object _owner;
    private readonly IAgent _agent = AgentInstance.Current;
    /// <summary>
    /// Holds one setter per global property; the first subscription for a property wins.
    /// </summary>
    private readonly Dictionary<GlobalProperty, MethodInfo> _propertySetters = new();
    /// <summary>
    /// Stays null until a provider is attached, either in the constructor or on the first
    /// plugins-started event that contains one.
    /// </summary>
    private volatile ISystemGlobalsProvider? _systemGlobals;

    public SystemGlobalsSubscriber(object owner) : this(owner, null) { }

    public SystemGlobalsSubscriber(object owner, IDtpLog? log)
    {
        ArgumentNullException.ThrowIfNull(owner);
        _owner = owner;
        _log = log;

        if (((IPluginManagerExposer) _agent).PluginManager.FindPluginByType(typeof(ISystemGlobalsProvider)) is ISystemGlobalsProvider systemGlobals)
        {
            // No property is subscribed yet: each gets its initial value as it is subscribed.
            HookUpSystemGlobals(systemGlobals);
        }
        else
        {
            ((IPluginManagerExposer) _agent).PluginManager.PluginsStarted += OnSystemGlobalsStarted;
        }
    }

    public bool SubscribeToProperty(GlobalProperty property, PropertyInfo propertyInfo)
    {
        // A read-only property has no setter, so it is rejected here with an
        // ArgumentNullException.
        ArgumentNullException.ThrowIfNull(propertyInfo.SetMethod);
        EnumValidator.Validate(property);

        if (!SupportedProperties.PropertyTypes.TryGetValue(property, out var value))
        {
            throw new ArgumentException($"Unknown {nameof(GlobalProperty)} {property}");
        }
        if (propertyInfo.PropertyType != value)
        {
            throw new ArgumentException($"Property {propertyInfo.Name} of type {propertyInfo.PropertyType} does not match expected type {value}");
        }
        // Checks the public and non-public instance properties of the owner's runtime type, so a
        // PropertyInfo taken from another type is rejected even if its name and type match.
        if (!_owner.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic).Contains(propertyInfo))
        {
            throw new ArgumentException($"Property {propertyInfo.Name} is not owned by {_owner.GetType().Name}");
        }

        // Subscribing the same GlobalProperty again returns false and fetches no initial value.
        if (!_propertySetters.TryAdd(property, propertyInfo.SetMethod))
        {
            return false;
        }
        // With no provider yet, the value is fetched later by GetInitialValues once
        // OnSystemGlobalsStarted attaches one.
        if (_systemGlobals != null)
        {
            GetInitialValue(property, propertyInfo.SetMethod);
        }
        return true;
    }

    private void UpdatePropertyHandler(object? sender, PropertyUpdateEventArgs e)
    {
        var (property, propertyValue, type) = (e.Property, e.PropertyValue, e.OriginalType);
        // Updates for properties that nobody subscribed to are ignored.
        if (!_propertySetters.ContainsKey(property))
        {
            return;
        }
        try
        {
            // PropertyValue is JSON deserialized to OriginalType; for example the text true with
            // type bool becomes a boxed true, which is passed to the setter.
            _propertySetters[property].Invoke(_owner, [JsonConvert.DeserializeObject(propertyValue, type)]);
        }
        catch (Exception ex)
        {
            _log?.Error("Failed to set a property")
                .Debug(ex, $"property {property} with value {propertyValue}");
        }
    }

    private void OnSystemGlobalsStarted(object? sender, PluginsStartedEventArgs e)
    {
        if (_systemGlobals != null)
        {
            return;
        }

        // Only the plugins changed in this start batch are searched; if none implements the
        // interface, the handler keeps waiting for later events.
        if (e.ChangedPlugins.FirstOrDefault(o => o is ISystemGlobalsProvider) is not ISystemGlobalsProvider systemGlobals)
        {
            if (_systemGlobals == null)
            {
                _log?.Warning("Plugin supporting ISystemGlobalsProvider has not been found yet.");
            }
            return;
        }

        HookUpSystemGlobals(systemGlobals);
        // Subscriptions made before the provider existed receive their initial values here.
        GetInitialValues();
    }

    private void HookUpSystemGlobals(ISystemGlobalsProvider systemGlobal)
    {
        _systemGlobals = systemGlobal;
        _systemGlobals.PropertyUpdateEvent += UpdatePropertyHandler;
        _log?.Trace("Initialized _systemGlobals and hooked up events");
    }

    private void GetInitialValues()
    {
        foreach (var (property, setter) in _propertySetters)
        {
            GetInitialValue(property, setter);
        }
    }

    private void GetInitialValue(GlobalProperty property, MethodInfo setter)
    {
        // Fire-and-forget on the thread pool, so the setter may run after SubscribeToProperty has
        // returned.
        Task.Run(
            async () =>
            {
                try
                {
                    var (propVal, type) = await _systemGlobals.GetInitialValueAsync(property);
                    setter.Invoke(_owner, [JsonConvert.DeserializeObject(propVal, type)]);
                }
                catch (Exception ex)
                {
                    _log?.Warning("Initial value collection failed, meaning we will get the value later.")
                        .Debug(ex, $"An exception occurred while getting the initial value: {ex.Message}");
                }
            });
    }
}
