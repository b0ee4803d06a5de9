/*
 * Tests how ConfigurationProfileRequestHandlerHelper activates and disables the profiles tied to a
 * client app. The test's Owner stands in for both profile persistence and app registration, and it
 * records in Fired every profile handed to the callback. The tests check which profiles reach the
 * callback and which states change. They also check which failures stop the run and which are
 * gathered.
 */
using Torritix.TechHub.Common.PluginInterfaces;
using Torritix.TechHub.Common.Utilities.Helpers;
using Torritix.TechHub.Exceptions;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.ClientRequestHandler;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Common.Tests;

public class ConfigurationProfileTests
{
    private static readonly ClientAppId A = new("A"), B = new("B"), C = new("C");

    /// <summary>
    /// Each instance gets a new Guid, so two profiles with equal names and apps are still distinct
    /// profiles.
    /// </summary>
    private record Profile(string ProfileName, params ClientAppId[] Apps) : IConfigurationProfile
    {
        public Guid ProfileId { get; } = Guid.NewGuid();
        public IEnumerable<AssociatedClientApplication> AssociatedClientApplications => Apps.Select(id => new AssociatedClientApplication(id));
    }

    /// <summary>
    /// The plug-in that owns the helper: it keeps the profiles and knows the registered apps.
    /// </summary>
    private class Owner : IConfigurationProfilePersistence, IRegistrationSupport
    {
        /// <summary>
        /// Nullable so a test can make loading return null.
        /// </summary>
        public List<IConfigurationProfile>? Profiles = [];
        public readonly Dictionary<Guid, ProfileState> States = new();
        /// <summary>
        /// Nullable so a test can make the registered-app query return null.
        /// </summary>
        public IEnumerable<ClientAppId>? Registered = [];
        /// <summary>
        /// Names of the profiles passed to the callback, in call order.
        /// </summary>
        public readonly List<string> Fired = [];

        public Task<IReadOnlyList<IConfigurationProfile>?> LoadConfigurationProfilesAsync(CancellationToken ct) =>
            Task.FromResult<IReadOnlyList<IConfigurationProfile>?>(Profiles);

        /// <summary>
        /// A profile with no recorded state reads as INACTIVE.
        /// </summary>
        public Task<ProfileState> GetProfileStateAsync(Guid profileId, CancellationToken ct) =>
            Task.FromResult(States.GetValueOrDefault(profileId, ProfileState.INACTIVE));

        public Task<bool> UpdateConfigurationProfileStateAsync(Guid profileId, ProfileState state, CancellationToken ct)
        {
            // Single throws if the id is not among the current profiles. A profile named locked
            // refuses the update by returning false and keeps its state.
            if (Profiles!.Single(p => p.ProfileId == profileId).ProfileName == "locked")
            {
                return Task.FromResult(false);
            }
            States[profileId] = state;
            return Task.FromResult(true);
        }

        public Task<IEnumerable<ClientAppId>?> GetRegisteredAppsAsync(CancellationToken ct) => Task.FromResult(Registered);

        /// <summary>
        /// Records the name first, so a faulty profile still shows up in Fired.
        /// </summary>
        public Task Fire(IConfigurationProfile profile, CancellationToken ct)
        {
            Fired.Add(profile.ProfileName);
            // For faulty the throw happens during the call itself, rather than as a faulted task.
            return profile.ProfileName == "faulty" ? throw new InvalidOperationException() : Task.CompletedTask;
        }
    }

    [Fact]
    public async Task ProfilesAreActivatedForAClientAndDisabledWhenNoRegisteredAppUsesThem()
    {
        var owner = new Owner();
        // onlyA is tied only to A, shared to both A and B, and onlyC only to C.
        Profile onlyA = new("onlyA", A), shared = new("shared", A, B), onlyC = new("onlyC", C);
        owner.Profiles = [onlyA, shared, onlyC];
        // shared is already active, so activating for A must not run the callback for it again.
        owner.States[shared.ProfileId] = ProfileState.ACTIVE;
        // Only the owner is passed here; the second test also passes it explicitly as registration
        // support.
        var helper = new ConfigurationProfileRequestHandlerHelper(owner, new ConsoleLog());

        await helper.ActivateConfigurationProfilesForClientAsync(A, owner.Fire, CancellationToken.None);
        // Only onlyA is fired: shared was already active, and onlyC is not tied to A.
        Assert.Equal(["onlyA"], owner.Fired);
        Assert.Equal(ProfileState.ACTIVE, owner.States[onlyA.ProfileId]);

        // B is now the only registered app. shared is still used by B, while onlyA is used by no
        // registered app.
        owner.Registered = [B];
        await helper.DisableConfigurationProfilesForClientAsync(A, owner.Fire, CancellationToken.None);
        // Disabling runs the callback for onlyA alone. The onlyA from the activation above is why
        // it appears twice.
        Assert.Equal(["onlyA", "onlyA"], owner.Fired);
        Assert.Equal((ProfileState.INACTIVE, ProfileState.ACTIVE), (owner.States[onlyA.ProfileId], owner.States[shared.ProfileId]));
        // Loading through the helper passes all three profiles on, whatever their state.
        Assert.Equal(3, (await helper.LoadConfigurationProfilesAsync(CancellationToken.None))!.Count());
    }

    [Fact]
    public async Task FailuresStopActivationButAreGatheredOnDisable()
    {
        // locked comes first, so its refused update is met before later is reached.
        var owner = new Owner { Profiles = [new Profile("locked", A), new Profile("later", A)] };
        var helper = new ConfigurationProfileRequestHandlerHelper(owner, owner, new ConsoleLog());
        // A refused state update ends activation with a DtpException.
        await Assert.ThrowsAsync<DtpException>(() => helper.ActivateConfigurationProfilesForClientAsync(A, owner.Fire, CancellationToken.None));
        // No state was written, so later was never processed. Fired stays empty too, as the next
        // assertion shows, so the callback ran for neither profile.
        Assert.Empty(owner.States);

        owner.Profiles = [new Profile("faulty", A), new Profile("other", B), new Profile("locked", C)];
        // With the registered-app list null, the disable step runs the callback for faulty and
        // other, as asserted below.
        owner.Registered = null;
        // The run goes on past faulty's exception and then throws every gathered failure together.
        // Here that is only faulty's exception.
        var error = await Assert.ThrowsAsync<AggregateException>(() => helper.DisableConfigurationProfilesForClientAsync(A, owner.Fire, CancellationToken.None));
        Assert.IsType<InvalidOperationException>(Assert.Single(error.InnerExceptions));
        Assert.Equal(["faulty", "other"], owner.Fired);

        // A null profile list makes the disable step throw ArgumentNullException.
        owner.Profiles = null;
        await Assert.ThrowsAsync<ArgumentNullException>(() => helper.DisableConfigurationProfilesForClientAsync(A, owner.Fire, CancellationToken.None));
    }
}
