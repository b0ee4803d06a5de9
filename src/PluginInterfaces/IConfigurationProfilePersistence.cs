/*
 * Declares what the caller supplies for configuration profiles: loading them all, reading one
 * profile's state and setting it. It also declares the callback shape run when a profile is
 * activated or disabled.
 */
using Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager;

namespace Torritix.TechHub.Common.PluginInterfaces;

/// <summary>
/// Stores configuration profiles and their states; the library's caller hands it in.
/// </summary>
public interface IConfigurationProfilePersistence
{
    /// <summary>
    /// The list may come back null as well as empty, so callers must handle both.
    /// </summary>
    Task<IReadOnlyList<IConfigurationProfile>?> LoadConfigurationProfilesAsync(CancellationToken ct);

    Task<ProfileState> GetProfileStateAsync(Guid profileId, CancellationToken ct);

    Task<bool> UpdateConfigurationProfileStateAsync(Guid profileId, ProfileState state, CancellationToken ct);
}

public delegate Task ConfigurationProfileActivateCallback(IConfigurationProfile profile, CancellationToken ct);

public delegate Task ConfigurationProfileDisableCallback(IConfigurationProfile profile, CancellationToken ct);
