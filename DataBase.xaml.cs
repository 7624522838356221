/*
 * Loads one of four Excel tables (cfg_item.xls, cfg_monster.xls, cfg_suit.xls, cfg_equip.xls) into
 * a WPF DataGrid as ExpandoObject rows and writes each edit straight back to the sheet through
 * NPOIHelper. The table comes from "Mir200\Envir\Data" under a chosen root. Packed cells are split
 * on load into one column per stat using the name tables: Attribute in the item, equip and monster
 * tables, and percent in the suit table. When one of those stat columns is edited, the packed
 * string is rebuilt and written into the cell it came from. Selecting a packed column opens a
 * generated editor, and its buttons rebuild and save the string; search and quick filters only
 * swap the grid's ItemsSource over allRows. The name tables must be filled before any load, and
 * SelectedEvent must run before the editor buttons or a paste, because it stores oldValue,
 * selectedListIndex and selectedKey.
 */
namespace WpfApp1
{
    using Microsoft.Win32;
    using NPOI.HSSF.UserModel;
    using NPOI.SS.UserModel;
    using NPOI.XSSF.UserModel;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using WpfApp1.tools;
    using System.Dynamic;
    using HorizontalAlignment = System.Windows.HorizontalAlignment;
    using VerticalAlignment = System.Windows.VerticalAlignment;

    public partial class DataBase : Window
    {
        /// <summary>
        /// Root of the data folder, rebuilt by TextChange from textBox1; SetXlsItem joins a table
        /// file name onto it to get the path it opens.
        /// </summary>
        string _xlsPath;
        /// <summary>
        /// Section name handed to Util.GetFolderPath and Util.SaveFolderPath together with the key
        /// "input", so the root chosen here is read back on the next start.
        /// </summary>
        readonly string FolderName = "MainWindow";

        public DataBase()
        {
            InitializeComponent();
            // The name tables are filled before textBox1 gets a value, because loading a table
            // reads them and a load can follow as soon as the root path changes.
            InitItemAttribute();
            InitAttributeDic();
            InitCheckDic();
            this.textBox1.Text = Util.GetFolderPath(FolderName, "input");
            // With no saved root, falls back to the first MirServer folder found by GetMirTxt,
            // which is itself empty when no drive has one.
            if (this.textBox1.Text.Length == 0)
            {
                //默认路径
                this.textBox1.Text = GetMirTxt();
            }
        }
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Closing this window ends the whole process with exit code 0, not just this window.
            System.Environment.Exit(0);
        }

        #region Input文件读取
        private void BtnOpenFileClicked(object sender, RoutedEventArgs e)
        {
            // The folder picker is the Windows Forms dialog; only an OK result replaces textBox1,
            // so cancelling keeps the current root.
            System.Windows.Forms.FolderBrowserDialog openFolderDialog = new System.Windows.Forms.FolderBrowserDialog
            {
                Description = "请选择文件夹",
                ShowNewFolderButton = true
            };

            if (openFolderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                this.textBox1.Text = openFolderDialog.SelectedPath;
            }
        }
        private void TextChange(object sender, TextChangedEventArgs e)
        {
            // Re-derived on every change of the root text, e.g. root "D:\MirServer" gives
            // "D:\MirServer\Mir200\Envir\Data".
            _xlsPath = System.IO.Path.Combine(this.textBox1.Text, "Mir200\\Envir\\Data");
            // The root is saved on each change of the text, whether or not the folder exists.
            Util.SaveFolderPath(FolderName, "input", this.textBox1.Text);
            // Always reloads cfg_item.xls with names in sheet row 1 and codes in row 2; a missing
            // file leaves the grid as it was, though selXlsName already points at cfg_item.xls.
            this.SetXlsItem("cfg_item.xls", 2);
        }
        /// <summary>
        /// Checks drives C: to G: in that order and returns the first "MirServer" folder that
        /// exists; if D:\MirServer and F:\MirServer both exist, D:\MirServer wins, and with none
        /// the result is the empty string.
        /// </summary>
        private string GetMirTxt()
        {
            List<string> driveList = new List<string>();
            driveList.Add("C:\\");
            driveList.Add("D:\\");
            driveList.Add("E:\\");
            driveList.Add("F:\\");
            driveList.Add("G:\\");
            foreach (var disk in driveList)
            {
                string dirPath = System.IO.Path.Combine(disk, "MirServer");
                if (Directory.Exists(dirPath))
                {
                    return dirPath;
                }
            }
            return string.Empty;
        }
        #endregion
        #region 初始化物品自升属性
        /// <summary>
        /// attributeDic1, 2 and 3 map editor box names "gridItemText"+id to labels;
        /// GetAttributeStr1 uses them to sort Attribute entries into str1, str2 and str3, and
        /// RuseGridItem lays out pages 1 to 3 from them.
        /// </summary>
        Dictionary<string, string> attributeDic1;
        Dictionary<string, string> attributeDic2;
        Dictionary<string, string> attributeDic3;
        Dictionary<string, string> attributeDic4;
        Dictionary<string, string> attributeDic5;
        /// <summary>
        /// attributeDic4 lays out the suit "attribute" text editor, attributeDic5 the suit Special
        /// flags and attributeDic6 the Article flags; the last two become checkboxes, not text
        /// boxes.
        /// </summary>
        Dictionary<string, string> attributeDic6;

        /// <summary>
        /// Quick-filter sets for the item, equip, monster and suit tables: each label maps to one
        /// or more codes joined by "|", which CbClickEvet types into the search box.
        /// </summary>
        Dictionary<string, string> checkDic1;
        Dictionary<string, string> checkDic2;
        Dictionary<string, string> checkDic3;
        Dictionary<string, string> checkDic4;

