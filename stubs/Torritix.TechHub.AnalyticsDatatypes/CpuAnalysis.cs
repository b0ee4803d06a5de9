// Stand-in for the maker's CpuAnalysis datatype and the metadata provider its assembly exports.
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.AnalyticsDatatypes;

public class CpuAnalysis(ItemId itemId, double loadPercent) : IDatatypeItem, ICloneable
{
    public ItemId ItemId { get; } = itemId;

    public double LoadPercent { get; set; } = loadPercent;

    public object Clone() => MemberwiseClone();
}

public class CpuAnalysisMetadataProvider : IMetadataProvider<IDatatypeMetadata>, IDatatypeMetadata
{
    public IDatatypeMetadata Metadata => this;

    public DatatypeId DatatypeId { get; } = new(new Guid("b7e91d3a-5c64-4f0e-8d27-93a4c1e6f502"));

    public string Name => nameof(CpuAnalysis);
}
