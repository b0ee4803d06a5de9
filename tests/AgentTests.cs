using Torritix.Client.Framework.Agent;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.Common.Utilities;
using Torritix.TechHub.Common.Utilities.Helpers;
using Torritix.TechHub.Common.Utilities.UserSession;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Common.Tests;

/// <summary>
/// The agent's plug-ins, the cached user-process proxy and the firmware-table folder are
/// process-wide, so these tests share one class and run one after another.
/// </summary>
public class AgentTests
{
    private static readonly IAgent Agent = AgentInstance.Current;
    private static readonly PluginManager Plugins = ((IPluginManagerExposer)Agent).PluginManager;
    /// <summary>
    /// The string property that the Locale subscriptions write into, reused by the first two tests.
    /// </summary>
    private static readonly System.Reflection.PropertyInfo LocaleProperty = typeof(Owner).GetProperty(nameof(Owner.Locale))!;

    /// <summary>
    /// Locale matches the string type registered for GlobalProperty.Locale. The bool is there to
    /// test both a matching subscription and a type mismatch.
    /// </summary>
    private class Owner
    {
        public string Locale { get; set; } = "";
        public bool DataCollectionEnabled { get; set; }
    }

    /// <summary>
    /// Has the same property name and type as Owner but a different declaring class, so subscribing
    /// Owner with it must fail.
    /// </summary>
    private class OtherOwner
    {
        public string Locale { get; set; } = "";
    }

    private class Provider : ISystemGlobalsProvider
    {
        public event EventHandler<PropertyUpdateEventArgs>? PropertyUpdateEvent;

        /// <summary>
        /// Answers every property with the JSON text of a string, which the subscriber must parse
        /// to get en-US.
        /// </summary>
        public Task<(string, Type)> GetInitialValueAsync(GlobalProperty property) => Task.FromResult(("\"en-US\"", typeof(string)));

        /// <summary>
        /// Raises the event for Locale only, with whatever text it is given, valid JSON or not.
        /// </summary>
        public void Update(string json) => PropertyUpdateEvent?.Invoke(this, new PropertyUpdateEventArgs(GlobalProperty.Locale, json, typeof(string)));
    }

    /// <summary>
    /// Implements both interfaces, so a single started plug-in serves as the proxy, and
    /// IsFunctional can be switched during the test.
    /// </summary>
    private class UserProcess : IUserProcessProxy, IUserProcess
    {
        public bool IsFunctional { get; set; }
    }

    [Fact]
    public void SubscribersGetInitialValuesWhetherTheProviderStartsLaterOrHasStartedAndThenItsUpdates()
    {
        var early = new Owner();
        // Subscribes before any provider has started, so the initial value can only arrive once
        // the provider's start is announced.
        Assert.True(new SystemGlobalsSubscriber(early).SubscribeToProperty(GlobalProperty.Locale, LocaleProperty));
        var provider = new Provider();
        Plugins.StartPlugins(provider);
        // Polls for up to 5000 ms, so the test does not depend on the value being set before
        // StartPlugins returns.
        Assert.True(SpinWait.SpinUntil(() => early.Locale == "en-US", 5000));

        var late = new Owner();
        // Subscribes after the provider has started, using the overload that also takes a log.
        Assert.True(new SystemGlobalsSubscriber(late, new ConsoleLog()).SubscribeToProperty(GlobalProperty.Locale, LocaleProperty));
        Assert.True(SpinWait.SpinUntil(() => late.Locale == "en-US", 5000));

        provider.Update("\"fr-FR\"");
        // Checked without waiting, so both subscribers must have set their property before the
        // event call returns.
        Assert.Equal(("fr-FR", "fr-FR"), (early.Locale, late.Locale));
        // An opening brace alone is not valid JSON. The assertion below expects no exception and
        // both values still fr-FR.
        provider.Update("{");
        Assert.Equal(("fr-FR", "fr-FR"), (early.Locale, late.Locale));
    }

