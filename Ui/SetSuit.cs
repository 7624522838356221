/*
 * Builds cfg_suit.xls from GroupItemList.txt and TzItemDescList.txt. executeXml first fills
 * groupDictionary, then ReadGroupItemList loads one entry per suit into suitDictionary with a
 * blank ninth slot. ReadTxtDir fills that slot with colour-tagged remark text, and SetCfgSuitXls
 * writes one row per entry, converting the special, attribute and percent fields through the
 * helper methods. Each step returns an empty string on success or an error message, and the first
 * message ends the run.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.IO;
using System.Text.RegularExpressions;
using WpfApp1.tools;
using NPOI.SS.UserModel;

namespace WpfApp1.Ui
{
    class SetSuit
    {
        /// <summary>
        /// Keyed by field 3 of GroupItemList.txt. Each value has nine slots: the first eight are
        /// copied from the line and the ninth holds the remark.
        /// </summary>
        public Dictionary<string, string[]> suitDictionary;
        /// <summary>
        /// Maps a 1-based position in a '|' list of attribute values to the group id written in
        /// front of that value.
        /// </summary>
        public Dictionary<Int32, String> groupDictionary;
        private string usePath; 
        private string xmlPath;
        public String executeXml(string inPath) 
        {
            this.usePath = inPath;
            xmlPath = Path.Combine(inPath, "Data");
            // This must run before SetCfgSuitXls, because GetGroupAttributes looks up positions in
            // groupDictionary.
            SetGroupDictionary();

            //读取所有装备原始信息
            String errPath = ReadGroupItemList();
            if (errPath != String.Empty)
                return errPath;

            //读取所有套装信息,把套装提醒追加到suitDictionary
            errPath = ReadTxtDir("TzItemDescList.txt");
            if (errPath != String.Empty)
                return errPath;

            //把套装信息写入xls
            errPath = SetCfgSuitXls();
            if (errPath != String.Empty)
                return errPath;

            return "导出成功！";
        }

        private String ReadTxtDir(string txtName)
        {
            string suitPath = Path.Combine(usePath, txtName);
            if (!File.Exists(suitPath))
                return "缺少" + suitPath;

            String[] suitArray = File.ReadAllText(suitPath, System.Text.Encoding.Default).Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (String s in suitArray)
            {
                string newStr = string.Empty;
                // Only the first ':' separates the name part from the description, so colons
                // inside the description are kept.
                string[] name = s.Split(new string[] { ":" }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (name.Length >= 2)
                {
                    string str = name[1].Trim();
                    // Remark parsing mirrors SetRemark's. The appended backslash lets the last
                    // segment match, FCOLOR= descriptions keep their {...} bodies, and other
                    // descriptions turn 'n/text/' or 'n/text\' into '<text/FCOLOR=n>\'. Here no
                    // '#' tag is added, and both pattern forms end with a backslash.
                    str += @"\";
                    if (str.Contains("FCOLOR="))
                    {
                        string pattern = @"{([^{}]*)}";
                        foreach (Match match in Regex.Matches(str, pattern))
                        {
                            if (match.Groups.Count > 1)
                            {
                                newStr = newStr + "<" + match.Groups[1].Value + ">" + @"\";
                            }
                        }
                    }
                    else
                    {
                        string pattern = @"([\d]+)/([^/\\]*)/|([\d]+)/([^/\\]*)\\";
                        foreach (Match match in Regex.Matches(str, pattern))
                        {
                            if (match.Groups.Count > 3)
                            {
                                if (!String.IsNullOrWhiteSpace((match.Groups[2].Value)) && match.Groups[2].Value != "-")
                                {
                                    //属性提醒 修改    
                                    newStr = newStr + "<" + match.Groups[2].Value + "/FCOLOR=" + match.Groups[1].Value + ">" + @"\";
                                }
                                else if (!String.IsNullOrWhiteSpace((match.Groups[4].Value)) && match.Groups[4].Value != "-")
                                {
                                    newStr = newStr + "<" + match.Groups[4].Value + "/FCOLOR=" + match.Groups[3].Value + ">" + @"\";
                                }
                            }
                        }
                    }

                    // The whole name part is kept in front, so the stored remark reads as the name
                    // part and a colon followed by the tags.
                    newStr = name[0] + ":" + newStr;
                    String suitName = String.Empty;
                    // Each '|' segment that contains a Chinese character and not '套装' is saved
                    // under its own name, or under the text after its first '/' when it has one.
                    // Only the slash segments are also joined with '|' into suitName.
                    string[] equipNameArray = name[0].Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (String equipName in equipNameArray)
                    {
                        if (IsChina(equipName) && !equipName.Contains("套装"))
                        {
                            if (equipName.Contains("/"))
                            {
                                String[] tempEquipName = equipName.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
                                if (tempEquipName.Length > 1)
                                {
                                    SaveSuitDictionary(tempEquipName[1], newStr);
                                    if (String.IsNullOrEmpty(suitName))
                                    {
                                        suitName += tempEquipName[1];
                                    }
                                    else
                                    {
                                        suitName = suitName + "|" + tempEquipName[1];
                                    }
                                }
                            }
                            else
                            {
                                SaveSuitDictionary(equipName, newStr);
                            }
                        }
                    }
                    // The remark is also saved under the joined slash names, which reaches a suit
                    // only if that text equals a field-3 key; with segments '1/甲|2/乙' the lookup
                    // key is '甲|乙'.
                    SaveSuitDictionary(suitName, newStr);
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// Writes the remark into slot 8 of an existing entry only. Unknown keys are ignored, and a
        /// later remark for the same key replaces an earlier one. The array is the one held by the
        /// dictionary, so no reassignment is needed.
        /// </summary>
        private void SaveSuitDictionary(String saveStr, String outStr)
        {
            string[] tempValue;
            if (suitDictionary.TryGetValue(saveStr, out tempValue) && tempValue.Length>8)
            {
                tempValue[8] = outStr;
            }
        }

        //把GroupItemList.txt变动赋值
        private String ReadGroupItemList()
        {
            suitDictionary = new Dictionary<string, string[]> { };
            string groupItemListPath = Path.Combine(usePath, "GroupItemList.txt");
            if (!File.Exists(groupItemListPath))
                return "缺少" + groupItemListPath;

            String[] groupItemList = File.ReadAllText(groupItemListPath, System.Text.Encoding.Default).Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (String s in groupItemList)
            {
                // Fields are split on runs of spaces or runs of tabs. Lines with fewer than eight
                // fields are skipped, fields beyond the eighth are dropped, and a repeated field 3
                // keeps the first line.
                string[] newValue = Regex.Split(s, @"[ ]+|[\t]+");
                if (newValue.Length >= 8)
                {
                    if (!suitDictionary.TryGetValue(newValue[3], out _))
                        suitDictionary.Add(newValue[3], new string[] {
                            newValue[0],
                            newValue[1],
                            newValue[2],
                            newValue[3],
                            newValue[4],
                            newValue[5],
                            newValue[6],
                            newValue[7],
                            "",
                        });
                }
            }
            return String.Empty;
        }

        private String SetCfgSuitXls()
        {
            int indexRow = 1;
            String xmlName = "cfg_suit.xls";
            String fileName = Path.Combine(xmlPath, xmlName);

            NPOIHelper npoiHelper = new NPOIHelper(fileName);
            ISheet sheetIn = npoiHelper.CreateXml("Sheet1");

            // Widths are in units of 1/256 of a character, so 256 * 20 is about twenty characters.
            sheetIn.SetColumnWidth(1, 256 * 20);
            sheetIn.SetColumnWidth(3, 256 * 20);
            sheetIn.SetColumnWidth(4, 256 * 25);
            sheetIn.SetColumnWidth(5, 256 * 25);
            sheetIn.SetColumnWidth(6, 256 * 25);
            sheetIn.SetColumnWidth(7, 256 * 30);
            sheetIn.SetColumnWidth(8, 256 * 100);

            npoiHelper.setCellValue(0, 0, "//;套装编号");
            npoiHelper.setCellValue(0, 1, "套装说明");
            npoiHelper.setCellValue(0, 2, "套装数量");
            npoiHelper.setCellValue(0, 3, "套装物品/物品名称|物品名称|");
            npoiHelper.setCellValue(0, 4, "增加属性点/对应属性表属性");
            npoiHelper.setCellValue(0, 5, "增加百分比/对应属性表属性");
            npoiHelper.setCellValue(0, 6, "特殊属性/特殊属性查看说明书介绍");
            npoiHelper.setCellValue(0, 7, "套装提示 250/253|前背景色/后背景色");
            npoiHelper.setCellValue(0, 8, "套装备注/具体设置查看说明书介绍");
            npoiHelper.setCellValue(1, 0, "Idx");
            npoiHelper.setCellValue(1, 1, "Package");
            npoiHelper.setCellValue(1, 2, "Number");
            npoiHelper.setCellValue(1, 3, "Kititems");
            npoiHelper.setCellValue(1, 4, "attribute");
            npoiHelper.setCellValue(1, 5, "percent");
            npoiHelper.setCellValue(1, 6, "Special");
            npoiHelper.setCellValue(1, 7, "prompt");
            npoiHelper.setCellValue(1, 8, "Notes");
            foreach (KeyValuePair<string, string[]> kvp in suitDictionary)
            {
                // Data rows start at row 2, below the two header rows.
                int tempRow = indexRow + 1;
                // Field 4 feeds the special column, while fields 5 and 6 go through the group
                // mapping. Column 4 receives the result from field 6 and column 5 the result from
                // field 5.
                String special = GetSpecialCounts(kvp.Value[4]);
                String attribute = GetGroupAttributes(kvp.Value[5]);
                String percent = GetGroupAttributes(kvp.Value[6]);
                // An empty field 7 gives an empty prompt; otherwise the field is prefixed with
                // '250/235|'.
                String prompt = String.IsNullOrEmpty(kvp.Value[7]) ? String.Empty : "250/235|" + kvp.Value[7];

                npoiHelper.setCellValue(tempRow, 0, kvp.Value[0]);//套装编号
                npoiHelper.setCellValue(tempRow, 1, kvp.Value[2]);//套装说明
                npoiHelper.setCellValue(tempRow, 2, kvp.Value[1]);//套装数量
                npoiHelper.setCellValue(tempRow, 3, kvp.Value[3]);//套装物品/物品名称|物品名称| 
                npoiHelper.setCellValue(tempRow, 4, percent);//增加属性点/对应属性表属性
                npoiHelper.setCellValue(tempRow, 5, attribute);//增加百分比/对应属性表属性
                npoiHelper.setCellValue(tempRow, 6, special);//特殊属性/特殊属性查看说明书介绍
                npoiHelper.setCellValue(tempRow, 7, prompt);//套装提示 250/253|前背景色/后背景色
                npoiHelper.setCellValue(tempRow, 8, kvp.Value[8]);//套装备注/具体设置查看说明书介绍

                indexRow++;
            }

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

        /// <summary>
        /// Emits a running count, not the values: each nonzero entry outside positions 7 and 13
        /// adds the next number, so '5|0|3' gives '1|2'. Empty segments are removed before
        /// counting, which shifts the positions of later entries.
        /// </summary>
        private String GetSpecialCounts(String inStr)
        {
            String newStr = string.Empty;
            string[] inArray = inStr.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
            int index = 1;
            for (int idx = 0; idx < inArray.Length; idx++)
            {
                if (inArray[idx] != "0" && idx != 7 && idx != 13)
                {
                    if (newStr != string.Empty)
                    {
                        newStr = newStr + "|" + index.ToString();
                    }
                    else
                    {
                        newStr += index.ToString();
                    }
                    index++;
                }
            }
            return newStr;
        }

        /// <summary>
        /// A fixed table of position to group id used by GetGroupAttributes; only positions 1 to 19
        /// are defined, so values after the nineteenth are dropped there.
        /// </summary>
        private void SetGroupDictionary()
        {
            //属性组转换
            this.groupDictionary = new Dictionary<Int32, String> { };
            groupDictionary.Add(1, "1");
            groupDictionary.Add(2, "2");
            groupDictionary.Add(3, "10");
            groupDictionary.Add(4, "12");
            groupDictionary.Add(5, "4");
            groupDictionary.Add(6, "6");
            groupDictionary.Add(7, "8");
            groupDictionary.Add(8, "13");
            groupDictionary.Add(9, "14");
            groupDictionary.Add(10, "15");
            groupDictionary.Add(11, "16");
            groupDictionary.Add(12, "17");
            groupDictionary.Add(13, "18");
            groupDictionary.Add(14, "19");
            groupDictionary.Add(15, "9");
            groupDictionary.Add(16, "11");
            groupDictionary.Add(17, "3");
            groupDictionary.Add(18, "5");
            groupDictionary.Add(19, "7");
        }

        /// <summary>
        /// Pairs each nonzero value with the group id of its 1-based position and joins the pairs
        /// with '|', so '10|0|7' gives '1#10|10#7'. Zero values and positions without a mapping are
        /// left out, and empty segments are removed first, which shifts positions.
        /// </summary>
        private String GetGroupAttributes(String inStr)
        {
            String newStr = String.Empty;
            string[] attributes = inStr.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
            for (int idx = 0; idx < attributes.Length; idx++)
            {
                String myGroupID;
                if (attributes[idx] != "0" && groupDictionary.TryGetValue(idx + 1, out myGroupID))
                {
                    if (newStr != string.Empty)
                    {
                        newStr = newStr + "|" + myGroupID + "#" + attributes[idx];
                    }
                    else
                    {
                        newStr = newStr + myGroupID + "#" + attributes[idx];
                    }
                }
            }
            return newStr;
        }

        /// <summary>
        /// Returns true as soon as one character lies in U+4E00 to U+9FA5, the basic CJK ideograph
        /// range; an empty string gives false.
        /// </summary>
        public bool IsChina(String text)
        {
            for (int i = 0; i < text.Length; i++)
            {
                char character = text[i];
                Regex regex = new Regex(@"^[\u4e00-\u9fa5]$");
                if (regex.IsMatch(character.ToString()))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
