/*
 * Converts MerChant.txt into a freshly built cfg_npclist.xls under the Data subfolder. executeXml
 * stores the input folder, ReadGroupItemList parses the text into npcDictionary, and SetCfgNpcXls
 * writes one spreadsheet row per dictionary entry. The two steps must run in that order because
 * the writer reads the dictionary that the reader fills. Each step returns an empty string on
 * success or a message naming the missing or locked file, and executeXml stops at the first
 * message.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.IO;
using System.Text.RegularExpressions;
using WpfApp1.tools;

namespace WpfApp1.Ui
{
    class SetNpc
    {
        public Dictionary<string, string[]> npcDictionary;
        private string usePath;
        private string xmlPath;
        /// <summary>
        /// Returns either the first step's error text or the success text, and callers can tell the
        /// two apart only by comparing the strings.
        /// </summary>
        public String executeXml(string inPath)
        {
            this.usePath = inPath;
            xmlPath = Path.Combine(inPath, "Data");

            String errPath = ReadGroupItemList();
            if (errPath != String.Empty)
                return errPath;

            errPath = SetCfgNpcXls();
            if (errPath != String.Empty)
                return errPath;

            return "导出成功！";
        }

        private string ReadGroupItemList()
        {
            npcDictionary = new Dictionary<string, string[]> { };
            string npcPath = Path.Combine(usePath, "MerChant.txt");

            if (!File.Exists(npcPath))
                return "缺少" + npcPath;

            // Splitting on CRLF with RemoveEmptyEntries drops blank lines, which also keeps s[0]
            // below from indexing an empty string.
            String[] npcArray = File.ReadAllText(npcPath, System.Text.Encoding.Default).Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (String s in npcArray)
            {
                if (s[0].ToString() == ";")
                    continue;
                // Fields are split on runs of spaces or tabs. Rows with fewer than eight fields
                // are ignored, and when the first field repeats, only the first row is kept.
                string[] special = Regex.Split(s, @"[ \t]+");
                if (special.Length >= 8)
                {
                    if (!npcDictionary.TryGetValue(special[0], out _))
                        npcDictionary.Add(special[0], special);
                }
            }
            return String.Empty;
        }

        private string SetCfgNpcXls()
        {
            String xmlName = "cfg_npclist.xls";
            String fileName = Path.Combine(xmlPath, xmlName);

            NPOIHelper npoiHelper = new NPOIHelper(fileName);
            var sheetIn = npoiHelper.CreateXml("Sheet1");
            npoiHelper.setCellValue(0, 0, "id");
            npoiHelper.setCellValue(0, 1, "sScript");
            npoiHelper.setCellValue(0, 2, "sMapName");
            npoiHelper.setCellValue(0, 3, "sX");
            npoiHelper.setCellValue(0, 4, "sY");
            npoiHelper.setCellValue(0, 5, "sName");
            npoiHelper.setCellValue(0, 6, "sFlag");
            npoiHelper.setCellValue(0, 7, "sAppr");
            npoiHelper.setCellValue(0, 8, "sIsCalste");
            npoiHelper.setCellValue(0, 9, "sCanMove");
            npoiHelper.setCellValue(0, 10, "sMoveTime");
            npoiHelper.setCellValue(0, 11, "sChgColor");
            npoiHelper.setCellValue(0, 12, "sChgColorTime");

            int index = 1;
            foreach (KeyValuePair<string, string[]> kvp in npcDictionary)
            {
                int indexRow = index;
                String strMapid = kvp.Value[1];
                // Numeric map ids stay as they are and any other map name is lowercased, so 'Town'
                // becomes 'town' while '3' stays '3'.
                if (!int.TryParse(strMapid, out _))
                {
                    strMapid = strMapid.ToLower();
                }

                // Row numbers start at 1 under the header row and double as the id; columns 9 to
                // 12 get headers but no data.
                npoiHelper.setCellValue(indexRow, 0, index);//序号
                npoiHelper.setCellValue(indexRow, 1, kvp.Value[0]);//名字
                npoiHelper.setCellValue(indexRow, 2, strMapid);//地图ID
                npoiHelper.setCellValue(indexRow, 3, kvp.Value[2]);//x坐标
                npoiHelper.setCellValue(indexRow, 4, kvp.Value[3]);//y坐标
                npoiHelper.setCellValue(indexRow, 5, kvp.Value[4]);//NPC名称
                npoiHelper.setCellValue(indexRow, 6, kvp.Value[5]);//NPC标识
                npoiHelper.setCellValue(indexRow, 7, kvp.Value[6]);//NPC外形
                npoiHelper.setCellValue(indexRow, 8, kvp.Value[7]);
                index++;
            }

            // Any exception while writing, not only a locked file, is reported as the file being
            // in use.
            try
            {
                npoiHelper.WriteXml();
            }
            catch (Exception)
            {
                return fileName + " 被占用";
            }
            return String.Empty;
        }
    }
}
