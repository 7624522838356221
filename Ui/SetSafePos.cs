/*
 * Turns StartPoint.txt into a freshly built cfg_startpoint.xls that describes each start point as
 * a square area around its centre. executeXml first collects the map, x, y and range from each
 * non-comment line. It then writes two header rows and one data row per point from row 2 onward,
 * and finally saves. It returns the success text, or an error message naming the missing or locked
 * file.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.IO;
using System.Text.RegularExpressions;
using WpfApp1.tools;

namespace WpfApp1.Ui
{
    class SetSafePos
    {
        private string xmlPath;

        public String executeXml(string inPath)
        {
            this.xmlPath = Path.Combine(inPath, "Data");

            List<List<String>> safePosList = new List<List<String>> { };
            string pathSafePos = Path.Combine(inPath, "StartPoint.txt");
            if (!File.Exists(pathSafePos))
                return "缺少" + pathSafePos;
            String[] safeLine = File.ReadAllText(pathSafePos, System.Text.Encoding.Default).Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (String s in safeLine)
            {
                // Lines starting with ';' are comments; blank lines were already dropped by the
                // split.
                if (s[0].ToString() == ";")
                    continue;
                Regex r = new Regex(@"( +)");
                // Runs of spaces become tabs so that spaces and tabs both separate fields. Field 3
                // is not used and field 4 is taken as the range.
                string[] sp = r.Replace(s, "\t").Split(new string[] { "\t" }, StringSplitOptions.RemoveEmptyEntries);
                List<String> safePoint = new List<String> { sp[0], sp[1], sp[2], sp[4] };
                safePosList.Add(safePoint);
            }

            String xmlName = "cfg_startpoint.xls";
            String fileName = Path.Combine(xmlPath, xmlName);

            NPOIHelper npoiHelper = new NPOIHelper(fileName);
            npoiHelper.CreateXml("Sheet1");
            npoiHelper.setCellValue(0, 0, "//起始点和安全区,填的点的顺序为：左上、左下、右下、右上，道时针方向，填错不会画安全区");
            npoiHelper.setCellValue(1, 0, "//地图编号");
            npoiHelper.setCellValue(1, 1, "X1");
            npoiHelper.setCellValue(1, 2, "Y1");
            npoiHelper.setCellValue(1, 3, "X2");
            npoiHelper.setCellValue(1, 4, "Y2");
            npoiHelper.setCellValue(1, 5, "X3");
            npoiHelper.setCellValue(1, 6, "Y3");
            npoiHelper.setCellValue(1, 7, "X4");
            npoiHelper.setCellValue(1, 8, "Y4");
            npoiHelper.setCellValue(1, 9, "类型");
            npoiHelper.setCellValue(1, 10, "中心点x");
            npoiHelper.setCellValue(1, 11, "中心点y");

            int index = 1;
            foreach (List<String> sp in safePosList)
            {
                int tempRow = index + 1;
                // Any value that does not parse as an integer becomes 0.
                int.TryParse(sp[3], out int markRange);
                int.TryParse(sp[1], out int posX);
                int.TryParse(sp[2], out int posY);

                npoiHelper.setCellValue(tempRow, 0, sp[0]);//地图编号
                // Every row is written with the fixed type value 3.
                npoiHelper.setCellValue(tempRow, 9, 3);//类型
                npoiHelper.setCellValue(tempRow, 10, posX);//中心点x
                npoiHelper.setCellValue(tempRow, 11, posY);//中心点y

                // The corners go round a square of half-width markRange. For x=100, y=200 and
                // range 5 they are (95,195), (95,205), (105,205) and (105,195), in the top-left,
                // bottom-left, bottom-right, top-right order the first header row asks for.
                npoiHelper.setCellValue(tempRow, 1, posX- markRange);//X1
                npoiHelper.setCellValue(tempRow, 2, posY - markRange);//Y1
                npoiHelper.setCellValue(tempRow, 3, posX - markRange);//X2
                npoiHelper.setCellValue(tempRow, 4, posY + markRange);//Y2
                npoiHelper.setCellValue(tempRow, 5, posX + markRange);//X3
                npoiHelper.setCellValue(tempRow, 6, posY + markRange);//Y3
                npoiHelper.setCellValue(tempRow, 7, posX + markRange);//X4
                npoiHelper.setCellValue(tempRow, 8, posY - markRange);//Y4
                index++;
            }

            // Any exception while writing is reported as the file being in use.
            try
            {
                npoiHelper.WriteXml();
            }
            catch (Exception)
            {
                return fileName + " 被占用";
            }
            return "导出成功！";
        }
    }
}
