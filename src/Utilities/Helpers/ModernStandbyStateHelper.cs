/*
 * Reports whether the firmware's ACPI FADT table has the hardware-reduced ACPI flag set, treating
 * that flag as Modern Standby support. The static ModernStandbyStateHelper forwards to one shared
 * implementation instance. Any failure to size, read or parse the table yields false rather than
 * an exception.
 */
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using System.Runtime.InteropServices;

namespace Torritix.TechHub.Common.Utilities.Helpers
{
    internal class ModernStandbyStateHelperImplement : IModernStandbyStateHelper
    {
        public bool GetCurrentModernStandbySupportStatus(IDtpLog? log)
        {
            // A call with a null buffer and zero length returns the size the table needs, which
            // sets the allocation below.
            uint tableSize = AcpiWin32API.GetSystemFirmwareTable((uint) AcpiSignature.ACPI, (uint) AcpiTables.FADT, IntPtr.Zero, 0);
            // Starts as zero so the finally block can run even if allocation throws; FreeHGlobal
            // on IntPtr.Zero does nothing.
            IntPtr pBuffer = IntPtr.Zero;
            try
            {
                pBuffer = Marshal.AllocHGlobal((int) tableSize);
                uint returnedTableSize = AcpiWin32API.GetSystemFirmwareTable((uint) AcpiSignature.ACPI, (uint) AcpiTables.FADT, pBuffer, tableSize);
                // A size that differs between the two calls, or a table shorter than the FADT
                // structure, means the buffer may not hold the full table, so it is treated as
                // unsupported.
                if (returnedTableSize != tableSize || tableSize < Marshal.SizeOf<AcpiTableFADT>())
                {
                    log?.Error("GetCurrentModernStandbySupportStatus - Size is not as expected")?.Debug($"Expected: {tableSize}, actual: {returnedTableSize}");
                    return false;
                }

                var uFADTFlags = Marshal.PtrToStructure<AcpiTableFADT>(pBuffer).Flags;
                // Only the HW_REDUCED_ACPI bit is tested; all other FADT flags are ignored.
                return (uFADTFlags & (UInt32)FadtFlags.HW_REDUCED_ACPI) > 0;
            }
            catch (Exception ex)
            {
                log?.Error("GetCurrentModernStandbySupportStatus - Error when get system firmware table")?.Debug(ex);
                return false;
            }
            finally
            {
                Marshal.FreeHGlobal(pBuffer);
            }
        }
    }
    public class ModernStandbyStateHelper
    {
        static private IModernStandbyStateHelper _implement = new ModernStandbyStateHelperImplement();
        /// <summary>
        /// The log is optional; with null, errors go unlogged but the result is still false.
        /// </summary>
        public static bool GetCurrentModernStandbySupportStatus(IDtpLog? log = null)
        {
            return _implement.GetCurrentModernStandbySupportStatus(log);
        }
    }
}
