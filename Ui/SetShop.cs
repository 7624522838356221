/*
 * Builds cfg_store.xls from ShopItemList.txt and resolves each item name to a numeric id taken
 * from the existing cfg_equip.xls and cfg_item.xls. executeXml parses the text into rows holding
 * the tab value, name, price and cost type. SetIndexMes then fills nameDictionary from both
 * workbooks, and only after that is the output sheet written, because the row loop looks up every
 * item id in that dictionary. Each failure returns a message naming the missing or locked file
 * instead of the success text.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.IO;
using WpfApp1.tools;

namespace WpfApp1.Ui
{
    class SetShop
    {
        private string xmlPath;
        /// <summary>
        /// Maps item name to the id read from column 0 of the index workbooks; it stays null until
        /// SetIndexMes runs.
        /// </summary>
        public Dictionary<String, Double> nameDictionary;

        public String executeXml(string inPath)
        {
            this.xmlPath = Path.Combine(inPath, "Data");

            List<List<String>> shopItemList = new List<List<String>> { };
            string shopItemListPath = Path.Combine(inPath, "ShopItemList.txt");
            if (!File.Exists(shopItemListPath))
                return "缺少" + shopItemListPath;
            String[] shopItem = File.ReadAllText(shopItemListPath, System.Text.Encoding.Default).Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (String s in shopItem)
            {
                // Fields are tab-separated and field 3 must hold 'price|code', so '500|0' gives
                // price 500 and, through GetCostType, cost type 2.
                string[] shopItemArray = s.Split(new string[] { "\t" }, StringSplitOptions.RemoveEmptyEntries);
                string[] priceItem = shopItemArray[3].Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                String priceType=GetCostType(priceItem[1]);

                List<String> shopRow = new List<String> { shopItemArray[0], shopItemArray[1], priceItem[0],priceType};
                shopItemList.Add(shopRow);
            }

            String errPath = SetIndexMes();
            if(errPath != String.Empty)
                return errPath;

            String xmlName = "cfg_store.xls";
            String fileName = Path.Combine(xmlPath, xmlName);

            NPOIHelper npoiHelper = new NPOIHelper(fileName);
            npoiHelper.CreateXml("out");

            npoiHelper.setCellValue(0, 0, "//ver");
            npoiHelper.setCellValue(1, 0, "//日志");
            npoiHelper.setCellValue(2, 0, "//key");
            // Row 0 numbers the data columns 1 to 13 next to the '//ver' marker.
            for(int i=1;i<=13;i++)
                npoiHelper.setCellValue(0, i, i);

            npoiHelper.setCellValue(3, 0, "//id");
            npoiHelper.setCellValue(3, 1, "itemid");
            npoiHelper.setCellValue(3, 3, "costtype");
            npoiHelper.setCellValue(3, 4, "price");
            npoiHelper.setCellValue(3, 5, "nowprice");
            npoiHelper.setCellValue(3, 6, "btLeafType");
            npoiHelper.setCellValue(3, 7, "index");
            npoiHelper.setCellValue(3, 8, "showlaber");
            npoiHelper.setCellValue(3, 9, "isautouse");
            npoiHelper.setCellValue(3, 10, "condisId");
            npoiHelper.setCellValue(3, 11, "limitbuy");
            npoiHelper.setCellValue(3, 12, "requestID");
            npoiHelper.setCellValue(3, 13, "OnceCount");


            npoiHelper.setCellValue(4, 0, "序号，唯一id，不要删");
            npoiHelper.setCellValue(4, 1, "道具ID");
            npoiHelper.setCellValue(4, 2, "备注");
            npoiHelper.setCellValue(4, 3, "货币类型");
            npoiHelper.setCellValue(4, 4, "原价");
            npoiHelper.setCellValue(4, 5, "现在价格");
            npoiHelper.setCellValue(4, 6, "商品所在的页签(目前同页签的道具需要相邻排列)\n1：装饰 2：补给 3：强化  4：好友");
            npoiHelper.setCellValue(4, 7, "排序");
            npoiHelper.setCellValue(4, 8, "商品标签 \n1：热销 2：限购 3：限时 4：新品 5：折扣 6：特购");
            npoiHelper.setCellValue(4, 9, "购买后是否自动使用 0=否 1=是");
            npoiHelper.setCellValue(4, 10, "满足显示道具,触发脚本ID，[@CanShowShopItemXX]");
            npoiHelper.setCellValue(4, 11, "1=每日限购2=每周限购3=永久限购\n格式: 1#99 2#99 3#99");
            npoiHelper.setCellValue(4, 12, "可购买条件（配置条件表id)，[@CanBuyShopItemXX]");
            npoiHelper.setCellValue(4, 13, "每次最少买多少个#每次最多买多少个\n如: 1#1     每次最多买1个\n如: 10#20 每次最少买10个 最多20个");

            // Data starts at row 5, below the marker and header rows. The running index fills the
            // id, sort, show-script and buy-condition columns alike.
            int index = 1;
            foreach (List<String> sp in shopItemList)
            {
                int tempRow = index + 4;
                // The leaf value from field 0 goes to both the tab column and the label column.
                // Column 4 (price) is left empty, while the parsed price goes to column 5.
                Double leaftype = GetBtLeafType(sp[0]);
                // An unparseable cost type or price becomes 0.
                int.TryParse(sp[3],out int typeCom);
                int.TryParse(sp[2], out int priceVal);

                // A name absent from both workbooks leaves itemId at 0, and the row is still
                // written with id 0.
                this.nameDictionary.TryGetValue(sp[1], out Double itemId);
                npoiHelper.setCellValue(tempRow, 0, index);//序号
                npoiHelper.setCellValue(tempRow, 1, itemId);//道具ID
                npoiHelper.setCellValue(tempRow, 2, sp[1]);//备注
                npoiHelper.setCellValue(tempRow, 3, typeCom);//货币类型
                npoiHelper.setCellValue(tempRow, 5, priceVal);//现在价格
                npoiHelper.setCellValue(tempRow, 6, leaftype);//商品所在的页签(目前同页签的道具需要相邻排列)
                npoiHelper.setCellValue(tempRow, 7, index);//排序
                npoiHelper.setCellValue(tempRow, 8, leaftype);//商品标签
                npoiHelper.setCellValue(tempRow, 10, index);//满足显示道具,触发脚本ID，[@CanShowShopItemXX]
                npoiHelper.setCellValue(tempRow, 12, index);//可购买条件（配置条件表id)，[@CanBuyShopItemXX]
                // Each row gets the min#max purchase count 1#1.
                npoiHelper.setCellValue(tempRow, 13, "1#1");//每次最少买多少个#每次最多买多少个
                index++;
            }

            // Any exception while writing is reported as the file being in use.
            try
            {
                npoiHelper.WriteXml();
            }
            catch(Exception)
            {
                return fileName + " 被占用";
            }

            return "导出成功！";
        }

        /// <summary>
        /// Reads cfg_equip.xls and then cfg_item.xls, mapping the text of column 1 to the number in
        /// column 0. For a name found in both, the cfg_item.xls id wins because later rows
        /// overwrite earlier ones. A missing file returns a message with the file name only, not
        /// the full path.
        /// </summary>
        private String SetIndexMes()
        {
            int rowId = 0;
            nameDictionary = new Dictionary<String, Double> { };
            String idxName = "cfg_equip.xls";
            string idxPath = Path.Combine(xmlPath, idxName);
            if (!File.Exists(idxPath))
                return "缺少" + idxName;

            try
            {
                NPOIHelper npoiMyName = new NPOIHelper(idxPath);//定义一个用来导入Excel表对象 
                var sheetMyname = npoiMyName.ReadXml();//获取表对象 
                for (int i = 0; i <= sheetMyname.LastRowNum; i++)
                {
                    // rowId advances in step with i, so each pass reads row i; rows lacking either
                    // of the first two cells are skipped.
                    var rowMyName = sheetMyname.GetRow(rowId);
                    if (rowMyName != null && rowMyName.GetCell(0) != null && rowMyName.GetCell(1) != null)
                    {
                        string idStr = rowMyName.GetCell(0).ToString();
                        string nameStr = rowMyName.GetCell(1).ToString();
                        // Ids that are not numeric, such as those in header rows, are stored as 0
                        // under their row's column-1 text.
                        double.TryParse(idStr, out double id);
                        if (nameDictionary.TryGetValue(nameStr, out _))
                        {
                            nameDictionary[nameStr] = id;
                        }
                        else
                        {
                            nameDictionary.Add(nameStr, id);
                        }
                    }
                    rowId++;
                }
            }
            catch (Exception)
            {
                return idxPath + " 被占用";
            }

            idxName = "cfg_item.xls";
            idxPath = Path.Combine(xmlPath, idxName);
            if (!File.Exists(idxPath))
                return "缺少" + idxName;

            try
            {
                NPOIHelper npoiMyName = new NPOIHelper(idxPath);//定义一个用来导入Excel表对象 
                var sheetMyname = npoiMyName.ReadXml();//获取表对象 
                // rowId must be reset here because it still holds the row count from the first
                // workbook.
                rowId = 0;
                for (int i = 0; i <= sheetMyname.LastRowNum; i++)
                {
                    var rowMyName = sheetMyname.GetRow(rowId);
                    if (rowMyName != null && rowMyName.GetCell(0) != null && rowMyName.GetCell(1) != null)
                    {
                        string idStr = rowMyName.GetCell(0).ToString();
                        string nameStr = rowMyName.GetCell(1).ToString();
                        double.TryParse(idStr, out double id);
                        if (nameDictionary.TryGetValue(nameStr, out _))
                        {
                            nameDictionary[nameStr] = id;
                        }
                        else
                        {
                            nameDictionary.Add(nameStr, id);
                        }
                    }
                    rowId++;
                }
            }
            catch (Exception)
            {
                return idxPath + " 被占用";
            }

            return String.Empty;
        }

        /// <summary>
        /// Maps a numeric tab code n to floor(n/2)+1, so 0 and 1 give 1, 2 and 3 give 2, and 5
        /// gives 3; non-numeric input gives 0.
        /// </summary>
        private double GetBtLeafType(String typeNum)
        {
            if (double.TryParse(typeNum, out double typeLeaf))
            {
                return Math.Floor(typeLeaf / 2) + 1;
            }
            return 0;
        }

        /// <summary>
        /// Rewrites cost code 0 to 2 and 3 to 10; any other code, including unparsed text, passes
        /// through unchanged.
        /// </summary>
        private String GetCostType(string cost)
        {
            if (cost == "0")
            {
                return "2";
            }
            else if (cost == "3")
            {
                return "10";
            }
            return cost;
        }
    }
}
