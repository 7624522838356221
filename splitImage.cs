/*
 * Splits a folder of numbered frame images into named action files, driven by a config.json in
 * that folder. RunSplit resets the shared static lists, reads the config into static fields,
 * counts images, then uses splitByNormal (repeating packs) or splitBySpecial (one pass). Both
 * funnel into splitActions, which copies each frame to its output name. If a Placements folder
 * exists, splitActions also collects each frame's offsets, tagged with the MD5 of the copied file,
 * for offsets.txt. A set of cropping helpers fits PNGs to one shared bounding box. ImageInfo holds
 * one image's size, offsets and colour-depth metadata.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Resources;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using Newtonsoft.Json;
using Microsoft.Extensions.Configuration;
namespace WpfApp1
{
    class splitImage
    {

        /// <summary>
        /// Json.NET fills these properties from the config keys of the same names. gender_support
        /// and Special_tag are strings later parsed with int.Parse, while start_img is a plain int.
        /// </summary>
        public class Data
        {
            public string gender_support { get; set; }
            public string Special_tag { get; set; }
            public string image_format { get; set; }
            public int start_img { get; set; }
            public List<Action> actions { get; set; }
        }

        /// <summary>
        /// Every field is a string. splitActions parses start, frame, skip, dir, no_act_name and
        /// ignore_offset with int.Parse, so a non-numeric value throws. ReadJsonAction turns a
        /// missing dir into "" and missing flags into "0".
        /// </summary>
        public class Action
        {
            public string start { get; set; }
            public string frame { get; set; }
            public string skip { get; set; }
            public string output { get; set; }
            public string dir { get; set; }
            public string no_act_name { get; set; }
            public string ignore_offset { get; set; }
        }
        /// <summary>
        /// Each entry is one multi-line block: the MD5 of a copied frame, then the lines of its
        /// placement file. RunSplit replaces this list at the start of each run.
        /// </summary>
        public static List<string> offsets_map = new List<string>();
        public static bool gender_support = false;
        public static bool Special_tag = false;
        // 对于没有映射文件的图片，记录下来
        public static List<string> NoTxtList;
        public static string[] action_keys = { "start", "frame", "skip", "output" };
        /// <summary>
        /// Composite format for the numeric part of an input file name: "{0:D6}" turns index 12
        /// into "000012". ReadJsonFormat sets it from the config on each run, "{0:D6}" when the
        /// config has none.
        /// </summary>
        public static string img_name_format = "{0:D6}";
        /// <summary>
        /// RunSplit sets this on each run; a config with start_img 0 or no start_img gives 0.
        /// </summary>
        public static int start_img_id = 0;
        /// <summary>
        /// Set from config.json by RunSplit. Like the other statics, it is shared by every
        /// instance, so runs overlap if started together.
        /// </summary>
        public static List<Action> actions;
        /// <summary>
        /// An instance field that is never cleared. A failure message set by safe_copyfile survives
        /// to the end of RunSplit, because the `result ??` there keeps it, and it also carries into
        /// later runs on the same instance.
        /// </summary>
        public string result ;
        /// <summary>
        /// This is the same folder name that ImageLibraries writes placement text files into.
        /// </summary>
        public static string offset_dir_name = "Placements";

        #region 声明配置文件
        public static IConfiguration Configuration { get; set; }
        public static object JsonMapper { get; private set; }
        #endregion


        public void Main(string[] args)
        {
        }


        /// <summary>
        /// Output goes to output_path1\&lt;last name of input_path&gt;. That folder is deleted and
        /// recreated before the config is checked, so even a failed run leaves it empty. A deletion
        /// failure is only logged to the console. The config keys are applied in a fixed order, and
        /// actions must be loaded before either split method runs.
        /// </summary>
        public string RunSplit(string input_path, string output_path1, out string output_dir,  out string noTxtStr)
        {


           
           
            string file_name = Path.GetFileNameWithoutExtension(input_path);
            string output_path = Path.Combine(output_path1, file_name);
            output_dir = output_path;
            noTxtStr = string.Empty;
            NoTxtList = new List<string>();
            offsets_map = new List<string>();
            // 重建输出目录
            try
            {
                if (Directory.Exists(output_path))
                {
                    Directory.Delete(output_path, true);
                }
                Directory.CreateDirectory(output_path);
            }
            catch (Exception e)
            {
                Console.WriteLine("文件夹被占用");
            }

           
            // 读取json配置
            string json_path = Path.Combine(input_path, "config.json");

            if (!File.Exists(json_path))
            {

                result = "执行失败，导入目录中没有config.json文件！";
                return result;
            }
            actions = ReadJsonAction(json_path);
            gender_support = ReadJsonSupport(json_path);
            img_name_format = ReadJsonFormat(json_path);
            start_img_id = ReadJsonStart_img(json_path);
            Special_tag = ReadJsonSpecial(json_path);


            int png_count;
           
            // 判断是否需要拆分offset数据
            bool offset_support = checkInputPathRes(input_path, out png_count);
            // png_count covers both .png and .bmp files in the top folder only.
            if(png_count <= 0)
            {
                result = "执行失败，文件夹中没有图片！";
                return result;
            }

            bool is_split_by_normal = !(Special_tag);
            Console.WriteLine("is_split_by_normal ==== " + Special_tag);
            //根据配置参数进行拆分
            if (is_split_by_normal)
                splitByNormal(actions, input_path, output_path, offset_support, png_count);
            else
                splitBySpecial(actions, input_path, output_path, offset_support);

           
            //写入offsets文件
            if (offset_support)
            {
                string offset_file_path = Path.Combine(output_path, "offsets.txt");
                SaveOffsets(offset_file_path);
            }
            // Each missing path is followed by a newline, so the string ends with one.
            if (NoTxtList.Count > 0)
            {
                noTxtStr = NoTxtList.Aggregate("", (current, txtStr) => current + txtStr + "\n");
            }
            result = result ?? "执行成功";
            return result;
        }

        /// <summary>
        /// 保存offsets的信息到文件
        /// </summary>
        /// <param name="file_path"></param>
        private void SaveOffsets(string file_path)
        {
            try
            {
                // Create empties an existing file first. Any write error is swallowed and leaves a
                // partial file.
                FileStream fs = new FileStream(@file_path, FileMode.Create);
                StreamWriter sw = new StreamWriter(fs);

                foreach (string s in offsets_map)
                {
                    sw.WriteLine(s);
                    sw.Flush();
                }
                //关闭流
                sw.Close();
                fs.Close();

            }
            catch
            {
               
            }
        }

        /// <summary>
        /// A missing source records a failure message in result and skips the copy. An existing
        /// destination is overwritten.
        /// </summary>
        public void safe_copyfile(string file_input_path,string file_output_path)
        {
            DirectoryInfo parent_fodler = new DirectoryInfo(@file_output_path);
            if (!File.Exists(file_input_path))
            {
                result = "执行失败，导入目录错误";
                return;
            }
            File.Copy(@file_input_path, @file_output_path, true);
        }

        /// <summary>
        /// Folds one image's opaque bounds into a running crop box. left and right hold the
        /// leftmost and rightmost opaque columns; top and bottom hold the top and bottom rows. The
        /// new box is the union of the old box (none while its size is 0 or less) and this image's
        /// opaque pixels, last column and row included. Example: opaque columns 10..30 give an
        /// offsetX of at most 10 and a right edge of at least 31. This method disposes img.
        /// </summary>
        public static void GetPngSize(Image img, int minoffsetX, int minoffsetY, int maxwidth, int maxheight, out int width, out int height, out int offsetX, out int offsetY)
        {

            Bitmap bitmap = new Bitmap(img);

            // These start at 480 so the first opaque pixel replaces them. An image with no opaque
            // pixel has a right edge of 1 and an offset of 480, so a running box stays as it was.
            int left = 480;
            int top = 480;
            int bottom = 0;
            int right = 0;

            // GetPixel is called once per pixel, so the cost grows with width × height.
            for (int i = 0; i < img.Height; i++)
            {
                for (int j = 0; j < img.Width; j++)
                {
                    Color color = bitmap.GetPixel(j, i);

                    if (color.A != 0)
                    {
                        left = j <= left ? j : left;
                        top = i <= top ? i : top;
                        right = j >= right ? j : right;
                        bottom = i >= bottom ? i : bottom;
                    }
                }
            }

            bitmap.Dispose();
            img.Dispose();

            offsetX = minoffsetX < left ? minoffsetX : left;
            offsetY = minoffsetY < top ? minoffsetY : top;
            // Trace: a running box with minoffsetX 5 and maxwidth 20 ends at column 25. An image
            // whose last opaque column is 30 gives right + 1 = 31 > 25, so width = 31 − offsetX.
            // On the first call, maxwidth 0 skips the old box entirely.
            width = (maxwidth > 0 && minoffsetX + maxwidth > right + 1 ? minoffsetX + maxwidth : right + 1) - offsetX;
            height = (maxheight > 0 && minoffsetY + maxheight > bottom + 1 ? minoffsetY + maxheight : bottom + 1) - offsetY;

        }

        /// <summary>
        /// Copies the region offsetX, offsetY, width × height to position 0,0 of a new transparent
        /// bitmap, then overwrites fromImagePath with it as a PNG. Parts of the region outside the
        /// source stay transparent.
        /// </summary>
        public void CaptureImage(string fromImagePath, int offsetX, int offsetY, int width, int height)
        {
            string file_name = Path.GetFileName(fromImagePath);

            Image img = Image.FromFile(fromImagePath);


            Bitmap bmpTarget = new Bitmap(width, height);

            Graphics graphics = Graphics.FromImage(bmpTarget);

            graphics.Clear(Color.Transparent);
            
            graphics.DrawImage(
                image: img,
                x: 0,
                y: 0,
                srcRect: new Rectangle(
                    x: offsetX,
                    y: offsetY,
                    width: width,
                    height: height),

                srcUnit: GraphicsUnit.Pixel);

            bmpTarget.MakeTransparent(Color.Transparent);

            // Image.FromFile keeps the file locked until the image is disposed, so this must come
            // before File.Delete.
            img.Dispose();

            File.Delete(fromImagePath);

            bmpTarget.Save(fromImagePath, System.Drawing.Imaging.ImageFormat.Png);
            graphics.Dispose();
            bmpTarget.Dispose();

        }

        /// <summary>
        /// Runs two passes over the top-level PNGs in path. The first folds each file's opaque
        /// bounds into one box, starting from size 0 and offset 480, so an offset never exceeds
        /// 480. The second crops every file to that box, giving all frames the same size and the
        /// same shift.
        /// </summary>
        private void create_png(string path)
        {

            int width = 0;
            int height = 0;
            int offsetX = 480;
            int offsetY = 480;

            DirectoryInfo folder = new DirectoryInfo(path);

            FileInfo[] FileStore = folder.GetFiles("*.png");// 获取当前文件夹下的所有png文件；

            Console.WriteLine("path ----------------- "+path);
            foreach (FileInfo file in FileStore)
            {

                using (FileStream fs = new FileStream(file.FullName, FileMode.Open))
                {
                    GetPngSize(Image.FromStream(fs), offsetX, offsetY, width, height, out width, out height, out offsetX, out offsetY);
                    fs.Close();
                }
            }
            Console.WriteLine("offsetX, offsetY,width, height = "+ offsetX + " "+ offsetY + " " + width + " "+ height);
            foreach (FileInfo file in FileStore)
            {

                CaptureImage(file.FullName, offsetX, offsetY, width, height);
            }
        }


        /// <summary>
        /// 拆分各个动作段
        /// </summary>
        /// <param name="actions"></param>
        /// <param name="input_path"></param>
        /// <param name="pack_output_path"></param>
        /// <param name="offset_support"></param>
        /// <param name="begin_frame"></param>
        public void splitActions(List<Action> actions, string input_path, string pack_output_path, bool offset_support,int begin_frame)
        {
            // For each action, the method loops over dir_count directions × frame frames. Each
            // source index is begin_frame + start + d·(frame + skip) + f. Example: begin 0, start
            // 0, frame 6, skip 2 gives direction 1 frame 0 the index 8. With output "out", that
            // frame is named "out_1_0000.png", or "10000.png" when no_act_name is 1.
            foreach (Action action in actions)
            {

                int start = int.Parse(action.start);
                // 帧数
                int frame = int.Parse(action.frame);
                int skip = int.Parse(action.skip);
                string output = action.output.Trim('"');
                string output_path = Path.Combine(pack_output_path, output);

                // In special mode, each action's folder is nested under a folder named after its
                // start index.
                if(Special_tag)
                    output_path = Path.Combine(Path.Combine(pack_output_path, start.ToString()), output);
                    
                safe_mkdir(output_path);
                //动作方向数
                int dir_count = 8;
                // An empty dir, which is also how ReadJsonAction fills a missing one, keeps the
                // default of 8 directions.
                if (action.dir.Length > 0)
                {
                    dir_count = int.Parse(action.dir);
                }
                string out_name_format = "{0}_{1:G}_{2:D4}.png";
                bool no_act_name = false;
                if (int.Parse(action.no_act_name) == 1)
                {
                    out_name_format = "{0:G}{1:D4}.png";
                    no_act_name = true;

                }
                bool ignore_offset = false;
                if (int.Parse(action.ignore_offset) == 1)
                {
                    ignore_offset = true;

                }
                string img_name = "";

                for (int d = 0; d < dir_count; d++)
                {
                    for (int f = 0; f < frame; f++)
                    {
                        int pic_index = begin_frame + start + d * (frame + skip) + f;
                        //图片名称
                        string pic_name = string.Format(img_name_format + ".png", pic_index);


                        if (no_act_name)
                        {
                            img_name = string.Format(out_name_format, d, f);
                        }
                        else
                        {
                            img_name = string.Format(out_name_format, output, d, f);
                        }



                        //图片输出绝对路径
                        string img_output_path = Path.Combine(output_path, img_name);

                        //图片输入绝对路径
                        string img_input_path = Path.Combine(input_path, pic_name);
                        string offset_input_path = "";

                        // 安全复制文件
                        safe_copyfile(img_input_path, img_output_path);
                        //处理offset
                        if (offset_support && !ignore_offset)
                        {
                            string offset_dir_path = Path.Combine(input_path, offset_dir_name);
                            
                            // The placement file uses the same padded number with .txt, and lives
                            // in the input's Placements folder.
                            string offset_name = string.Format(img_name_format + ".txt", pic_index);

                            offset_input_path = Path.Combine(offset_dir_path, offset_name);
                            handle_offset(img_output_path, offset_input_path);
                        }

                    }
                }
            }

        }

        /// <summary>
        /// 计算MD5
        /// </summary>
        /// <param name="png_path"></param>
        /// <returns></returns>
        private String CalcMD5(string png_path)
        {
            try
            {
                FileStream file = new FileStream(@png_path, FileMode.Open, FileAccess.Read, FileShare.Read);
                System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
                string md5Str = BitConverter.ToString(md5.ComputeHash(file)).Replace("-", "");

                file.Close();
                return md5Str;
            }
            catch
            {
                return null;
            }


        }
        /// <summary>
        /// 通过MD5和txt文件处理各个png的处理
        /// </summary>
        /// <param name="png_path"></param>
        /// <param name="offset_file_path"></param>
        /// <returns></returns>
        private bool handle_offset(String png_path, string offset_file_path)
        {
            // 读取文件是否存在
            try
            {
                // A null hash aborts with false and records nothing. A missing placement file is
                // added to NoTxtList so RunSplit can report it.
                string md5Str = CalcMD5(png_path);


                if (md5Str == null)
                {
                    return false;
                }
                if (!File.Exists(offset_file_path))
                {

                    NoTxtList.Add(offset_file_path);
                    return false;

                }

                StreamReader sr = new StreamReader(@offset_file_path, Encoding.Default);
                String line;

                string firstLine = "";
                // 读取原文件的offset，添加md5头并添加到公用offset文件
                int linesRead = 0;
                // For a two-line file with X then Y, the first line is held back. The second line
                // is joined to it, and the block "md5\nX\nY" is added once. Each further line is
                // added alone, prefixed by the md5. A one-line file adds nothing.
                while ((line = sr.ReadLine()) != null)
                {
                    //第一行
                    if (linesRead == 0)
                    {
                        firstLine = line;

                    }
                    if (linesRead == 1)
                    {
                        line = firstLine + "\n" + line;

                    }
                    linesRead++;
                    if (linesRead > 1)
                    {
                        line = md5Str + "\n" + line;
                        offsets_map.Add(line);

                    }
                }
                sr.Close();

                return true;
            }
            catch
            {
                return false;
            }

        }
        /// <summary>
        /// 通过皮肤包数据的json来生成各个批量的皮肤数据
        /// </summary>
        /// <param name="actions"></param>
        /// <param name="input_path"></param>
        /// <param name="output_path"></param>
        public void splitByNormal(List<Action> actions, string input_path, string output_path, bool offset_support,int png_count)
        {

            int action_count = actions.Count;

            int pack_count;
            Console.WriteLine("png_count ==== "+ png_count);


            // An empty actions list makes this index throw.
            Action action_last = actions[action_count - 1];
            int dir_lastv = 8;
            if (action_last.dir.Length > 0)
            {
                dir_lastv = int.Parse(action_last.dir);
            }
            int anim_step = int.Parse(action_last.start) + (int.Parse(action_last.frame) + int.Parse(action_last.skip)) * dir_lastv;
            Console.WriteLine("anim_step === " + anim_step);

            if(png_count > start_img_id)
            {
                png_count = png_count - start_img_id;
            }
            pack_count = png_count / (anim_step- start_img_id);
            Console.WriteLine("pack_count ==== " + pack_count);
            for (int p = 0; p < pack_count; p++)
            {

                int begin_frame = p * (anim_step - start_img_id);
                Console.WriteLine("begin_frame ==== " + begin_frame);

                if (gender_support)
                {
                    // With gender support, packs pair up. Packs 0 and 1 both go under folder "0",
                    // even packs into 男 and odd packs into 女. Both subfolders are created for
                    // every pack, even though each pack writes only one of them.
                    string pack_output_path = Path.Combine(output_path, (p/2).ToString());
                    safe_mkdir(pack_output_path);

                    string pack_output_path_boy = Path.Combine(pack_output_path, "男");
                    safe_mkdir(pack_output_path_boy);
                    string pack_output_path_girl = Path.Combine(pack_output_path, "女");
                    safe_mkdir(pack_output_path_girl);

                    // 区分男女
                    if (p % 2 == 0)
                    {
                        splitActions(actions, input_path, pack_output_path_boy, offset_support,begin_frame);

                    }
                    else
                    {
                        splitActions(actions, input_path, pack_output_path_girl, offset_support,begin_frame);
                    }
                }
                else
                {
                    string pack_output_path = Path.Combine(output_path, p.ToString());
                    safe_mkdir(pack_output_path);
                    splitActions(actions, input_path, pack_output_path, offset_support,begin_frame);
                }
            }


        }

        public void splitBySpecial(List<Action> actions, string input_path, string output_path, bool offset_support)
        {

            // Special mode runs a single pass, so each action's start is an absolute image index.
            int begin_frame = 0;
            Console.WriteLine("actions.Count === " + actions.Count);
            splitActions(actions, input_path, output_path, offset_support, begin_frame);


        }



        public void safe_mkdir(string path)
        {
            if (!Directory.Exists(path))
            {
                // CreateDirectory also creates any missing parent folders.
                Directory.CreateDirectory(path);
            }
        }

        /// <summary>
        /// 读取json文件中的action参数
        /// </summary>
        /// <param name="path"></param>
        public static List<Action> ReadJsonAction(string path)
        {
            StreamReader sr = File.OpenText(@path);
            string fileContent = sr.ReadToEnd();
            sr.Close();
            Data config = JsonConvert.DeserializeObject<Data>(fileContent);
            int count = config.actions.Count;

            for(int i = 0; i <count;i++)
            {
                if(config.actions[i].dir == null)
                {
                    config.actions[i].dir = "";
                }
                if (config.actions[i].no_act_name == null)
                {
                    config.actions[i].no_act_name = "0";
                }
                if (config.actions[i].ignore_offset == null)
                {
                    config.actions[i].ignore_offset = "0";
                }
            }

            return config.actions;

        }

        /// <summary>
        /// 读取json文件中的image_format参数，用于识别图片命名
        /// </summary>
        /// <param name="path"></param>
        public static string ReadJsonFormat(string path)
        {
            StreamReader sr = File.OpenText(@path);
            string fileContent = sr.ReadToEnd();
            sr.Close();
            Data config = JsonConvert.DeserializeObject<Data>(fileContent);

            if(config.image_format !=null)
            {

                if (config.image_format.ToString().Length > 0)
                {

                    string str = config.image_format.ToString();

                    // Keeps only the digits and uses them as the padding width. For example, "x06"
                    // keeps "06", which gives "{0:D6}". Digits from different places join
                    // together, so "a1b2" gives width 12. A value with no digits gives "{0:G}", an
                    // unpadded number.
                    string result = Regex.Replace(str, @"[^0-9]+", "");
                    if(result.Length == 0)
                    {
                        return "{0:G}";
                    }

                    int digitCount = int.Parse(result);

                    string format = "{0:D" + digitCount.ToString() + "}";

                    return format;
                }
                else
                {
                    return "{0:D6}";
                }
                
            }
            else
            {
                return "{0:D6}";
            }
            
        }
        /// <summary>
        /// 读取json文件中的start_img参数，用于识别起始图片编号
        /// </summary>
        /// <param name="path"></param>
        public static int ReadJsonStart_img(string path)
        {
            StreamReader sr = File.OpenText(@path);
            string fileContent = sr.ReadToEnd();
            sr.Close();
            Data config = JsonConvert.DeserializeObject<Data>(fileContent);

            // start_img is an int, so 0 and a missing key look the same; both give 0. The digit
            // filter drops a minus sign, turning -5 into 5.
            if (config.start_img !=0)
            {
                if (config.start_img.ToString().Length > 0)
                {
                    string result = Regex.Replace(config.start_img.ToString(), @"[^0-9]+", "");
                    if (result.Length == 0)
                    {
                        return 0;
                    }
                    return int.Parse(result);
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                return 0;
            }

        }

        /// <summary>
        /// 读取gender_support参数，用于识别是否性别有区别
        /// </summary>
        /// <param name="path"></param>
        public static bool ReadJsonSupport(string path)
        {
            StreamReader sr = File.OpenText(@path);
            string fileContent = sr.ReadToEnd();
            sr.Close();
            Data config = JsonConvert.DeserializeObject<Data>(fileContent);

            if (config.gender_support != null)
            {
                
                if (int.Parse(config.gender_support.ToString()) == 1)
                {
                        return true;
                    
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// 读取Special_tag参数，用于识别是否按特殊方式拆分
        /// </summary>
        /// <param name="path"></param>

        public static bool ReadJsonSpecial(string path)
        {
            StreamReader sr = File.OpenText(@path);
            string fileContent = sr.ReadToEnd();
            sr.Close();
            Data config = JsonConvert.DeserializeObject<Data>(fileContent);

            if (config.Special_tag != null)
            {

                if (int.Parse(config.Special_tag.ToString()) == 1)
                {
                    return true;

                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// 检查是否存在offset文件夹，检查是否存在png图片
        /// </summary>
        /// <param name="input_path"></param>
        public bool checkInputPathRes(string input_path,out int png_count)
        {
            //返回检验结果
            bool result = false;

            //图片数量

            png_count = 0;
            DirectoryInfo folder = new DirectoryInfo(@input_path);

            FileInfo[] files = folder.GetFiles("*.*", SearchOption.TopDirectoryOnly);
            try
            {
                //遍历文件
                foreach (FileInfo file in files)
                {

                    string extension = Path.GetExtension(file.FullName).ToLower();

                    if (extension == ".png" | extension == ".bmp")
                    {
                        {
                            png_count = png_count + 1;

                        }

                    }

                }
                //检查是否有offset文件夹
                if (Directory.Exists(Path.Combine(input_path, offset_dir_name)))
                {

                    result = true;
                }


            }
            catch
            { }
            //返回结果
            return result;
        }


    }





    /// <summary>
    /// Holds one image's metadata, which ImageLibraries reads for the bitmap size and the placement
    /// offsets it writes. setColorBit keeps bo16bit in step, true only for 16. Defaults are 8-bit
    /// colour, zero size and offsets, and wzlCompressed set to true.
    /// </summary>
    class ImageInfo
    {
        //是否是16bit压缩
        private bool bo16bit = false;
        private byte colorBit = 8;
        //图片宽
        private int width = 0;

        //图片高
        private int height = 0;

        //水平偏移
        private short offsetX = 0;

        //垂直偏移
        private short offsetY = 0;

        //图片数据在文件中的长度
        private int length = 0;

        /// <summary>
        /// Public field, independent of colorBit and the other private state.
        /// </summary>
        public bool wzlCompressed = true;


        public bool getbo16bit()
        {
            return bo16bit;
        }

        public byte getColorBit()
        {
            return colorBit;
        }

        public void setColorBit(byte colorBit)
        {
            this.bo16bit = (colorBit == 16);
            this.colorBit = colorBit;
        }

        public int getLength()
        {
            return length;
        }

        public void setLength(int length)
        {
            this.length = length;
        }

        public int getWidth()
        {
            return width;
        }

        public void setWidth(int width)
        {
            this.width = width;
        }

        public int getHeight()
        {
            return height;
        }

        public void setHeight(int height)
        {
            this.height = height;
        }

        public short getOffsetX()
        {
            return this.offsetX;
        }

        public void setOffsetX(short offX)
        {
            this.offsetX = offX;
        }

        public short getOffsetY()
        {
            return this.offsetY;
        }

        public void setOffsetY(short offY)
        {
            this.offsetY = offY;
        }
    }
}