    [Fact]
    public void SubscriptionsOfWrongTypeForeignOrUndefinedSettingsAreRejectedAndRepeatsIgnored()
    {
        var subscriber = new SystemGlobalsSubscriber(new Owner());
        var dataCollection = typeof(Owner).GetProperty(nameof(Owner.DataCollectionEnabled))!;
        // Locale is mapped to string in SupportedProperties.PropertyTypes, but this property is a
        // bool.
        Assert.Throws<ArgumentException>(() => subscriber.SubscribeToProperty(GlobalProperty.Locale, dataCollection));
        Assert.Throws<ArgumentException>(() => subscriber.SubscribeToProperty(GlobalProperty.Locale, typeof(OtherOwner).GetProperty(nameof(OtherOwner.Locale))!));
        // 99 is not a defined GlobalProperty, which gives a different exception type from the two
        // argument errors above.
        Assert.Throws<ArgumentOutOfRangeException>(() => subscriber.SubscribeToProperty((GlobalProperty)99, LocaleProperty));
        Assert.True(subscriber.SubscribeToProperty(GlobalProperty.DataCollectionEnabled, dataCollection));
        // A repeated subscription returns false instead of throwing.
        Assert.False(subscriber.SubscribeToProperty(GlobalProperty.DataCollectionEnabled, dataCollection));
    }

    [Fact]
    public void CallsReachTheUserProcessOnlyThroughAFunctionalProxyAmongThePlugins()
    {
        var log = new ConsoleLog();
        // No plug-in implementing IUserProcessProxy has been started yet, so the call fails
        // without running the delegate's result into the out value.
        Assert.False(Helper.InvokeInUserProcess(p => p.IsFunctional, Agent, log, out _));

        var userProcess = new UserProcess();
        Plugins.StartPlugins(userProcess);
        // The proxy is now among the plug-ins, but IsFunctional is false, which is still not
        // enough.
        Assert.False(Helper.InvokeInUserProcess(p => p.IsFunctional, Agent, log, out _));

        userProcess.IsFunctional = true;
        // The out value carries the delegate's result, so functional is true only when the
        // delegate returned true.
        Assert.True(Helper.InvokeInUserProcess(p => p.IsFunctional, Agent, log, out var functional) && functional);
        // The delegate's exception does not escape; the overload without an out value reports it
        // as false.
        Assert.False(Helper.InvokeInUserProcess(_ => throw new InvalidOperationException(), Agent, log));
        // GetPluginInstance finds the very instance that was started, not a copy.
        Assert.Same(userProcess, Helper.GetPluginInstance(Agent));
    }

    [Fact]
    public void ModernStandbyFollowsTheHardwareReducedAcpiFlagOfTheFadt()
    {
        // Points the stub's table folder at a fresh temporary directory, where the FACP file below
        // is the FADT it reads.
        AcpiWin32API.TablesFolder = Directory.CreateTempSubdirectory().FullName;
        // Longer than the 116-byte AcpiTableFADT; only the four bytes at offset 112 are ever set.
        var fadt = new byte[276];
        var facp = Path.Combine(AcpiWin32API.TablesFolder, "FACP");

        // Sets bit 20 together with bit 0 at offset 112, where AcpiTableFADT.Flags lies, which
        // shows an extra flag does not matter.
        BitConverter.GetBytes((uint)FadtFlags.HW_REDUCED_ACPI | 1u).CopyTo(fadt, 112);
        File.WriteAllBytes(facp, fadt);
        Assert.True(ModernStandbyStateHelper.GetCurrentModernStandbySupportStatus());

        // Every bit except bit 20 is set, so a false result shows that the answer depends on that
        // bit alone.
        BitConverter.GetBytes(~(uint)FadtFlags.HW_REDUCED_ACPI).CopyTo(fadt, 112);
        File.WriteAllBytes(facp, fadt);
        Assert.False(ModernStandbyStateHelper.GetCurrentModernStandbySupportStatus(new ConsoleLog()));
        Directory.Delete(AcpiWin32API.TablesFolder, true);
    }
}
