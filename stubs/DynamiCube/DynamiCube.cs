// Stand-in for the DynamiCube ActiveX pivot control (AxDynamiCubeLib / DynamiCubeLib, commercial COM, not to be had):
// the control only loads a saved cube file, a tab-separated text file, into a DataTable that callers read from Data.
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace DynamiCubeLib
{
    public enum OrientationConstants { DCHidden = 0, DCRow = 1, DCColumn = 2, DCPage = 3, DCData = 4 }

    public enum AggregateFunctions { DCSum = 0, DCCount = 1, DCMin = 2, DCMax = 3, DCAvg = 4 }
}

namespace AxDynamiCubeLib
{
    public class AxDCube : Control
    {
        /// <summary>The data read by the last Load: the first line holds the column names, each further line one row.</summary>
        public DataTable Data { get; private set; }

        /// <summary>Reads a .cub file: tab-separated text (UTF-8, or the system code page without a BOM).
        /// Columns whose values are all numbers become decimal columns.</summary>
        public void Load(string path)
        {
            string[] lines = File.ReadAllLines(path, Encoding.Default);
            DataTable dt = new DataTable(Path.GetFileNameWithoutExtension(path));
            if (lines.Length == 0) { Data = dt; return; }
            string[] head = lines[0].Split('\t');
            bool[] numeric = new bool[head.Length];
            for (int c = 0; c < head.Length; c++) numeric[c] = lines.Length > 1;
            for (int i = 1; i < lines.Length; i++)
            {
                if (lines[i].Length == 0) continue;
                string[] cells = lines[i].Split('\t');
                for (int c = 0; c < head.Length; c++)
                {
                    decimal d;
                    if (c < cells.Length && cells[c].Length > 0 &&
                        !decimal.TryParse(cells[c], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out d))
                        numeric[c] = false;
                }
            }
            for (int c = 0; c < head.Length; c++)
            {
                string name = head[c].Trim();
                if (name.Length == 0 || dt.Columns.Contains(name)) name = "Column" + (c + 1);
                dt.Columns.Add(name, numeric[c] ? typeof(decimal) : typeof(string));
            }
            for (int i = 1; i < lines.Length; i++)
            {
                if (lines[i].Length == 0) continue;
                string[] cells = lines[i].Split('\t');
                DataRow dr = dt.NewRow();
                for (int c = 0; c < head.Length && c < cells.Length; c++)
                {
                    if (cells[c].Length == 0) continue;
                    dr[c] = numeric[c] ? (object)decimal.Parse(cells[c], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture) : cells[c];
                }
                dt.Rows.Add(dr);
            }
            Data = dt;
        }
    }
}
