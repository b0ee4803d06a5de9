// Stand-in for the maker's SDK identifiers: value records that round-trip through JSON.
namespace Torritix.TechHub.Sdk.Common.Identifiers;

public sealed record ClientAppId(string Value)
{
    public override string ToString() => Value;
}

public sealed record DatatypeId(Guid Value)
{
    public override string ToString() => Value.ToString();
}

public sealed record ItemId(string Value)
{
    /// <summary>
    /// Stands for every item of a datatype.
    /// </summary>
    public static readonly ItemId All = new("*");

    public bool IsAll => this == All;

    public override string ToString() => Value;
}

public abstract record GuidIdentifier<T>(Guid Value) where T : GuidIdentifier<T>
{
    public static T New() => (T)Activator.CreateInstance(typeof(T), Guid.NewGuid())!;

    public sealed override string ToString() => Value.ToString();
}

public sealed record CustomAlertRequestId(Guid Value) : GuidIdentifier<CustomAlertRequestId>(Value);

public sealed record TransmissionId(Guid Value) : GuidIdentifier<TransmissionId>(Value);
