/*
 * Tests four shared pieces. The known folders are paths under the common application data folder.
 * CollectionSmiPolicies round-trips its JSON exactly. DatatypeNameResolver names datatypes from
 * both datatype assemblies, falling back to UNKNOWN. DateTimePersistentStore writes times through
 * PersistentStore's file, so a new store on that file reads them back.
 */
using Newtonsoft.Json;
using Torritix.TechHub.AnalyticsDatatypes;
using Torritix.TechHub.Common.Utilities.Helpers;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Common.Tests;

public class SharedDataTests
{
    [Fact]
    public void KnownFoldersLieUnderTheCommonDataFolder()
    {
        // The common folder is built the same way the known folders are expected to be built.
        var platform = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Torritix", "DTP");
        Assert.Equal(Path.Combine(platform, "Logs"), KnownFolders.Logs);
        Assert.Equal(Path.Combine(platform, "DB", "SecureStore"), KnownFolders.SecureStore);
        Assert.Equal(Path.Combine(platform, "Astra"), KnownFolders.Astra);
    }

    [Fact]
    public void CollectionSmiPoliciesReadAndWriteTheirJson()
    {
        const string json = "{\"TimeStamp\":\"2026-12-01\",\"Version\":\"3\",\"PlatformsList\":[{},{}]}";
        var policies = JsonConvert.DeserializeObject<CollectionSmiPolicies>(json)!;
        Assert.Equal(("2026-12-01", "3", 2), (policies.TimeStamp, policies.Version, policies.PlatformsList.Count));
        // The serialized text equals the input, so the property order and the empty Platform
        // objects written as {} must match it exactly.
        Assert.Equal(json, JsonConvert.SerializeObject(policies));
    }

    [Fact]
    public void DatatypeNamesResolveFromBothDatatypeAssemblies()
    {
        var cpuInfo = new CpuStaticInfoMetadataProvider().Metadata.DatatypeId;
        // GetNameAndId gives the name followed by the id in brackets.
        Assert.Equal($"CpuStaticInfo ({cpuInfo})", DatatypeNameResolver.GetNameAndId(cpuInfo));
        // GetName gives the name alone, here for a datatype from the analytics assembly.
        Assert.Equal("CpuAnalysis", DatatypeNameResolver.GetName(new CpuAnalysisMetadataProvider().Metadata.DatatypeId));
        var unknown = new DatatypeId(Guid.NewGuid());
        // An id neither assembly knows is reported as UNKNOWN, still followed by the id.
        Assert.Equal($"UNKNOWN ({unknown})", DatatypeNameResolver.GetNameAndId(unknown));
    }

    [Fact]
    public void StoredTimesAreReplacedAndReadBackFromTheFile()
    {
        var path = Path.GetTempFileName();
        // GetTempFileName creates the file, so it is deleted to make the store start with no file
        // at all.
        File.Delete(path);
        var log = new ConsoleLog();
        var store = new DateTimePersistentStore(log, new PersistentStore(path));
        store.SetTimeInfo("lastCollection", new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc));
        // PersistentStore.SetValue keeps an existing value, yet the second time is what is read
        // back, so SetTimeInfo replaces the stored time.
        store.SetTimeInfo("lastCollection", new DateTime(2026, 6, 7, 8, 9, 10, DateTimeKind.Utc));

        // A second store on the same path can only see the time through the file.
        var reopened = new DateTimePersistentStore(log, new PersistentStore(path));
        Assert.Equal(new DateTime(2026, 6, 7, 8, 9, 10, DateTimeKind.Utc), reopened.GetTimeInfo("lastCollection"));
        // A key that was never set reads as DateTime.MinValue rather than throwing.
        Assert.Equal(DateTime.MinValue, reopened.GetTimeInfo("never set"));
        File.Delete(path);
    }
}
