/*
 * Builds a new cfg_level.xls under Envir/Data from three inputs in the chosen folder. Per-level
 * experience comes from the [Exp] section of Exps.ini, and per-level attribute strings are merged
 * from LevelAbilitys0.ini, LevelAbilitys1.ini and LevelAbilitys2.ini. The third input is a
 * built-in table of weight values. executeXml fixes the order: the weight table and experience map
 * are filled first, then the shared attribute map is created once and appended to by each ability
 * file, and only then is the workbook written. Each data row pairs a level's experience with a
 * weight entry and an attribute string chosen by the row's position.
 */
using NPOI.SS.UserModel;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;

namespace WpfApp1.Ui
{
    class SetLevel
    {
        /// <summary>
        /// Level number to experience, filled in the order the lines appear in the [Exp] section.
        /// </summary>
        public Dictionary<int, double> levelDic;
        /// <summary>
        /// Fifty entries of three "a#b#c" strings, written to columns 3, 4 and 5 of the data rows
        /// in list order.
        /// </summary>
        public List<List<string>> weightList;
        /// <summary>
        /// Block number from the ability files to '|'-joined "type#attribute#value" entries. All
        /// three files add to the same keys.
        /// </summary>
        public Dictionary<int, string> abilitysDic;
        private string usePath;
        private string xmlPath;

        public string executeXml(string inPath)
        {
            this.usePath = inPath;
            this.xmlPath = Path.Combine(inPath, "Envir", "Data");
            this.InitWeight();
            string msg1 = this.ReadExps();
            if (msg1 != string.Empty)
            {
                return msg1;
            }
            // Created here rather than inside ReadLevelAbilitys because the three calls below must
            // accumulate into one map. For example, block 1 giving "0#1#100" from file 0 and
            // "1#1#80" from file 1 ends as "0#1#100|1#1#80".
            this.abilitysDic = new Dictionary<int, string>();
            string msg2 = this.ReadLevelAbilitys(0);
            if (msg2 != string.Empty)
            {
                return msg2;
            }
            string msg3 = this.ReadLevelAbilitys(1);
            if (msg3 != string.Empty)
            {
                return msg3;
            }
            string msg4 = this.ReadLevelAbilitys(2);
            if (msg4 != string.Empty)
            {
                return msg4;
            }
            string msg5 = SetLevelXls();
            if (msg5 != string.Empty)
            {
                return msg5;
            }
            return "导出成功！";
        }

        

        /// <summary>
        /// 等级
        /// </summary>
        /// <returns></returns>
        private string ReadExps()
        {
            this.levelDic = new Dictionary<int, double>();
            string outPath = Path.Combine(this.usePath, "Exps.ini");
            if (!File.Exists(outPath))
            {
                return "缺少" + outPath;
            }
            string[] strList = File.ReadAllText(outPath, Encoding.Default).Split(new string[] { "\r\n" }, System.StringSplitOptions.RemoveEmptyEntries);

            // Only lines from the [Exp] header up to the next bracketed header are used.
            // Everything before [Exp] is skipped, and the loop ends at the first header after it.
            bool inExpSection = false;
            foreach (var str in strList)
            {
                if (str[0].ToString() == ";")
                {
                    continue;
                }
                if (str.Contains("[") && str.Contains("]"))
                {
                    if (str.Contains("[Exp]"))
                    {
                        inExpSection = true;
                    }
                    else if (inExpSection)
                    {
                        inExpSection = false;
                        break;
                    }
                }
                if (!inExpSection)
                {
                    continue;
                }
                // The [Exp] line itself reaches this point and is dropped because it has no '='.
                string[] strs = str.Split(new string[] { "=" }, System.StringSplitOptions.RemoveEmptyEntries);
                if (strs.Length < 2)
                {
                    continue;
                }
                if (!strs[0].Contains("Level"))
                {
                    continue;
                }
                // Splitting "Level12" on "Level" leaves just "12". A key such as "MaxLevel12"
                // leaves two parts and is skipped, as is a bare "Level".
                string[] leveStrs = strs[0].Split(new string[] { "Level" }, System.StringSplitOptions.RemoveEmptyEntries);
                if (leveStrs.Length != 1)
                {
                    continue;
                }
                int level;
                // int.TryParse and double.TryParse accept surrounding whitespace, so "Level12 =
                // 3000" gives level 12 and experience 3000.
                if(!int.TryParse(leveStrs[0], out level))
                {
                    continue;
                }
                double exp;
                if (!double.TryParse(strs[1], out exp))
                {
                    continue;
                }
                levelDic.Add(level, exp);
            }
            return string.Empty;
        }

