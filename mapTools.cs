/*
 * A WPF window that packs map image folders by running an external tool once for each group
 * folder, and can also suggest how many images go into one group. When the pack button is clicked,
 * btnCommandClicked checks the fields, builds the output paths and calls title_packer.PackerTitle.
 * That call returns a group count in pngcount. runProgress then starts bgWorker, and
 * DoWork_Handler runs tools\CallPython.exe for each folder input_path\0 … input_path\(n-1), with
 * up to ten running at once. RunWorkerCompleted_Handler reports the outcome and records the count
 * in sceneAtlasSplitConfigs.txt. The fields name, input_path, output_path, pngcount and isSucceed
 * are set on the UI thread before the worker starts, then read by the worker. The suggestion runs
 * separately: text_change starts tjWorker, TjWork_Handler computes tjCount, and
 * SetProcedureState(false) shows it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.IO;
using System.ComponentModel;
using Path = System.IO.Path;
using System.Web.Script.Serialization;
using System.Xml;
using log4net;
using System.Media;
using System.Drawing.Imaging;
using System.Drawing;
using Newtonsoft.Json;
using System.Text.RegularExpressions;
using System.Collections;
using System.Security.Cryptography;  // 引用
using System.IO.Compression;
using Ionic.Zip;   //引用SharpZipLib
using System.Linq;
using System.Security.Policy;
using WpfApp1;

namespace WpfApp1
{
    public delegate void DelStdmapTools(string result);

    /// <summary>
    /// mapTools.xaml 的交互逻辑
    /// </summary>
    public partial class mapTools : Window
    {
        public static string[] imageList;
        private System.Windows.Forms.Timer _timerGetTime;        
        
        /// <summary>
        /// True while a pack run is active, so btnCommandClicked ignores further clicks. It is
        /// cleared on failure, in the catch, and when the run completes.
        /// </summary>
        private bool btn_command_enable;
        private string input_path;
        private string name;
        private string output_path;
        /// <summary>
        /// The group count returned by PackerTitle. It is both the progress bar's Maximum and the
        /// range of the Parallel.For in DoWork_Handler.
        /// </summary>
        private double pngcount;
        private ProgressBar progressBar;
        private Stopwatch stopWatch;
        /// <summary>
        /// Written by TjWork_Handler on the worker thread. SetProcedureState(false) copies it into
        /// textbox_var on the UI thread.
        /// </summary>
        private int tjCount;
        /// <summary>
        /// Set true at the start of each run. Any group whose tool output contains pictureTooBig
        /// clears it, as does a group that hits the too-many-images error. The completion handler
        /// reads it.
        /// </summary>
        private bool isSucceed;
        private const string FolderName = "mapTools";
        private const string tempStr = "temp";
        /// <summary>
        /// realPath is the final output folder. usePath is where packing writes: the same folder,
        /// or a sibling ending in "temp" when cbMes2 is checked. In that case the completion
        /// handler later passes both to Util.WipeBlack and then deletes usePath.
        /// </summary>
        private string realPath, usePath;
        private string tjInPatn;
        private bool _isRun = true;
        /// <summary>
        /// btnCommandClicked replaces this with a new instance before each run, so the handlers
        /// attached in runProgress are never attached twice to one worker.
        /// </summary>
        private BackgroundWorker bgWorker = new BackgroundWorker();
        private BackgroundWorker tjWorker = new BackgroundWorker();
        /// <summary>
        /// Holds the tool processes that are still running. DoWork_Handler adds and removes entries
        /// while locking the list. back_event, window_close and the completion handler hand it to
        /// Util.KillProcesses.
        /// </summary>
        private readonly List<Process> _packProcesses = new List<Process>();

        public event DelStdmapTools ReadStdOutput;

        /// <summary>
        /// Both stay empty until selecChange runs. select_Name is the key in the config file and
        /// the first part of the output folder name; pack_name is the first part of the container
        /// name.
        /// </summary>
        private string pack_name = "";
        private string select_Name = "";

        /// <summary>
        /// Fills the two folder boxes with the folders saved under the same keys by the previous
        /// pack run.
        /// </summary>
        public mapTools()
        {
            InitializeComponent();            
            textBox1.Text = Util.GetFolderPath(FolderName, "input");
            textBox2.Text = Util.GetFolderPath(FolderName, "output");
        }

        /**
         * 返回
         * */
        private void back_event(object sender, RoutedEventArgs e)
        {
            // CancelAsync only raises a flag; tool runs already started keep going. Killing the
            // tracked processes ends their output streams so those iterations can finish. This
            // window is then hidden, not closed, because closing it runs window_close, which exits
            // the process.
            if (bgWorker.IsBusy)
            {
                //取消异步运算  
                bgWorker.CancelAsync();
            }

            ///打包程序中
            Util.KillProcesses(_packProcesses);
            MainWindow main_wd = new MainWindow();
            main_wd.Show();
            this.Hide();
        }

        /// <summary>
        /// Opens the folder picker at input_dir. It returns the chosen folder, or input_dir
        /// unchanged when the dialog is cancelled.
        /// </summary>
        public string GetButton_Click(string input_dir)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.Description = "请选择文件夹";
            
            string origin_input = input_dir;

            dialog.ShowNewFolderButton = true;
            dialog.SelectedPath = origin_input;
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                origin_input = dialog.SelectedPath;
            }
            return origin_input;
        }

        /*
         * 获取磁盘盘符
         */
        public List<string> listDisk()
        {
            // Returns the roots in this list that exist, in list order (D through Z, then A and
            // B). C is not in the list, so it is never searched.
            string[] diskArry = new string[] { "D:\\", "E:\\", "F:\\", "G:\\", "H:\\", "I:\\\\", "J:\\\\", "K:\\\\", "L:\\\\", "M:\\\\", "N:\\\\", "O:\\\\", "P:\\\\", "Q:\\\\", "R:\\\\", "S:\\\\", "T:\\\\", "U:\\\\", "V:\\\\", "W:\\\\", "X:\\\\", "Y:\\\\", "Z:\\\\", "A:\\\\", "B:\\\\" };
            List<string> diskList = new List<string>();
            foreach (string s in diskArry)
            {
                if (Directory.Exists(s))
                {
                    diskList.Add(s);
                }
            }
            return diskList;
        }

        /*
         * 遍历文件夹，找出满足正则规则的文件夹
         */
        public List<string> SearchDirFile(string type)
        {
            // For a known key, only the fragment mapped to that key passes the equality test. The
            // nested loops therefore search each visible top folder of each listed drive for that
            // one fragment. An unknown key skips the search.
            SortedList typeList = new SortedList();
            typeList.Add("Objects", "mod_fgcq\\stab\\scene\\objects");
            typeList.Add("SmTiles", "mod_fgcq\\stab\\scene\\smtiles");
            typeList.Add("Tiles", "mod_fgcq\\stab\\scene\\tiles");

            ICollection folderFragments = typeList.Values;

            List<string> diskList = listDisk();
            if (typeList.ContainsKey(type))
            {

                foreach (string fragment in folderFragments)
                {
                    if (typeList[type].ToString() == fragment)
                    {
                        foreach (string diskPath in diskList)
                        {

                            string[] searchPath = Directory.GetDirectories(diskPath);
                            foreach (var sea_path in searchPath)
                            {
                                // Folders marked Hidden or System are skipped here, and again at
                                // every deeper level.
                                if (((new FileInfo(sea_path).Attributes) & FileAttributes.Hidden) != FileAttributes.Hidden && ((new FileInfo(sea_path).Attributes) & FileAttributes.System) != FileAttributes.System)
                                {
                                    // Each thread is joined right after it starts, so the drive
                                    // folders are searched one at a time on the calling thread's
                                    // schedule.
                                    Thread thread = new Thread(new ThreadStart(new MyData(sea_path, fragment).threadMethod));
                                    thread.Start();
                                    thread.Join();
                                }

                            }
                        }
                    }
                }
                Console.WriteLine("所有的线程结束");
            }
            // Matches collect in the static MyData.pathlist, which is not cleared here. A second
            // call returns the earlier matches as well as the new ones.
            return (MyData.pathlist);
        }



        /*
          * Desc: Multi thread 
          */
        private class MyData
        {
            /// <summary>
            /// searchRoot is a top-level folder of a drive. fragment is the relative path that must
            /// appear in a matching folder's full path.
            /// </summary>
            private readonly string searchRoot;
            private readonly string fragment;

            /*
             * Desc: 特定文件容器
             */
            public static readonly List<string> pathlist = new List<string>();

            /*
             * Desc: Constructor
             * Input：path 路径
             *        src 文件特征
             */
            public MyData(string path, string src)
            {
                searchRoot = path;
                fragment = src;
            }

            /*
             * Desc: Static method, get all specific data
             */
            public static void getDirectory(string path, string src)
            {

                // Depth-first walk. Any visible child whose full path contains src is recorded,
                // and every visible child is then searched in turn. Example: with src
                // mod_fgcq\stab\scene\objects, both D:\g\mod_fgcq\stab\scene\objects and
                // D:\g\mod_fgcq\stab\scene\objects\a are recorded, because both paths contain the
                // fragment.
                string[] searchPath = Directory.GetDirectories(path);
                foreach (var sea_path in searchPath)
                {
                    if (((new FileInfo(sea_path).Attributes) & FileAttributes.Hidden) != FileAttributes.Hidden && ((new FileInfo(sea_path).Attributes) & FileAttributes.System) != FileAttributes.System)
                    {
                        if (sea_path.Contains(src))
                        {
                            pathlist.Add(sea_path);
                        }
                        getDirectory(sea_path, src);   //执行 
                    }
                }
            }

            /*
             * Desc: Instance method, special handle of static method
             */
            public void threadMethod()
            {

                // The walk starts at the children of searchRoot, so searchRoot itself is never
                // tested against the fragment.
                string[] searchPath = Directory.GetDirectories(searchRoot);
                foreach (var sea_path in searchPath)
                {
                    if (((new FileInfo(sea_path).Attributes) & FileAttributes.Hidden) != FileAttributes.Hidden && ((new FileInfo(sea_path).Attributes) & FileAttributes.System) != FileAttributes.System)
                    {
                        getDirectory(sea_path, fragment);
                    }
                }
            }
        }

        /*
        *  获取前缀名
        */
        private void getPreFixName()
        {
            // Works on the last segment of the input path: its letters and its digits are split
            // apart, wherever the digits sit. Example: Objects3 gives obj3_, Objects gives obj1_,
            // SmTiles gives smtiles1_, and Tiles12 gives tiles12_.
            string fileName = Path.GetFileNameWithoutExtension(textBox1.Text); // 去除后缀
            string nameWithoutDigits = Regex.Replace(fileName, "\\d", "");  //去除数字  
            // Deletes every run of non-digits, leaving only the digits in order, so a1b2 gives 12.
            string nums = Regex.Replace(fileName, "[^\\d]*", "");  //提取数字  

            if (nameWithoutDigits == "Objects")
            {
                if (nums == "")
                {
                    textBox3.Text = "obj1_";
                }
                else
                {
                    textBox3.Text = "obj" + nums + "_";
                }
            }
            else
            {
                if (nums == "")
                {
                    textBox3.Text = nameWithoutDigits.ToLower() + "1_";
                }
                else
                {
                    textBox3.Text = nameWithoutDigits.ToLower() + nums + "_";
                }
            }
        }
   

        /*
         * File Choise
         */
        private void btnOpenFileClicked(Object sender, RoutedEventArgs e)
        {
            comboBox1.Items.Clear();
            textBox1.Text = GetButton_Click(textBox1.Text);

        }

        /**
         *  变更后获取文本内容
         **/
        private void input_text_change(Object sender, TextChangedEventArgs e)
        {
            // Puts back the plain hint, dropping any suggested count that SetProcedureState added
            // to it.
            LableTuiJian.Content = "一张大图需要打包多少张碎图 可以点击推荐";
        }

        /*
         * 开始打包
         */
        private void btnCommandClicked(object sender, RoutedEventArgs e)
        {
            // The checks run in order: both folders, then the map number, then the image count.
            // The first empty field shows its message and stops.
            if (textBox2.Text.Length == 0 || textBox1.Text.Length == 0)
            {
                MessageBox.Show("请选择文件！", "提示");
                return;
            }
            if (textBox3.Text.Length == 0)
            {
                MessageBox.Show("请输入地图编号！", "提示");
                return;
            }
            if (textbox_var.Text.Length == 0)
            {
                MessageBox.Show("请输入打包图片数量 可以使用推荐！", "提示");
                return;
            }
            if (btn_command_enable)
            {
                return;
            }
            Util.SetDirNameBits(textBox1.Text);
            // Example: output D:\out, select_Name Tiles and textBox3 tiles3_ give realPath
            // D:\out\tiles_tiles3_. With cbMes2 checked, usePath is D:\out\tiles_tiles3_temp.
            realPath = Path.Combine(textBox2.Text, select_Name.ToLower() + "_" + textBox3.Text);
            if (cbMes2.IsChecked == true)
            {
                usePath = Path.Combine(textBox2.Text, select_Name.ToLower() + "_" + textBox3.Text + tempStr);
            }
            else
            {
                usePath = realPath;
            }
            try
            {
                Util.SaveFolderPath(FolderName, "input", textBox1.Text);
                Util.SaveFolderPath(FolderName, "output", textBox2.Text);
                isSucceed = true;
                label_desc.Content = "程序运行中...";
                label_desc.Visibility = Visibility.Visible;
                // Blocks the UI thread for one second and then processes pending messages. This
                // happens before the PackerTitle call, which also runs on the UI thread.
                Thread.Sleep(1000);
                System.Windows.Forms.Application.DoEvents();
                btn_command_enable = true;
                this.input_path = textBox1.Text;
                this.output_path = usePath;
                title_packer packer = new title_packer();
                // Example: pack_name obj and textBox3 obj1_ give objobj1__. DoWork_Handler appends
                // a group index to this to form each container name, such as objobj1__0.
                this.name = pack_name + textBox3.Text + "_";
                string packNum = textbox_var.Text;
                this.pngcount = 0;
                bgWorker = new BackgroundWorker();
                // PackerTitle runs to completion on the UI thread. The group count it writes
                // through out goes straight into pngcount.
                string result = packer.PackerTitle(this.input_path, this.output_path, this.name, packNum, out this.pngcount);
                Console.WriteLine("result ===== " + result);
                label_desc.Visibility = Visibility.Hidden;
                if (result != "运行成功")
                {
                    // runPacker has already shown the error. Packing the incomplete batches would
                    // end the run with the success message.
                    btn_command_enable = false;
                    return;
                }
                btn_command.Visibility = Visibility.Hidden;
                // The pack button is hidden only after PackerTitle reports success. It becomes
                // visible again in the completion handler or in the catch.
                runProgress(this.pngcount);
            }
            catch (Exception error)
            {
                // Any exception up to here, including one from PackerTitle or runProgress, resets
                // the label, the button and the run flag so another attempt can start.
                MessageBox.Show(error.Message, "执行失败");
                label_desc.Visibility = Visibility.Hidden;
                btn_command.Visibility = Visibility.Visible;
                btn_command_enable = false;
            }
        }

        /**
        * 进度条展示
        * */
        public void runProgress(double pack_count)
        {
            // The count must be a whole number: 12.0 formats as "12" and parses. A fractional
            // value makes int.Parse throw, and btnCommandClicked's catch reports it.
            int proMax = int.Parse(pack_count.ToString());
            MyProgressBar progress = new MyProgressBar(400, 30, 0, proMax);
            this.progressBar = progress.getProgressBar();
            canvas_progess.Children.Add(this.progressBar); //添加到canvas上
            // Handlers are attached to the new worker created in btnCommandClicked, so each one
            // fires once per run.
            bgWorker.WorkerReportsProgress = true;
            bgWorker.WorkerSupportsCancellation = true;
            bgWorker.DoWork += new DoWorkEventHandler(DoWork_Handler);
            bgWorker.ProgressChanged += new ProgressChangedEventHandler(ProgressChanged_Handler);
            bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted_Handler);

            //启动异步  
            if (!bgWorker.IsBusy)
            {
                bgWorker.RunWorkerAsync();//运行backgroundWorker组件
            }
        }

        /*
        *  Desc: ProgressChangedEventHandler
        *  Input: sender 子线程=bgWorker  主线程=robotGrid
        *         args ProgressPercentage是子线程向主线程传递的int型数值
        */
        private void ProgressChanged_Handler(object sender, ProgressChangedEventArgs args)
        {
            // Runs on the UI thread, so the bar can be changed here. Values go from 1 up to
            // pngcount.
            progressBar.Value = args.ProgressPercentage;
        }

        /*
       *  Desc: 检查文件名是否合法
       *  Input: fileName 文件名
       */
        public bool IsValidFileName(string fileName)
        {
            //判断是否合法
            char[] invalidFileNameChars = { '\\', '/', ':', '*', '?', '"', '<', '>'};
            // Returns true when none of the listed characters appears. An empty string returns
            // true.
            return (fileName.IndexOfAny(invalidFileNameChars) == -1);
        }

        private string GetPythonJson(string cName, string packPath, string outStr)
        {
            Util.setBlank(ref packPath);
            Util.setBlank(ref outStr);          
            string packerName = "Packer";
            // The result is a command string joined by "&&", not JSON. Example:
            // function&&Packer&&objobj1__0&&D:\in\0&&D:\out\obj_obj1_&&0.
            return string.Format("function&&{0}&&{1}&&{2}&&{3}&&{4}", packerName , cName, packPath, outStr, 0);
        }

        /**
         * 打包
         */
        private void DoWork_Handler(object sender,DoWorkEventArgs args)
        {
            // Runs on a pool thread, so no WPF control is read here. Everything comes from the
            // fields set before the worker started.
            BackgroundWorker worker = sender as BackgroundWorker;
            // The measured time covers only the tool runs, not PackerTitle. The completion handler
            // shows it.
            stopWatch = new Stopwatch();
            stopWatch.Start();
            //生成文件数量
            int file_num = 0;
            // The tool is found relative to the process's current directory, which can differ from
            // the folder holding the executable.
            string root_path = Environment.CurrentDirectory;
            //开始打包
            Parallel.For(0, (int)this.pngcount, new ParallelOptions { MaxDegreeOfParallelism = 10 }, (dir_idx, state) =>
            {
                // Cancellation is checked only when an iteration starts. state.Stop keeps new
                // iterations from starting, and args.Cancel makes the completion handler see
                // Cancelled.
                if (worker.CancellationPending)
                {
                    args.Cancel = true;
                    state.Stop();
                    return;
                }

                // Each group's images are expected in a folder named by its index under the input
                // folder.
                string temp_pack_path = System.IO.Path.Combine(this.input_path, dir_idx.ToString());
                // Whitespace is stripped so the container name stays one token in the argument
                // string.
                string containerName = Regex.Replace(this.name + dir_idx.ToString(), @"\s", "");
                string cmdText = GetPythonJson(containerName, temp_pack_path, this.output_path);

                Process exep = new Process();
                exep.StartInfo.FileName = System.IO.Path.Combine(root_path, "tools", "CallPython.exe");
                exep.StartInfo.Arguments = cmdText;
                Console.WriteLine("exep.StartInfo.Arguments === " + exep.StartInfo.Arguments);
                exep.StartInfo.CreateNoWindow = true;
                exep.StartInfo.UseShellExecute = false;    //是否使用操作系统shell启动   
                exep.StartInfo.RedirectStandardInput = true;   //接受来自调用程序的输入信息   
                exep.StartInfo.RedirectStandardOutput = true;  //由调用程序获取输出信息   
                exep.StartInfo.RedirectStandardError = true;    //重定向标准错误输出   

                exep.Start();
                lock (_packProcesses)
                {
                    _packProcesses.Add(exep);
                }

                //阻塞线程，读取输出和错误流，以防输出和错误流被填满，导致调用进程死锁   
                // stderr is read alongside stdout so neither pipe fills while the other is read.
                Task<string> errTask = exep.StandardError.ReadToEndAsync();
                // Blocks until the tool closes its standard output, normally when it exits or is
                // killed.
                string resultString = exep.StandardOutput.ReadToEnd();
                Console.WriteLine("resultString ==== " + resultString);
                // pictureTooBig fails the whole run, but this group still goes on: its folder is
                // deleted and its progress is reported.
                if (resultString.Contains("pictureTooBig"))
                {
                    isSucceed = false;
                }
                string errString = errTask.Result;
                // Single quotes are removed before the error text is matched.
                errString = errString.Replace("'", "");
                if (errString.Length > 0)
                {
                    Console.WriteLine("err ==== " + errString);
                    // Error text saying TexturePacker.exe is not a recognised command is ignored:
                    // it neither fails nor stops the run. Any other error text except the
                    // too-many-images message is only logged.
                    if (!errString.Contains("TexturePacker.exe 不是内部或外部命令，也不是可运行的程序"))
                    {
                        Console.WriteLine("errString ===== " + errString);
                        if (errString.Contains("more than one output image"))
                        {
                            MessageBox.Show("打包失败，图片数量太多！");
                            // The run is marked failed, also when this is the last group, and
                            // cancelling makes later iterations stop at their start check.
                            // Returning here also skips deleting this group's folder and reporting
                            // its progress.
                            isSucceed = false;
                            bgWorker.CancelAsync();
                            return;
                        }
                    }
                }
                // The wait comes after both streams are read to the end, so the tool cannot block
                // writing to a full pipe while this thread waits.
                exep.WaitForExit();
                lock (_packProcesses)
                {
                    _packProcesses.Remove(exep);
                }
                exep.Close();
                Console.WriteLine("exe Close");

                //删除多余文件
                if (Directory.Exists(temp_pack_path))
                {
                    // The group's input folder is deleted after packing, so a finished run
                    // consumes its numbered input folders.
                    Directory.Delete(temp_pack_path, true);  //清空原有文件夹数据 
                }

                // Progress is reported as a count of finished groups, not a percentage. The bar's
                // Maximum is pngcount, so it fills when every group is done. Groups finish
                // concurrently, so the count is incremented atomically.
                int doneNum = Interlocked.Increment(ref file_num);
                worker.ReportProgress(doneNum);
            });
            // Not reached if the body throws. In that case Parallel.For raises an
            // AggregateException, which the worker reports as args.Error.
            stopWatch.Stop();
        }

        /*
         *  Desc: RunWorkerCompletedEventHandler
         *  Input: sender 子线程=bgWorker  主线程=robotGrid
         *         args ProgressPercentage是子线程向主线程传递的int型数值
         */
        private void RunWorkerCompleted_Handler(object sender,RunWorkerCompletedEventArgs args)
        {
            // Runs on the UI thread. Cancelled is checked first. A too-many-images stop that
            // cancels a later iteration shows the cancelled message, not the failure message.
            if (args.Cancelled)
            {
                MessageBox.Show("后台任务已经被取消。", "消息");
            }
            else if (args.Error != null)
            {
                // Carries an exception thrown in DoWork_Handler, such as a failed folder delete
                // inside Parallel.For.
                MessageBox.Show(args.Error.Message, "执行失败");
            }
            else
            {
                if (!isSucceed)
                {
                    // Reached when any group set isSucceed false. The message suggests lowering
                    // the per-image count by 100 or halving it.
                    MessageBox.Show("图片过大\n 推荐打包图片数量减100或取一半", "执行失败");
                }
                else
                {
                    // The config is written only for runs that were neither cancelled, nor
                    // stopped by an error, nor marked failed.
                    saveMapNum(this.input_path, textBox2.Text, this.textbox_var.Text, this.select_Name);
                    if (cbMes2.IsChecked==true)
                    {
                        // Output was written to the temp folder. Util.WipeBlack gets the temp path
                        // and the real path, and the temp folder is then removed.
                        Util.WipeBlack(usePath, realPath);
                        //删除临时目录
                        if (Directory.Exists(usePath))
                        {
                            Directory.Delete(usePath, true);
                        }          
                    }
                    string messageTip = "已生成sceneAtlasSplitConfigs.txt\n需手动合并文本信息至项目data_config目录";
                    // Elapsed is the DoWork_Handler time measured by stopWatch.
                    MessageBox.Show(string.Format("任务耗时{0}\n{1}", stopWatch.Elapsed.ToString(), messageTip), "消息");
                }
            }
            //关闭线程
            bgWorker.CancelAsync();
            // Removes the progress bar added in runProgress, so the next run adds a new one
            // instead of stacking bars.
            canvas_progess.Children.Clear();
            btn_command.Visibility = Visibility.Visible;
            btn_command_enable = false;


            ///打包程序中
            // Only the packing processes this window started are ended.
            Util.KillProcesses(_packProcesses);

        }

        /*
          *  Desc: JSON转换
          *  Input: data 对应事件数据
          */
        private Dictionary<string, object> JsonToDictionary(string jsonData)
        {
            //实例化JavaScriptSerializer类的新实例
            JavaScriptSerializer jss = new JavaScriptSerializer();
            // JavaScriptSerializer turns JSON objects into Dictionary<string, object>, including
            // nested ones. saveMapNum relies on this when it casts each type's value.
            try
            {
                //将指定的 JSON 字符串转换为 Dictionary<string, object> 类型的对象
                return jss.Deserialize<Dictionary<string, object>>(jsonData);
            }
            catch (Exception ex)
            {
                // Only the message is kept in the new exception. saveMapNum's catch swallows it in
                // any case.
                throw new Exception(ex.Message);
            }
        }


        /*
         *  Desc: 保存文件信息文件
         *  Input: data 对应事件数据
         */
        public void saveMapNum(string input_path, string configFolder, string packCount, string type)
        {
            // Any failure in here is swallowed with no message, such as bad JSON in the existing
            // file or a non-numeric packCount.
            try
            {
                // Keeps only the digits of name. Example: objobj12__ gives 12, which becomes the
                // key inside the type's entry.
                string mapNumber = Regex.Replace(name, @"[^\d]*", "");
                string fileName = System.IO.Path.Combine(configFolder, "sceneAtlasSplitConfigs.txt");
                
                //读取
                Dictionary<string, object> old_data = new Dictionary<string, object>();
                // The file holds a JSON object keyed by type, and each type maps map numbers to
                // counts. Example: {"Tiles": {"3": 200}}.
                if (File.Exists(fileName))
                {
                    StreamReader sr = File.OpenText(fileName);
                    string json = sr.ReadToEnd();
                    //转换为Dictionary< string,object>
                    old_data = JsonToDictionary(json);
                    sr.Close();
                    if (!old_data.ContainsKey(type))
                    {
                        old_data.Add(type, new Dictionary<string, object>());
                    }
                }
                else
                {
                    old_data.Add(type, new Dictionary<string, object>());
                }

                if (old_data.ContainsKey(type))
                {
                    foreach (var order_dict in old_data)
                    {
                        if (order_dict.Key == type)
                        {

                            Dictionary<string, object> dict_item = (Dictionary<string, object>)order_dict.Value;

                            // Removing first lets Add overwrite the count for a map number that is
                            // already present.
                            if (dict_item.ContainsKey(mapNumber))
                            {
                                dict_item.Remove(mapNumber);
                            }

                            dict_item.Add(mapNumber, int.Parse(packCount));
                        }      
                    }
                }

                //写入文件
                FileStream fs = new FileStream(fileName, FileMode.Create);
                StreamWriter writer = new StreamWriter(fs);
                string json_str = JsonConvert.SerializeObject(old_data, Newtonsoft.Json.Formatting.Indented);

                writer.WriteLine(json_str);
                writer.Close();
                fs.Close();
            }
            catch(Exception e)
            {
            }
        }

        /*
         *  Desc: 窗口关闭前
         *  Input: data 对应事件数据
         */
        private void window_close(object sender, CancelEventArgs e)
        {
            // Cancels the worker and kills the tracked tool processes before Environment.Exit ends
            // the whole process, including any other open windows.
            if (bgWorker.IsBusy)
            {
                bgWorker.CancelAsync();
            }

            ///打包程序中
            Util.KillProcesses(_packProcesses);
            Environment.Exit(0);
        }

        /*
        * 打开文件
        */
        private void btnOutFileClicked(Object sender, RoutedEventArgs e)
        {
            textBox2.Text = GetButton_Click(textBox2.Text);
        }


        /*
        * 返回parent 对象
        */
        public class OldWindow : System.Windows.Forms.IWin32Window
        {
            /// <summary>
            /// Exposes a raw window handle through the WinForms IWin32Window interface, the owner
            /// type that WinForms dialogs accept.
            /// </summary>
            readonly IntPtr _handle;
            public OldWindow(IntPtr handle)
            {
                _handle = handle;
            }

            IntPtr System.Windows.Forms.IWin32Window.Handle
            {
                get { return _handle; }
            }
        }


        //***********************************************强制输入数字**************************************************
        //对输入进行拦截，数字(//小键盘区域数字 // 字母区区域数字)和键盘区域 Backpace、左右箭头 有效 其余的键盘输入无效   本例数据库中为数字类型
        private void OnPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Allows top-row and numpad digits, Backspace, Left, Right and Subtract. Any of these
            // with a modifier held, such as Shift+2, is blocked, and every other key is blocked
            // too.
            if ((e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) || (e.Key >= Key.D0 && e.Key <= Key.D9) || e.Key == Key.Back || e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Subtract)
            {
                if (e.KeyboardDevice.Modifiers != ModifierKeys.None)
                    e.Handled = true;
            }
            else
            {
                e.Handled = true;
            }
        }

        //切换推荐计算状态
        public void SetProcedureState(bool state)
        {
            // While a suggestion is being computed, the suggest button is swapped for LableBtn,
            // and the pack and return buttons are disabled.
            if (state)//true，计算中
            {
                BtnTuiJian.Visibility = Visibility.Hidden;
                LableBtn.Visibility = Visibility.Visible;
                btn_command.IsEnabled = false;
                BtnReturn.IsEnabled = false;
                _isRun = true;
            }
            else
            {
                BtnTuiJian.Visibility = Visibility.Visible;
                LableBtn.Visibility = Visibility.Hidden;
                btn_command.IsEnabled = true;
                BtnReturn.IsEnabled = true;//false，计算完成                        
                // This runs after the worker ends, whether or not it threw. After a failed scan
                // the box shows the previous tjCount, which is 0 before any successful scan.
                textbox_var.Text = this.tjCount.ToString();
                LableTuiJian.Content = "一张大图需要打包多少张碎图 推荐数量:" + this.textbox_var.Text;
            }
        }

        //计算推荐数量
        private void text_change(object sender, RoutedEventArgs e)
        {
            // Checks the folder on the UI thread before any worker starts.
            if (!Directory.Exists(textBox1.Text))
            {
                MessageBox.Show("导入目录不存在", "提示");
                return;
            }
            // The path is copied because the worker must not read textBox1 off the UI thread.
            this.tjInPatn = textBox1.Text;
            this.SetProcedureState(true);//true，计算中
            // A new worker per click, so handlers are attached once to each instance.
            tjWorker = new BackgroundWorker();
            tjWorker.WorkerReportsProgress = true;
            tjWorker.WorkerSupportsCancellation = true;
            tjWorker.DoWork += new DoWorkEventHandler(TjWork_Handler);
            tjWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunTjCompleted_Handler);

            //启动异步  
            if (!tjWorker.IsBusy)
            {
                tjWorker.RunWorkerAsync();//运行backgroundWorker组件
            }
        }

        /*
        *  Desc: 计算一张大图推荐打包的碎图数量
        *  Input: sender 子线程=tjWorker
        */
        private void TjWork_Handler(object sender, DoWorkEventArgs args)
        {        
            // Searches all subfolders. The extension match is case-sensitive, so only .png and
            // .PNG files are included.
            IEnumerable<string> fileInfoArray = Directory.GetFiles(this.tjInPatn, "*.*", SearchOption.AllDirectories).Where(s => s.EndsWith(".png") || s.EndsWith(".PNG"));
            int maxWidth = 0;
            int maxHeigth = 0;
            int maxSize = 0;
            foreach (var filePath in fileInfoArray)
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open))
                {
                    try
                    {
                        System.Drawing.Image img = System.Drawing.Image.FromStream(fs);
                        //通过Image.FromStream创建的GDI+图片，在保存图片时会出现-两个GDI+中出现一般性错误，解决办法为：
                        Bitmap newBitmap = new Bitmap(img);
                        // The stream is closed only after the copy; GDI+ reads it lazily.
                        fs.Close();
                        // An image counts only if its width or height is below 260. Among those,
                        // the one with the largest area sets maxWidth and maxHeigth.
                        if (newBitmap.Width < 260 || newBitmap.Height < 260)
                        {
                            //比较原图 找到最大的一张  比较面积
                            int area = newBitmap.Width * newBitmap.Height;
                            if (area > maxSize)
                            {
                                maxSize = area;
                                maxWidth = newBitmap.Width;
                                maxHeigth = newBitmap.Height;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("图片加密或损坏 无法读取\n" + filePath, "错误");
                        // Rethrows, so the scan stops at the first unreadable image and the worker
                        // ends with an error.
                        throw;
                    }

                }
            }
            // Integer division. Example: a largest image of 200x128 gives 2048/200 = 10 columns
            // and 2048/128 = 16 rows, so 160. If no image qualified, maxWidth is 0 and the
            // division throws.
            int colum = 2048 / maxWidth; //列数
            int line = 2048 / maxHeigth;//行数
            this.tjCount = colum * line;//推荐最大数量
            // Capped at 500. Example: 64x64 gives 32 × 32 = 1024, which becomes 500.
            this.tjCount = this.tjCount > 500 ? 500 : this.tjCount;//最大不能超过，打包工具现在暂定的是2048*2048 不支持超大
        }

        /*
         *  Desc:地图计算 RunWorkerCompletedEventHandler
         *  Input: sender 子线程=bgWorker  主线程=robotGrid
         *         args ProgressPercentage是子线程向主线程传递的int型数值
         */
        private void RunTjCompleted_Handler(object sender, RunWorkerCompletedEventArgs args)
        {
            // Runs on the UI thread and restores the controls whatever the worker's outcome.
            this.SetProcedureState(false);
        }

        /*
          * Select
          */
        private void selecChange(object sender, SelectionChangedEventArgs e)
        {
            // Index 0, 1 and 2 map to Objects, Tiles and SmTiles. Any other index keeps the
            // previous values.
            if (combobox.SelectedIndex == 0)
            {
                select_Name = "Objects";
                pack_name = "obj";
            }
            else if (combobox.SelectedIndex == 1)
            {
                select_Name = "Tiles";
                pack_name = "tiles";
            }
            else if (combobox.SelectedIndex == 2)
            {
                select_Name = "SmTiles";
                pack_name = "smtiles";
            }

        }
    }
}
