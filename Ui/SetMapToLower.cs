/*
 * Renames map files whose names Util.IsChina accepts to prcmapN and map titles to mapheadN, then
 * rewrites the text configuration that refers to them. executeXml depends on a fixed order:
 * SaveTxtChangeDic renames the .map files and fills txtChangeDic, and SetMapInfo rewrites
 * MapInfo.txt with those names and builds mapHeadChangeDic from it. ChangeTxtName and ChangeAllTxt
 * then rewrite other text files using both maps, and SaveAllJson saves the combined mapping as
 * JSON under Data. Exceptions from file operations reach the caller, and the message SetMapInfo
 * returns is not passed on.
 */
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;

namespace WpfApp1.Ui
{
    class SetMapToLower
    {
        /// <summary>
        /// Original .map base name to its new prcmapN name. Filled by SaveTxtChangeDic and read by
        /// every later step.
        /// </summary>
        public Dictionary<string, string> txtChangeDic;
        /// <summary>
        /// Original title to its new mapheadN name. Filled by SetMapInfo, so it is empty until that
        /// step has run.
        /// </summary>
        public Dictionary<string, string> mapHeadChangeDic;
        private string usePath;
        private string xmlPath;
        /// <summary>
        /// Folder searched recursively for .map files; it is separate from usePath, which holds the
        /// text files.
        /// </summary>
        private string useMapPath;

        /// <summary>
        /// inPath holds MapInfo.txt, Market_Def and the other text files, and mapPath is the .map
        /// folder.
        /// </summary>
        public string executeXml(string inPath, string mapPath)
        {
            this.usePath = inPath;
            this.useMapPath = mapPath;
            this.xmlPath = Path.Combine(inPath, "Data");
             this.SaveTxtChangeDic();
             this.SetMapInfo();
             this.ChangeTxtName();
            this.ChangeAllTxt();
            this.SaveAllJson();
            return "修改成功！";
        }

