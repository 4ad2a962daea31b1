// Stand-in for the report designer program (fyiReporting's RdlDesigner.exe, or the Visual Studio that setting DEVENV
// names; neither is to be had here): `RdlDesigner.exe <file.rdlc>` opens the file in the designer window, 保存 writes it back.
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace fyiReporting.RdlDesign
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            // The client (SYSTEMPVIEW_BEG) passes the path unquoted: the arguments together are the path.
            string file = string.Join(" ", args);
            if (file.Length == 0 || !File.Exists(file))
            {
                Console.Error.WriteLine("用法：RdlDesigner.exe <模板文件.rdlc>（文件不存在：" + file + "）");
                return 1;
            }
            Application.EnableVisualStyles();
            RdlDesigner designer = new RdlDesigner();
            designer.CreateSingle(0, Path.GetFileName(file), File.ReadAllText(file, Encoding.UTF8));
            designer.Text = Path.GetFileName(file) + " - 报表设计器";
            designer.Saved += delegate (object sender, int tempid, string rdl)
            {
                File.WriteAllText(file, rdl, new UTF8Encoding(false));
                return true;
            };
            Application.Run(designer);
            return 0;
        }
    }
}
