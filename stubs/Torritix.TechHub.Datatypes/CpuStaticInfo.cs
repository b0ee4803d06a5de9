// Stand-in for the maker's CpuStaticInfo datatype and the metadata provider its assembly exports.
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.Datatypes;

public class CpuStaticInfo(ItemId itemId, string processorName) : IDatatypeItem, ICloneable
{
    public ItemId ItemId { get; } = itemId;

    public string ProcessorName { get; set; } = processorName;

    public object Clone() => MemberwiseClone();
}

public class CpuStaticInfoMetadataProvider : IMetadataProvider<IDatatypeMetadata>, IDatatypeMetadata
{
    public IDatatypeMetadata Metadata => this;

    public DatatypeId DatatypeId { get; } = new(new Guid("6d0c2f4e-2b1a-4c55-9a53-1f0b7e3c8a01"));

    public string Name => nameof(CpuStaticInfo);
}