        /// <summary>
        /// Fills the four tables that split packed cells into columns. In each, the key is the
        /// column code and binding path, Value[0] the header text and Value[1] the id stored in the
        /// packed string. For itemAddSpecial, Value[1] instead picks which of str1, str2 or str3
        /// fills the column and which page RuseGridItem opens.
        /// </summary>
        void InitItemAttribute()
        {

            itemAddAttribute = new Dictionary<string, string[]>();
            // An Attribute entry "3#1#100" fills the HP column with 100, and "3#4#20" fills MAXDC
            // with 20.
            itemAddAttribute.Add("HP", new string[] { "生命值", "1" });
            itemAddAttribute.Add("MP", new string[] { "魔法值", "2" });
            itemAddAttribute.Add("DC", new string[] { "攻击下限", "3" });
            itemAddAttribute.Add("MAXDC", new string[] { "攻击上限", "4" });
            itemAddAttribute.Add("MC", new string[] { "魔法下限", "5" });
            itemAddAttribute.Add("MAXMC", new string[] { "魔法上限", "6" });
            itemAddAttribute.Add("SC", new string[] { "道术下限", "7" });
            itemAddAttribute.Add("MAXSC", new string[] { "道术上限", "8" });
            itemAddAttribute.Add("AC", new string[] { "物防下限", "9" });
            itemAddAttribute.Add("MAXAC", new string[] { "物防上限", "10" });
            itemAddAttribute.Add("MAC", new string[] { "魔防下限", "11" });
            itemAddAttribute.Add("MAXMAC", new string[] { "魔防上限", "12" });
            itemAddAttribute.Add("HIT", new string[] { "准确", "13" });
            itemAddAttribute.Add("SPD", new string[] { "敏捷", "14" });

            itemAddSpecial = new Dictionary<string, string[]>();
            // Attribute1 takes str2 (ids in attributeDic2), Attribute2 takes str1 (attributeDic1)
            // and Attribute3 takes str3; SelectedEvent passes the same number to RuseGridItem, so
            // each column opens the editor built from its own table.
            itemAddSpecial.Add("Attribute1", new string[] { "元素属性", "2" });
            itemAddSpecial.Add("Attribute2", new string[] { "特殊属性", "1" });
            itemAddSpecial.Add("Attribute3", new string[] { "其他属性", "3" });


            #region 怪物
            // Monster keys differ from the item keys (ACMAX rather than MAXAC) but use the same
            // ids 1 to 12, so SaveMonsterMes writes the same "3#id#value" layout.
            itemMonsterDic = new Dictionary<string, string[]>();
            itemMonsterDic.Add("HP", new string[] { "生命值", "1" });
            itemMonsterDic.Add("MP", new string[] { "魔法值", "2" });
            itemMonsterDic.Add("AC", new string[] { "物防下限", "9" });
            itemMonsterDic.Add("ACMAX", new string[] { "物防上限", "10" });
            itemMonsterDic.Add("MAC", new string[] { "魔防下限", "11" });
            itemMonsterDic.Add("MACMAX", new string[] { "魔防上限", "12" });
            itemMonsterDic.Add("DC", new string[] { "攻击下限", "3" });
            itemMonsterDic.Add("DCMAX", new string[] { "攻击上限", "4" });
            itemMonsterDic.Add("SC", new string[] { "魔法下限", "5" });
            itemMonsterDic.Add("SCMAX", new string[] { "魔法上限", "6" });
            itemMonsterDic.Add("MC", new string[] { "道术下限", "7" });
            itemMonsterDic.Add("MCMAX", new string[] { "道术上限", "8" });
            #endregion

            #region 套装
            // Suit stats come from the percent cell, whose entries are "id#value" with no leading
            // field; GetAttributeDic3 and SaveSuitMes read and write that shorter form with these
            // ids.
            itemSuitDic = new Dictionary<string, string[]>();
            itemSuitDic.Add("HP", new string[] { "生命值", "1" });
            itemSuitDic.Add("MP", new string[] { "魔法值", "2" });
            itemSuitDic.Add("DC", new string[] { "物攻下限", "3" });
            itemSuitDic.Add("DCMAX", new string[] { "物攻上限", "4" });
            itemSuitDic.Add("MC", new string[] { "魔法下限", "5" });
            itemSuitDic.Add("MCMAX", new string[] { "魔法上限", "6" });
            itemSuitDic.Add("SC", new string[] { "道术下限", "7" });
            itemSuitDic.Add("SCMAX", new string[] { "道术上限", "8" });
            itemSuitDic.Add("AC", new string[] { "物防下限", "9" });
            itemSuitDic.Add("ACMAX", new string[] { "物防上限", "10" });
            itemSuitDic.Add("MAC", new string[] { "魔防下限", "11" });
            itemSuitDic.Add("MACMAX", new string[] { "魔防上限", "12" });
            #endregion
        }
        /// <summary>
        /// RuseGridItem and RuseSuitSpItem place one control per entry in the order these tables
        /// enumerate, filling each grid row before the next, so entry order decides where each box
        /// appears.
        /// </summary>
        void InitAttributeDic()
        {
            attributeDic1 = new Dictionary<string, string>();
            // Ids 1 to 14 appear in none of the first three tables, so those Attribute entries
            // reach only the stat columns through GetAttributeDic2 and never the three group
            // strings.
            attributeDic1.Add("gridItemText15", "魔法躲避");
            attributeDic1.Add("gridItemText23", "韧性");
            attributeDic1.Add("gridItemText16", "毒物躲避");
            attributeDic1.Add("gridItemText34", "吸血");
            attributeDic1.Add("gridItemText17", "中毒恢复");
            attributeDic1.Add("gridItemText38", "神圣");
            attributeDic1.Add("gridItemText18", "体力恢复");
            attributeDic1.Add("gridItemText39", "幸运");
            attributeDic1.Add("gridItemText19", "魔法恢复");
            attributeDic1.Add("gridItemText20", "攻速");

            attributeDic2 = new Dictionary<string, string>();
            attributeDic2.Add("gridItemText21", "暴击几率增加");
            attributeDic2.Add("gridItemText22", "暴击伤害增加");
            attributeDic2.Add("gridItemText25", "增加攻击伤害");
            attributeDic2.Add("gridItemText29", "所有伤害反弹");
            attributeDic2.Add("gridItemText26", "物理伤害减少");
            attributeDic2.Add("gridItemText30", "人物体力增加");
            attributeDic2.Add("gridItemText27", "魔法伤害减少");
            attributeDic2.Add("gridItemText31", "人物魔力增加");
            attributeDic2.Add("gridItemText28", "忽视目标防御");
            attributeDic2.Add("gridItemText32", "增加目标爆率");

            attributeDic3 = new Dictionary<string, string>();
            attributeDic3.Add("gridItemText33", "爆率降低");
            attributeDic3.Add("gridItemText35", "攻魔道伤");
            attributeDic3.Add("gridItemText36", "防御加成");
            attributeDic3.Add("gridItemText37", "魔防加成");
            attributeDic3.Add("gridItemText24", "暴击抵抗");
            attributeDic3.Add("gridItemText40", "对怪伤害");
            attributeDic3.Add("gridItemText41", "对怪增伤");
            attributeDic3.Add("gridItemText42", "怒气恢复");
            attributeDic3.Add("gridItemText43", "合击攻击");
            attributeDic3.Add("gridItemText44", "怪物暴率");
            attributeDic3.Add("gridItemText45", "防止麻痹");
            attributeDic3.Add("gridItemText46", "防止护身");
            attributeDic3.Add("gridItemText47", "防止复活");
            attributeDic3.Add("gridItemText48", "防止全毒");
            attributeDic3.Add("gridItemText49", "防止诱惑");
            attributeDic3.Add("gridItemText50", "防止火墙");
            attributeDic3.Add("gridItemText51", "防止冰冻");
            attributeDic3.Add("gridItemText52", "防止蛛网");
            attributeDic3.Add("gridItemText70", "防止冰冻");
            attributeDic3.Add("gridItemText54", "对战增伤");
            attributeDic3.Add("gridItemText55", "受战减伤");
            attributeDic3.Add("gridItemText56", "对法增伤");
            attributeDic3.Add("gridItemText57", "受法减伤");
            attributeDic3.Add("gridItemText58", "对道增伤");
            attributeDic3.Add("gridItemText59", "受道减伤");
            attributeDic3.Add("gridItemText60", "生命加成");
            attributeDic3.Add("gridItemText61", "生命恢复");
            attributeDic3.Add("gridItemText62", "魔法恢复");
            attributeDic3.Add("gridItemText63", "格挡概率");
            attributeDic3.Add("gridItemText64", "格挡伤害");
            attributeDic3.Add("gridItemText65", "掉落概率");
            attributeDic3.Add("gridItemText66", "经验倍率");
            attributeDic3.Add("gridItemText67", "基础倍攻");
            attributeDic3.Add("gridItemText68", "对人伤害");
            attributeDic3.Add("gridItemText69", "冰冻概率");
            attributeDic3.Add("gridItemText71", "每秒回血");
            attributeDic3.Add("gridItemText72", "对怪暴击");
            attributeDic3.Add("gridItemText73", "攻击加成");
            attributeDic3.Add("gridItemText74", "对怪伤害");
            attributeDic3.Add("gridItemText75", "对怪增伤");
            attributeDic3.Add("gridItemText76", "P K 增伤");
            attributeDic3.Add("gridItemText77", "P K 减伤");
            attributeDic3.Add("gridItemText78", "攻击穿透");
            attributeDic3.Add("gridItemText79", "神圣一击");
            attributeDic3.Add("gridItemText80", "神圣伤害");
            attributeDic3.Add("gridItemText81", "对怪吸血");
            attributeDic3.Add("gridItemText82", "受怪减伤");
            attributeDic3.Add("gridItemText83", "药品恢复");
            attributeDic3.Add("gridItemText84", "吸血抵抗");
            attributeDic3.Add("gridItemText85", "破防抵抗");
            attributeDic3.Add("gridItemText86", "烈火减免");
            attributeDic3.Add("gridItemText87", "刺杀减免");
            attributeDic3.Add("gridItemText88", "攻杀减免");
            attributeDic3.Add("gridItemText89", "H P 加成");
            attributeDic3.Add("gridItemText90", "神圣抵抗");

            attributeDic4 = new Dictionary<string, string>();
            attributeDic4.Add("gridItemText13", "准确");
            attributeDic4.Add("gridItemText1", "生命上限");
            // A "NULL" value keeps its grid cell but gets no controls, and an empty label makes
            // RuseGridItem draw the box alone with a wider right margin.
            attributeDic4.Add("gridItemText1000", "NULL");
            attributeDic4.Add("gridItemText14", "敏捷");
            attributeDic4.Add("gridItemText2", "魔法上限");
            attributeDic4.Add("gridItemText1001", "NULL");
            attributeDic4.Add("gridItemText15", "魔法躲避");
            attributeDic4.Add("gridItemText9", "物理防御");
            attributeDic4.Add("gridItemText10", "");
            attributeDic4.Add("gridItemText16", "毒物躲避");
            attributeDic4.Add("gridItemText5", "魔法防御");
            attributeDic4.Add("gridItemText6", "");
            attributeDic4.Add("gridItemText17", "中毒恢复");
            attributeDic4.Add("gridItemText3", "物理攻击");
            attributeDic4.Add("gridItemText4", "");
            attributeDic4.Add("gridItemText18", "生命恢复");
            attributeDic4.Add("gridItemText11", "魔防攻击");
            attributeDic4.Add("gridItemText12", "");
            attributeDic4.Add("gridItemText19", "魔法恢复");
            attributeDic4.Add("gridItemText7", "道术攻击");
            attributeDic4.Add("gridItemText8", "");

            attributeDic5 = new Dictionary<string, string>();
            // Checkbox names carry the ids written into the suit Special cell; GetSuitSpecialStr
            // joins the ticked ids, so 麻痹 and 防麻痹 ticked give "1|9".
            attributeDic5.Add("gridItemText1", "麻痹");
            attributeDic5.Add("gridItemText2", "护身");
            attributeDic5.Add("gridItemText3", "传送");
            attributeDic5.Add("gridItemText4", "复活");
            attributeDic5.Add("gridItemText5", "负载");
            attributeDic5.Add("gridItemText6", "技巧");
            attributeDic5.Add("gridItemText7", "吸血");
            attributeDic5.Add("gridItemText8", "隐身");
            attributeDic5.Add("gridItemText9", "防麻痹");
            attributeDic5.Add("gridItemText10", "防全毒");
            attributeDic5.Add("gridItemText11", "破复活");
            attributeDic5.Add("gridItemText12", "破护身");
            attributeDic5.Add("gridItemText13", "不掉背包装备");
            attributeDic5.Add("gridItemText14", "不掉身上装备");

            attributeDic6 = new Dictionary<string, string>();
            // Keys are listed out of numeric order; because controls are placed in enumeration
            // order, ids 1 and 11 would share the first row of a two-column grid.
            attributeDic6.Add("gridItemText1", "禁止丢弃");
            attributeDic6.Add("gridItemText11", "禁止挑战");
            attributeDic6.Add("gridItemText2", "禁止交易");
            attributeDic6.Add("gridItemText12", "禁止宝石升级");
            attributeDic6.Add("gridItemText3", "禁止存仓库");
            attributeDic6.Add("gridItemText13", "掉落提示");
            attributeDic6.Add("gridItemText4", "禁止修理");
            attributeDic6.Add("gridItemText14", "禁止人物爆出");
            attributeDic6.Add("gridItemText5", "禁止出售");
            attributeDic6.Add("gridItemText15", "禁止店铺打折");
            attributeDic6.Add("gridItemText6", "上线消失");
            attributeDic6.Add("gridItemText16", "禁止捡取");
            attributeDic6.Add("gridItemText7", "死亡必爆");
            attributeDic6.Add("gridItemText17", "下线必掉");
            attributeDic6.Add("gridItemText8", "禁止英雄使用");
            attributeDic6.Add("gridItemText18", "丢弃消失");
            attributeDic6.Add("gridItemText9", "禁止摆摊和拍卖行");
            attributeDic6.Add("gridItemText19", " 禁止人物使用");
            attributeDic6.Add("gridItemText10", "禁止存入个人商店");
            attributeDic6.Add("gridItemText20", "穿戴时不爆");


        }
        /// <summary>
        /// The codes are matched exactly against the second search field, which RuseSelScene labels
        /// StdMode for items and equipment and Race for monsters.
        /// </summary>
        void InitCheckDic()
        {
            checkDic1 = new Dictionary<string, string>();
            checkDic1.Add("货币", "41");
            checkDic1.Add("药品", "0");
            // A multi-code value such as "2|3" becomes two search terms, so this one checkbox
            // matches rows with either code.
            checkDic1.Add("卷轴", "2|3");
            checkDic1.Add("技能", "4");
            checkDic1.Add("触发", "31|42");
            checkDic1.Add("杂物", "43|44|45|46");
            checkDic1.Add("准星", "47|50|51");
            checkDic1.Add("称号", "70|71|72");


            checkDic2 = new Dictionary<string, string>();
            checkDic2.Add("男衣", "10");
            checkDic2.Add("女衣", "11");
            checkDic2.Add("武器", "5|6");
            checkDic2.Add("勋章", "30|29");
            checkDic2.Add("项链", "19|20|21");
            checkDic2.Add("头盔", "15");
            checkDic2.Add("手镯", "24|26");
            checkDic2.Add("戒指", "22|23");
            checkDic2.Add("毒符", "25");
            checkDic2.Add("腰带", "54|64");
            checkDic2.Add("鞋子", "52|62");
            checkDic2.Add("宝石", "53|63|7");
            checkDic2.Add("斗笠", "16|50");
            checkDic2.Add("军鼓", "65");
            checkDic2.Add("马牌", "28");
            checkDic2.Add("盾牌", "48|12");
            checkDic2.Add("时装", "66|67|68|69|71|94|75|76|77|78|79|80|81|82|83|84|85|86|87|88|89|90|91|92|93");
            checkDic2.Add("生肖", "100|101|102|103|104|105|106|107|108|109|110|111");

            checkDic3 = new Dictionary<string, string>();
            checkDic3.Add("挖肉", "5|52|53|90|105|106|82|84|85");
            checkDic3.Add("精灵", "216");

            // Left empty, so the suit table gets no quick-filter checkboxes.
            checkDic4 = new Dictionary<string, string>();

        }
        #endregion
        #region 设置物品属性

