/*
 * Maps datatype ids to display names, using a table built once from the metadata providers
 * exported by two datatype assemblies and falling back to a fixed placeholder for ids not found.
 */
using System.Reflection;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.Common.Utilities.Helpers;

public static class DatatypeNameResolver
{
    private const string UnresolvedName = "UNKNOWN";

    /// <summary>
    /// Built on first lookup by creating each exported provider through its parameterless
    /// constructor; Dictionary.Add throws on a repeated DatatypeId, and Lazy then caches that
    /// exception for every later call.
    /// </summary>
    private static readonly Lazy<Dictionary<DatatypeId, string>> _datatypeNames = new(() =>
    {
        var dict = new Dictionary<DatatypeId, string>();

        var exportedTypes = typeof(Torritix.TechHub.Datatypes.CpuStaticInfo).Assembly.ExportedTypes
            .Concat(typeof(Torritix.TechHub.AnalyticsDatatypes.CpuAnalysis).Assembly.ExportedTypes);

        foreach (var type in exportedTypes.Where(t => t.IsAssignableTo(typeof(IMetadataProvider<IDatatypeMetadata>))))
        {
            var metadataProvider = (IMetadataProvider<IDatatypeMetadata>)Activator.CreateInstance(type)!;
            dict.Add(metadataProvider.Metadata.DatatypeId, metadataProvider.Metadata.Name);
        }

        return dict;
    });

    public static string GetName(DatatypeId datatypeId)
    {
        return _datatypeNames.Value.TryGetValue(datatypeId, out var name) ? name : UnresolvedName;
    }

    public static string GetNameAndId(DatatypeId datatypeId)
    {
        // An id with no entry gives "UNKNOWN (id)" rather than throwing.
        return $"{GetName(datatypeId)} ({datatypeId})";
    }
}
