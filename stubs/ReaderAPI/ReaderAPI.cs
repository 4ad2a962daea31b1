// Stand-in for the UHF RFID reader SDK wrapper class ReaderAPI (vendor device DLL, no package), a reader on
// a serial port. There is no reader on this machine: the reader on port X is the file X.tags in the folder of
// the client's setting UhfReaderDir (default <temp>/uhfreader), one tag EPC a line (24 hex digits, as a tag
// carries it). Connect answers "no device" when the port's file is missing; while an inventory runs, each tag
// of the file is reported once through the callback (command 0x2a, 2 header bytes, the EPC, 5 trailer bytes,
// as the reader reports it), and tags added to the file later are reported as they come.
// Declared in the global namespace so that RfidBox2 (namespace Normetro.Frame.WinUI) sees it without a using line.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;

public static class ReaderAPI
{
    /// <summary>Result code for success (RfidBox2 treats any other value as failure).</summary>
    public const uint UHF_OK = 0x00;
    /// <summary>Result code returned when no reader is attached or the handle is not open.</summary>
    public const uint UHF_ERR_NO_DEVICE = 0x01;

    /// <summary>Report callback: reader id, report command code, pointer to the report data, data length.</summary>
    public delegate void UHFReaderReportCallback(byte reader_id, uint report_cmd_code, IntPtr report_data, uint report_data_len);

    /// <summary>An open reader: its tag file, the callback and the running inventory.</summary>
    sealed class Reader
    {
        public string File;
        public UHFReaderReportCallback Callback;
        public Thread Inventory;
        public volatile bool Running;
    }

    static readonly Dictionary<long, Reader> Open = new Dictionary<long, Reader>();
    static long _next;

    /// <summary>The folder of the readers' tag files.</summary>
    static string Dir
    {
        get
        {
            string dir = ConfigurationManager.AppSettings["UhfReaderDir"];
            return string.IsNullOrEmpty(dir) ? Path.Combine(Path.GetTempPath(), "uhfreader") : dir;
        }
    }

    /// <summary>Opens the reader described by devInfo (e.g. "CommType = COM; ComPath =COM3; ...").</summary>
    public static uint UHFReader_Connect(ref IntPtr handle, string devInfo, uint devInfoLen, UHFReaderReportCallback callback)
    {
        handle = IntPtr.Zero;
        Match m = Regex.Match(devInfo ?? "", @"ComPath\s*=\s*([^;]*)", RegexOptions.IgnoreCase);
        string port = m.Success ? m.Groups[1].Value.Trim() : "";
        string file = port.Length == 0 || port.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 ? null : Path.Combine(Dir, port + ".tags");
        if (file == null || !File.Exists(file)) return UHF_ERR_NO_DEVICE;
        lock (Open)
        {
            long id = ++_next;
            Open[id] = new Reader { File = file, Callback = callback };
            handle = new IntPtr(id);
        }
        return UHF_OK;
    }

    static Reader Get(IntPtr handle)
    {
        lock (Open)
        {
            Reader r;
            return Open.TryGetValue(handle.ToInt64(), out r) ? r : null;
        }
    }

    /// <summary>Closes the reader and clears the handle.</summary>
    public static uint UHFReader_Close(ref IntPtr handle)
    {
        Reader r = Get(handle);
        handle = IntPtr.Zero;
        if (r == null) return UHF_ERR_NO_DEVICE;
        Stop(r);
        lock (Open)
            foreach (KeyValuePair<long, Reader> p in new List<KeyValuePair<long, Reader>>(Open))
                if (p.Value == r) Open.Remove(p.Key);
        return UHF_OK;
    }

    /// <summary>Starts tag inventory on the given antenna/reader id.</summary>
    public static uint UHFReader_Inventory(IntPtr handle, byte readerUid)
    {
        Reader r = Get(handle);
        if (r == null) return UHF_ERR_NO_DEVICE;
        Stop(r);
        r.Running = true;
        r.Inventory = new Thread(() => Inventory(r, readerUid)) { IsBackground = true };
        r.Inventory.Start();
        return UHF_OK;
    }

    /// <summary>Stops tag inventory.</summary>
    public static uint UHFReader_StopInventory(IntPtr handle, byte readerUid)
    {
        Reader r = Get(handle);
        if (r == null) return UHF_ERR_NO_DEVICE;
        Stop(r);
        return UHF_OK;
    }

    static void Stop(Reader r)
    {
        r.Running = false;
        Thread t = r.Inventory;
        r.Inventory = null;
        if (t != null && t != Thread.CurrentThread) t.Join(2000);
    }

    /// <summary>Reports each tag of the file once, reading it again while the inventory runs.</summary>
    static void Inventory(Reader r, byte readerUid)
    {
        HashSet<string> seen = new HashSet<string>();
        while (r.Running)
        {
            string[] lines;
            try { lines = File.ReadAllLines(r.File); }
            catch (IOException) { lines = new string[0]; }
            foreach (string line in lines)
            {
                string epc = line.Trim().ToUpperInvariant();
                if (!r.Running) return;
                if (epc.Length == 0 || epc.Length % 2 != 0 || !Regex.IsMatch(epc, "^[0-9A-F]+$") || !seen.Add(epc)) continue;
                byte[] data = new byte[2 + epc.Length / 2 + 5];
                data[0] = 0x30;
                for (int i = 0; i < epc.Length / 2; i++) data[2 + i] = Convert.ToByte(epc.Substring(i * 2, 2), 16);
                IntPtr p = Marshal.AllocHGlobal(data.Length);
                try
                {
                    Marshal.Copy(data, 0, p, data.Length);
                    r.Callback(readerUid, 0x2a, p, (uint)data.Length);
                }
                catch (Exception) { if (!r.Running) return; }   // the window closing while a tag is reported
                finally { Marshal.FreeHGlobal(p); }
            }
            Thread.Sleep(200);
        }
    }
}
