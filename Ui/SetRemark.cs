/*
 * Builds colour-tagged remark strings from three description text files and writes them into
 * column 20 of cfg_equip.xls and cfg_item.xls under the Data subfolder. executeXml first parses
 * ItemDescList.txt with tag 0, then ItemDescTopList.txt and DzitemDescList.txt with tag 1, all
 * into the shared equipDictionary keyed by item name. Only after that does it patch the two
 * workbooks, so every entry is complete before anything is written. Each step returns an empty
 * string on success or an error message, and the first message ends the run.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.IO;
using System.Text.RegularExpressions;
using WpfApp1.tools;

namespace WpfApp1.Ui
{
    class SetRemark
    {
        /// <summary>
        /// Maps item name to accumulated remark text; a name repeated across lines or files has its
        /// pieces concatenated in read order.
        /// </summary>
        public Dictionary<string, string> equipDictionary;
        private string usePath;
        private string xmlPath;

        public String executeXml(String inPath)
        {
            this.usePath = inPath;
            xmlPath = Path.Combine(inPath, "Data");

            equipDictionary = new Dictionary<string, string> { };

            //通知cfg_item.xls remark ORGPRICE
            var errPath = ReadTxtDir("ItemDescList.txt", 0);
            if (errPath != String.Empty)
                return errPath;
            //通知cfg_equip.xls remark ORGPRICE
            errPath = ReadTxtDir("ItemDescTopList.txt", 1);
            if (errPath != String.Empty)
                return errPath;
            //通知cfg_equip.xls ez remark ORGPRICE
            errPath = ReadTxtDir("DzitemDescList.txt", 1);
            if (errPath != String.Empty)
                return errPath;

            errPath = SetItemDescList();
            if (errPath != String.Empty)
                return errPath;
            errPath = SetCfgItem();
            if (errPath != String.Empty)
                return errPath;

            return "导出成功！";
        }

        /// <summary>
        /// remarkType is appended after '#' in each generated tag, so a name read from two files
        /// carries both tagged pieces.
        /// </summary>
        private String ReadTxtDir(string txtName, int remarkType)
        {
            string mylistpath = Path.Combine(usePath, txtName);
            if (!File.Exists(mylistpath))
                return "缺少" + mylistpath;

            String[] mylist = File.ReadAllText(mylistpath, System.Text.Encoding.Default).Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (String s in mylist)
            {
                string mynewStr = string.Empty;
                // Only the first '=' separates the key from the description, so a later '=' such
                // as the one in FCOLOR= stays in the description; lines yielding fewer than two
                // parts are skipped.
                string[] myname = s.Split(new string[] { "=" }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (myname.Length >= 2)
                {
                    string mystr = myname[1].Trim();
                    // The trailing backslash lets the last segment match the backslash-terminated
                    // alternative of the pattern below.
                    mystr += @"\";
                    if (mystr.Contains("FCOLOR="))
                    {
                        // Descriptions that already carry FCOLOR= keep each {...} body as it is,
                        // so '{X/FCOLOR=5}' becomes '<X/FCOLOR=5#0>\' for tag 0.
                        string pattern = @"{([^{}]*)}";
                        foreach (Match match in Regex.Matches(mystr, pattern))
                        {
                            if (match.Groups.Count > 1)
                            {
                                mynewStr += string.Format("<{0}#{1}>" + @"\", match.Groups[1].Value, remarkType);
                            }
                        }
                    }
                    else
                    {
                        // Each match is a colour number followed by a text ending at '/' or '\'.
                        // For tag 0, '1/a/2/b' plus the appended '\' yields '<a/FCOLOR=1#0>' and
                        // then '<b/FCOLOR=2#0>\'. A text that is blank or '-' produces nothing.
                        string pattern = @"([\d]+)/([^/\\]*)/|([\d]+)/([^/\\]*)\\";
                        foreach (Match match in Regex.Matches(mystr, pattern))
                        {
                            if (match.Groups.Count > 3)
                            {
                                // The slash-terminated form is emitted without a trailing
                                // backslash and the backslash-terminated form with one.
                                if (!String.IsNullOrWhiteSpace((match.Groups[2].Value)) && match.Groups[2].Value != "-")
                                {
                                    //属性提醒 修改    
                                    mynewStr += string.Format("<{0}/FCOLOR={1}#{2}>", match.Groups[2].Value, match.Groups[1].Value, remarkType);
                                }
                                else if (!String.IsNullOrWhiteSpace((match.Groups[4].Value)) && match.Groups[4].Value != "-")
                                {
                                    mynewStr += string.Format("<{0}/FCOLOR={1}#{2}>" + @"\", match.Groups[4].Value, match.Groups[3].Value, remarkType);
                                }
                            }
                        }
                    }

                    String tempRemark;
                    // A name seen before gets the new text appended, so ItemDescList output comes
                    // before the tag-1 text for the same name.
                    if (equipDictionary.TryGetValue(myname[0], out tempRemark))
                    {
                        equipDictionary[myname[0]] = tempRemark + mynewStr;
                    }
                    else
                    {
                        equipDictionary.Add(myname[0], mynewStr);
                    }
                }
            }
            return String.Empty;
        }

        //通知cfg_equip.xls EX ORGPRICE
        private String SetItemDescList()
        {
            // A missing workbook is not an error here: the step returns empty and the export still
            // reports success.
            String fileName = Path.Combine(xmlPath, "cfg_equip.xls");
            if (!File.Exists(fileName))
                return String.Empty;

            NPOIHelper npoiHelper = new NPOIHelper(fileName);
            try
            {
                var sheetIn = npoiHelper.ReadXml();
                // Rows are matched by the text of column 1 against the dictionary keys. A match
                // overwrites column 20, and the workbook is saved back in place after the loop.
                for (int i = 0; i <= sheetIn.LastRowNum; i++)
                {
                    var rowIn = sheetIn.GetRow(i);
                    if (rowIn != null && rowIn.GetCell(1) != null)
                    {
                        string resName = rowIn.GetCell(1).ToString();
                        String tempOutStr;
                        if (equipDictionary.TryGetValue(resName, out tempOutStr))
                        {
                            rowIn.CreateCell(20).SetCellValue(tempOutStr);
                        }
                    }
                }
                npoiHelper.WriteXml();
            }
            catch (Exception)
            {
                // Read failures land here as well as write failures, and both are reported as the
                // file being in use.
                return fileName + " 被占用";
            }
            return String.Empty;
        }

        //通知cfg_item.xls EX ORGPRICE
        private String SetCfgItem()
        {
            // Applies the same patch as SetItemDescList to cfg_item.xls with the same dictionary,
            // so a name found in both workbooks receives identical text.
            String fileName = Path.Combine(xmlPath, "cfg_item.xls");
            if (!File.Exists(fileName))
                return String.Empty;

            try
            {
                NPOIHelper npoiHelper = new NPOIHelper(fileName);
                var sheetIn = npoiHelper.ReadXml();
                for (int i = 0; i <= sheetIn.LastRowNum; i++)
                {
                    var rowIn = sheetIn.GetRow(i);
                    if (rowIn != null && rowIn.GetCell(1) != null)
                    {
                        string resName = rowIn.GetCell(1).ToString();
                        String tempOutStr;
                        if (equipDictionary.TryGetValue(resName, out tempOutStr))
                        {
                            rowIn.CreateCell(20).SetCellValue(tempOutStr);
                        }
                    }
                }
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
