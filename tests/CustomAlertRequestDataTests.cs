/*
 * Tests CustomAlertRequestData in three ways. Expires is Received plus Duration, and infinite
 * durations yield DateTimeOffset.MaxValue. A request survives a JSON round trip. Create rebuilds
 * it from parameters stored as JSON text together with the original id, receipt time and duration.
 */
using Newtonsoft.Json;
using Torritix.TechHub.Metadata.Interfaces;
using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.TechHub.Common.Tests;

public class CustomAlertRequestDataTests
{
    private static readonly ClientAppId App = new("app");
    private static readonly DatatypeId Datatype = new(Guid.NewGuid());
    private static readonly ItemId Item = new("cpu0");

    /// <summary>
    /// A concrete IAlertParameters, so the JSON round trip has to restore a type known only through
    /// the interface.
    /// </summary>
    private class Parameters : IAlertParameters
    {
        public int Threshold { get; set; }
    }

    [Fact]
    public void RequestExpiresAfterItsDurationAndRoundTripsThroughJson()
    {
        var request = new CustomAlertRequestData(App, Datatype, Item, new Parameters { Threshold = 90 }, TimeSpan.FromMinutes(30));
        // Thirty minutes past Received gives Expires, checked to the tick.
        Assert.Equal(request.Received.AddMinutes(30), request.Expires);

        // TypeNameHandling.Auto writes the concrete parameter type into the JSON; without it the
        // cast to Parameters below could not succeed.
        var settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };
        var copy = JsonConvert.DeserializeObject<CustomAlertRequestData>(JsonConvert.SerializeObject(request, settings), settings)!;
        Assert.Equal((App, Datatype, Item, request.RequestId, request.Received, request.Expires),
            (copy.ClientAppId, copy.DatatypeId, copy.ItemId, copy.RequestId, copy.Received, copy.Expires));
        Assert.Equal(90, ((Parameters)copy.Parameters).Threshold);

        // Rebuilding from JSON text with the stored id, time and duration reproduces the same
        // RequestId and Expires.
        var stored = CustomAlertRequestData.Create(App, Datatype, Item, "{\"Threshold\":90}", request.RequestId, request.Received, request.Duration);
        Assert.Equal((request.RequestId, request.Expires), (stored.RequestId, stored.Expires));
        // The cast selects the overload taking JSON text; null text is rejected.
        Assert.Throws<ArgumentNullException>(() =>
            CustomAlertRequestData.Create(App, Datatype, Item, (string)null!, request.RequestId, request.Received, request.Duration));
    }

    [Fact]
    public void MissingValuesAndNonPositiveDurationsAreRejected()
    {
        var parameters = new Parameters();
        Assert.Throws<ArgumentNullException>(() => new CustomAlertRequestData(null!, Datatype, Item, parameters, TimeSpan.FromMinutes(1)));
        Assert.Throws<ArgumentNullException>(() => new CustomAlertRequestData(App, Datatype, Item, null!, TimeSpan.FromMinutes(1)));
        // Assert.Throws matches the exact type, so a zero duration throws ArgumentException
        // itself. A negative one throws the derived ArgumentOutOfRangeException.
        Assert.Throws<ArgumentException>(() => new CustomAlertRequestData(App, Datatype, Item, parameters, TimeSpan.Zero));
        Assert.Throws<ArgumentOutOfRangeException>(() => new CustomAlertRequestData(App, Datatype, Item, parameters, TimeSpan.FromMinutes(-5)));
    }

    [Fact]
    public void InfiniteDurationsNeverExpire()
    {
        // Timeout.InfiniteTimeSpan is minus one millisecond, yet unlike minus five minutes it is
        // accepted and means no expiry.
        Assert.Equal(DateTimeOffset.MaxValue,
            new CustomAlertRequestData(App, Datatype, Item, new Parameters(), Timeout.InfiniteTimeSpan).Expires);
        // Adding TimeSpan.MaxValue would overflow; Expires is capped at DateTimeOffset.MaxValue
        // instead.
        Assert.Equal(DateTimeOffset.MaxValue,
            new CustomAlertRequestData(App, Datatype, Item, new Parameters(), TimeSpan.MaxValue).Expires);
    }
}