        private void SaveTxtChangeDic()
        {
            // The first pass finds the highest N among existing prcmapN files so new names do not
            // reuse it. With prcmap3 and prcmap12 present, new names start at prcmap13; with none,
            // they start at prcmap1.
            int maxIndex = 0;
            txtChangeDic = new Dictionary<string, string>();
            // Directory.GetFiles returns a fixed array, so the second loop below walks the
            // original paths even after files are moved. The extension test is case-sensitive, so
            // .MAP files are left alone.
            var mapFiles = Directory.GetFiles(useMapPath, "*.*", SearchOption.AllDirectories).Where(s => s.EndsWith(".map"));

            foreach (var mapFile in mapFiles)
            {
                string mapName = Path.GetFileNameWithoutExtension(mapFile);
                if (mapName.Contains("prcmap"))
                {
                    string[] prcmapParts = mapName.Split(new string[] { "prcmap" }, System.StringSplitOptions.RemoveEmptyEntries);
                    int pIndex;
                    // Only the part after the last "prcmap" has to parse as an integer: "prcmap12"
                    // counts as 12, and "prcmap12a" is ignored.
                    if (prcmapParts.Length > 0 && int.TryParse(prcmapParts.Last(), out pIndex) && pIndex > maxIndex)
                    {
                        maxIndex = pIndex;
                    }
                }
            }
            maxIndex++;
            foreach (var mapFile in mapFiles)
            {
                string mapName = Path.GetFileNameWithoutExtension(mapFile);
                // Only names Util.IsChina accepts are renamed, and N advances only when a new name
                // is issued.
                if (Util.IsChina(mapName))
                {
                    string mapDir = Path.GetDirectoryName(mapFile);
                    // Keys are base names without folder, so one name in two folders gets the
                    // same prcmapN in both. File.Move throws if the target prcmapN.map already
                    // exists.
                    if (this.txtChangeDic.TryGetValue(mapName, out string newName))
                    {
                        File.Move(mapFile, Path.Combine(mapDir, newName + ".map"));
                        continue;
                    }
                    newName = "prcmap" + maxIndex.ToString();
                    string newPath = Path.Combine(mapDir, newName + ".map");
                    this.txtChangeDic.Add(mapName, newName);
                    File.Move(mapFile, newPath);
                    maxIndex++; ;
                }
            }
        }
        private string SetMapInfo()
        {


            mapHeadChangeDic = new Dictionary<string, string>();
            string outPath = Path.Combine(usePath, "MapInfo.txt");
            // If MapInfo.txt is missing, mapHeadChangeDic stays empty and the later steps change
            // only map names.
            if (!File.Exists(outPath))
            {
                return "缺少" + outPath;
            }
            string writeText = string.Empty;
            string oldText = File.ReadAllText(outPath, Encoding.Default);


            foreach (var txtCd in this.txtChangeDic.OrderByDescending(t => t.Key.Length))
            {
                // Plain substring replace over the whole text, comment lines included. Longer
                // names go first, so a name contained in a longer name does not break it.
                oldText = oldText.Replace(txtCd.Key, txtCd.Value);
            }

            // Splitting on CRLF with RemoveEmptyEntries drops blank lines, so the rewritten file
            // has none. Comment lines starting with ';' are copied unchanged.
            string[] strList = oldText.Split(new string[] { "\r\n" }, System.StringSplitOptions.RemoveEmptyEntries);

            // Numbering restarts at maphead1 on each call, and a title seen again reuses the name
            // it was already given.
            int chinaIndex = 1;
            foreach (var str in strList)
            {
                if (str[0].ToString() == ";")
                {
                    writeText = writeText + str + "\r\n";
                    continue;
                }
                else
                {
                    string newLine = str;

                    // Captures the first token inside brackets, up to a space: "[A|B title]" gives
                    // "A|B". A line without such a bracket gives an empty string.
                    Regex headerRegex = new Regex(
                       "\\[([^ \\t]*) [^ \\t]+\\]",
                       RegexOptions.IgnoreCase);
                    Match match = headerRegex.Match(str);
                    string mapHeadTit = match.Groups[1].Value;
                    // For "A|B", A is replaced where it is followed by '|' and B where it is
                    // followed by a space. Each Replace changes every such occurrence in the line.
                    if (mapHeadTit.Contains("|"))
                    {
                        string[] titleParts = mapHeadTit.Split(new string[] { "|" }, System.StringSplitOptions.RemoveEmptyEntries);
                        if (Util.IsChina(titleParts[0]))
                        {
                            string mappedTitle;
                            if (this.mapHeadChangeDic.TryGetValue(titleParts[0], out mappedTitle))
                            {
                                newLine = newLine.Replace(titleParts[0] +"|", mappedTitle + "|");
                            }
                            else
                            {
                                string newTitle = "maphead" + chinaIndex.ToString();
                                this.mapHeadChangeDic.Add(titleParts[0], newTitle);
                                newLine = newLine.Replace(titleParts[0] + "|", newTitle + "|");
                                chinaIndex++;
                            }
                        }
                        if (titleParts.Length > 1 && Util.IsChina(titleParts[1]))
                        {
                            string mappedTitle;
                            if (this.mapHeadChangeDic.TryGetValue(titleParts[1], out mappedTitle))
                            {
                                newLine = newLine.Replace(titleParts[1] + " ", mappedTitle + " ");
                            }
                            else
                            {
                                string newTitle = "maphead" + chinaIndex.ToString();
                                this.mapHeadChangeDic.Add(titleParts[1], newTitle);
                                newLine = newLine.Replace(titleParts[1] + " ", newTitle + " ");
                                chinaIndex++;
                            }
                        }
                    }
                    else if (Util.IsChina(mapHeadTit))
                    {
                        string  mappedTitle;
                        if (this.mapHeadChangeDic.TryGetValue(mapHeadTit, out mappedTitle))
                        {
                            newLine = newLine.Replace(mapHeadTit + " ", mappedTitle + " ");
                        }
                        else
                        {
                            string newTitle = "maphead" + chinaIndex.ToString();
                            this.mapHeadChangeDic.Add(mapHeadTit, newTitle);
                            newLine = newLine.Replace(mapHeadTit + " ", newTitle + " ");
                            chinaIndex++;
                        }

                    }

                    // For a link such as "A 10 10 -> B 20 20", the left title is the text up to
                    // the first space ("A"), and the right title is the first token after the
                    // spaces following the arrow ("B"). When both are the same, the earlier
                    // Replace has already changed every occurrence, so the right side is not
                    // handled again.
                    if (str.Contains("->"))
                    {
                        string[] linkSides = str.Split(new string[] { "->" }, System.StringSplitOptions.RemoveEmptyEntries);
                        if (linkSides.Length < 2)
                        {
                            writeText = writeText + newLine + "\r\n";
                            continue;
                        }
                        string leftTitle = new Regex(
                                "([^ \\t]*) ",
                                RegexOptions.IgnoreCase).Match(linkSides[0]).Groups[1].Value;
                        string  rightTitle;
                        if (Util.IsChina(leftTitle))
                        {
                            string mappedTitle;
                            if (this.mapHeadChangeDic.TryGetValue(leftTitle, out mappedTitle))
                            {
                                newLine = newLine.Replace(leftTitle + " ", mappedTitle + " ");
                            }
                            else
                            {
                                string newTitle = "maphead" + chinaIndex.ToString();
                                this.mapHeadChangeDic.Add(leftTitle, newTitle);
                                newLine = newLine.Replace(leftTitle + " ", newTitle + " ");
                                chinaIndex++;
                            }
                        }
                        rightTitle = new Regex(
                                " +([^ \\t]*) ",
                                RegexOptions.IgnoreCase).Match(linkSides[1]).Groups[1].Value;
                        if (leftTitle != rightTitle)
                        {
                            if (Util.IsChina(rightTitle))
                            {
                                string mappedTitle;
                                if (this.mapHeadChangeDic.TryGetValue(rightTitle, out mappedTitle))
                                {
                                    newLine = newLine.Replace(rightTitle + " ", mappedTitle + " ");
                                }
                                else
                                {
                                    string newTitle = "maphead" + chinaIndex.ToString();
                                    this.mapHeadChangeDic.Add(rightTitle, newTitle);
                                    newLine = newLine.Replace(rightTitle + " ", newTitle + " ");
                                    chinaIndex++;
                                }
                            }
                        }
                    }
                    writeText = writeText + newLine + "\r\n";
                }
            }

            // FileMode.Create truncates the file, and WriteLine adds one more line ending after
            // the text's final CRLF.
            using (FileStream fs = new FileStream(outPath, FileMode.Create))
            {
                StreamWriter sw = new StreamWriter(fs, Encoding.Default);
                sw.WriteLine(writeText);
                sw.Flush();
                sw.Close();
                fs.Close();
            }
            return string.Empty;
        }