        /// <summary>
        /// Column codes in sheet order, one per column including uncoded ones, so rowList[j] is the
        /// row key for sheet column j.
        /// </summary>
        List<string> rowList;
        /// <summary>
        /// Helper for the open workbook, replaced on each load and used by SetXlsValue for every
        /// write; CellEditEvent returns early while it is null.
        /// </summary>
        NPOIHelper excelHelper;
        Dictionary<string, string[]> itemAddAttribute;
        Dictionary<string, string[]> itemAddSpecial;

        Dictionary<string, string[]> itemMonsterDic;
        Dictionary<string, string[]> itemSuitDic;
        /// <summary>
        /// startIndex is the 0-based row of column codes; names sit one row above and data starts
        /// one below, so 2 gives names in row 1, codes in row 2 and data from row 3. Returns an
        /// empty string on success or when the file is missing, and a "被占用" message when loading
        /// fails.
        /// </summary>
        private string SetXlsItem(string xlsName, int startIndex)
        {
            // Set before the existence check, so the parsing helpers and later edits treat this
            // table as open even when its file is absent.
            selXlsName = xlsName;
            string xlsPath = System.IO.Path.Combine(_xlsPath, xlsName);
            if (!System.IO.File.Exists(xlsPath))
            {
                return string.Empty;
            }
            // Rebuilds the search field names and quick-filter checkboxes for the table just
            // named.
            RuseSelScene();
            try
            {
                excelHelper = new NPOIHelper(xlsPath);
                ISheet sheet;
                try
                {
                    // A read failure shows a message box here and is rethrown, so the outer catch
                    // also returns its message.
                    sheet = excelHelper.ReadXml();
                }
                catch (Exception)
                {
                    System.Windows.Forms.MessageBox.Show(xlsPath + "被占用", "错误");
                    throw;
                }
                rowList = new List<string>();
                IRow nameRow = sheet.GetRow(startIndex - 1);
                IRow codeRow = sheet.GetRow(startIndex);
                //读取表头信息。
                split_action_list.Columns.Clear();
                // The column count comes from the code row.
                for (int i = 0; i < codeRow.LastCellNum; i++)
                {
                    string text = "无";
                    if (nameRow.GetCell(i) != null)
                    {
                        // Header cleanup trims the text, drops "//;" and line breaks, then removes
                        // everything from the first "(" to the last ")", so "Weight(kg)" shows as
                        // "Weight".
                        text = Regex.Replace(nameRow.GetCell(i).ToString().Trim().Replace(@"//;", "").Replace("\n", ""), @"\(.+\)", "");
                    }
                    // An uncoded column gets the unique key "无"+i, so every sheet column still has
                    // exactly one row key and key positions keep matching column indexes, while
                    // codeText stays plain "无" and hides the column.
                    string code = "无" + i;
                    string codeText = "无";
                    if (codeRow.GetCell(i) != null)
                    {
                        string cellText = codeRow.GetCell(i).ToString().Trim();
                        if (!string.IsNullOrEmpty(cellText))
                        {
                            code = cellText;
                            codeText = code;
                        }
                    }
                    rowList.Add(code);
                    //特殊属性不显示
                    if (codeText != "percent" && codeText != "Attribute" && codeText != "无")
                    {
                        // The first two shown columns keep automatic width; later ones get 9 plus
                        // 14 per header character, so a 4-character name gives 65.
                        if (split_action_list.Columns.Count > 1)
                        {
                            int columnWidth = 9 + text.Length * 14;
                            split_action_list.Columns.Add(new DataGridTextColumn() { Width = new DataGridLength(columnWidth), Header = text + "\n" + codeText, Binding = new Binding(code) });

                        }
                        else
                        {
                            split_action_list.Columns.Add(new DataGridTextColumn() { Header = text + "\n" + codeText, Binding = new Binding(code) });
                        }

                        // Split stat columns are inserted right after a marker column (OverLap for
                        // items and equipment, Exp for monsters, Kititems for suits) so they show
                        // beside it, bound to the name-table keys added to each row below.
                        if (xlsName == "cfg_item.xls" || xlsName == "cfg_equip.xls")
                        {
                            if (codeText == "OverLap")
                            {
                                foreach (var entry in itemAddAttribute)
                                {
                                    string attrCode = entry.Key;
                                    string attrText = entry.Value[0];
                                    int attrWidth = 9 + attrText.Length * 14;
                                    split_action_list.Columns.Add(new DataGridTextColumn() { Width = new DataGridLength(attrWidth), Header = attrText + "\n" + attrCode, Binding = new Binding(attrCode) });

                                }
                                foreach (var entry in itemAddSpecial)
                                {
                                    string attrCode = entry.Key;
                                    string attrText = entry.Value[0];
                                    int attrWidth = 9 + attrText.Length * 14;
                                    split_action_list.Columns.Add(new DataGridTextColumn() { Width = new DataGridLength(attrWidth), Header = attrText + "\n" + attrCode, Binding = new Binding(attrCode) });

                                }
                            }
                        }
                        else if (xlsName == "cfg_monster.xls")
                        {
                            if (codeText == "Exp")
                            {
                                foreach (var entry in itemMonsterDic)
                                {
                                    string attrCode = entry.Key;
                                    string attrText = entry.Value[0];
                                    int attrWidth = 9 + attrText.Length * 14;
                                    split_action_list.Columns.Add(new DataGridTextColumn() { Width = new DataGridLength(attrWidth), Header = attrText + "\n" + attrCode, Binding = new Binding(attrCode) });

                                }
                            }
                        }
                        else if (xlsName == "cfg_suit.xls")
                        {
                            if (codeText == "Kititems")
                            {
                                foreach (var entry in itemSuitDic)
                                {
                                    string attrCode = entry.Key;
                                    string attrText = entry.Value[0];
                                    int attrWidth = 9 + attrText.Length * 14;
                                    split_action_list.Columns.Add(new DataGridTextColumn() { Width = new DataGridLength(attrWidth), Header = attrText + "\n" + attrCode, Binding = new Binding(attrCode) });

                                }
                            }
                        }
                    }
                }
                //设置数据.
                List<IDictionary<string, object>> loadedRows = new List<IDictionary<string, object>>();
                // A row with no row object or no first cell counts as blank. Each blank row is
                // still added, with empty values, until five have been seen, and the sixth ends
                // the read. The counter never resets, so the blanks need not be consecutive.
                int blankRowsLeft = 5;
                try
                {
                    // LastRowNum is the last row's index, hence the inclusive bound.
                    for (int i = startIndex + 1; i <= sheet.LastRowNum; i++)
                    {
                        IRow sheetRow = sheet.GetRow(i);
                        if (sheetRow == null || sheetRow.GetCell(0) == null)
                        {
                            if (blankRowsLeft <= 0)
                            {
                                break;
                            }
                            else
                            {
                                blankRowsLeft--;
                            }
                        }
                        // The write-back code counts a key's position among these keys and uses it
                        // as the sheet column, which holds because the sheet columns are added
                        // first, in column order, before myIndex, listIndex and the split columns.
                        IDictionary<string, object> item = new ExpandoObject();
                        Dictionary<string, string> attributeDic = new Dictionary<string, string>();
                        string str1 = string.Empty;
                        string str2 = string.Empty;
                        string str3 = string.Empty;
                        for (int j = 0; j < codeRow.LastCellNum; j++)
                        {
                            // A code repeated in the code row would repeat a key here; Add then
                            // throws, and the outer catch turns that into the returned message.
                            string key = rowList[j];
                            if (sheetRow == null || sheetRow.GetCell(j) == null)
                            {
                                item.Add(key, string.Empty);
                            }
                            else
                            {
                                string value = sheetRow.GetCell(j).ToString();
                                item.Add(key, value);
                                // Attribute is parsed four ways: once for the stat columns and
                                // once per group. "3#1#100|3#15#5|3#21#10" gives HP 100, str1
                                // "3#15#5", str2 "3#21#10" and an empty str3.
                                if (key == "Attribute")
                                {
                                    attributeDic = GetAttributeDic2(value);
                                    str1 = GetAttributeStr1(value, 1);
                                    str2 = GetAttributeStr1(value, 2);
                                    str3 = GetAttributeStr1(value, 3);
                                }
                                else if (key == "percent")//套装属性
                                {
                                    // The suit percent cell uses "id#value" entries, so
                                    // "1#50|12#3" gives HP 50 and MACMAX 3.
                                    attributeDic = GetAttributeDic3(value);
                                }
                            }

                        }
                        // myIndex is the 0-based sheet row that every write-back targets.
                        item.Add("myIndex", i);
                        // listIndex is the row's position in loadedRows and allRows. With
                        // startIndex 2 the first data row is sheet row 3 and gets listIndex 0.
                        // Every row read is added, blank or not, so the two stay in step. It
                        // indexes the full list, so it stays valid while the grid shows a
                        // filtered list.
                        item.Add("listIndex", i - 1 - (startIndex));
                        // Every stat column gets a value, "0" when the packed cell lacks that id,
                        // so each row has every key the grid binds to and SaveAttribute can
                        // rebuild the string.
                        if (xlsName == "cfg_item.xls" || xlsName == "cfg_equip.xls")//物品和装备
                        {
                            foreach (var entry in itemAddAttribute)
                            {
                                if (attributeDic.TryGetValue(entry.Key, out string value))
                                {
                                    item.Add(entry.Key, value);
                                }
                                else
                                {
                                    item.Add(entry.Key, "0");
                                }
                            }
                            foreach (var entry in itemAddSpecial)
                            {
                                string specialIndex = entry.Value[1];
                                // Value[1] picks the group string, so Attribute1, whose Value[1]
                                // is "2", receives str2.
                                switch (specialIndex)
                                {
                                    case "1":
                                        item.Add(entry.Key, str1);
                                        break;
                                    case "2":
                                        item.Add(entry.Key, str2);
                                        break;
                                    case "3":
                                        item.Add(entry.Key, str3);
                                        break;
                                }
                            }
                        }
                        else if (xlsName == "cfg_monster.xls")//怪物
                        {
                            foreach (var entry in itemMonsterDic)
                            {
                                if (attributeDic.TryGetValue(entry.Key, out string value))
                                {
                                    item.Add(entry.Key, value);
                                }
                                else
                                {
                                    item.Add(entry.Key, "0");
                                }
                            }
                        }
                        else if (xlsName == "cfg_suit.xls")//套装
                        {
                            foreach (var entry in itemSuitDic)
                            {
                                if (attributeDic.TryGetValue(entry.Key, out string value))
                                {
                                    item.Add(entry.Key, value);
                                }
                                else
                                {
                                    item.Add(entry.Key, "0");
                                }
                            }
                        }

                        loadedRows.Add(item);
                    }
                }
                catch (System.Exception ex)
                {
                    // Parse errors are logged and rethrown, so the outer catch reports them with
                    // the same message as a read failure.
                    Console.WriteLine(ex);
                    throw;
                }
                // allRows keeps the full list; filtering only swaps ItemsSource.
                allRows = loadedRows;
                // After a load the grid shows every row; search text already in the box is not
                // reapplied until it changes.
                split_action_list.ItemsSource = loadedRows;
            }
            catch (System.Exception)
            {
                // Any failure during the load, including a rethrown read or parse error, comes
                // back as this message rather than an exception.
                return xlsPath + " 被占用";
            }
            return string.Empty;
        }
        #endregion


