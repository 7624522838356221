using System;
using System.IO;
using System.Text;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;

namespace WpfApp1.Tests
{
    /// <summary>
    /// A server folder in a temporary directory: Mir200, Mir200/Envir and Mir200/Envir/Data.
    /// Relative paths below are relative to Mir200.
    /// </summary>
    internal sealed class ServerFolder
    {
        public readonly string Mir200;
        public readonly string Envir;

        public ServerFolder()
        {
            this.Mir200 = Path.Combine(TestFolder.Create(), "Mir200");
            this.Envir = Path.Combine(this.Mir200, "Envir");
            Directory.CreateDirectory(Path.Combine(this.Envir, "Data"));
        }

        private string PathOf(string relative)
        {
            string path = Path.Combine(this.Mir200, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return path;
        }

        /// <summary>
        /// Writes the lines, each ended by CRLF, in the encoding the jobs read with.
        /// </summary>
        public void Text(string relative, params string[] lines)
        {
            File.WriteAllText(this.PathOf(relative), string.Concat(Array.ConvertAll(lines, l => l + "\r\n")), Encoding.Default);
        }

        public string ReadText(string relative)
        {
            return File.ReadAllText(Path.Combine(this.Mir200, relative), Encoding.Default).TrimEnd();
        }

        /// <summary>
        /// Writes an .xls whose first sheet holds the rows; a null value leaves its cell out, and a
        /// null row leaves the row out.
        /// </summary>
        public void Sheet(string relative, params object[][] rows)
        {
            HSSFWorkbook workbook = new HSSFWorkbook();
            ISheet sheet = workbook.CreateSheet("Sheet1");
            for (int r = 0; r < rows.Length; r++)
            {
                if (rows[r] == null)
                    continue;
                IRow row = sheet.CreateRow(r);
                for (int c = 0; c < rows[r].Length; c++)
                {
                    if (rows[r][c] is string text)
                        row.CreateCell(c).SetCellValue(text);
                    else if (rows[r][c] != null)
                        row.CreateCell(c).SetCellValue(Convert.ToDouble(rows[r][c]));
                }
            }
            using (FileStream stream = File.Create(this.PathOf(relative)))
                workbook.Write(stream);
        }

        /// <summary>
        /// The sorted file names in the folder.
        /// </summary>
        public string[] Names(string relative)
        {
            string[] names = Array.ConvertAll(Directory.GetFiles(Path.Combine(this.Mir200, relative)), Path.GetFileName);
            Array.Sort(names, StringComparer.Ordinal);
            return names;
        }

        public ISheet ReadSheet(string relative)
        {
            using (FileStream stream = File.OpenRead(Path.Combine(this.Mir200, relative)))
                return new HSSFWorkbook(stream).GetSheetAt(0);
        }

        /// <summary>
        /// Asserts the row's cells from column 0 by their text; null stands for no cell.
        /// </summary>
        public static void AssertRow(ISheet sheet, int row, params object[] cells)
        {
            for (int c = 0; c < cells.Length; c++)
                Assert.Equal(cells[c]?.ToString(), Cell(sheet, row, c));
        }

        public static string Cell(ISheet sheet, int row, int column)
        {
            return sheet.GetRow(row)?.GetCell(column)?.ToString();
        }
    }
}
