namespace Torritix.TechHub.Common.PluginInterfaces.Instrumentation;

/// <summary>
/// System-wide settings that plug-ins can subscribe to.
/// </summary>
public enum GlobalProperty
{
    DataCollectionEnabled = 1,
    Locale = 2
}

public static class SupportedProperties
{
    public static readonly IReadOnlyDictionary<GlobalProperty, Type> PropertyTypes = new Dictionary<GlobalProperty, Type>
    {
        [GlobalProperty.DataCollectionEnabled] = typeof(bool),
        [GlobalProperty.Locale] = typeof(string)
    };
}

/// <summary>
/// A new value of a setting, as JSON text of its original type.
/// </summary>
public class PropertyUpdateEventArgs(GlobalProperty property, string propertyValue, Type originalType) : EventArgs
{
    public GlobalProperty Property { get; } = property;
    public string PropertyValue { get; } = propertyValue;
    public Type OriginalType { get; } = originalType;
}

/// <summary>
/// The plug-in that owns the settings; the agent's plug-in manager hands it in.
/// </summary>
public interface ISystemGlobalsProvider
{
    event EventHandler<PropertyUpdateEventArgs> PropertyUpdateEvent;

    Task<(string, Type)> GetInitialValueAsync(GlobalProperty property);
}

public interface ISystemGlobalsSubscriber
{
    bool SubscribeToProperty(GlobalProperty property, System.Reflection.PropertyInfo propertyInfo);
}
