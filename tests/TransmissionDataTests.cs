/*
 * Checks that a transmission with one CPU payload survives a Newtonsoft.Json round trip with its
 * status written by name and compared by value, that an unknown status name is refused, and that
 * transmitters compare by type, not by instance.
 */
using Newtonsoft.Json;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;

namespace Torritix.TechHub.Common.Tests;

public class TransmissionDataTests
{
    /// <summary>
    /// Auto writes $type names only where runtime and declared types differ, and reading needs
    /// these same settings to honour them.
    /// </summary>
    private static readonly JsonSerializerSettings Settings = new() { TypeNameHandling = TypeNameHandling.Auto };
    private static readonly DatatypeId Datatype = new(Guid.NewGuid());

    private static TransmissionData Build(PayloadUnit.PayloadStatus status) => new(
        new ClientInformation(new ClientAppId("app"), "App", "2.1"),
        new TransmissionConfiguration(7, 2, 1, Priority.High, [0x0A, 0xFF]),
        [new PayloadUnit(Datatype, [new CpuStaticInfo(new ItemId("cpu0"), "Core 0")]) { Status = status }],
        new Dictionary<string, string> { ["region"] = "eu" });

    [Fact]
    public void TransmissionDataRoundTripsThroughJsonWithItsStatusKeptByName()
    {
        // The unit is written but read back as plain TransmissionData, and Newtonsoft by default
        // ignores members that the plain type lacks.
        var unit = new TransmissionDataUnit(Build(new PayloadUnit.NotApplicable()), TransmissionId.New(), DateTimeOffset.UtcNow);
        var json = JsonConvert.SerializeObject(unit, Settings);
        Assert.Contains("\"StatusName\":\"NotApplicable\"", json);

        var copy = JsonConvert.DeserializeObject<TransmissionData>(json, Settings)!;
        Assert.Equal(new ClientAppId("app"), copy.ClientInfo.ClientAppId);
        // Compared through ToString, which prints the thumbprint bytes as hex, so their values are
        // checked.
        Assert.Equal(unit.Configuration.ToString(), copy.Configuration.ToString());
        Assert.Equal("eu", copy.CustomPayloadMetadata["region"]);
        var payload = Assert.Single(copy.PayloadUnits);
        Assert.Equal((Datatype, "Core 0"), (payload.DatatypeId, ((CpuStaticInfo)payload.Content.Single()).ProcessorName));
        Assert.True(payload.Status.Equals(new PayloadUnit.NotApplicable()));
        Assert.False(payload.Status.Equals(new PayloadUnit.Success()));
        // Equal statuses also hash alike, so the set keeps one entry.
        Assert.Single(new HashSet<object> { payload.Status, new PayloadUnit.NotApplicable() });
    }

    [Fact]
    public void UnknownStatusNameIsRejectedAndThumbprintPrintsAsHex()
    {
        // Renaming Failure to Lost leaves a status name that deserialization rejects.
        var json = JsonConvert.SerializeObject(Build(new PayloadUnit.Failure()), Settings).Replace("\"Failure\"", "\"Lost\"");
        Assert.Throws<ArgumentException>(() => JsonConvert.DeserializeObject<TransmissionData>(json, Settings));
        // Bytes 0x0A and 0xFF print as 0A-FF.
        Assert.Equal("TransmissionConfiguration { SchemaId = 7, SchemaVersion = 2, DataClassificationId = 1, Priority = High, Thumbprint = 0A-FF }",
            Build(new PayloadUnit.Failure()).Configuration.ToString());
    }

    [Fact]
    public void TransmittersAreListedAndEqualByType()
    {
        var astra = Assert.Single(Transmitter.All());
        Assert.True(astra.Equals(Transmitter.Astra));
        // A separate instance that still equals Astra, so equality rests on type.
        Assert.NotSame(astra, Transmitter.Astra);
        Assert.True(astra.Equals((object)Transmitter.Astra));
        Assert.Single(new HashSet<Transmitter> { astra, Transmitter.Astra });
        Assert.Equal("Astra", astra.ToString());
    }
}
