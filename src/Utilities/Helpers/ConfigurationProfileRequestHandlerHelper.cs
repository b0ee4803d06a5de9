/*
 * Activates or deactivates stored configuration profiles according to which client applications
 * they list, and calls a caller-supplied callback for each profile whose state this code changes.
 * Both public flows first read every profile through LoadConfigurationProfilesAsync. They then
 * narrow the set to profiles tied to the given client app and write each state change to the
 * profile persistence before invoking the callback. Activation stops at the first failed update.
 * Deactivation keeps going, collects per-profile failures and rethrows them together at the end.
 */
using Torritix.TechHub.Common.PluginInterfaces;
using Torritix.TechHub.Exceptions;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.ClientRequestHandler;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;


namespace Torritix.TechHub.Common.Utilities.Helpers
{
    public class ConfigurationProfileRequestHandlerHelper : DebugExProperty
    {
        private readonly IDtpLog _log;
        private readonly IConfigurationProfilePersistence _profileStore;
        private readonly IRegistrationSupport _registrationSupport;

        /// <summary>
        /// Casts one owner to both services; if the owner lacks either interface, the as-cast
        /// yields null and the chained constructor throws ArgumentNullException.
        /// </summary>
        public ConfigurationProfileRequestHandlerHelper(object owner,IDtpLog log):this(owner as IConfigurationProfilePersistence,owner as IRegistrationSupport,log)
        {
        }

        /// <summary>
        /// Only the two services are null-checked; the log is stored as given.
        /// </summary>
        public ConfigurationProfileRequestHandlerHelper(IConfigurationProfilePersistence profileStore, IRegistrationSupport registration,IDtpLog log) : base(log)
        {
            ArgumentNullException.ThrowIfNull(profileStore, nameof(profileStore));
            ArgumentNullException.ThrowIfNull(registration, nameof(registration));

            _profileStore = profileStore;
            _registrationSupport = registration;
            _log = log;
        }

        public async Task ActivateConfigurationProfilesForClientAsync(ClientAppId clientAppId, ConfigurationProfileActivateCallback onProfileActivated, CancellationToken ct)
        {
            // A null id fails here, before any profile is loaded; the disable path has no such
            // check.
            if (clientAppId == null)
            {
                throw new ArgumentException("Parameter must be valid", nameof(clientAppId));
            }

            var profiles = await LoadConfigurationProfilesAsync(ct);

            // With no profiles there is nothing to activate, so this returns without calling the
            // callback.
            if (profiles == null || !profiles.Any())
            {
                return;
            }

            var forThisApp = profiles.Where(profile => profile.AssociatedClientApplications.Select(x => x.Id).Contains(clientAppId));

            foreach (var configProfile in forThisApp)
            {
                var state = await _profileStore.GetProfileStateAsync(configProfile.ProfileId, ct);

                // Profiles already ACTIVE are skipped, so the callback fires only for profiles
                // this call switched on.
                if (state != ProfileState.ACTIVE)
                {
                    var result = await _profileStore.UpdateConfigurationProfileStateAsync(configProfile.ProfileId,
                                                                                                         ProfileState.ACTIVE,
                                                                                                         ct);

                    if (!result)
                    {
                        // Throwing here abandons the remaining profiles; ones activated earlier in
                        // the loop stay active and have already had their callback.
                        throw new DtpException(
                            $"Failed to activate {configProfile.ProfileName} | {configProfile.ProfileId}");
                    }

                    _log.Debug($"Activated {configProfile.ProfileId} as it's requested by {clientAppId}");
                    _log.Debug($"Firing {nameof(onProfileActivated)} callback for known app {clientAppId} in profile {configProfile.ProfileId}");
                    await onProfileActivated(configProfile,ct);
                }
            }
        }

        public async Task DisableConfigurationProfilesForClientAsync(ClientAppId clientAppId, ConfigurationProfileDisableCallback onProfileDisabled, CancellationToken ct)
        {
            var configurationProfiles = await LoadConfigurationProfilesAsync(ct);

            if (configurationProfiles == null)
            {
                throw new ArgumentNullException(nameof(configurationProfiles), "No configuration profiles exist");
            }

            var registeredApps = await _registrationSupport.GetRegisteredAppsAsync(ct);

            // When the registered-app list is null every profile is a candidate; otherwise only
            // profiles listing clientAppId are.
            var forThisApp = registeredApps == null ? configurationProfiles : configurationProfiles.Where(profile => profile.AssociatedClientApplications.FirstOrDefault(x => x.Id == clientAppId) != null);

            if (forThisApp == null)
            {
                _log.Debug($"No profile associated with {clientAppId}");
                return;
            }

            // The list is created only on the first failure, so a run without errors allocates
            // nothing.
            Lazy<List<Exception>> exs = new(() => new List<Exception>());

            foreach (var configProfile in forThisApp)
            {
                try
                {
                    // A candidate is disabled only when none of its apps is still registered: apps
                    // {A,B} with B registered stays unchanged, while {A} after A unregisters is
                    // set INACTIVE; with a null registered list every candidate is disabled.
                    if (registeredApps == null || !configProfile.AssociatedClientApplications.Select(x => x.Id).Intersect(registeredApps).Any())
                    {
                        if (await _profileStore.UpdateConfigurationProfileStateAsync(configProfile.ProfileId,
                                                                                     ProfileState.INACTIVE, ct))
                        {
                            _log.Info($"Disabled profile {configProfile.ProfileId} as the only app {clientAppId} in it has unregistered");
                            await onProfileDisabled(configProfile, ct);
                        }
                        else
                        {
                            _log.Warning($"Failed to disable profile {configProfile.ProfileId}");
                        }
                    }

                }
                catch (Exception e)
                {
                    // Failures, including exceptions from the callback, are logged and collected
                    // so the remaining profiles are still processed.
                    _log.Warning(e, $"Failed to handle disablement of {configProfile.ProfileName}|{configProfile.ProfileId}");
                    exs.Value.Add(e);
                }
            }

            if(exs.IsValueCreated && exs.Value.Any())
            {
                throw new AggregateException(exs.Value);
            }
        }



        public async Task<IEnumerable<IConfigurationProfile>?> LoadConfigurationProfilesAsync(CancellationToken ct)
        {
            var profiles = await _profileStore.LoadConfigurationProfilesAsync(ct);
            // A null result from the store is logged as no profiles and passed back unchanged,
            // leaving callers to decide how to treat it.
            _log.Debug(profiles?.Any() != true ? $"{nameof(LoadConfigurationProfilesAsync)}: No configuration profiles exist" : $"{nameof(LoadConfigurationProfilesAsync)}: {profiles.Count} Configuration profile(s) exist");
            return profiles;
        }
    }
}