        #region 单元格编辑完成
        /// <summary>
        /// A plain sheet column is written back at its key position. A split stat column has no
        /// sheet column, so the packed Attribute string (or, for suits, percent) is rebuilt from
        /// the whole row and written into that cell instead.
        /// </summary>
        private void CellEditEvent(object sender, DataGridCellEditEndingEventArgs e)
        {
            if (excelHelper == null)
            {
                return;
            }
            string txt = (e.EditingElement as TextBox).Text;
            // oldValue is the cell text stored by SelectedEvent, so an edit that leaves the text
            // unchanged writes nothing.
            if (oldValue == txt)
            {
                return;
            }
            IDictionary<string, object> rowData = (e.Row.Item) as IDictionary<string, object>;
            int rowIndex = (int)rowData["myIndex"];
            string key = e.Column.SortMemberPath;
            // The row object is updated first, because SaveAttribute and the other builders read
            // the new value from it.
            rowData[key] = txt;
            int columnIndex = 0;
            int keyIndex = 0;
            // Position of the key among the row keys; sheet keys come first in column order, so
            // for a sheet column this is its column index, and the fourth code gives 3.
            foreach (var rowKey in rowData.Keys)
            {
                if (rowKey == key)
                {
                    columnIndex = keyIndex;
                    break;
                }
                keyIndex++;
            }
            if (selXlsName == "cfg_item.xls" || selXlsName == "cfg_equip.xls")
            {
                // Attribute1 to Attribute3 also take this path; SaveAttribute appends their text
                // whole, so edits to them must keep the "3#id#value" form.
                if (itemAddAttribute.TryGetValue(key, out string[] attr) || itemAddSpecial.TryGetValue(key, out string[] mm))
                {
                    //读取属性信息
                    int atColumnIndex = 0;
                    int attrKeyIndex = 0;
                    foreach (var rowKey in rowData.Keys)
                    {
                        if (rowKey == "Attribute")
                        {
                            atColumnIndex = attrKeyIndex;
                            break;
                        }
                        attrKeyIndex++;
                    }
                    SetXlsValue(rowIndex, atColumnIndex, SaveAttribute(rowData));
                }
                else
                {
                    SetXlsValue(rowIndex, columnIndex, txt);
                }
            }
            else if (selXlsName == "cfg_monster.xls")
            {
                if (itemMonsterDic.TryGetValue(key, out string[] attr))
                {
                    //读取属性信息
                    int atColumnIndex = 0;
                    int attrKeyIndex = 0;
                    foreach (var rowKey in rowData.Keys)
                    {
                        if (rowKey == "Attribute")
                        {
                            atColumnIndex = attrKeyIndex;
                            break;
                        }
                        attrKeyIndex++;
                    }
                    SetXlsValue(rowIndex, atColumnIndex, SaveMonsterMes(rowData));
                }
                else
                {
                    SetXlsValue(rowIndex, columnIndex, txt);
                }
            }
            else if (selXlsName == "cfg_suit.xls")
            {
                if (itemSuitDic.TryGetValue(key, out string[] suit))
                {
                    //读取属性信息
                    int suitColumnIndex = 0;
                    int attrKeyIndex = 0;
                    foreach (var rowKey in rowData.Keys)
                    {
                        if (rowKey == "percent")
                        {
                            suitColumnIndex = attrKeyIndex;
                            break;
                        }
                        attrKeyIndex++;
                    }
                    SetXlsValue(rowIndex, suitColumnIndex, SaveSuitMes(rowData));
                }
                else
                {
                    SetXlsValue(rowIndex, columnIndex, txt);
                }
            }
            
        }
        /// <summary>
        /// Hands the value to the helper and then calls WriteXml, so every edit is followed by a
        /// write; an exception from either call shows "xls被占用" and is swallowed, while the grid
        /// keeps the new text.
        /// </summary>
        void SetXlsValue(int row, int column, string mes)
        {
            try
            {
                Console.WriteLine(string.Format("{0}+ {1}+{2}",row,column,mes));
                excelHelper.CahengeXlsValue(row, column, mes);
                excelHelper.WriteXml();
            }
            catch (Exception)
            {
                System.Windows.Forms.MessageBox.Show("xls被占用", "错误");
            }

        }


