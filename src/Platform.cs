namespace Torritix.TechHub.Common
{
    /// <summary>
    /// One platform of <see cref="CollectionSmiPolicies.PlatformsList" />.
    /// </summary>
    public class Platform
    {
    }
}