        private void ChangeTxtName()
        {
            // A missing Market_Def folder is not an error; this step is then skipped.
            string txtPath = Path.Combine(usePath, "Market_Def");
            if (!Directory.Exists(txtPath))
            {
                return;
            }
            var mapFiles = Directory.GetFiles(txtPath, "*.*", SearchOption.AllDirectories).Where(s => s.EndsWith(".txt")|| s.EndsWith(".TXT"));

            foreach (var mapFile in mapFiles)
            {
                // Contents are rewritten before the rename, while mapFile still names the file.
                ChangeTxt(mapFile);
                string mapName = Path.GetFileNameWithoutExtension(mapFile);
                // Each match renames within fname; the file is moved once, at the end.
                string fname = Path.GetFileName(mapFile);
                // "A-B.txt" with A in txtChangeDic becomes "prcmapN-B.txt". Longer parts go
                // first, so a part contained in a longer part does not break it.
                string[] mapStrs = mapName.Split(new string[] { "-" }, System.StringSplitOptions.RemoveEmptyEntries);
                foreach (var str in mapStrs.OrderByDescending(s => s.Length))
                {
                    string newMapName;
                    if (this.txtChangeDic.TryGetValue(str,out newMapName))
                    {
                        fname = fname.Replace(str, newMapName);
                    }
                    string newTitle;
                    if (this.mapHeadChangeDic.TryGetValue(str, out newTitle))
                    {
                        fname = fname.Replace(str, newTitle);
                    }
                }

                // The whole base name is also tried, which covers files named exactly after a map
                // or title.
                string newFileMapName;
                if (this.txtChangeDic.TryGetValue(mapName, out newFileMapName))
                {
                    fname = fname.Replace(mapName, newFileMapName);
                }
                string newFileTitle;
                if (this.mapHeadChangeDic.TryGetValue(mapName, out newFileTitle))
                {
                    fname = fname.Replace(mapName, newFileTitle);
                }
                // The file is moved only when some name changed. File.Move throws if a file with
                // the new name already exists.
                if (fname != Path.GetFileName(mapFile))
                {
                    File.Move(mapFile, Path.Combine(Path.GetDirectoryName(mapFile), fname));
                }

            }
        }
        /// <summary>
        /// Fixed set of files rewritten by ChangeAllTxt; ChangeTxt skips entries that do not exist.
        /// </summary>
        private List<string> InitTxtName()
        {

            return new List<string>() {
                Path.Combine(usePath, "StartPoint.txt"),
                Path.Combine(usePath, "MonGen.txt"),
                Path.Combine(usePath, "MiniMap.txt"),
                Path.Combine(usePath, "MerChant.txt"),
                Path.Combine(usePath, "MapEvent.txt"),
                Path.Combine(usePath, "Robot_def", "RobotManage.txt"),
                Path.Combine(usePath, "MapQuest_def", "QManage.txt"),
            };
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="filePath"></param>
        private void ChangeTxt(string filePath)
        {
            // Rewrites one text file in place, replacing tokens that Util.IsChina accepts with
            // their new names from mapHeadChangeDic and then txtChangeDic. Comment lines and line
            // order are kept, and blank lines are dropped.
            if (!File.Exists(filePath))
            {
                return;
            }
            string oldText = File.ReadAllText(filePath, Encoding.Default);
            string writeText = string.Empty;

            string[] strList = oldText.Split(new string[] { "\r\n" }, System.StringSplitOptions.RemoveEmptyEntries);

            foreach (var str in strList)
            {
                if (str[0].ToString() == ";")
                {
                    writeText = writeText + str + "\r\n";
                    continue;
                }
                else
                {
                    string newLine = str;

                    // Matches each token followed by a space (group 1) or a tab (group 2), after
                    // any leading whitespace. A token at the end of a line with nothing after it
                    // is never matched: in "A 1\tB" the tokens are "A" and "1", but not "B".
                    Regex tokenRegex = new Regex(
                    "[^\\S]*([\\S]*) |[^\\S]*([\\S]*)\\t");
                    foreach (Match match in tokenRegex.Matches(str))
                    {
                        string title1 = match.Groups[1].Value;

                        if (Util.IsChina(title1))
                        {
                            string newTitle;
                            // A token found in both maps is replaced twice in sequence. Each
                            // Replace changes every occurrence of the token with the same
                            // following separator anywhere in the line.
                            if (this.mapHeadChangeDic.TryGetValue(title1, out newTitle))
                            {
                                newLine = newLine.Replace(title1 + " ", newTitle + " ");
                            }
                            string newMapName;
                            if (this.txtChangeDic.TryGetValue(title1, out newMapName))
                            {
                                newLine = newLine.Replace(title1 + " ", newMapName + " ");
                            }
                        }
                        string title2 = match.Groups[2].Value;
                        if (Util.IsChina(title2))
                        {
                            string newTitle;
                            if (this.mapHeadChangeDic.TryGetValue(title2, out newTitle))
                            {
                                newLine = newLine.Replace(title2 + "\t", newTitle + "\t");
                            }
                            string newMapName;
                            if (this.txtChangeDic.TryGetValue(title2, out newMapName))
                            {
                                newLine = newLine.Replace(title2 + "\t", newMapName + "\t");
                            }
                        }
                    }

                    writeText = writeText + newLine + "\r\n";
                }
            }

            using (FileStream fs = new FileStream(filePath, FileMode.Create))
            {
                StreamWriter sw = new StreamWriter(fs, Encoding.Default);
                sw.WriteLine(writeText);
                sw.Flush();
                sw.Close();
                fs.Close();
            }
        }

        private void ChangeAllTxt()
        {
            List<string> changeTxts = InitTxtName();
            foreach (var textPath in changeTxts)
            {
                ChangeTxt(textPath);
            }
        }

        /// <summary>
        /// Combines both maps into one, and a key present in both keeps its txtChangeDic value.
        /// </summary>
        private void SaveAllJson()
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            foreach (var txt in this.txtChangeDic)
            {
                if (!dictionary.TryGetValue(txt.Key, out _))
                {
                    dictionary.Add(txt.Key, txt.Value);
                }
            }
            foreach (var txt in this.mapHeadChangeDic)
            {
                if (!dictionary.TryGetValue(txt.Key, out _))
                {
                    dictionary.Add(txt.Key, txt.Value);
                }
            }
            //保存转换依据
            FileStream fs1 = new FileStream(Path.Combine(this.xmlPath, "地图小写.txt"), FileMode.Create);
            // Writes an indented JSON object from original name to new name under Data, replacing
            // any earlier file and using the same encoding as the text files.
            StreamWriter sw1 = new StreamWriter(fs1, Encoding.Default);
            string json = JsonConvert.SerializeObject(dictionary, Formatting.Indented);
            sw1.WriteLine(json);
            sw1.Close();
            fs1.Close();
        }
    }
}
