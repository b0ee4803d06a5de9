// Stand-in for the maker's SDK metadata interfaces and exception type.
using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.TechHub.Sdk.Metadata
{
    public interface IMetadataProvider<T>
    {
        T Metadata { get; }
    }

    public interface IDatatypeMetadata
    {
        DatatypeId DatatypeId { get; }
        string Name { get; }
    }
}

namespace Torritix.TechHub.Metadata.Interfaces
{
    public interface IAlertParameters
    {
    }
}

namespace Torritix.TechHub.Exceptions
{
    public class DtpException(string message) : Exception(message);
}
