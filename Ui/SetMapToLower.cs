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
    /// <summary>
    /// Renames Chinese-named .map files to prcmapN and Chinese map titles to mapheadN. Files
    /// referring to them are rewritten, and the old-to-new pairs are saved as JSON.
    /// </summary>
    class SetMapToLower
    {
        public Dictionary<string, string> txtChangeDic;
        public Dictionary<string, string> mapHeadChangeDic;
        private string usePath;
        private string xmlPath;
        private string useMapPath;

        public string executeXml(string inPath, string mapPath)
        {
            this.usePath = inPath;
            this.useMapPath = mapPath;
            this.xmlPath = Path.Combine(inPath, "Data");
             // Order matters. The .map renames must exist before MapInfo.txt is rewritten, and
             // both maps must be filled before Market_Def and the listed files change. If
             // MapInfo.txt is missing, mapHeadChangeDic stays empty and only file-name
             // replacements are made.
             this.SaveTxtChangeDic();
             this.SetMapInfo();
             this.ChangeTxtName();
            this.ChangeAllTxt();
            this.SaveAllJson();
            return "修改成功！";
        }

        private void SaveTxtChangeDic()
        {
            int maxIndex = 0;
            txtChangeDic = new Dictionary<string, string>();
            // EndsWith is case-sensitive, so ".MAP" files are not renamed. The file list is
            // fetched once, so renames in the second loop do not change it.
            var mapFiles = Directory.GetFiles(useMapPath, "*.*", SearchOption.AllDirectories).Where(s => s.EndsWith(".map"));

            foreach (var mapFile in mapFiles)
            {
                string mapName = Path.GetFileNameWithoutExtension(mapFile);
                // Finds the highest existing prcmapN so new names never reuse one. With prcmap3
                // and prcmap7 present, the first new name is prcmap8.
                if (mapName.Contains("prcmap"))
                {
                    string[] ds = mapName.Split(new string[] { "prcmap" }, System.StringSplitOptions.RemoveEmptyEntries);
                    int pIndex;
                    if (ds.Length > 0 && int.TryParse(ds.Last(), out pIndex) && pIndex > maxIndex)
                    {
                        maxIndex = pIndex;
                    }
                }
            }
            maxIndex++;
            foreach (var mapFile in mapFiles)
            {
                string mapName = Path.GetFileNameWithoutExtension(mapFile);
                if (Util.IsChina(mapName))
                {
                    string fPath = Path.GetDirectoryName(mapFile);
                    // Keys are base names without folder, so one name in two folders gets the
                    // same prcmapN in both. File.Move throws if the target prcmapN.map already
                    // exists.
                    if (this.txtChangeDic.TryGetValue(mapName, out string newName))
                    {
                        File.Move(mapFile, Path.Combine(fPath, newName + ".map"));
                        continue;
                    }
                    newName = "prcmap" + maxIndex.ToString();
                    string newPath = Path.Combine(fPath, newName + ".map");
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

            // Blank lines are dropped and not written back.
            string[] strList = oldText.Split(new string[] { "\r\n" }, System.StringSplitOptions.RemoveEmptyEntries);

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
                    string tituleStr = str;

                    // Takes the first token of a "[A B]" header. A may be "x|y", and each part is
                    // handled on its own.
                    Regex regexBlog = new Regex(
                       "\\[([^ \\t]*) [^ \\t]+\\]",
                       RegexOptions.IgnoreCase);
                    Match match = regexBlog.Match(str);
                    string mapHeadTit = match.Groups[1].Value;
                    if (mapHeadTit.Contains("|"))
                    {
                        string[] dss = mapHeadTit.Split(new string[] { "|" }, System.StringSplitOptions.RemoveEmptyEntries);
                        if (Util.IsChina(dss[0]))
                        {
                            string str1;
                            if (this.mapHeadChangeDic.TryGetValue(dss[0], out str1))
                            {
                                tituleStr = tituleStr.Replace(dss[0] +"|", str1 + "|");
                            }
                            else
                            {
                                // Each new title gets the next mapheadN in order of first
                                // appearance; later sightings reuse it.
                                string hehe = "maphead" + chinaIndex.ToString();
                                this.mapHeadChangeDic.Add(dss[0], hehe);
                                tituleStr = tituleStr.Replace(dss[0] + "|", hehe + "|");
                                chinaIndex++;
                            }
                        }
                        if (dss.Length > 1 && Util.IsChina(dss[1]))
                        {
                            string str1;
                            if (this.mapHeadChangeDic.TryGetValue(dss[1], out str1))
                            {
                                tituleStr = tituleStr.Replace(dss[1] + " ", str1 + " ");
                            }
                            else
                            {
                                string hehe = "maphead" + chinaIndex.ToString();
                                this.mapHeadChangeDic.Add(dss[1], hehe);
                                tituleStr = tituleStr.Replace(dss[1] + " ", hehe + " ");
                                chinaIndex++;
                            }
                        }
                    }
                    else if (Util.IsChina(mapHeadTit))
                    {
                        string  str1;
                        if (this.mapHeadChangeDic.TryGetValue(mapHeadTit, out str1))
                        {
                            // Only occurrences followed by a space are replaced, so a title ending
                            // a line keeps its text.
                            tituleStr = tituleStr.Replace(mapHeadTit + " ", str1 + " ");
                        }
                        else
                        {
                            string hehe = "maphead" + chinaIndex.ToString();
                            this.mapHeadChangeDic.Add(mapHeadTit, hehe);
                            tituleStr = tituleStr.Replace(mapHeadTit + " ", hehe + " ");
                            chinaIndex++;
                        }

                    }

                    // For link lines "A ... -> B ...", the first token on the left and the first
                    // token after the spaces on the right are both title candidates.
                    if (str.Contains("->"))
                    {
                        string[] title4s = str.Split(new string[] { "->" }, System.StringSplitOptions.RemoveEmptyEntries);
                        if (title4s.Length < 2)
                        {
                            writeText = writeText + tituleStr + "\r\n";
                            continue;
                        }
                        string mapHeadTit4 = new Regex(
                                "([^ \\t]*) ",
                                RegexOptions.IgnoreCase).Match(title4s[0]).Groups[1].Value;
                        string  str24;
                        if (Util.IsChina(mapHeadTit4))
                        {
                            string str2;
                            if (this.mapHeadChangeDic.TryGetValue(mapHeadTit4, out str2))
                            {
                                tituleStr = tituleStr.Replace(mapHeadTit4 + " ", str2 + " ");
                            }
                            else
                            {
                                string hehe = "maphead" + chinaIndex.ToString();
                                this.mapHeadChangeDic.Add(mapHeadTit4, hehe);
                                tituleStr = tituleStr.Replace(mapHeadTit4 + " ", hehe + " ");
                                chinaIndex++;
                            }
                        }
                        str24 = new Regex(
                                " +([^ \\t]*) ",
                                RegexOptions.IgnoreCase).Match(title4s[1]).Groups[1].Value;
                        // A title appearing on both sides was already handled, because Replace
                        // changes every occurrence in the line.
                        if (mapHeadTit4 != str24)
                        {
                            if (Util.IsChina(str24))
                            {
                                string str2;
                                if (this.mapHeadChangeDic.TryGetValue(str24, out str2))
                                {
                                    tituleStr = tituleStr.Replace(str24 + " ", str2 + " ");
                                }
                                else
                                {
                                    string hehe = "maphead" + chinaIndex.ToString();
                                    this.mapHeadChangeDic.Add(str24, hehe);
                                    tituleStr = tituleStr.Replace(str24 + " ", hehe + " ");
                                    chinaIndex++;
                                }
                            }
                        }
                    }
                    writeText = writeText + tituleStr + "\r\n";
                }
            }

            // Rewritten in Encoding.Default, the system ANSI code page. WriteLine adds one extra
            // line break at the end.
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

        /// <summary>
        /// Contents are rewritten first, while the old path is still valid. The file is then
        /// renamed if its whole name, or any "-"-separated part, is an old map name or title.
        /// </summary>
        private void ChangeTxtName()
        {
            string txtPath = Path.Combine(usePath, "Market_Def");
            if (!Directory.Exists(txtPath))
            {
                return;
            }
            var mapFiles = Directory.GetFiles(txtPath, "*.*", SearchOption.AllDirectories).Where(s => s.EndsWith(".txt")|| s.EndsWith(".TXT"));

            foreach (var mapFile in mapFiles)
            {
                ChangeTxt(mapFile);
                string mapName = Path.GetFileNameWithoutExtension(mapFile);
                // Each match renames within fname; the file is moved once, at the end.
                string fname = Path.GetFileName(mapFile);
                // "A-B.txt" with A in txtChangeDic becomes "prcmapN-B.txt". Longer parts go
                // first, so a part contained in a longer part does not break it.
                string[] mapStrs = mapName.Split(new string[] { "-" }, System.StringSplitOptions.RemoveEmptyEntries);
                foreach (var str in mapStrs.OrderByDescending(s => s.Length))
                {
                    string keyStr;
                    if (this.txtChangeDic.TryGetValue(str,out keyStr))
                    {
                        fname = fname.Replace(str, keyStr);
                    }
                    string keyStr2;
                    if (this.mapHeadChangeDic.TryGetValue(str, out keyStr2))
                    {
                        fname = fname.Replace(str, keyStr2);
                    }
                }

                string keyStr3;
                if (this.txtChangeDic.TryGetValue(mapName, out keyStr3))
                {
                    fname = fname.Replace(mapName, keyStr3);
                }
                string keyStr4;
                if (this.mapHeadChangeDic.TryGetValue(mapName, out keyStr4))
                {
                    fname = fname.Replace(mapName, keyStr4);
                }
                if (fname != Path.GetFileName(mapFile))
                {
                    File.Move(mapFile, Path.Combine(Path.GetDirectoryName(mapFile), fname));
                }

            }
        }
        /// <summary>
        /// Paths under the input folder; ones that do not exist are skipped by ChangeTxt.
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
                    string tituleStr = str;

                    // Group 1 is a token ended by a space and group 2 a token ended by a tab. The
                    // separator is kept when replacing.
                    Regex regexBlog = new Regex(
                    "[^\\S]*([\\S]*) |[^\\S]*([\\S]*)\\t");
                    foreach (Match match in regexBlog.Matches(str))
                    {
                        string title1 = match.Groups[1].Value;

                        if (Util.IsChina(title1))
                        {
                            string keyStr;
                            // Titles are tried before map file names. Once a token is replaced,
                            // the second lookup has nothing left to change in the line.
                            if (this.mapHeadChangeDic.TryGetValue(title1, out keyStr))
                            {
                                tituleStr = tituleStr.Replace(title1 + " ", keyStr + " ");
                            }
                            string keyStr1;
                            if (this.txtChangeDic.TryGetValue(title1, out keyStr1))
                            {
                                tituleStr = tituleStr.Replace(title1 + " ", keyStr1 + " ");
                            }
                        }
                        string title2 = match.Groups[2].Value;
                        if (Util.IsChina(title2))
                        {
                            string keyStr;
                            if (this.mapHeadChangeDic.TryGetValue(title2, out keyStr))
                            {
                                tituleStr = tituleStr.Replace(title2 + "\t", keyStr + "\t");
                            }
                            string keyStr1;
                            if (this.txtChangeDic.TryGetValue(title2, out keyStr1))
                            {
                                tituleStr = tituleStr.Replace(title2 + "\t", keyStr1 + "\t");
                            }
                        }
                    }

                    writeText = writeText + tituleStr + "\r\n";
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

        private void SaveAllJson()
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            // Map file names are added first, so a name that is both a file and a title keeps its
            // file mapping.
            foreach (var txt in this.txtChangeDic)
            {
                string path;
                if (!dictionary.TryGetValue(txt.Key, out path))
                {
                    dictionary.Add(txt.Key, txt.Value);
                }
            }
            foreach (var txt in this.mapHeadChangeDic)
            {
                string path;
                if (!dictionary.TryGetValue(txt.Key, out path))
                {
                    dictionary.Add(txt.Key, txt.Value);
                }
            }
            //保存转换依据
            FileStream fs1 = new FileStream(Path.Combine(this.xmlPath, "地图小写.txt"), FileMode.Create);
            // The Data folder under the input path must already exist; the mapping is written as
            // indented JSON.
            StreamWriter sw1 = new StreamWriter(fs1, Encoding.Default);
            string text = JsonConvert.SerializeObject(dictionary, Formatting.Indented);
            sw1.WriteLine(text);
            sw1.Close();
            fs1.Close();
        }
    }
}
