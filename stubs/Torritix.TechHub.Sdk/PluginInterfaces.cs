// Stand-in for the maker's SDK plug-in interfaces: datatype items, registration and configuration profiles.
using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.TechHub.Sdk.Common.PluginInterfaces
{
    public interface IDatatypeItem
    {
        ItemId ItemId { get; }
    }

    public enum Priority
    {
        Low,
        Normal,
        High
    }
}

namespace Torritix.TechHub.Sdk.Common.PluginInterfaces.ClientRequestHandler
{
    public interface IRegistrationSupport
    {
        Task<IEnumerable<ClientAppId>?> GetRegisteredAppsAsync(CancellationToken ct);
    }
}

namespace Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager
{
    public enum ProfileState
    {
        ACTIVE,
        INACTIVE
    }

    public record AssociatedClientApplication(ClientAppId Id);

    public interface IConfigurationProfile
    {
        Guid ProfileId { get; }
        string ProfileName { get; }
        IEnumerable<AssociatedClientApplication> AssociatedClientApplications { get; }
    }
}