        #endregion

        #region xls选择
        /// <summary>
        /// Name of the highlighted table button; it starts as selName1, the cfg_item.xls button.
        /// </summary>
        string nowSelName = "selName1";
        /// <summary>
        /// selectedBrush is the selected-button colour #C89696FF from the XAML, and normalBrush is
        /// the normal #FFDDDDDD.
        /// </summary>
        SolidColorBrush normalBrush = new SolidColorBrush(Color.FromArgb(255, 221, 221, 221));
        SolidColorBrush selectedBrush = new SolidColorBrush(Color.FromArgb(200, 150, 150, 255));
        /// <summary>
        /// editorGrid holds the generated controls of the open editor and editorPopup is their
        /// container; RuseGridItem and RuseSuitSpItem set both, and the button handlers read the
        /// controls back from editorGrid.
        /// </summary>
        Grid editorGrid;
        Grid editorPopup;
        /// <summary>
        /// File name of the open table; every table-specific branch compares against it.
        /// </summary>
        string selXlsName;
        // Empty until a table loads, so a search typed before then finds no rows.
        List<IDictionary<string, object>> allRows = new List<IDictionary<string, object>>();
        /// <summary>
        /// The suit table passes 1 because its codes sit in row 1; the other three use row 2.
        /// </summary>
        private void BtnSelClicked(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            // Pressing the highlighted button again does nothing, so its table is not reloaded.
            if (button.Name == nowSelName)
            {
                return;
            }
            nowSelName = button.Name;
            selName1.Background = normalBrush;
            selName2.Background = normalBrush;
            selName3.Background = normalBrush;
            selName4.Background = normalBrush;
            button.Background = selectedBrush;
            // The search is cleared before the load, so no filter text carries over from the
            // previous table.
            this.searchBox.Text = string.Empty;
            if (editorPopup != null)
            {
                editorPopup.Visibility = Visibility.Hidden;
            }
            if (button.Name == "selName1")
            {
                SetXlsItem("cfg_item.xls", 2);
            }
            else if (button.Name == "selName2")
            {
                SetXlsItem("cfg_monster.xls", 2);
            }
            else if (button.Name == "selName3")
            {
                SetXlsItem("cfg_suit.xls", 1);
            }
            else if (button.Name == "selName4")
            {
                SetXlsItem("cfg_equip.xls", 2);
            }
        }

        #endregion

