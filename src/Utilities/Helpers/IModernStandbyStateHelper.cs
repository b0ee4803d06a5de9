/*
 * Declares a single check for Modern Standby support that takes an optional log.
 */
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Common.Utilities.Helpers;

public interface IModernStandbyStateHelper
{
    bool GetCurrentModernStandbySupportStatus(IDtpLog? log);
}
