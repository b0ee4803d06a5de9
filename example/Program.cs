// Uses the library as a plug-in would: caches datatype items, names a datatype and builds transmission data.
using Newtonsoft.Json;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Utilities.Helpers;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

// The host's part: the log handed to the plug-in.
IDtpLog log = new ConsoleLog();

var cache = new DatatypeCache<CpuStaticInfo, string>(log);
cache.Update("cpu", [new CpuStaticInfo(new ItemId("cpu0"), "Core 0"), new CpuStaticInfo(new ItemId("cpu1"), "Core 1")]);
var cpu1 = cache.Get("cpu", new ItemId("cpu1"), TimeSpan.FromMinutes(1)).Single();
Console.WriteLine($"Cached {cpu1.ItemId}: {cpu1.ProcessorName}");

var datatypeId = new CpuStaticInfoMetadataProvider().Metadata.DatatypeId;
Console.WriteLine($"Datatype: {DatatypeNameResolver.GetNameAndId(datatypeId)}");

var data = new TransmissionData(
    new ClientInformation(new ClientAppId("example"), "Example", "1.0"),
    new TransmissionConfiguration(1, 1, 0, Priority.Normal, [0x0A, 0xFF]),
    [new PayloadUnit(datatypeId, cache.Get("cpu", ItemId.All, TimeSpan.MaxValue)) { Status = new PayloadUnit.Success() }]);
Console.WriteLine(JsonConvert.SerializeObject(data, Formatting.Indented,
    new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto }));
