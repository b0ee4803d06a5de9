/*
 * Tests DatatypeCache in two ways. Items go in and come out as copies, keyed by a string and
 * selected by item id or ItemId.All. Get returns an empty list for a missing key, an entry older
 * than the given age or an unmatched item id, while a negative age sets no limit.
 */
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Common.Tests;

public class DatatypeCacheTests
{
    /// <summary>
    /// xUnit builds a new test class for each test, so every test starts with an empty cache.
    /// </summary>
    private readonly DatatypeCache<CpuStaticInfo, string> _cache = new(new ConsoleLog());

    /// <summary>
    /// Fills key cpu with cpu0 and cpu1 and returns the caller's own list, so tests can change it
    /// afterwards.
    /// </summary>
    private List<CpuStaticInfo> Store()
    {
        var items = new List<CpuStaticInfo> { new(new ItemId("cpu0"), "Core 0"), new(new ItemId("cpu1"), "Core 1") };
        _cache.Update("cpu", items);
        return items;
    }

    [Fact]
    public void ItemsAreStoredAndHandedOutAsCopies()
    {
        // Changing the caller's item after Update must not reach the cache.
        Store()[0].ProcessorName = "changed by the caller";

        var all = _cache.Get("cpu", ItemId.All, TimeSpan.FromMinutes(1));
        Assert.Equal(["Core 0", "Core 1"], all.Select(o => o.ProcessorName));
        // Changing a returned item must not reach the cache either, as the last assertion checks.
        all[0].ProcessorName = "changed";

        var one = Assert.Single(_cache.Get("cpu", new ItemId("cpu1"), TimeSpan.FromMinutes(1)));
        Assert.Equal("Core 1", one.ProcessorName);
        one.ProcessorName = "changed";

        Assert.Equal(["Core 0", "Core 1"], _cache.Get("cpu", ItemId.All, TimeSpan.FromMinutes(1)).Select(o => o.ProcessorName));
    }

    [Fact]
    public void MissingKeyOldEntryAndUnmatchedItemGiveEmptyListsAndNegativeAgeHasNoLimit()
    {
        Store();
        // Sleeps 20 ms so the entry is older than the 5 ms limit used below.
        Thread.Sleep(20);
        Assert.Empty(_cache.Get("gpu", ItemId.All, TimeSpan.FromMinutes(1)));
        Assert.Empty(_cache.Get("cpu", ItemId.All, TimeSpan.FromMilliseconds(5)));
        Assert.Empty(_cache.Get("cpu", new ItemId("cpu9"), TimeSpan.FromMinutes(1)));
        // A negative age of minus one millisecond sets no limit, so both items come back.
        Assert.Equal(2, _cache.Get("cpu", ItemId.All, TimeSpan.FromMilliseconds(-1)).Count);
    }
}
