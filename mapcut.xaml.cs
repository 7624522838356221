/*
 * Cuts an image into fixed-size PNG pieces and writes a binary .map file that describes the
 * image's cell grid. btn_command builds the output folder and calls Cropping, which records
 * rectangles of two by two cells (96 × 64 px), saves each as a numbered PNG in row-major order,
 * sets WidthCount and HeightCount, then calls saveMapFile. saveMapFile reads an obstacle list from
 * a JSON layer file, groups cells into 2×2 tiles numbered like the PNGs, and builds the file as
 * hex text in mapstring: a 52-byte header, then one 14-byte record per cell, emitted column by
 * column through selectindex. Every hex helper appends to the shared mapstring and returns it, so
 * assigning their result changes nothing; only the order of calls decides the byte layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

using System.IO;
using System.Windows.Interop;
using System.Drawing.Text;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using log4net;

namespace WpfApp1
{
    /// <summary>
    /// MapCut.xaml 的交互逻辑
    /// </summary>
    public partial class MapCut : Window
    {
        /// <summary>
        /// Pixel size of the source image, set by Cropping and read by saveMapFile to count PNG
        /// columns.
        /// </summary>
        int imgWidth;
        int imgHeight;
        /// <summary>
        /// Multiplier from cell to cropped piece. With 2, each PNG covers 2 × 2 cells, which
        /// matches the 2×2 tiles built in saveMapFile.
        /// </summary>
        private int Size_Cut = 2;
        /// <summary>
        /// Maps a tile number to the row-major cell indices it covers; rebuilt by each saveMapFile.
        /// </summary>
        private Dictionary<int, List<int>> PngMdx = new Dictionary<int, List<int>>();
        /// <summary>
        /// Cell size in pixels. Cropping also divides the image size by these to count the cells.
        /// </summary>
        private int cutwidth = 48;
        private int cutheight = 32;
        /// <summary>
        /// Hex text of the .map file, two characters per byte; every hex helper appends to it.
        /// </summary>
        private StringBuilder mapstring = new StringBuilder();
        /// <summary>
        /// Crop rectangles, in the order their PNGs are numbered; pointList holds the matching
        /// top-left corners.
        /// </summary>
        private System.Collections.ArrayList areaList = new System.Collections.ArrayList();
        private System.Collections.ArrayList pointList = new System.Collections.ArrayList();
        public string Map_Name;
        /// <summary>
        /// Static, so the layers read last are shared by every MapCut window.
        /// </summary>
        public static List<JsonLayer> jsonLayersList;
        /// <summary>
        /// Obstacle value for each row-major cell index, taken from the JSON. A value of 1 sets the
        /// 0x8000 flag in that cell's record.
        /// </summary>
        public List<int> obstacle;

        /// <summary>
        /// Whole cells across and down the image, rounded down.
        /// </summary>
        private int WidthCount;
        private int HeightCount;

        /// <summary>
        /// Shape that ReadJsonLayerInfo passes to Json.NET: a top-level "layers" array whose items
        /// may carry "data" and "properties".
        /// </summary>
        public class JsonData
        {
            public List<JsonLayer> layers { get; set; }
        }
        public class JsonLayer
        {
            public property properties { get; set; }
            public List<int> data { get; set; }
        }

        public class property
        {
            public int id { get; set; }
        }

        private string _fileNameWithoutExtension;
        private string _fileExtension;
        private string _fileDirectory;
        public MapCut()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// 获取按钮路径
        /// </summary>
        public string GetButton_Click(string path_dir)
        {
            // Returns path_dir unchanged when the dialog is not confirmed.
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.Description = "请选择文件夹";
            dialog.ShowNewFolderButton = true;
            dialog.SelectedPath = path_dir;
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                path_dir = dialog.SelectedPath.ToString();
            }

            return path_dir;
        }

        /// <summary>
        /// 获取输入文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void openinputfile(object sender, RoutedEventArgs e)
        {
            // Picker for the source image; on cancel textbox1 keeps its value.
            System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog();
            fileDialog.Title = "选择文件";
            fileDialog.Filter = "jpg文件|*.jpg|png文件|*.png|bmp文件|*.bmp|所有文件|*.*";
            fileDialog.FileName = this.textbox1.Text;
            fileDialog.FilterIndex = 1;
            fileDialog.Multiselect = false;
            fileDialog.RestoreDirectory = true;
            fileDialog.DefaultExt = "jpg";
            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
            {
                return;
            }
            this.textbox1.Text = fileDialog.FileName;
        }
        /// <summary>
        /// 获取图片导出目录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void openoutputfile(object sender, RoutedEventArgs e)
        {
            this.textbox2.Text = this.GetButton_Click(this.textbox2.Text);
        }
        /// <summary>
        /// 执行按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_command(object sender, RoutedEventArgs e)
        {
            label_des.Visibility = Visibility.Visible;
            // Sleep blocks the UI thread for one second, and DoEvents then processes pending
            // messages before the long crop runs.
            System.Threading.Thread.Sleep(1000);
            
            System.Windows.Forms.Application.DoEvents();
            string filename = this.textbox1.Text.Substring(this.textbox1.Text.LastIndexOf("\\") + 1, this.textbox1.Text.LastIndexOf(".") - this.textbox1.Text.LastIndexOf("\\") - 1);
            string fileext = this.textbox1.Text.Substring(this.textbox1.Text.LastIndexOf(".") + 1, this.textbox1.Text.Length - this.textbox1.Text.LastIndexOf(".")- 1);
            
            // Pieces go into a subfolder named from the object-type box text followed by the id
            // text.
            string foldername = this.obj_checkbox.Text + this.textbox_id.Text;
            string path = System.IO.Path.Combine(this.textbox2.Text, foldername);
             // Pieces are cutwidth × Size_Cut by cutheight × Size_Cut, which is 96 × 64 px with
             // the current values.
             this.Cropping(this.textbox1.Text, this.cutwidth * Size_Cut, this.cutheight * Size_Cut, path);
            MessageBox.Show("完成切割！");
            label_des.Visibility = Visibility.Hidden;
        }

        private void window_close(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Environment.Exit(0);
        }

        private void back_event(object sender, RoutedEventArgs e)
        {
            MainWindow MainWin = new MainWindow();
            MainWin.Show();
            this.Hide();
        }
        #region 图片处理
        /// <summary>
        /// 图片切割
        /// </summary>
        /// <param name="inputImgPath">输入图片源</param>
        /// <param name="cropWidth">切割宽度</param>
        /// <param name="cropHeight">切割高度</param>
        /// <param name="savePath">切割保存路径</param>
        public void Cropping(string inputImgPath, int cropWidth, int cropHeight, string savePath)
        {
            // Both lists are cleared so that a second run starts numbering at 000000 again.
            areaList.Clear();
            pointList.Clear();
            _fileNameWithoutExtension = Path.GetFileNameWithoutExtension(inputImgPath);
            _fileExtension = Path.GetExtension(inputImgPath);
            _fileDirectory = Path.GetDirectoryName(inputImgPath);
            var imgSource = System.Drawing.Image.FromFile(inputImgPath);
            imgWidth = imgSource.Width;
            imgHeight = imgSource.Height;
            // The cell counts use the cutwidth × cutheight cell, not cropWidth and cropHeight.
            WidthCount = imgWidth / cutwidth;
            HeightCount = imgHeight / cutheight;
            // Piece counts round up so that a partial piece covers the right and bottom edges. A
            // width of 200 with 96 px pieces gives 3 columns, while WidthCount is 200 / 48 = 4.
            int width = (int)Math.Ceiling(imgWidth * 1.0 / (cropWidth * 1.0));
            int height = (int)Math.Ceiling(imgHeight * 1.0 / (cropHeight * 1.0));
            if (!Directory.Exists(savePath))
                Directory.CreateDirectory(savePath);
            for (int h = 0; h < height; h++)
            {
                for (int w = 0; w < width; w++)
                {
                    try
                    {
                        int x = w * cropWidth;
                        int y = h * cropHeight;
                        // Edge pieces are clipped to the image: in the 200 px example the third
                        // column starts at x = 192 and is 8 px wide.
                        int cropActualWidth = x + cropWidth > imgWidth ? imgWidth - x : cropWidth;
                        int cropActualHeight = y + cropHeight > imgHeight ? imgHeight - y : cropHeight;
                        System.Drawing.Rectangle area = new System.Drawing.Rectangle(x, y, cropActualWidth, cropActualHeight);
                        pointList.Add(new ValueTuple<int, int>(x, y));

                        areaList.Add(area);
                    }
                    catch (Exception ex)
                    {
						MessageBox.Show("错误1："+ex.Message);
                    }
                }
            }

            for (int loop = 0; loop < areaList.Count; loop++)
            {
                try
                {
                    System.Drawing.Rectangle rect = (System.Drawing.Rectangle)areaList[loop];
                    // Each file is named with its piece index padded to six digits, so the eighth
                    // piece is 000007.png. saveMapFile numbers its tiles in the same order.
                    string result_jpgfilename = System.IO.Path.Combine(savePath, string.Format("{0:D6}", loop) + ".png");
                    // The target is 24-bit RGB, so any transparency in the source is lost in the
                    // PNG.
                    System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(rect.Width, rect.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                    System.Drawing.Graphics bmpGraphics = System.Drawing.Graphics.FromImage(bmp);
                    bmpGraphics.DrawImage(imgSource, new System.Drawing.Rectangle(0,0, rect.Width, rect.Height), rect, System.Drawing.GraphicsUnit.Pixel);
                    bmpGraphics.Save();
                    bmp.Save(result_jpgfilename, System.Drawing.Imaging.ImageFormat.Png);
                    bmp.Dispose();
                }
                catch (Exception ex)
                {
					// A failure on one piece is reported and the loop goes on to the next piece.
					MessageBox.Show("错误2："+ex.Message);
                }
            }
            imgSource.Dispose();
            // Runs only after every piece is written, and reads WidthCount, HeightCount and
            // imgWidth set above.
            this.saveMapFile();
        }
        #endregion
        #region "生成文件流"
        private void saveMapFile()
        {
            jsonLayersList = new List<JsonLayer>();
            // A null result becomes an empty list, so the loop below runs zero times and obstacle
            // stays null.
            jsonLayersList = ReadJsonLayerInfo(this.textbox3.Text) ?? new List<JsonLayer>();
            // Reset so that a list from an earlier run is not reused. The loop keeps the data of
            // the last layer that has any.
            obstacle = null;
            /////添加数据
            foreach (JsonLayer item in jsonLayersList)
            {
                if (item.data != null)
                {
                    obstacle = item.data;
                }
            }
            // No JSON file, an unreadable one, or no layer with data gives no obstacle list.
            if (obstacle == null)
            {
                MessageBox.Show("读取json文件失败!");
                label_des.Visibility = Visibility.Hidden;
                return;
            }
            Console.WriteLine("obstacle == " + obstacle.Count);
            // An empty name box keeps the Map_Name of an earlier run.
            if (this.textbox_name.Text.Length > 0)
            {
                Map_Name = this.textbox_name.Text;
            }
            mapstring = new StringBuilder();
            // Header: width and height counts as 2-byte little-endian values, then 16 bytes of
            // fixed text, then 8 bytes of today's date string. With the bytes below this makes
            // 2+2+16+8+2+22 = 52.
            mapstring = IntConvertHex(this.WidthCount);
            mapstring = IntConvertHex(this.HeightCount);
            mapstring = ToHexStr("YSCQMapTilesInfo");
            mapstring = DataConvertToHex(DateTime.Now.ToShortDateString());
            //第28，29两个字节是固定的为：0202
            mapstring.Append("0202");
            //30-54固定为0
            byte[] buf = new byte[23];
            // 22 zero bytes bring the header to 52; the last element of buf is never written.
            for (int i = 0; i < 22; i++)
            {
                mapstring.Append(buf[i].ToString("x2"));
            }
            //根据图片大小，条记录所在图片的索引位置

            this.PngMdx.Clear();
            int tileNumber = 0;
            int cellIndex = 0;
            // Only cells in an even row and even column start a tile, so tile numbers follow the
            // row-major order used for the PNG names. Each tile row starts at its row of PNGs,
            // which may hold one more PNG than tile starts when the image has a partial cell at
            // the right edge. A tile lists its top-left cell, plus the right, lower and diagonal
            // neighbours that exist. With WidthCount 4, tile 0 covers cells 0, 1, 4 and 5.
            int pngColumns = (int)Math.Ceiling(imgWidth * 1.0 / (cutwidth * Size_Cut));
            for (int i = 0; i < this.HeightCount; i++)
            {
                if (i % 2 == 0)
                {
                    tileNumber = i / 2 * pngColumns;
                }
                for (int j = 0; j < this.WidthCount; j++)
                {
                    if (i % 2 == 0 && j % 2 == 0)
                    {
                        this.PngMdx.Add(tileNumber, new List<int>());
                        this.PngMdx[tileNumber].Add(cellIndex);
                        //边上没有相邻格子时不添加
                        if (j + 1 < this.WidthCount)
                        {
                            this.PngMdx[tileNumber].Add(cellIndex + 1);
                        }
                        if (i + 1 < this.HeightCount)
                        {
                            this.PngMdx[tileNumber].Add(cellIndex + this.WidthCount);
                        }
                        if (i + 1 < this.HeightCount && j + 1 < this.WidthCount)
                        {
                            this.PngMdx[tileNumber].Add(cellIndex + this.WidthCount + 1);
                        }
                        tileNumber++;
                    }
                    cellIndex++;
                }
            }
            //查找索引到对应的URL
            Dictionary<int, bool> isNewTile = new Dictionary<int, bool>();
            // Outer loop over columns, inner over rows, so records are written column by column.
            // Cell j * WidthCount + i is row j, column i, so with WidthCount 4 the order starts 0,
            // 4, 8. Each cell lies in exactly one tile, so each gets one selectindex call, and the
            // scan over all tiles makes the cost grow with cells times tiles.
            for (int i = 0; i < this.WidthCount; i++)
            {
                for (int j = 0; j < HeightCount; j++)
                {
                    foreach (KeyValuePair<int, List<int>> item in this.PngMdx)
                    {
                        foreach (int cell in item.Value)
                        {
                            //WidthCount 是图片的总宽度,H就是总的OBJ序列号计数，  求余即可得出坐标系
                            if ((cell == j * this.WidthCount + i))
                            {
                                //读取是否是新的图片，如果是重复的就改为false,这样方便图片资源切割
                                if (isNewTile.ContainsKey(item.Key))
                                {
                                    isNewTile[item.Key] = false;
                                }
                                else
                                {
                                    isNewTile.Add(item.Key, true);
                                }
                                this.selectindex(item.Key, cell, isNewTile[item.Key]);

                            }
                        }
                    }
                }
            }
            Console.WriteLine(string.Format("mapstring ==== {0}  width = {1}  height = {2} ", mapstring.Length / 2, this.WidthCount, this.HeightCount));
            // Without the 52-byte header, every cell must have one 14-byte record. For 100 cells,
            // (52 + 1400 - 52) / 100 = 14.
            if ((mapstring.Length / 2 - 52) / (this.WidthCount * this.HeightCount) != 14)
            {
                // Every record is a whole 14 bytes, so the check passes only when no cell was
                // skipped. selectindex writes nothing for a cell whose index lies beyond the
                // obstacle list.
                MessageBox.Show("生成map文件失败!");
                label_des.Visibility = Visibility.Hidden;
                return;
            }
            // The .map file goes directly in the chosen output folder, next to the piece
            // subfolder.
            string mapPath = System.IO.Path.Combine(this.textbox2.Text, this.Map_Name + ".map");
            if (!File.Exists(mapPath))
            {
                File.Create(mapPath).Close();
            }
            FileStream fileStream = new FileStream(mapPath, FileMode.Create, FileAccess.Write);
            // Each pair of hex characters is parsed back into one byte, so "2c" becomes 44.
            for (int i = 0; i < mapstring.Length; i += 2)
            {
                fileStream.WriteByte(System.Convert.ToByte(mapstring.ToString().Substring(i, 2), 16));
            }
            fileStream.Close();
        }
        /// <summary>
        /// Appends the 14-byte record for one cell, with a layout chosen by the object-type box.
        /// The tile value is tileNumber + 1 on a tile's first cell and 0 on its other cells, with
        /// 0x8000 added where the obstacle value is 1. For example, tile 3 blocked on its first
        /// cell gives 0x8004, written as "0480". The value is followed by 8 single bytes, one of
        /// which is the id box value minus one.
        /// </summary>
        private void selectindex(int tileNumber, int ob_index, bool isnew)
        {
            //角色
            if (this.obj_checkbox.SelectedIndex == 0)
            {
                try
                {
                    if (obstacle.Count > ob_index)
                    {
                        this.mapstring = IntConvertHex(0);
                        this.mapstring = IntConvertHex(0);
                        if (obstacle[ob_index] == 1)
                        {
                            if (isnew)
                            {
                                this.mapstring = IntConvertHex(tileNumber + 1 | 0X8000);
                            }
                            else
                            {
                                this.mapstring = IntConvertHex(0X8000);
                            }
                        }
                        else
                        {
                            if (isnew)
                            {
                                this.mapstring = IntConvertHex(tileNumber + 1);
                            }
                            else
                            {
                                this.mapstring = IntConvertHex(0);
                            }
                        }
                        for (int i = 0; i < 8; i++)
                        {
                            if (i == 4)
                            {
                                // Only the low byte of id − 1 is kept, so both id 1 and id 257
                                // write 00.
                                mapstring = byteConvertHex(Int32.Parse(this.textbox_id.Text.ToString()) - 1);
                            }
                            else
                            {
                                mapstring = byteConvertHex(0);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
					MessageBox.Show("错误3:"+ex.Message);
                }

            }
            //怪物
            else if (this.obj_checkbox.SelectedIndex == 1)
            {
                try
                {
                    if (obstacle.Count > ob_index)
                    {
                        if (obstacle[ob_index] == 1)
                        {
                            if (isnew)
                            {
                                this.mapstring = IntConvertHex(tileNumber + 1 | 0X8000);
                            }
                            else
                            {
                                this.mapstring = IntConvertHex(0X8000);
                            }
                        }
                        else
                        {
                            if (isnew)
                            {
                                this.mapstring = IntConvertHex(tileNumber + 1);
                            }
                            else
                            {
                                this.mapstring = IntConvertHex(0);
                            }
                        }

                        this.mapstring = IntConvertHex(0);
                        this.mapstring = IntConvertHex(0);
                        for (int i = 0; i < 8; i++)
                        {
                            if (i == 6)
                            {
                                mapstring = byteConvertHex(Int32.Parse(this.textbox_id.Text.ToString()) - 1);
                            }
                            else
                            {
                                mapstring = byteConvertHex(0);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
					MessageBox.Show("错误3:"+ex.Message);
                }

            }
            //NPC
            else if (this.obj_checkbox.SelectedIndex == 2)
            {
                try
                {
                    if (obstacle.Count > ob_index)
                    {
                        this.mapstring = IntConvertHex(0);
                        if (obstacle[ob_index] == 1)
                        {
                            if (isnew)
                            {
                                this.mapstring = IntConvertHex(tileNumber + 1 | 0X8000);
                            }
                            else
                            {
                                this.mapstring = IntConvertHex(0X8000);
                            }
                        }
                        else
                        {
                            if (isnew)
                            {
                                this.mapstring = IntConvertHex(tileNumber + 1);
                            }
                            else
                            {
                                this.mapstring = IntConvertHex(0);
                            }

                        }
                        this.mapstring = IntConvertHex(0);
                        for (int i = 0; i < 8; i++)
                        {
                            if (i == 7)
                            {
                                mapstring = byteConvertHex(Int32.Parse(this.textbox_id.Text.ToString()) - 1);
                            }
                            else
                            {
                                mapstring = byteConvertHex(0);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
					MessageBox.Show("错误3:"+ex.Message);
                }
            }
        }

        /// <summary>
        /// Deserialises JSON text into a string-keyed dictionary with JavaScriptSerializer; any
        /// failure is rethrown as a plain Exception that carries only the message.
        /// </summary>
        private Dictionary<string, object> JsonToDictionary(string jsonData)
        {
            System.Web.Script.Serialization.JavaScriptSerializer jss = new System.Web.Script.Serialization.JavaScriptSerializer();
            try
            {
                return jss.Deserialize<Dictionary<string, object>>(jsonData);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Returns the file's layers array, or null when reading or parsing throws. This covers a
        /// missing file, and also a document with no layers, where the Count access throws.
        /// </summary>
        public static List<JsonLayer> ReadJsonLayerInfo(string path)
        {
                
            try
            {
                StreamReader sr = File.OpenText(path);
                JsonData jsonData = JsonConvert.DeserializeObject<JsonData>(sr.ReadToEnd());
                for (int i = 0; i < jsonData.layers.Count; i++)
                {
                }
                sr.Dispose();
                sr.Close();
                return jsonData.layers;
            }
            catch (Exception e)
            {
                Console.WriteLine("e === "+e.Message);
                return null;
            }
            
        }
        /// <summary>
        /// This and byteConvertHex append the low byte of value as two hex digits, so 300 gives
        /// "2c".
        /// </summary>
        private StringBuilder ConvertHex(int value)
        {
            byte[] buf = new byte[1];
            buf[0] = (byte)((value) & 0xff);
            mapstring.Append(buf[0].ToString("x2"));
            return mapstring;
        }
        private StringBuilder byteConvertHex(int value)
        {
            byte[] buf = new byte[1];
            buf[0] = (byte)((value) & 0xff);
            for (int i = 0; i < buf.Length; i++)
            {
                mapstring.Append(buf[i].ToString("x2"));
            }
            return mapstring;
        }
        /// <summary>
        /// Appends value as two bytes, low byte first: 300 (0x012C) gives "2c01". Only the low 16
        /// bits are kept.
        /// </summary>
        private StringBuilder IntConvertHex(int value)
        {
            byte[] buf = new byte[2];
            buf[0] = (byte)((value) & 0xff);
            buf[1] = (byte)((value >> 8) & 0xff);

            for (int i = 0; i < buf.Length; i++)
            {
                mapstring.Append(buf[i].ToString("x2"));
            }
            return mapstring;
        }

        /// <summary>
        /// 字符串转字节数组
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static byte[] ToByteArray(String text)
        {
            // Uses the platform's default encoding, so how non-ASCII text comes out depends on the
            // system code page.
            return System.Text.Encoding.Default.GetBytes(text);
        }
        private StringBuilder ToHexStr(string str)
        {
            /****
             * 循环输出数组里的字节数据
                        */
            byte[] buf = ToByteArray(str);

            if (buf != null)
            {
                // Writes exactly the first 16 bytes; a shorter string throws
                // IndexOutOfRangeException.
                for (int i = 0; i < 16; i++)
                {
                    mapstring.Append(buf[i].ToString("x2"));
                }
            }

            return mapstring;
        }
        private StringBuilder DataConvertToHex(string str)
        {
            /****
             * 循环输出数组里的字节数据
            */
            byte[] buff = System.Text.Encoding.Default.GetBytes(str);
            // Writes exactly the first 8 bytes of the date text. Their content depends on the
            // culture's short date format, and a shorter string throws.
            for (int i = 0; i < 8; i++)
            {
                mapstring.Append(buff[i].ToString("x2"));
            }
            return mapstring;
        }
        #endregion

        /// <summary>
        /// Picker for the JSON layer file; cancelling returns the current textbox3 text.
        /// </summary>
        public string SelectFileWpf()
        {
            System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog();
            fileDialog.Title = "选择文件";
            fileDialog.Filter = "Json文件|*.json";
            fileDialog.FileName = this.textbox3.Text;
            fileDialog.FilterIndex = 1;
            fileDialog.Multiselect = false;
            fileDialog.RestoreDirectory = true;
            fileDialog.DefaultExt = "json";
            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
            {
                return this.textbox3.Text;
            }
            return fileDialog.FileName;
        }
        private void select_json(object sender, RoutedEventArgs e)
        {
            this.textbox3.Text = this.SelectFileWpf();                          
        }
    }

}
