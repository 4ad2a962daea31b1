/*
 * Opens a workbook in a hidden Excel instance through COM and later shuts it down. ExcelKill
 * closes the workbook without saving and quits Excel, then kills every EXCEL process whose start
 * time is no more than one second before the given time. Callers should therefore record the time
 * just before calling ExcelOpen and pass it in.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using Excel = Microsoft.Office.Interop.Excel;

namespace Normetro.Frame.Common
{
    /// <summary>Excel（COM）打开与结束</summary>
    public static partial class Func
    {
        /// <summary>用 Excel 打开工作簿</summary>
        public static Excel.Workbook ExcelOpen(string file)
        {
            Excel.Application app = new Excel.Application();
            app.Visible = false;
            return app.Workbooks.Open(FixPath(file));
        }

        /// <summary>关闭工作簿、退出 Excel，并结束 started 之后启动的 EXCEL 进程</summary>
        public static void ExcelKill(Excel.Workbook wb, DateTime started)
        {
            object miss = Missing.Value;
            try
            {
                if (wb != null)
                {
                    Excel.Application app = wb.Application;
                    wb.Close(false, miss, miss);
                    if (app != null) app.Quit();
                }
            }
            catch { }
            foreach (Process p in Process.GetProcessesByName("EXCEL"))
            {
                try
                {
                    // The one-second slack covers timestamp rounding. Any Excel started after that
                    // moment by other means is killed as well.
                    if (p.StartTime >= started.AddSeconds(-1)) p.Kill();
                }
                catch { }
                finally { p.Dispose(); }
            }
            GC.Collect();
        }
    }
}