        /// <summary>
        /// 读取等级属性
        /// </summary>
        /// <param name="levelType"></param>
        /// <returns></returns>
        private string ReadLevelAbilitys(int levelType)
        {
           
            // levelType selects the file LevelAbilitys{levelType}.ini and also becomes the first
            // field of every entry built from it.
            string outPath = Path.Combine(this.usePath, string.Format("LevelAbilitys{0}.ini", levelType));
            if (!File.Exists(outPath))
            {
                return "缺少" + outPath;
            }
            string[] strList  = File.ReadAllText(outPath, Encoding.Default).Split(new string[] { "\r\n" }, System.StringSplitOptions.RemoveEmptyEntries);
            // index is the current block number. 0 means no header has been seen yet, so lines
            // before the first header, and lines inside a [0] block, are ignored.
            int index = 0;
            string blockText = string.Empty;
            foreach (var str in strList )
            {
                if (str[0].ToString() == ";")
                {
                    continue;
                }
                // A line containing a bracketed number anywhere counts as a block header. If that
                // number does not fit in an int, the line is dropped, being neither a header nor
                // data.
                Regex headerRegex = new Regex(
                "\\[([\\d]+)\\]",
                RegexOptions.IgnoreCase);
                Match match = headerRegex.Match(str);
                if (match.Groups.Count > 1)
                {
                    int newIndex;
                    if (int.TryParse(match.Groups[1].Value, out newIndex))
                    {
                        // Before switching blocks, the finished block is stored. A number that
                        // appears again, in this file or an earlier one, has the new text appended
                        // after a '|'.
                        if (!string.IsNullOrEmpty(blockText))
                        {
                            string oldStr;
                            if (abilitysDic.TryGetValue(index, out oldStr))
                            {
                                this.abilitysDic[index] = oldStr + "|" + blockText;
                            }
                            else
                            {
                                abilitysDic.Add(index, blockText);
                            }
                            blockText = string.Empty;
                        }
                        index = newIndex;
                    }
                }
                else
                {
                    if (index == 0)
                    {
                        continue;
                    }
                    // Keys are compared exactly, with no trimming or case folding, and unknown
                    // keys add nothing.
                    string[] keyValue = str.Split(new string[] { "=" }, System.StringSplitOptions.RemoveEmptyEntries);
                    if(keyValue.Length < 2)
                    {
                        continue;
                    }
                    // Ranged keys take "low-high": "AC=2-5" in file 0 adds "0#9#2|0#10#5", and a
                    // value without two parts adds nothing. The codes are MaxHP 1, MaxMP 2, DC
                    // 3/4, MC 5/6, SC 7/8, AC 9/10 and MAC 11/12.
                    if (keyValue[0] == "AC")
                    {
                        string[] range = keyValue[1].Split(new string[] { "-" }, System.StringSplitOptions.RemoveEmptyEntries);
                        if (range.Length >= 2)
                        {
                            GetTypeString(ref blockText, levelType, 9, range[0]);

                            GetTypeString(ref blockText, levelType, 10, range[1]);
                        }
                    }
                    else if (keyValue[0] == "MAC")
                    {
                        string[] range = keyValue[1].Split(new string[] { "-" }, System.StringSplitOptions.RemoveEmptyEntries);
                        if (range.Length >= 2)
                        {
                            GetTypeString(ref blockText, levelType, 11, range[0]);

                            GetTypeString(ref blockText, levelType, 12, range[1]);
                        }
                    }
                    else if (keyValue[0] == "DC")
                    {
                        string[] range = keyValue[1].Split(new string[] { "-" }, System.StringSplitOptions.RemoveEmptyEntries);
                        if (range.Length >= 2)
                        {
                            GetTypeString(ref blockText, levelType, 3, range[0]);

                            GetTypeString(ref blockText, levelType, 4, range[1]);
                        }
                    }
                    else if (keyValue[0] == "MC")
                    {
                        string[] range = keyValue[1].Split(new string[] { "-" }, System.StringSplitOptions.RemoveEmptyEntries);
                        if (range.Length >= 2)
                        {
                            GetTypeString(ref blockText, levelType, 5, range[0]);

                            GetTypeString(ref blockText, levelType, 6, range[1]);
                        }
                    }
                    else if(keyValue[0] == "SC")
                    {
                        string[] range = keyValue[1].Split(new string[] { "-" }, System.StringSplitOptions.RemoveEmptyEntries);
                        if (range.Length >= 2)
                        {
                            GetTypeString(ref blockText, levelType, 7, range[0]);

                            GetTypeString(ref blockText, levelType, 8, range[1]);
                        }
                    }
                    else if(keyValue[0] == "MaxHP")
                    {
                        GetTypeString(ref blockText, levelType, 1, keyValue[1]);
                    }
                    else if(keyValue[0] == "MaxMP")
                    {
                        GetTypeString(ref blockText, levelType, 2, keyValue[1]);
                    }
                }
            }
            // The last block has no header after it, so it is stored here.
            if (!string.IsNullOrEmpty(blockText))
            {
                string oldStr;
                if (abilitysDic.TryGetValue(index, out oldStr))
                {
                    this.abilitysDic[index] = oldStr + "|" + blockText;
                }
                else
                {
                    abilitysDic.Add(index, blockText);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Creates a fresh workbook rather than editing an existing one, so the whole sheet, header
        /// rows included, is rebuilt on each run.
        /// </summary>
        private string SetLevelXls()
        {
            string outPath = Path.Combine(xmlPath, "cfg_level.xls");
            WpfApp1.tools.NPOIHelper nPOIHelper = new tools.NPOIHelper(outPath);
            ISheet sheet = nPOIHelper.CreateXml("Sheet1");

            // NPOI widths are in 1/256 of a character: 3840 is 15 characters, 38400 is 150 and
            // 7680 is 30.
            sheet.SetColumnWidth(1, 3840);
            sheet.SetColumnWidth(2, 38400);
            sheet.SetColumnWidth(3, 7680);
            sheet.SetColumnWidth(4, 7680);
            sheet.SetColumnWidth(5, 7680);

            // Rows 0 to 4 are fixed header rows, with row 3 holding descriptions and row 4 the
            // field names, so level data starts at row 5.
            nPOIHelper.setCellValue(0, 0, "//ver");
            nPOIHelper.setCellValue(1, 0, "//日志");
            nPOIHelper.setCellValue(1, 1, "等级");
            nPOIHelper.setCellValue(2, 0, "///key");
            nPOIHelper.setCellValue(2, 1, "idx");
            nPOIHelper.setCellValue(3, 0, "//;物品序号");
            nPOIHelper.setCellValue(3, 1, "升至下级的经验 最后一级不填经验");
            nPOIHelper.setCellValue(3, 2, "角色属性 如果字段无配置则该级属性为老传奇公式计算");
            nPOIHelper.setCellValue(3, 3, "背包负重 战士#法师#道士");
            nPOIHelper.setCellValue(3, 4, "穿戴负重 战士#法师#道士");
            nPOIHelper.setCellValue(3, 5, "腕力 战士#法师#道士");
            nPOIHelper.setCellValue(4, 0, "//;level");
            nPOIHelper.setCellValue(4, 1, "exp");
            nPOIHelper.setCellValue(4, 2, "attribute");
            nPOIHelper.setCellValue(4, 3, "weight");
            nPOIHelper.setCellValue(4, 4, "wearWeight");
            nPOIHelper.setCellValue(4, 5, "handWeight");


            // index counts rows written, starting at 0; each row goes to sheet row index + 5.
            int index = 0;
            foreach (var levelExp in this.levelDic)
            {
                int runIndex = index + 5;
                nPOIHelper.setCellValue(runIndex, 0, levelExp.Key);
                nPOIHelper.setCellValue(runIndex, 1, levelExp.Value);

                List<string> strs;
                // weightList has 50 entries. Rows past the 50th get literal strings equal to the
                // last entry's values.
                if (index < this.weightList.Count)
                {
                    strs = this.weightList[index];
                    nPOIHelper.setCellValue(runIndex, 3, strs[0]);
                    nPOIHelper.setCellValue(runIndex, 4, strs[1]);
                    nPOIHelper.setCellValue(runIndex, 5, strs[2]);
                }
                else
                {
                    nPOIHelper.setCellValue(runIndex, 3, "883#550#675");
                    nPOIHelper.setCellValue(runIndex, 4, "140#40#65");
                    nPOIHelper.setCellValue(runIndex, 5, "204#40#72");
                }

                string attributes;
                // Attributes are looked up by row position plus one, not by levelExp.Key, so the
                // fifth row written takes block [5] whatever its level number. Rows with no
                // matching block leave column 2 empty.
                if (abilitysDic.TryGetValue(index+1, out attributes))
                {
                    nPOIHelper.setCellValue(runIndex, 2, attributes);
                }
                index++;
            }

            // Only the save is guarded, and any exception from it is reported as the file being in
            // use.
            try
            {
                nPOIHelper.WriteXml();
            }
            catch (System.Exception)
            {
                return $"{outPath} 被占用";
            }
            return string.Empty; ;
        }


        /// <summary>
        /// Appends "levelType#mes1#mes2" to oldStr, with a '|' before it unless oldStr is null or
        /// empty. For example, "" with (1, 3, "7") gives "1#3#7", and then (1, 4, "9") gives
        /// "1#3#7|1#4#9".
        /// </summary>
        private void GetTypeString(ref string oldStr, int levelType, int mes1, string mes2)
        {
            if (!string.IsNullOrEmpty(oldStr))
            {
                oldStr = oldStr + $"|{levelType}#{mes1}#{mes2}";
            }
            else
            {
                oldStr = oldStr + $"{levelType}#{mes1}#{mes2}";
            }
        }

        /// <summary>
        /// Rebuilt on every run. Each entry holds the values for columns 3, 4 and 5, and each value
        /// is three '#'-separated numbers in the order named by the header cells.
        /// </summary>
        private void InitWeight()
        {
            weightList = new List<List<string>>();
            weightList.Add(new List<string>() { "50#50#50", "15#15#15", "12#12#12" });
            weightList.Add(new List<string>() { "51#51#51", "15#15#15", "12#12#12" });
            weightList.Add(new List<string>() { "53#52#52", "15#15#15", "13#12#12" });
            weightList.Add(new List<string>() { "55#53#54", "16#15#15", "13#12#12" });
            weightList.Add(new List<string>() { "58#58#56", "16#15#16", "14#12#13" });
            weightList.Add(new List<string>() { "62#57#59", "17#15#16", "15#12#13" });
            weightList.Add(new List<string>() { "66#60#62", "17#15#16", "16#13#13" });
            weightList.Add(new List<string>() { "71#63#66", "18#16#16", "17#13#14" });
            weightList.Add(new List<string>() { "77#66#70", "19#16#17", "18#13#14" });
            weightList.Add(new List<string>() { "83#70#75", "20#16#17", "20#13#14" });
            weightList.Add(new List<string>() { "90#74#80", "21#16#17", "21#13#15" });
            weightList.Add(new List<string>() { "98#79#86", "22#16#18", "23#14#15" });
            weightList.Add(new List<string>() { "106#84#92", "23#17#18", "25#14#16" });
            weightList.Add(new List<string>() { "115#89#99", "25#17#19", "27#14#17" });
            weightList.Add(new List<string>() { "125#95#106", "26#17#20", "29#15#17" });
            weightList.Add(new List<string>() { "135#101#114", "28#18#20", "32#15#18" });
            weightList.Add(new List<string>() { "146#108#122", "29#18#21", "34#15#19" });
            weightList.Add(new List<string>() { "158#115#131", "31#18#21", "37#16#20" });
            weightList.Add(new List<string>() { "170#122#140", "33#19#22", "40#16#21" });
            weightList.Add(new List<string>() { "183#130#150", "35#19#23", "43#16#22" });
            weightList.Add(new List<string>() { "197#138#160", "37#19#24", "46#17#23" });
            weightList.Add(new List<string>() { "211#147#171", "39#20#25", "49#17#24" });
            weightList.Add(new List<string>() { "226#156#182", "41#20#26", "53#18#25" });
            weightList.Add(new List<string>() { "242#165#194", "44#21#27", "56#18#26" });
            weightList.Add(new List<string>() { "258#175#206", "46#21#28", "60#19#27" });
            weightList.Add(new List<string>() { "275#185#219", "49#22#29", "64#20#28" });
            weightList.Add(new List<string>() { "293#196#232", "51#22#30", "68#20#29" });
            weightList.Add(new List<string>() { "311#207#246", "54#23#31", "72#21#31" });
            weightList.Add(new List<string>() { "330#218#260", "57#23#32", "77#21#32" });
            weightList.Add(new List<string>() { "350#230#275", "60#24#33", "81#22#33" });
            weightList.Add(new List<string>() { "370#242#290", "63#25#34", "86#23#35" });
            weightList.Add(new List<string>() { "391#255#306", "66#25#35", "91#23#36" });
            weightList.Add(new List<string>() { "413#268#322", "69#26#37", "96#24#38" });
            weightList.Add(new List<string>() { "435#281#339", "73#27#38", "101#25#40" });
            weightList.Add(new List<string>() { "458#295#356", "76#27#40", "106#26#41" });
            weightList.Add(new List<string>() { "482#309#374", "80#28#41", "112#26#43" });
            weightList.Add(new List<string>() { "506#324#392", "83#29#42", "117#27#45" });
            weightList.Add(new List<string>() { "531#339#411", "87#29#44", "123#28#46" });
            weightList.Add(new List<string>() { "557#354#430", "91#30#45", "129#29#48" });
            weightList.Add(new List<string>() { "583#370#450", "95#31#47", "135#30#50" });
            weightList.Add(new List<string>() { "610#386#470", "99#32#49", "141#31#52" });
            weightList.Add(new List<string>() { "638#403#491", "103#33#50", "148#32#54" });
            weightList.Add(new List<string>() { "666#420#512", "107#33#52", "154#33#56" });
            weightList.Add(new List<string>() { "695#437#534", "112#34#54", "161#34#58" });
            weightList.Add(new List<string>() { "725#455#556", "116#35#56", "168#35#60" });
            weightList.Add(new List<string>() { "755#473#579", "121#36#57", "175#36#62" });
            weightList.Add(new List<string>() { "786#492#602", "125#37#59", "182#37#65" });
            weightList.Add(new List<string>() { "818#511#626", "130#38#61", "189#38#67" });
            weightList.Add(new List<string>() { "850#530#650", "135#39#63", "197#39#69" });
            weightList.Add(new List<string>() { "883#550#675", "140#40#65", "204#40#72" });
        }
    }
}
