// Stand-in for the Windows firmware-table call GetSystemFirmwareTable: it reads the ACPI table from a
// file named by the table id's four letters (FACP) in TablesFolder, Linux's copy of the tables by default.
using System.Runtime.InteropServices;
using System.Text;

namespace Torritix.TechHub.Sdk.Common.Utilities.Helpers;

public enum AcpiSignature : uint
{
    ACPI = 0x41435049
}

public enum AcpiTables : uint
{
    FADT = 0x50434146
}

[Flags]
public enum FadtFlags : uint
{
    HW_REDUCED_ACPI = 1u << 20
}

[StructLayout(LayoutKind.Explicit, Size = 116)]
public struct AcpiTableFADT
{
    [FieldOffset(112)]
    public uint Flags;
}

public static class AcpiWin32API
{
    public static string TablesFolder { get; set; } = "/sys/firmware/acpi/tables";

    /// <summary>
    /// Returns the table's size, copying the table into the buffer when it is big enough, or 0 when
    /// the table cannot be read.
    /// </summary>
    public static uint GetSystemFirmwareTable(uint provider, uint tableId, IntPtr buffer, uint bufferSize)
    {
        if (provider != (uint)AcpiSignature.ACPI)
        {
            return 0;
        }

        byte[] table;
        try
        {
            table = File.ReadAllBytes(Path.Combine(TablesFolder, Encoding.ASCII.GetString(BitConverter.GetBytes(tableId))));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return 0;
        }

        if (buffer != IntPtr.Zero && bufferSize >= table.Length)
        {
            Marshal.Copy(table, 0, buffer, table.Length);
        }
        return (uint)table.Length;
    }
}