        #region 数据表单击选中
        //单元格选择变化后
        private void SelectedEvent(object sender, SelectedCellsChangedEventArgs e)
        {
            // Only the first selected cell counts.
            if (this.split_action_list.SelectedCells.Count == 0)
            {
                return;
            }
            object item = this.split_action_list.SelectedCells[0].Item;
            // The shown text becomes oldValue; CellEditEvent compares against it and the editors
            // parse it into their controls.
            oldValue = (this.split_action_list.SelectedCells[0].Column.GetCellContent(item) as TextBlock).Text;
            IDictionary<string, object> rowData = (item) as IDictionary<string, object>;
            // selectedListIndex holds the row's listIndex and selectedKey holds the column key.
            // GridItemClick, GridSuitItemClick and KeyDownEvent use this pair to reach the row in
            // allRows.
            selectedListIndex = (int)rowData["listIndex"];
            selectedKey = this.split_action_list.SelectedCells[0].Column.SortMemberPath;
            if (selXlsName == "cfg_suit.xls")
            {
                // For suits, "attribute" opens the "id#value" text editor (page 4), and "Special"
                // opens the flag checkboxes from attributeDic5.
                if (selectedKey == "attribute")
                {
                    RuseGridItem(4);
                }
                else if (selectedKey == "Special")
                {
                    RuseSuitSpItem(5);
                }
                else
                {
                    if (editorPopup != null)
                    {
                        editorPopup.Visibility = Visibility.Hidden;
                    }
                }
            }
            else
            {
                // Outside suits, "Article" opens the attributeDic6 checkboxes, and Attribute1 to
                // Attribute3 open RuseGridItem with their Value[1], so Attribute3 opens page 3.
                if (selectedKey == "Article")
                {
                    RuseSuitSpItem(6);
                }
                else if (itemAddSpecial.TryGetValue(selectedKey, out string[] attr) && int.TryParse(attr[1], out int index))
                {
                    RuseGridItem(index);
                }
                else
                {
                    // Any other column hides an open editor.
                    if (editorPopup != null)
                    {
                        editorPopup.Visibility = Visibility.Hidden;
                    }
                }
            }
        }
        /// <summary>
        /// Set only in SelectedEvent, as the row's listIndex and the column key of the selected
        /// cell.
        /// </summary>
        int selectedListIndex;
        string selectedKey;
        string oldValue = string.Empty;
        #endregion
        #region 物品特殊属性保存
        //按钮点击
        void GridItemClick(object sender, RoutedEventArgs e)
        {
            // Saves the text-box editor. Suit strings go into the attribute column as they are.
            // For other tables, the group string fills the Attribute1, 2 or 3 cell, and
            // SaveAttribute then rebuilds the whole Attribute cell for the sheet.
            if (editorPopup != null)
            {
                editorPopup.Visibility = Visibility.Hidden;
            }
            string attributeStr = string.Empty;
            // Uses the grid's current first selected cell, so the selection must still be the cell
            // that opened the editor.
            object item = this.split_action_list.SelectedCells[0].Item;
            if (selXlsName == "cfg_suit.xls")
            {
                attributeStr = GetSuitattributeStr();
                // The new string goes straight into the row in allRows and into the visible cell.
                // The cell is not in edit mode, so no CellEditEvent follows.
                allRows[selectedListIndex][selectedKey] = attributeStr;
                (this.split_action_list.SelectedCells[0].Column.GetCellContent(item) as TextBlock).Text = attributeStr;
            }
            else
            {
                // GetattributeStr runs twice over the same boxes, so the row and the shown cell
                // get the same string.
                allRows[selectedListIndex][selectedKey] = GetattributeStr();
                (this.split_action_list.SelectedCells[0].Column.GetCellContent(item) as TextBlock).Text = GetattributeStr();
            }

            IDictionary<string, object> rowData = allRows[selectedListIndex];
            int rowIndex = (int)rowData["myIndex"];
            //读取属性信息
            int columnIndex = 0;
            int keyIndex = 0;
            // Finds the sheet column to write: "attribute" for suits and "Attribute" for the other
            // tables, by position among the row keys.
            foreach (var rowKey in rowData.Keys)
            {
                if (selXlsName == "cfg_suit.xls")
                {
                    if (rowKey == "attribute")
                    {
                        columnIndex = keyIndex;
                        break;
                    }
                    keyIndex++;
                }
                else
                {
                    if (rowKey == "Attribute")
                    {
                        columnIndex = keyIndex;
                        break;
                    }
                    keyIndex++;
                }
            }

            if (selXlsName == "cfg_suit.xls")
            {
                SetXlsValue(rowIndex, columnIndex, attributeStr);
            }
            else
            {
                SetXlsValue(rowIndex, columnIndex, SaveAttribute(rowData));
            }
        }
        /// <summary>
        /// Saves the checkbox editor: the ticked ids, joined by "|", replace the Special or Article
        /// cell and are written to whichever of those two keys comes first in the row.
        /// </summary>
        void GridSuitItemClick(object sender, RoutedEventArgs e)
        {
            if (editorPopup != null)
            {
                editorPopup.Visibility = Visibility.Hidden;
            }
            string attributeStr = GetSuitSpecialStr();
            object item = this.split_action_list.SelectedCells[0].Item;
            allRows[selectedListIndex][selectedKey] = attributeStr;
            (this.split_action_list.SelectedCells[0].Column.GetCellContent(item) as TextBlock).Text = attributeStr;
            IDictionary<string, object> rowData = allRows[selectedListIndex];
            int rowIndex = (int)rowData["myIndex"];
            //读取属性信息
            int columnIndex = 0;
            int keyIndex = 0;
            foreach (var rowKey in rowData.Keys)
            {
                if (rowKey == "Special" || rowKey == "Article")
                {
                    columnIndex = keyIndex;
                    break;
                }
                keyIndex++;
            }

            SetXlsValue(rowIndex, columnIndex, attributeStr);
        }
        /// <summary>
        /// Each box whose text is not "0" gives "3#id#text", where id is the box name after
        /// "gridItemText". Boxes 15="5", 23="0" and 16="2" give "3#15#5|3#16#2"; an empty box is
        /// kept, as "3#15#".
        /// </summary>
        string GetattributeStr()
        {
            string str = string.Empty;
            foreach (var child in this.editorGrid.Children)
            {
                TextBox textBox = child as TextBox;
                if (textBox != null && textBox.Text != "0")
                {
                    // Splitting "gridItemText15" on the prefix with empty entries removed leaves
                    // just "15".
                    string[] texts = textBox.Name.Split(new string[] { "gridItemText" }, StringSplitOptions.RemoveEmptyEntries);
                    if (string.IsNullOrEmpty(str))
                    {
                        str += "3#" + texts[0] + "#" + textBox.Text;
                    }
                    else
                    {
                        str += "|3#" + texts[0] + "#" + textBox.Text;
                    }
                }
            }
            return str;
        }
        /// <summary>
        /// Same walk for the suit attribute cell but without the leading field, so boxes 1="50" and
        /// 12="3" give "1#50|12#3".
        /// </summary>
        string GetSuitattributeStr()
        {
            string str = string.Empty;
            foreach (var child in this.editorGrid.Children)
            {
                TextBox textBox = child as TextBox;
                if (textBox != null && textBox.Text != "0")
                {
                    string[] texts = textBox.Name.Split(new string[] { "gridItemText" }, StringSplitOptions.RemoveEmptyEntries);

                    if (string.IsNullOrEmpty(str))
                    {
                        str += texts[0] + "#" + textBox.Text;
                    }
                    else
                    {
                        str += "|" + texts[0] + "#" + textBox.Text;
                    }
                }
            }
            return str;
        }
        /// <summary>
        /// Joins the ids of ticked boxes in child order, so boxes 1 and 9 ticked give "1|9"; with
        /// none ticked the result is empty.
        /// </summary>
        string GetSuitSpecialStr()
        {
            string str = string.Empty;
            foreach (var child in this.editorGrid.Children)
            {
                CheckBox checkBox = child as CheckBox;
                if (checkBox != null && checkBox.IsChecked == true)
                {
                    string[] texts = checkBox.Name.Split(new string[] { "gridItemText" }, StringSplitOptions.RemoveEmptyEntries);
                    if (string.IsNullOrEmpty(str))
                    {
                        str += texts[0];
                    }
                    else
                    {
                        str += "|" + texts[0];
                    }
                }
            }
            return str;
        }
        /// <summary>
        /// Parses a flag string into box names marked "true", so "1|9" gives gridItemText1 and
        /// gridItemText9; a repeated id makes Add throw.
        /// </summary>
        Dictionary<string, string> GetSuitAttributeDic(string attribute)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            foreach (string id in attribute.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries))
            {
                dic.Add("gridItemText" + id, "true");
            }
            return dic;
        }
        /// <summary>
        /// Parses "|"-separated entries into box name and value for RuseGridItem. bitNum is the
        /// least field count: 3 reads "x#id#value" and 2 reads "id#value". Shorter entries are
        /// skipped, and a repeated id makes Add throw.
        /// </summary>
        Dictionary<string, string> GetAttributeDic(string attribute, int bitNum)
        {
            // bitNum 3 gives 1, so "3#15#5" maps gridItemText15 to "5"; bitNum 2 gives 0, so
            // "15#5" maps the same way.
            int optionValue = bitNum - 2;//需要设置在字典value的位置
            Dictionary<string, string> dic = new Dictionary<string, string>();
            foreach (string entry in attribute.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries))
            {
                // RemoveEmptyEntries drops empty fields, so "3##5" has only two parts and is
                // skipped when bitNum is 3.
                string[] parts = entry.Split(new string[] { "#" }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length >= bitNum)
                {
                    dic.Add("gridItemText" + parts[optionValue], parts[optionValue + 1]);
                }
            }
            return dic;
        }
        /// <summary>
        /// Maps the open table's names (itemAddAttribute, itemMonsterDic or itemSuitDic) to values by
        /// matching the middle field of "x#id#value" against the id in Value[1].
        /// </summary>
        Dictionary<string, string> GetAttributeDic2(string attribute)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            string[] attrs = attribute.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var entry in attrs)
            {
                string[] parts = entry.Split(new string[] { "#" }, StringSplitOptions.RemoveEmptyEntries);
                // Entries with fewer than three fields are ignored; two entries with the same id
                // match the same key, and the second Add throws.
                if (parts.Length >= 3)
                {
                    // The table is picked by selXlsName, so SetXlsItem must set it before any row
                    // is parsed.
                    foreach (var attr in selXlsName == "cfg_monster.xls" ? itemMonsterDic : selXlsName == "cfg_suit.xls" ? itemSuitDic : itemAddAttribute)
                    {
                        if (attr.Value[1] == parts[1])
                        {
                            dic.Add(attr.Key, parts[2]);
                        }
                    }

                }
            }
            return dic;
        }
        /// <summary>
        /// Suit form: "id#value" entries are matched by id against the open table's Value[1], so
        /// "10#4" gives ACMAX 4 for suits.
        /// </summary>
        Dictionary<string, string> GetAttributeDic3(string attribute)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            string[] attrs = attribute.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var entry in attrs)
            {
                string[] parts = entry.Split(new string[] { "#" }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length >= 2)
                {
                    foreach (var attr in selXlsName == "cfg_monster.xls" ? itemMonsterDic : selXlsName == "cfg_suit.xls" ? itemSuitDic : itemAddAttribute)
                    {
                        if (attr.Value[1] == parts[0])
                        {
                            dic.Add(attr.Key, parts[1]);
                        }
                    }

                }
            }
            return dic;
        }

        /// <summary>
        /// Keeps only the Attribute entries whose id names a box in attributeDic1, 2 or 3 (chosen
        /// by selIndex), in their original order and text. With selIndex 1, "3#1#100|3#15#5|3#19#2"
        /// gives "3#15#5|3#19#2". Any other selIndex leaves the lookup table empty and returns "".
        /// </summary>
        string GetAttributeStr1(string inputStr, int selIndex)
        {
            Dictionary<string, string> attributeDic = new Dictionary<string, string>();
            switch (selIndex)
            {
                case 1:
                    attributeDic = attributeDic1;
                    break;
                case 2:
                    attributeDic = attributeDic2;
                    break;
                case 3:
                    attributeDic = attributeDic3;
                    break;
                default:
                    break;
            }
            string matched = string.Empty;
            foreach (var entry in inputStr.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = entry.Split(new string[] { "#" }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length >= 3 && attributeDic.TryGetValue("gridItemText" + parts[1], out string inpValue))
                {
                    if (string.IsNullOrEmpty(matched))
                    {
                        matched += entry;
                    }
                    else
                    {
                        matched += "|" + entry;
                    }
                }
            }

            return matched;

        }


        /// <summary>
        /// Opens the text-box editor for a page. All four editor containers are hidden first, then
        /// the page's grid and table are picked, and one label and box are built per entry, filled
        /// from oldValue. Pages 1 and 2 share gridItem1 and gridItem2 but use different tables.
        /// </summary>
        void RuseGridItem(int openIndex)
        {
            // Page 4 (suit attribute) parses "id#value" and the other pages parse "x#id#value";
            // the number becomes GetAttributeDic's bitNum.
            int optionValue = openIndex == 4 ? 2 : 3;//需要设置在字典value的位置
            Dictionary<string, string> nowAttrDic = GetAttributeDic(oldValue, optionValue);
            int index = 0;
            Dictionary<string, string> useAttributeDic = new Dictionary<string, string>();
            gridItem1.Visibility = Visibility.Hidden;
            gridItem3.Visibility = Visibility.Hidden;
            gridItem5.Visibility = Visibility.Hidden;
            gridItem7.Visibility = Visibility.Hidden;
            switch (openIndex)
            {
                case 1:

                    editorGrid = this.gridItem2;
                    this.editorPopup = this.gridItem1;
                    useAttributeDic = attributeDic1;
                    break;
                case 2:

                    editorGrid = this.gridItem2;
                    this.editorPopup = this.gridItem1;
                    useAttributeDic = attributeDic2;
                    break;
                case 3:

                    editorGrid = this.gridItem4;
                    this.editorPopup = this.gridItem3;
                    useAttributeDic = attributeDic3;
                    break;
                case 4:
                    editorGrid = this.gridItem6;
                    this.editorPopup = this.gridItem5;
                    useAttributeDic = attributeDic4;
                    break;
                default:
                    break;
            }
            if (editorPopup != null)
            {
                editorPopup.Visibility = Visibility.Visible;
            }
            // Old controls are removed, so the button handlers see only this page's boxes.
            editorGrid.Children.Clear();
            int columnCount = editorGrid.ColumnDefinitions.Count;
            foreach (var entry in useAttributeDic)
            {
                // A "NULL" entry takes up a cell without controls and shifts the rest; in a
                // three-column grid, attributeDic4's first "NULL" fills the last cell of the first
                // row, so the entry after it starts the second row.
                if (entry.Value == "NULL")
                {
                    index++;
                    continue;
                }
                // Placement goes row by row, so with two columns index 5 lands in row 2, column 1.
                int row = index / columnCount;
                int column = index % columnCount;

                Thickness thickness = new Thickness(0, 7, 4, 0);
                if (!string.IsNullOrEmpty(entry.Value))
                {
                    Label lab = new Label();
                    lab.Content = entry.Value;
                    lab.Margin = new Thickness(0, 7, 82, 0);
                    lab.SetValue(Grid.RowProperty, row);
                    lab.SetValue(Grid.ColumnProperty, column);
                    lab.HorizontalAlignment = HorizontalAlignment.Right;
                    editorGrid.Children.Add(lab);
                }
                else
                {
                    // A box without a label sits farther from the right edge, in the space a label
                    // would take.
                    thickness = new Thickness(0, 7, 78, 0);
                }
                // Boxes with no stored value start at "0", which GetattributeStr and
                // GetSuitattributeStr leave out on save.
                string nowValue = "0";
                if (nowAttrDic.TryGetValue(entry.Key, out string value))
                {
                    nowValue = value;
                }
                TextBox valueBox = new TextBox();
                // The box name is the table key, which the save methods parse back into the id.
                valueBox.Name = entry.Key;
                valueBox.Text = nowValue;
                valueBox.Width = 80;
                valueBox.Height = 23;
                valueBox.Margin = thickness;
                valueBox.SetValue(Grid.RowProperty, row);
                valueBox.SetValue(Grid.ColumnProperty, column);
                valueBox.VerticalContentAlignment = VerticalAlignment.Center;
                valueBox.HorizontalAlignment = HorizontalAlignment.Right;
                valueBox.VerticalAlignment = VerticalAlignment.Top;
                editorGrid.Children.Add(valueBox);
                index++;
            }

        }
        /// <summary>
        /// Opens the checkbox editor in gridItem7 and gridItem8 for Special (5) or Article (6); a
        /// box is ticked when its id appears in oldValue, so "1|9" ticks ids 1 and 9. Any other
        /// openIndex shows an empty editor.
        /// </summary>
        void RuseSuitSpItem(int openIndex)
        {
            Dictionary<string, string> nowAttrDic = GetSuitAttributeDic(oldValue);
            gridItem1.Visibility = Visibility.Hidden;
            gridItem3.Visibility = Visibility.Hidden;
            gridItem5.Visibility = Visibility.Hidden;
            gridItem7.Visibility = Visibility.Hidden;
            editorGrid = this.gridItem8;
            this.editorPopup = this.gridItem7;
            if (editorPopup != null)
            {
                editorPopup.Visibility = Visibility.Visible;
            }
            editorGrid.Children.Clear();
            int columnCount = editorGrid.ColumnDefinitions.Count;
            Dictionary<string, string> useAttributeDic = new Dictionary<string, string>();
            if (openIndex == 5)
            {
                useAttributeDic = attributeDic5;
            }
            else if (openIndex == 6)
            {
                useAttributeDic = attributeDic6;
            }
            int index = 0;
            foreach (var entry in useAttributeDic)
            {
                int row = index / columnCount;
                int column = index % columnCount;

                CheckBox checkBox = new CheckBox();
                checkBox.Content = entry.Value;
                checkBox.Name = entry.Key;
                checkBox.Margin = new Thickness(10, 16, 0, 0);
                checkBox.SetValue(Grid.RowProperty, row);
                checkBox.SetValue(Grid.ColumnProperty, column);
                checkBox.FontSize = 14;
                checkBox.HorizontalAlignment = HorizontalAlignment.Left;
                checkBox.VerticalAlignment = VerticalAlignment.Top;
                if (nowAttrDic.TryGetValue(entry.Key, out string value))
                {
                    checkBox.IsChecked = true;
                }
                editorGrid.Children.Add(checkBox);
                index++;
            }

        }

        /// <summary>
        /// Rebuilds the item or equip Attribute cell from a row. Stat columns whose value is
        /// neither "" nor "0" become "3#id#value", Attribute1 to Attribute3 are appended as they
        /// are, and all parts are joined by "|" in row-key order. HP 100, MAXDC 20 and Attribute1
        /// "3#21#10" give "3#1#100|3#4#20|3#21#10".
        /// </summary>
        string SaveAttribute(IDictionary<string, object> item)
        {
            string result = string.Empty;
            foreach (var field in item)
            {

                if (itemAddAttribute.TryGetValue(field.Key, out string[] attr))
                {
                    string strValue = field.Value.ToString();
                    if (strValue != string.Empty && strValue != "0")
                    {
                        if (string.IsNullOrEmpty(result))
                        {
                            result += string.Format("3#{0}#{1}", attr[1], field.Value);
                        }
                        else
                        {
                            result += string.Format("|3#{0}#{1}", attr[1], field.Value);
                        }
                    }
                }
                if (itemAddSpecial.TryGetValue(field.Key, out string[] attr1))
                {
                    string strValue = field.Value.ToString();
                    if (strValue != string.Empty && strValue != "0")
                    {
                        if (string.IsNullOrEmpty(result))
                        {
                            result += field.Value;
                        }
                        else
                        {
                            result += string.Format("|{0}", field.Value);
                        }
                    }
                }
            }
            return result;

        }
        /// <summary>
        /// Monster form, stat columns only: HP 100 and ACMAX 10 give "3#1#100|3#10#10". Entries in
        /// the Attribute cell whose ids are not in itemMonsterDic have no column, so they are not
        /// part of the rebuilt string.
        /// </summary>
        string SaveMonsterMes(IDictionary<string, object> item)
        {
            string result = string.Empty;
            foreach (var field in item)
            {
                if (itemMonsterDic.TryGetValue(field.Key, out string[] attr))
                {
                    string strValue = field.Value.ToString();
                    if (strValue != string.Empty && strValue != "0")
                    {
                        if (string.IsNullOrEmpty(result))
                        {
                            result += string.Format("3#{0}#{1}", attr[1], field.Value);
                        }
                        else
                        {
                            result += string.Format("|3#{0}#{1}", attr[1], field.Value);
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Suit form in "id#value" entries for the percent cell: HP 50 and MACMAX 3 give
        /// "1#50|12#3".
        /// </summary>
        string SaveSuitMes(IDictionary<string, object> item)
        {
            string result = string.Empty;
            foreach (var field in item)
            {
                if (itemSuitDic.TryGetValue(field.Key, out string[] attr))
                {
                    string strValue = field.Value.ToString();
                    if (strValue != string.Empty && strValue != "0")
                    {
                        if (string.IsNullOrEmpty(result))
                        {
                            result += string.Format("{0}#{1}", attr[1], field.Value);
                        }
                        else
                        {
                            result += string.Format("|{0}#{1}", attr[1], field.Value);
                        }
                    }
                }
            }
            return result;
        }
        #endregion
        #region 物品过滤
        /// <summary>
        /// Filters allRows by the field named in GenderSupport. StdMode and Race match exactly and
        /// any other field by substring. "|" splits the text into alternatives, always for StdMode
        /// and Race and for other fields only when it appears; rows without the field never match.
        /// </summary>
        private void SearchTextChange(object sender, TextChangedEventArgs e)
        {
            string text = this.searchBox.Text;
            if (string.IsNullOrEmpty(text))
            {
                split_action_list.ItemsSource = allRows;
                return;
            }
            string key = this.GenderSupport.Text;
            bool exactMatch = false;
            if (key == "StdMode" || key == "Race")
            {
                exactMatch = true;
            }
            string[] terms;
            if (key == "StdMode" || key == "Race" || text.Contains("|"))
            {
                terms = text.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
            }
            else
            {
                terms = new string[] { text };
            }
            // The filtered list holds the same row objects as allRows, so edits made through it
            // change allRows too.
            List<IDictionary<string, object>> matches = new List<IDictionary<string, object>>();
            // Field StdMode with "2|3" keeps rows whose StdMode is exactly "2" or "3"; field Name
            // with "ab" keeps rows whose name contains "ab".
            foreach (var item in allRows)
            {
                if (item.TryGetValue(key, out object cellValue))
                {
                    for (int i = 0; i < terms.Length; i++)
                    {
                        if (exactMatch)
                        {
                            if (cellValue.ToString() == terms[i])
                            {
                                matches.Add(item);
                                // Stopping at the first matching term adds each row once.
                                break;
                            }
                        }
                        else
                        {
                            if (cellValue.ToString().Contains(terms[i]))
                            {
                                matches.Add(item);
                                break;
                            }
                        }

                    }

                }
            }
            split_action_list.ItemsSource = matches;
        }
        #endregion
        /// <summary>
        /// Relabels the first two search fields for the open table and rebuilds the quick-filter
        /// checkboxes from its check table, each box carrying its codes in Tag; the second field is
        /// the one CbClickEvet selects.
        /// </summary>
        private void RuseSelScene()
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            // A selXlsName matching none of the four tables leaves dic empty and the labels
            // unchanged, so only the old checkboxes are cleared.
            if (selXlsName == "cfg_item.xls")
            {
                ComboBoxItem firstItem = this.GenderSupport.Items[0] as ComboBoxItem;
                ComboBoxItem secondItem = this.GenderSupport.Items[1] as ComboBoxItem;
                firstItem.Content = "Name";
                secondItem.Content = "StdMode";
                dic = checkDic1;

            }
            else if (selXlsName == "cfg_equip.xls")
            {
                ComboBoxItem firstItem = this.GenderSupport.Items[0] as ComboBoxItem;
                ComboBoxItem secondItem = this.GenderSupport.Items[1] as ComboBoxItem;
                firstItem.Content = "Name";
                secondItem.Content = "StdMode";
                dic = checkDic2;
            }
            else if (selXlsName == "cfg_monster.xls")
            {
                ComboBoxItem firstItem = this.GenderSupport.Items[0] as ComboBoxItem;
                ComboBoxItem secondItem = this.GenderSupport.Items[1] as ComboBoxItem;
                firstItem.Content = "Name";
                secondItem.Content = "Race";
                dic = checkDic3;
            }
            else if (selXlsName == "cfg_suit.xls")
            {
                ComboBoxItem firstItem = this.GenderSupport.Items[0] as ComboBoxItem;
                ComboBoxItem secondItem = this.GenderSupport.Items[1] as ComboBoxItem;
                firstItem.Content = "Kititems";
                secondItem.Content = "Package";
                dic = checkDic4;
            }
            CheckItem1.Children.Clear();
            var columnCount = CheckItem1.ColumnDefinitions.Count;
            int index = 0;
            foreach (var entry in dic)
            {
                // Boxes fill each row of CheckItem1 before the next, using its column count.
                int row = index / columnCount;
                int column = index % columnCount;
                CheckBox checkBox = new CheckBox();
                checkBox.Content = entry.Key;
                checkBox.Tag = entry.Value;
                checkBox.Margin = new Thickness(0, 5, 0, 0);
                checkBox.SetValue(Grid.RowProperty, row);
                checkBox.SetValue(Grid.ColumnProperty, column);
                checkBox.FontSize = 16;
                checkBox.HorizontalAlignment = HorizontalAlignment.Left;
                checkBox.VerticalAlignment = VerticalAlignment.Top;
                checkBox.Click += this.CbClickEvet;
                CheckItem1.Children.Add(checkBox);
                index++;
            }
            // Keeps the first two grid columns fixed while scrolling.
            this.split_action_list.FrozenColumnCount = 2;
        }
        /// <summary>
        /// Pastes clipboard text into the selected cell on Ctrl+V and writes it back the way
        /// CellEditEvent does, including the rebuild for split columns.
        /// </summary>
        private void KeyDownEvent(object sender, KeyEventArgs e)
        {
            // The event's key state must equal V's current state, and the modifiers must be
            // exactly Control.
            if (e.KeyStates == Keyboard.GetKeyStates(Key.V) && (Keyboard.Modifiers == ModifierKeys.Control))
            {
                string clipTxt = Util.GetClipboardData();
                // Empty text and the literal "clipText" are ignored.
                if (string.IsNullOrEmpty(clipTxt) || clipTxt == "clipText")
                {
                    return;
                }
                // CRLF pairs are removed, so "12\r\n" pastes as "12" and multi-line text becomes
                // one line.
                clipTxt = clipTxt.Replace("\r\n", "");
                if (this.split_action_list.SelectedCells.Count == 0)
                {
                    return;
                }
                object item = this.split_action_list.SelectedCells[0].Item;
                (this.split_action_list.SelectedCells[0].Column.GetCellContent(item) as TextBlock).Text = clipTxt;
                // Relies on SelectedEvent having stored the list index and key of this same cell.
                // The value goes to the column found by key position. A split column has no sheet
                // column of its own, so, as in CellEditEvent, the Attribute or percent cell it was
                // read from is rebuilt and written instead.
                allRows[selectedListIndex][selectedKey] = clipTxt;
                // This is the same object as allRows[selectedListIndex] when SelectedEvent ran for
                // this cell, so the rebuilt string sees the pasted value.
                IDictionary<string, object> rowData = (item) as IDictionary<string, object>;
                int rowIndex = (int)rowData["myIndex"];
                string key = split_action_list.SelectedCells[0].Column.SortMemberPath;
                if ((selXlsName == "cfg_item.xls" || selXlsName == "cfg_equip.xls") && (itemAddAttribute.ContainsKey(key) || itemAddSpecial.ContainsKey(key)))
                {
                    clipTxt = SaveAttribute(rowData);
                    key = "Attribute";
                }
                else if (selXlsName == "cfg_monster.xls" && itemMonsterDic.ContainsKey(key))
                {
                    clipTxt = SaveMonsterMes(rowData);
                    key = "Attribute";
                }
                else if (selXlsName == "cfg_suit.xls" && itemSuitDic.ContainsKey(key))
                {
                    clipTxt = SaveSuitMes(rowData);
                    key = "percent";
                }
                int columnIndex = 0;
                int keyIndex = 0;
                // Same key-position lookup as CellEditEvent: a sheet column's position among the
                // row keys is its column index.
                foreach (var rowKey in rowData.Keys)
                {
                    if (rowKey == key)
                    {
                        columnIndex = keyIndex;
                        break;
                    }
                    keyIndex++;
                }
                SetXlsValue(rowIndex, columnIndex, clipTxt);
            }
        }

        /// <summary>
        /// Turns the ticked quick filters into a search. It selects the second search field, joins
        /// each ticked box's Tag with "|" and puts the result in searchBox, so 卷轴 ("2|3") and 技能
        /// ("4") give "2|3|4". Unticking every box gives empty text, which shows all rows again.
        /// </summary>
        void CbClickEvet(object sender, RoutedEventArgs e)
        {
            GenderSupport.SelectedIndex = 1;
            string searchText = string.Empty;
            // CheckItem1 holds only the checkboxes RuseSelScene adds, so each child casts to
            // CheckBox.
            foreach (CheckBox item in CheckItem1.Children)
            {
                if (item.IsChecked == true)
                {
                    if (string.IsNullOrEmpty(searchText))
                    {
                        searchText += item.Tag.ToString();
                    }
                    else
                    {
                        searchText += string.Format("|{0}", item.Tag);
                    }
                }
            }
            searchBox.Text = searchText;
        }
    }
}
