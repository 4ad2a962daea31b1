// Stand-in for the UHF RFID reader SDK wrapper class ReaderAPI (vendor device DLL, no package).
// There is no reader on this machine, so Connect always answers "no device" and hands out no
// handle; the other calls fail the same way on a zero handle. Declared in the global namespace
// so that RfidBox2 (namespace Normetro.Frame.WinUI) sees it without a using line.
using System;

public static class ReaderAPI
{
    /// <summary>Result code for success (RfidBox2 treats any other value as failure).</summary>
    public const uint UHF_OK = 0x00;
    /// <summary>Result code returned when no reader is attached or the handle is not open.</summary>
    public const uint UHF_ERR_NO_DEVICE = 0x01;

    /// <summary>Report callback: reader id, report command code, pointer to the report data, data length.</summary>
    public delegate void UHFReaderReportCallback(byte reader_id, uint report_cmd_code, IntPtr report_data, uint report_data_len);

    /// <summary>Opens the reader described by devInfo (e.g. "CommType = COM; ComPath =COM3; ...").</summary>
    public static uint UHFReader_Connect(ref IntPtr handle, string devInfo, uint devInfoLen, UHFReaderReportCallback callback)
    {
        handle = IntPtr.Zero;
        return UHF_ERR_NO_DEVICE;
    }

    /// <summary>Closes the reader and clears the handle.</summary>
    public static uint UHFReader_Close(ref IntPtr handle)
    {
        bool open = handle != IntPtr.Zero;
        handle = IntPtr.Zero;
        return open ? UHF_OK : UHF_ERR_NO_DEVICE;
    }

    /// <summary>Starts tag inventory on the given antenna/reader id.</summary>
    public static uint UHFReader_Inventory(IntPtr handle, byte readerUid)
    {
        return handle == IntPtr.Zero ? UHF_ERR_NO_DEVICE : UHF_OK;
    }

    /// <summary>Stops tag inventory.</summary>
    public static uint UHFReader_StopInventory(IntPtr handle, byte readerUid)
    {
        return handle == IntPtr.Zero ? UHF_ERR_NO_DEVICE : UHF_OK;
    }
}
