/*
 * Runs each server-data conversion job on a scratch ServerFolder. f.Text and f.Sheet lay down
 * input text files and sheets, one job's executeXml runs over the Envir or Mir200 folder, and
 * ReadSheet, ReadText and Names read the results back. Every job reports through its returned
 * string: 导出成功！ or 修改成功！ on success, and 缺少 with the missing input otherwise. Sheet rows are
 * NPOI's zero-based indexes, so LastRowNum 6 means seven rows.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using NPOI.SS.UserModel;
using WpfApp1.Ui;
using Xunit;
using static WpfApp1.Tests.ServerFolder;

namespace WpfApp1.Tests
{
    /// <summary>
    /// The nine jobs of 002's MainWindow, called as its buttons call them: the Envir folder for
    /// most, the Mir200 folder for SetLevel and SetConceal.
    /// </summary>
    public class ConversionJobsTests
    {
        [Fact]
        public void ShopBuildsStoreRowsWithItemIdsFromBothSheets()
        {
            ServerFolder f = new ServerFolder();
            // Only the item name links a line to an id: 屠龙 gets 101 from cfg_equip and 金创药 gets
            // 201 from cfg_item. The price before the bar, 1000 or 50, goes into the row.
            f.Text("Envir/ShopItemList.txt", "3\t屠龙\t0\t1000|0", "0\t金创药\t0\t50|3");
            // The "//id" row is a header that the id lookup must pass over; cfg_item has none, so
            // its first row is data.
            f.Sheet("Envir/Data/cfg_equip.xls", new object[] { "//id", "名称" }, new object[] { 101, "屠龙" });
            f.Sheet("Envir/Data/cfg_item.xls", new object[] { 201, "金创药" });

            Assert.Equal("导出成功！", new SetShop().executeXml(f.Envir));

            ISheet sheet = f.ReadSheet("Envir/Data/cfg_store.xls");
            // Two shop lines give rows 5 and 6, numbered 1 and 2 in their first cell; rows 0 to 4
            // are not checked here.
            Assert.Equal(6, sheet.LastRowNum);
            AssertRow(sheet, 5, 1, 101, "屠龙", 2, null, 1000, 2, 1, 2, null, 1, null, 1, "1#1");
            AssertRow(sheet, 6, 2, 201, "金创药", 10, null, 50, 1, 2, 1, null, 2, null, 2, "1#1");
        }

        [Fact]
        public void SafePosTurnsEachPointIntoASquare()
        {
            ServerFolder f = new ServerFolder();
            // The ';' line gives no row. The second line mixes double spaces and a tab, and holds
            // map 3, point 330,300 and range 10.
            f.Text("Envir/StartPoint.txt", ";地图 x y", "3 330  300\t0 10");

            Assert.Equal("导出成功！", new SetSafePos().executeXml(f.Envir));

            ISheet sheet = f.ReadSheet("Envir/Data/cfg_startpoint.xls");
            Assert.Equal(2, sheet.LastRowNum);
            // Range 10 around 330,300 gives the corners 320,290, 320,310, 340,310 and 340,290 in
            // that order, then the map and the centre again.
            AssertRow(sheet, 2, 3, 320, 290, 320, 310, 340, 310, 340, 290, 3, 330, 300);
        }

        [Fact]
        public void RemarkWritesTheDescriptionTagsIntoColumn20()
        {
            ServerFolder f = new ServerFolder();
            // After '=' come colour/text pairs: 250/攻击+10 becomes <攻击+10/FCOLOR=250#0>, and every
            // tag ends in a backslash.
            f.Text("Envir/ItemDescList.txt", "屠龙=250/攻击+10/251/神圣");
            f.Text("Envir/ItemDescTopList.txt", "金创药={恢复/FCOLOR=249}");
            f.Text("Envir/DzitemDescList.txt", "屠龙=252/锻造");
            f.Sheet("Envir/Data/cfg_equip.xls", new object[] { "//ver" }, new object[] { 1, "屠龙" }, new object[] { 2, "裁决" });
            f.Sheet("Envir/Data/cfg_item.xls", new object[] { 3, "金创药" });

            Assert.Equal("导出成功！", new SetRemark().executeXml(f.Envir));

            ISheet equip = f.ReadSheet("Envir/Data/cfg_equip.xls");
            // The ItemDescList tags, marked #0, come first, followed by the DzitemDescList tag,
            // marked #1; 裁决 has no description, so its cell stays empty.
            Assert.Equal(@"<攻击+10/FCOLOR=250#0><神圣/FCOLOR=251#0>\<锻造/FCOLOR=252#1>\", Cell(equip, 1, 20));
            Assert.Null(Cell(equip, 2, 20));
            // The top list's {text/FCOLOR=n} form is rewritten with angle brackets and #1, and it
            // lands on row 0 of cfg_item, which has no header.
            Assert.Equal(@"<恢复/FCOLOR=249#1>\", Cell(f.ReadSheet("Envir/Data/cfg_item.xls"), 0, 20));
        }

        [Fact]
        public void SuitBuildsTheSetRowWithItsNote()
        {
            ServerFolder f = new ServerFolder();
            f.Text("Envir/GroupItemList.txt", "1 2 圣战套 圣战头盔|圣战项链 1|0|3 10|0|5 0|7 套装已激活");
            // The part before ':' is kept as it stands; the pairs after it take the
            // <text/FCOLOR=n>\ form, with no #0 or #1.
            f.Text("Envir/TzItemDescList.txt", "1/圣战头盔|1/圣战项链:250/二件套/251/攻击+5");

            Assert.Equal("导出成功！", new SetSuit().executeXml(f.Envir));

            ISheet sheet = f.ReadSheet("Envir/Data/cfg_suit.xls");
            Assert.Equal(2, sheet.LastRowNum);
            // The two '|'-separated member names give the count 2, and the line's closing text
            // 套装已激活 ends up in the note cell.
            AssertRow(sheet, 2, 1, "圣战套", 2, "圣战头盔|圣战项链", "2#7", "1#10|10#5", "1|2", "250/235|套装已激活",
                @"1/圣战头盔|1/圣战项链:<二件套/FCOLOR=250>\<攻击+5/FCOLOR=251>\");
        }

        [Fact]
        public void NpcListsEachMerchantWithLowerCaseMapNames()
        {
            ServerFolder f = new ServerFolder();
            // A tab-separated line and a space-separated line are both read and the ';' line is
            // skipped; D001 must come out as d001.
            f.Text("Envir/MerChant.txt", ";脚本 地图", "老兵\t3\t330\t330\t老兵\t0\t15\t0", "商人 D001 10 20 商人 0 16 1");

            Assert.Equal("导出成功！", new SetNpc().executeXml(f.Envir));

            ISheet sheet = f.ReadSheet("Envir/Data/cfg_npclist.xls");
            Assert.Equal(2, sheet.LastRowNum);
            AssertRow(sheet, 1, 1, "老兵", 3, 330, 330, "老兵", 0, 15, 0);
            AssertRow(sheet, 2, 2, "商人", "d001", 10, 20, "商人", 0, 16, 1);
        }

        [Fact]
        public void GoodsWritesRuleAndLogFlagsPastRowsWithoutAName()
        {
            ServerFolder f = new ServerFolder();
            // Flags after the name are read as positions counted from 1: 屠龙's 1 0 0 1 gives 1|4,
            // and 金创药's 0 0 1 gives 3.
            f.Text("Envir/ItemRuleList.txt", ";名称 规则", "屠龙 1 0 0 1 0 0 0", "金创药\t0\t0\t1\t0\t0\t0\t0");
            // Only 屠龙 is listed, so only it gets 1 in column 27; the '=日志' line matches no item.
            f.Text("Envir/GameLogItemNameList.txt", "=日志", "屠龙");
            // Row 0 holds only "//ver" and no name, so the job must go past it to row 1.
            f.Sheet("Envir/Data/cfg_equip.xls", new object[] { "//ver" }, new object[] { 1, "屠龙" });
            f.Sheet("Envir/Data/cfg_item.xls", new object[] { 2, "金创药" });

            Assert.Equal("导出成功！", new SetGoods().executeXml(f.Envir));

            ISheet equip = f.ReadSheet("Envir/Data/cfg_equip.xls");
            Assert.Equal("1|4", Cell(equip, 1, 17));
            Assert.Equal("1", Cell(equip, 1, 27));
            ISheet item = f.ReadSheet("Envir/Data/cfg_item.xls");
            Assert.Equal("3", Cell(item, 0, 17));
            Assert.Null(Cell(item, 0, 27));
        }

        [Fact]
        public void LevelJoinsExpsAndAbilitiesIntoEnvirData()
        {
            ServerFolder f = new ServerFolder();
            // Only [Exp] counts. Level9 under [Setup] and Level3 under [Other] add no rows, so two
            // levels give rows 5 and 6.
            f.Text("Exps.ini", "[Setup]", "Level9=1", "[Exp]", "Level1=100", "Level2=250", "[Other]", "Level3=9");
            // The file number starts each entry: MaxHP=20 in file 0 gives 0#1#20, and the range
            // DC=1-2 splits into 0#3#1 and 0#4#2.
            f.Text("LevelAbilitys0.ini", "[1]", "MaxHP=20", "DC=1-2", "[2]", "MaxHP=30");
            f.Text("LevelAbilitys1.ini", "[1]", "AC=3-4");
            f.Text("LevelAbilitys2.ini");

            Assert.Equal("导出成功！", new SetLevel().executeXml(f.Mir200));

            ISheet sheet = f.ReadSheet("Envir/Data/cfg_level.xls");
            Assert.Equal(6, sheet.LastRowNum);
            AssertRow(sheet, 5, 1, 100, "0#1#20|0#3#1|0#4#2|1#9#3|1#10#4", "50#50#50", "15#15#15", "12#12#12");
            // Level 2 gets only file 0's MaxHP=30, because no other file has a [2] section.
            AssertRow(sheet, 6, 2, 250, "0#1#30", "51#51#51", "15#15#15", "12#12#12");
        }

        [Fact]
        public void MapToLowerRenamesMapsTitlesAndScriptsOnce()
        {
            ServerFolder f = new ServerFolder();
            f.Text("Map/比奇.map");
            // prcmap3.map keeps its name, so 比奇 must take prcmap4. 盟重 has no .map file but still
            // gets a name, maphead1.
            f.Text("Map/prcmap3.map");
            f.Text("Envir/MapInfo.txt", "[比奇 新手村]", "[盟重 盟重省]", "盟重 10 10 -> 比奇 20 20");
            f.Text("Envir/Market_Def/比奇.txt", "mapmove 盟重 100 100");
            // The ';' comment line keeps 比奇 while the command after it is rewritten; the file name
            // changes on both sides of '-'.
            f.Text("Envir/Market_Def/盟重-比奇.txt", "; 比奇", "mapmove 比奇 1 1");
            f.Text("Envir/StartPoint.txt", "比奇 330 330 0 10");
            f.Text("Envir/Robot_def/RobotManage.txt", "盟重\t1");
            f.Text("Envir/MapQuest_def/QManage.txt", "比奇 1");

            Assert.Equal("修改成功！", new SetMapToLower().executeXml(f.Envir, Path.Combine(f.Mir200, "Map")));

            Assert.Equal(new[] { "prcmap3.map", "prcmap4.map" }, f.Names("Map"));
            Assert.Equal("[prcmap4 新手村]\r\n[maphead1 盟重省]\r\nmaphead1 10 10 -> prcmap4 20 20", f.ReadText("Envir/MapInfo.txt"));
            Assert.Equal(new[] { "maphead1-prcmap4.txt", "prcmap4.txt" }, f.Names("Envir/Market_Def"));
            Assert.Equal("mapmove maphead1 100 100", f.ReadText("Envir/Market_Def/prcmap4.txt"));
            Assert.Equal("; 比奇\r\nmapmove prcmap4 1 1", f.ReadText("Envir/Market_Def/maphead1-prcmap4.txt"));
            Assert.Equal("prcmap4 330 330 0 10", f.ReadText("Envir/StartPoint.txt"));
            Assert.Equal("maphead1\t1", f.ReadText("Envir/Robot_def/RobotManage.txt"));
            Assert.Equal("prcmap4 1", f.ReadText("Envir/MapQuest_def/QManage.txt"));
            Assert.Equal(new Dictionary<string, string> { { "比奇", "prcmap4" }, { "盟重", "maphead1" } },
                JsonConvert.DeserializeObject<Dictionary<string, string>>(f.ReadText("Envir/Data/地图小写.txt")));
        }

        [Fact]
        public void ConcealCommentsOutListedCommandsAndNamesThem()
        {
            ServerFolder f = new ServerFolder();
            // Only the listed commands get a leading ';': mapmove stays as it is, and
            // ';CHANGESTATE 1' gets no second ';'.
            f.Text("Envir/Market_Def/老兵-0.txt", "[@main]", "#ACT", "STARTPICKUP 1", "SENDMSG 5 .RangeHarm 1", "mapmove 3 330 330", ";CHANGESTATE 1");
            f.Text("Envir/QuestDiary/a.txt", "CHANGESTATE 2");
            // These two folders are left empty, so only Market_Def and QuestDiary hold scripts.
            Directory.CreateDirectory(Path.Combine(f.Envir, "MapQuest_Def"));
            Directory.CreateDirectory(Path.Combine(f.Envir, "Robot_def"));

            Assert.Equal("导出成功！", new SetConceal().executeXml(f.Mir200));

            Assert.Equal("[@main]\r\n#ACT\r\n;STARTPICKUP 1\r\n;SENDMSG 5 .RangeHarm 1\r\nmapmove 3 330 330\r\n;CHANGESTATE 1",
                f.ReadText("Envir/Market_Def/老兵-0.txt"));
            Assert.Equal(";CHANGESTATE 2", f.ReadText("Envir/QuestDiary/a.txt"));
            // Each command is recorded once, in the order first met; for SENDMSG only RangeHarm is
            // kept, without its dot.
            Assert.Equal("STARTPICKUP\r\nRangeHarm\r\nCHANGESTATE", f.ReadText("Envir/Data/脚本注释.txt"));
        }

        [Fact]
        public void JobsNameTheInputTheyMiss()
        {
            ServerFolder f = new ServerFolder();
            // On an empty tree each job must name the full path of its first missing text file.
            Assert.Equal("缺少" + Path.Combine(f.Envir, "ShopItemList.txt"), new SetShop().executeXml(f.Envir));
            Assert.Equal("缺少" + Path.Combine(f.Envir, "StartPoint.txt"), new SetSafePos().executeXml(f.Envir));
            Assert.Equal("缺少" + Path.Combine(f.Envir, "MerChant.txt"), new SetNpc().executeXml(f.Envir));
            Assert.Equal("缺少" + Path.Combine(f.Envir, "ItemRuleList.txt"), new SetGoods().executeXml(f.Envir));
            Assert.Equal("缺少" + Path.Combine(f.Mir200, "Exps.ini"), new SetLevel().executeXml(f.Mir200));

            f.Text("Envir/ShopItemList.txt", "3\t屠龙\t0\t1000|0");
            // A missing sheet is named by its file name only, and cfg_equip.xls is reported before
            // cfg_item.xls.
            Assert.Equal("缺少cfg_equip.xls", new SetShop().executeXml(f.Envir));
            f.Sheet("Envir/Data/cfg_equip.xls", new object[] { 101, "屠龙" });
            Assert.Equal("缺少cfg_item.xls", new SetShop().executeXml(f.Envir));
            f.Text("Envir/ItemRuleList.txt", "屠龙 1 0 0 1 0 0 0");
            // cfg_item.xls is still missing here, yet GameLogItemNameList.txt is the one reported,
            // so that file is checked first.
            Assert.Equal("缺少" + Path.Combine(f.Envir, "GameLogItemNameList.txt"), new SetGoods().executeXml(f.Envir));

            f.Text("Envir/ItemDescList.txt", "屠龙=250/攻击+10");
            Assert.Equal("缺少" + Path.Combine(f.Envir, "ItemDescTopList.txt"), new SetRemark().executeXml(f.Envir));
            Assert.Equal("缺少" + Path.Combine(f.Envir, "GroupItemList.txt"), new SetSuit().executeXml(f.Envir));
            f.Text("Envir/GroupItemList.txt", "1 2 圣战套 圣战头盔|圣战项链 1|0|3 10|0|5 0|7 套装已激活");
            Assert.Equal("缺少" + Path.Combine(f.Envir, "TzItemDescList.txt"), new SetSuit().executeXml(f.Envir));
            // A job stopped by a missing file must leave no output sheet behind.
            Assert.False(File.Exists(Path.Combine(f.Envir, "Data", "cfg_suit.xls")));
            f.Text("Exps.ini", "[Exp]", "Level1=100");
            Assert.Equal("缺少" + Path.Combine(f.Mir200, "LevelAbilitys0.ini"), new SetLevel().executeXml(f.Mir200));
        }

        [Fact]
        public void SheetJobsSkipBlankRows()
        {
            ServerFolder f = new ServerFolder();
            f.Text("Envir/ShopItemList.txt", "3\t屠龙\t0\t1000|0", "0\t金创药\t0\t50|3");
            f.Text("Envir/ItemRuleList.txt", "屠龙 1 0 0 1 0 0 0", "金创药 0 0 1 0 0 0 0");
            f.Text("Envir/GameLogItemNameList.txt", "屠龙");
            f.Text("Envir/ItemDescList.txt", "屠龙=250/攻击+10");
            f.Text("Envir/ItemDescTopList.txt", "金创药={恢复/FCOLOR=249}");
            f.Text("Envir/DzitemDescList.txt");
            // The null row leaves row 1 empty between the header and the data on row 2.
            f.Sheet("Envir/Data/cfg_equip.xls", new object[] { "//ver" }, null, new object[] { 101, "屠龙" });
            f.Sheet("Envir/Data/cfg_item.xls", new object[] { "//ver" }, null, new object[] { 201, "金创药" });

            Assert.Equal("导出成功！", new SetShop().executeXml(f.Envir));
            Assert.Equal("导出成功！", new SetGoods().executeXml(f.Envir));
            Assert.Equal("导出成功！", new SetRemark().executeXml(f.Envir));

            ISheet store = f.ReadSheet("Envir/Data/cfg_store.xls");
            AssertRow(store, 5, 1, 101, "屠龙");
            AssertRow(store, 6, 2, 201, "金创药");
            ISheet equip = f.ReadSheet("Envir/Data/cfg_equip.xls");
            // Goods and remarks must land on row 2, the row that holds the item, and the blank row
            // must be skipped.
            Assert.Equal("1|4", Cell(equip, 2, 17));
            Assert.Equal("1", Cell(equip, 2, 27));
            Assert.Equal("<攻击+10/FCOLOR=250#0>\\", Cell(equip, 2, 20));
            ISheet item = f.ReadSheet("Envir/Data/cfg_item.xls");
            Assert.Equal("3", Cell(item, 2, 17));
            Assert.Equal("<恢复/FCOLOR=249#1>\\", Cell(item, 2, 20));
        }

        [Fact]
        public void MapToLowerKeepsOneNamePerMapAndLongerNamesWhole()
        {
            ServerFolder f = new ServerFolder();
            f.Text("Map/比奇.map");
            // The same map name in two folders must get one new name in both places. 比奇城 starts
            // with 比奇 but must get a name of its own, not 比奇's new name followed by 城.
            f.Text("Map/a/比奇.map");
            f.Text("Map/b/比奇城.map");
            f.Text("Envir/MapInfo.txt", "[比奇 新手村]", "[比奇城 王城]");
            f.Text("Envir/Market_Def/比奇-比奇城.txt");

            Assert.Equal("修改成功！", new SetMapToLower().executeXml(f.Envir, Path.Combine(f.Mir200, "Map")));

            Dictionary<string, string> names = JsonConvert.DeserializeObject<Dictionary<string, string>>(f.ReadText("Envir/Data/地图小写.txt"));
            Assert.Equal(new[] { names["比奇"] + ".map" }, f.Names("Map/a"));
            Assert.Contains(names["比奇"] + ".map", f.Names("Map"));
            Assert.Equal(new[] { names["比奇城"] + ".map" }, f.Names("Map/b"));
            Assert.Equal("[" + names["比奇"] + " 新手村]\r\n[" + names["比奇城"] + " 王城]", f.ReadText("Envir/MapInfo.txt"));
            Assert.Equal(new[] { names["比奇"] + "-" + names["比奇城"] + ".txt" }, f.Names("Envir/Market_Def"));
        }
    }
}
