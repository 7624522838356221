/*
 * Reads two text lists from the input folder and uses them to edit cfg_equip.xls and cfg_item.xls
 * under its Data subfolder. ItemRuleList.txt is read as rows of whitespace-separated fields keyed
 * by the first field, and GameLogItemNameList.txt as a set of whole lines. For each sheet row
 * whose column 1 holds a listed name, column 17 receives the positions of that rule's non-"0"
 * fields, and column 27 receives 1 when the name is in the log list. executeXml must run first
 * because it sets the paths, and both lists are loaded before either workbook is touched.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using NPOI.SS.UserModel;
using WpfApp1.tools;
using NPOI.SS.Formula.Functions;

namespace WpfApp1.Ui
{
    class SetGoods
    {
        /// <summary>
        /// Maps a rule name (field 0) to the whole split line, field 0 included. Only lines with at
        /// least eight fields are kept, and the first line for a name wins.
        /// </summary>
        public Dictionary<string, string[]> itemRuleDictionary;

        /// <summary>
        /// Used as a set of names: every value stored is true, and only the keys are looked up.
        /// </summary>
        public Dictionary<string, bool> gameLogDic;

        private string usePath;
        private string xmlPath;

        /// <summary>
        /// Steps run in order and stop at the first one that returns a non-empty message, which is
        /// returned as is. An empty string means the step succeeded.
        /// </summary>
        public string executeXml(string inPath)
        {
            this.usePath = inPath;
            this.xmlPath = Path.Combine(inPath, "Data");

            string msg1 = this.ReadItemRuleList();
            if (msg1 != string.Empty)
            {
                return msg1;
            }
            string msg2 = this.ReadGameLogItemNameList();
            if(msg2 != string.Empty)
            {
                return msg2;
            }
            string msg3 = SetEquipXls();
            if(msg3 != string.Empty)
            {
                return msg3;
            }
            string msg4 = SetItemXls();
            if (msg4 != string.Empty)
            {
                return msg4;
            }
            return "导出成功！";
        }


        /// <summary>
        /// 读取分类txt
        /// </summary>
        /// <returns></returns>
        private string ReadItemRuleList()
        {
            this.itemRuleDictionary = new Dictionary<string, string[]>();
            string outPath = Path.Combine(usePath, "ItemRuleList.txt");
            if (!File.Exists(outPath))
            {
                return "缺少" + outPath;
            }
            // Lines are split on CRLF only and empty lines are dropped, so str[0] below always
            // exists. A file with bare LF line ends is read as a single line.
            string[] strList = File.ReadAllText(outPath, Encoding.Default).Split(new string[] { "\r\n" }, System.StringSplitOptions.RemoveEmptyEntries);

            foreach (var str in strList)
            {
                if (str[0].ToString() == ";")
                {
                    continue;
                }
                string[] strs = Regex.Split(str,"[ \\t]+");
                if(strs.Length < 8)
                {
                    continue;
                }
                if (itemRuleDictionary.TryGetValue(strs[0],out _))
                {
                    continue;
                }
                this.itemRuleDictionary.Add(strs[0], strs);
            }
            return string.Empty;
        }
        private string ReadGameLogItemNameList()
        {
            this.gameLogDic = new Dictionary<string, bool>();
            string outPath = Path.Combine(usePath, "GameLogItemNameList.txt");
            if (!File.Exists(outPath))
            {
                return "缺少" + outPath;
            }
            string[] strList = File.ReadAllText(outPath, Encoding.Default).Split(new string[] { "\r\n" }, System.StringSplitOptions.RemoveEmptyEntries);

            foreach (var str in strList)
            {
                if (str[0].ToString() == ";")
                {
                    continue;
                }
                if(str[0].ToString() == "=")
                {
                    continue;
                }
                // Keys are whole lines with no trimming, so a name with trailing spaces is a
                // different key.
                if (gameLogDic.TryGetValue(str, out _))
                {
                    continue;
                }
                this.gameLogDic.Add(str, true);
            }
            return string.Empty;
        }
        private string SetEquipXls()
        {
            string outPath = Path.Combine(xmlPath, "cfg_equip.xls");

            NPOIHelper nPOIHelper = new NPOIHelper(outPath);
            // Any exception while loading, editing or saving the workbook is reported as the file
            // being in use.
            try
            {
                ISheet sheet = nPOIHelper.ReadXml();

                for (int index = 0; index <= sheet.LastRowNum; index++)
                {
                    // Skips rows and name cells that do not exist; NPOI's GetRow returns null for
                    // rows never created.
                    if (sheet.GetRow(index)?.GetCell(1) == null)
                    {
                        continue;
                    }
                    string name = sheet.GetRow(index).GetCell(1).ToString();
                    // A name may match both lists, in which case both column 17 and column 27 are
                    // written.
                    if (itemRuleDictionary.TryGetValue(name, out string[] strs))
                    {
                        string mes = GetGoodMes(strs);
                        nPOIHelper.CahengeXlsValue(index, 17, mes);
                    }
                    if (gameLogDic.TryGetValue(name, out _))
                    {
                        nPOIHelper.CahengeXlsValue(index, 27, 1);
                    }
                }
                nPOIHelper.WriteXml();

            }
            catch (System.Exception)
            {
                return $"{outPath} 被占用";
            }
            
            return string.Empty;
        }

        /// <summary>
        /// Same steps as SetEquipXls, applied to cfg_item.xls with the same columns.
        /// </summary>
        private string SetItemXls()
        {
            string outPath = Path.Combine(xmlPath, "cfg_item.xls");

            NPOIHelper nPOIHelper = new NPOIHelper(outPath);
            try
            {
                ISheet sheet = nPOIHelper.ReadXml();
                
                for (int index = 0; index <= sheet.LastRowNum; index++)
                {
                    IRow row = sheet.GetRow(index);
                    if (row?.GetCell(1) == null)
                    {
                        continue;
                    }
                    string name = row.GetCell(1).ToString();
                    if (itemRuleDictionary.TryGetValue(name, out string[] strs))
                    {
                        string mes = GetGoodMes(strs);
                        nPOIHelper.CahengeXlsValue(index, 17, mes);
                    }
                    if (gameLogDic.TryGetValue(name, out _))
                    {
                        nPOIHelper.CahengeXlsValue(index, 27, 1);
                    }
                }
                nPOIHelper.WriteXml();

            }
            catch (System.Exception)
            {
                return $"{outPath} 被占用";
            }

            return string.Empty;
        }

        /// <summary>
        /// Builds a '|'-joined list of the positions, counted from 1, of fields that are not
        /// exactly "0"; field 0, the name, is never included. For fields [Sword, 0, 1, 0, 3, 0, 0,
        /// 0] the result is "2|4", and all-zero fields give an empty string.
        /// </summary>
        private string GetGoodMes(string[] strList)
        {
            string newStr = string.Empty;
            for (int index = 1; index < strList.Length; index++)
            {
                if (strList[index] != "0")
                {
                    if (newStr != string.Empty)
                    {
                        newStr = newStr + $"|{index}";
                    }
                    else
                    {
                        newStr +=  $"{index}";
                    }
                }
            }
            return newStr;
        }
    }
}
