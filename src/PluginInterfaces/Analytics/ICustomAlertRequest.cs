/*
 * Declares an interface with no members, so implementing it requires nothing.
 */
namespace Torritix.TechHub.Common.PluginInterfaces.Analytics;

public interface ICustomAlertRequest
{
}
