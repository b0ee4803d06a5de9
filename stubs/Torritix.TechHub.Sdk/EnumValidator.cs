// Stand-in for the maker's SDK enum check.
namespace Torritix.TechHub.Sdk.Common;

public static class EnumValidator
{
    public static void Validate<T>(T value) where T : struct, Enum
    {
        if (!Enum.IsDefined(value))
        {
            throw new ArgumentOutOfRangeException(nameof(value), value, $"{value} is not a defined {typeof(T).Name}");
        }
    }
}
