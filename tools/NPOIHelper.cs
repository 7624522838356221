/*
 * Wraps one workbook file path for NPOI. ReadXml loads the file's first sheet, or CreateXml starts
 * an empty .xls sheet; the setCellValue and CahengeXlsValue overloads then edit that sheet, and
 * WriteXml saves the workbook back to the path. One of the first two must run before any cell
 * call, because every cell call uses the sheet field.
 */
using System;
using System.IO;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.HSSF.UserModel;
using NPOI;

namespace WpfApp1.tools
{
    public class NPOIHelper
    {
        private string fileName;
        private IWorkbook workbook;
        private ISheet sheet;

        public NPOIHelper(string fileName)
        {
            this.fileName = fileName;
        }

        public ISheet ReadXml()
        {
            // WorkbookFactory picks the format from the file's content, so both .xls and .xlsx
            // files load.
            this.workbook = WorkbookFactory.Create(this.fileName);
            this.sheet = this.workbook.GetSheetAt(0);
            return this.sheet;
        }

        public ISheet CreateXml(String sheetName)
        {
            this.workbook = new HSSFWorkbook();
            this.sheet = this.workbook.CreateSheet(sheetName);
            return this.sheet;
        }


        public void WriteXml()
        {
            FileStream stream = new FileStream(this.fileName, FileMode.Create, FileAccess.ReadWrite);//FileMode.Create表示创建一个文件，已存在则覆盖。 
            this.workbook.Write(stream);
            stream.Close();
        }

        public void setCellValue(int row, int column, String outMes)
        {
            IRow rowIn;
            // Rows are created on demand, and CreateCell replaces any cell already at that column.
            if (sheet.GetRow(row) == null)
            {
                rowIn = sheet.CreateRow(row);
            }
            else
            {
                rowIn = sheet.GetRow(row);
            }

            // Text that parses as a number is stored as a numeric cell, so '007' becomes 7; other
            // text is trimmed.
            if (Double.TryParse(outMes, out double douMes))
            {
                rowIn.CreateCell(column).SetCellValue(douMes);
            }
            else
            {
                rowIn.CreateCell(column).SetCellValue(outMes.Trim());
            }
        }

        public void setCellValue(int row, int column, int outMes)
        {
            IRow rowIn;
            if (sheet.GetRow(row) == null)
            {
                rowIn = sheet.CreateRow(row);
            }
            else
            {
                rowIn = sheet.GetRow(row);
            }
            rowIn.CreateCell(column).SetCellValue(outMes);
        }

        public void setCellValue(int row, int column, double outMes)
        {
            IRow rowIn;
            if (sheet.GetRow(row) == null)
            {
                rowIn = sheet.CreateRow(row);
            }
            else
            {
                rowIn = sheet.GetRow(row);
            }
            rowIn.CreateCell(column).SetCellValue(outMes);
        }

        public void CahengeXlsValue(int row, int column, String outMes) 
        {
            // These overloads need the row to exist already. Integer text becomes a number, and
            // anything else, decimals included, is stored untrimmed as text.
            if (Int32.TryParse(outMes, out int i))
            {
                this.sheet.GetRow(row).CreateCell(column).SetCellValue(i);
            }
            else
            {
                this.sheet.GetRow(row).CreateCell(column).SetCellValue(outMes);
            }
        }

        public void CahengeXlsValue(int row, int column, int outInt)
        {
            this.sheet.GetRow(row).CreateCell(column).SetCellValue(outInt);
        }
        public void CahengeXlsValue(int row, int column, double outDouble) 
        {
            this.sheet.GetRow(row).CreateCell(column).SetCellValue(outDouble);
        }

    }
}
