/*
 * Runs pngquant over every PNG under a chosen input folder and writes each result to the same
 * relative path under <output>\<input folder name>. The start button checks the folders, saves
 * them through Util, collects the file list and hands it to a new BackgroundWorker. The worker's
 * DoWork runs up to ten pngquant processes at once through Parallel.ForEach, and each finished
 * file reports a running count that the UI thread turns into a bar value and a percentage. When
 * the worker ends, the completion handler restores the buttons, ends any tool processes still
 * registered in _processes and reports either an exception or the last error text a tool wrote.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using MessageBox = System.Windows.MessageBox;

namespace WpfApp1
{
    /// <summary>
    /// UIEncrypt.xaml 的交互逻辑
    /// </summary>
    public partial class UIEncrypt : Window
    {
        private int _createMaxCount = 10000; //圖片個數
        private int _createCount = 0;

        private bool _isRun = true; //线程什么时候？暂停
        private System.Windows.Forms.Timer _timerGetTime;
        

        /// <summary>
        /// Key under which Util keeps the folders; the constructor reads and SaveVersions writes
        /// the same "input" and "output" entries.
        /// </summary>
        private const string FolderName = "FolderName";

        public string ReceiveMes;

        /// <summary>
        /// Static, so every instance of this window shares one token source; its token is passed to
        /// Parallel.ForEach in DoWork_Handler.
        /// </summary>
        private static readonly CancellationTokenSource cts = new CancellationTokenSource();
        /// <summary>
        /// Written by worker threads whenever pngquant prints to standard error, and read by
        /// RunWorkerCompleted_Handler; it is cleared at each start.
        /// </summary>
        private string errorStr = "";
        BackgroundWorker bgWorker = new BackgroundWorker();
        /// <summary>
        /// Snapshot of the PNG paths for the current run; it is replaced before the worker starts
        /// and only read by DoWork_Handler.
        /// </summary>
        private List<string> filelist = new List<string>();
        // The pngquant processes this window started and has not yet closed; guarded by lock.
        private readonly List<Process> _processes = new List<Process>();

        /// <summary>
        /// inPath, outName and outPath are set on the UI thread in BtnCommandClicked before
        /// RunWorkerAsync and are read by worker threads afterwards.
        /// </summary>
        string inPath = "";
        string outName = "";

        string outPath = "";

        public UIEncrypt()
        {
            InitializeComponent();
            // Fills the boxes from the values Util keeps under FolderName, the same entries
            // SaveVersions writes on each start.
            textBox1.Text = Util.GetFolderPath(FolderName, "input");
            textBox2.Text = Util.GetFolderPath(FolderName, "output");
            
        }

        /// <summary>
        /// 返回 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void back_event(object sender, RoutedEventArgs e)
        {
            // A new MainWindow is created each time; this window is only hidden, so it and its
            // fields stay alive.
            MainWindow main = new MainWindow();
            main.Show();
            this.Hide();
        }


        /// <summary>
        ///     事件区
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnOpenFileClicked(object sender, RoutedEventArgs e)
        {
            var dialog = new FolderBrowserDialog
            {
                Description = "请选择文件夹",
                ShowNewFolderButton = true
            };
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                textBox1.Text = dialog.SelectedPath; //设置txt文本值为文件夹目录

            }
        }

        private void BtnOutFileClicked(object sender, RoutedEventArgs e)
        {
            var dialog = new FolderBrowserDialog
            {
                Description = "请选择文件夹",
                ShowNewFolderButton = true
            };
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                textBox2.Text = dialog.SelectedPath; //设置txt文本值为文件夹目录
            }
        }


        /// <summary>
        /// 显示程序运行状态
        /// </summary>
        /// <param name="state">true 显示运行中：false 显示进度条</param>
        public void SetProcedureState(bool state)
        {
            // true hides both buttons so no second run can start during one, and resets the bar
            // and label to 0; false brings the buttons back and hides the progress display.
            if (state)
            {
                btn_start.Visibility = Visibility.Hidden;
                btn_return.Visibility = Visibility.Hidden;
                progressBar1.Visibility = Visibility.Visible;
                progressBar1.Value = 0;
                LabelProgress.Visibility = Visibility.Visible;
                LabelProgress.Content = "0%";
                label_desc.Content = "程序运行中请勿关闭程序...";
                return;
            }
            else
            {
                btn_start.Visibility = Visibility.Visible;
                btn_return.Visibility = Visibility.Visible;
                progressBar1.Visibility = Visibility.Hidden;
                LabelProgress.Visibility = Visibility.Hidden;
                label_desc.Content = "";
            }



        }
        private void Windows_close(object sender, CancelEventArgs e)
        {
            // Ends the whole process, including hidden windows and any worker threads still
            // running.
            Environment.Exit(0); //关闭窗体
        }

        private void SaveVersions()
        {
            Util.SaveFolderPath(FolderName, "input", textBox1.Text);
            Util.SaveFolderPath(FolderName, "output", textBox2.Text);
        }

        private void BtnCommandClicked(object sender, RoutedEventArgs e)
        {

            if (textBox2.Text.Length == 0 || textBox1.Text.Length == 0)
            {
                MessageBox.Show("请选择文件！");
                return;
            }
            if (!Directory.Exists(textBox1.Text))
            {
                MessageBox.Show("导入目录不存在");
                return;
            }
            SetProcedureState(true);

            this._isRun = true; //开启线程
            this._createCount = 0;
            errorStr = "";
            // The folders are saved before the run starts, so they are kept even if the run fails.
            SaveVersions();

            inPath = textBox1.Text;
            outName = Path.GetFileName(textBox1.Text.TrimEnd('\\', '/'));

            outPath = Path.Combine(textBox2.Text, outName);

            Util.CreateDir(outPath); //檢測創建輸出的IMG
            ///获取IMG

            var pngFiles = from files in Directory.GetFiles(inPath, "*.*", SearchOption.AllDirectories)
                where files.EndsWith(".png") || files.EndsWith(".PNG") 
                select files;

           
            // The query is lazy and is enumerated once here. Only names ending exactly in .png or
            // .PNG are taken, so a file ending in .Png is skipped.
            int totalLength = 0;
            filelist = new List<string>();
            foreach (string file in pngFiles)
            {
                totalLength++;
                filelist.Add(file);
            }

            // Maximum is the file count because the worker reports a running count of finished
            // files, not a percentage.
            progressBar1.Maximum = totalLength;

            // A new worker is made for each run, so the handlers below are never attached twice to
            // one instance, and IsBusy on it is false.
            bgWorker = new BackgroundWorker();
            bgWorker.WorkerReportsProgress = true;
            bgWorker.WorkerSupportsCancellation = true;
            bgWorker.DoWork += DoWork_Handler;
            bgWorker.ProgressChanged += ProgressChanged_Handler;
            bgWorker.RunWorkerCompleted += RunWorkerCompleted_Handler;
            if (!bgWorker.IsBusy)
            {
                bgWorker.RunWorkerAsync();
            }
        }

        private void ProgressChanged_Handler(object sender, ProgressChangedEventArgs args)
        {
            // Runs on the UI thread. ProgressPercentage carries the count of finished files; for
            // example 37 of 200 gives 37*100/200 = 18%. With no PNGs no report is raised, so a
            // Maximum of 0 is never divided by.
            progressBar1.Value = args.ProgressPercentage;
            int percentage = args.ProgressPercentage * 100 / (int) progressBar1.Maximum;
            LabelProgress.Content = (percentage.ToString() + "%");
        }

        private void DoWork_Handler(object sender, DoWorkEventArgs args)
        {
            
            BackgroundWorker worker = sender as BackgroundWorker;
            
            string root_path = Environment.CurrentDirectory;
            
            
            CancellationToken token = cts.Token;

            
            // Shared by all iterations and raised with Interlocked.Increment, so each finished
            // file gets a distinct count from 1 up to the file total.
            int doneCount = 0;
 

            // The output path follows --output, then the source file; --force lets pngquant write
            // over an existing output file.
            string paramsStr = "--force --speed=1 --output "; //执行命令
            Parallel.ForEach(filelist,
                new ParallelOptions() {MaxDegreeOfParallelism = 10, CancellationToken = token},
                (file, state) =>
                {
                    // The part after the input folder, beginning with a separator (also when the
                    // input path ends with one, as a drive root does).
                    string relativePath = file.Substring(inPath.TrimEnd('\\', '/').Length);
                    
                    //前面多处理图片可能会有问题
                    if (relativePath == string.Empty)
                    {
                        return;
                    }
                    //输出结果路径不同
                    string outFile = outPath + relativePath;
                    
                    // Checked before any folder or process is created. Stop keeps further
                    // iterations from starting, while iterations already running finish.
                    if (worker.CancellationPending)
                    {
                        args.Cancel = true; //退出DoWork函数
                        state.Stop();
                        return;
                    }
                    // Creates the mirrored subfolder; CreateDirectory also makes missing parents
                    // and does not fail if another iteration created the folder first.
                    string dirName = Path.GetDirectoryName(outFile);
                    if (!Directory.Exists(dirName))
                    {
                        Directory.CreateDirectory(dirName);
                    }
                    
                    Process process = new Process
                    {
                        StartInfo =
                        {
                            FileName = System.IO.Path.Combine(root_path, "tools","pngquant.exe"),
                            Arguments = paramsStr + "\"" + outFile + "\" \"" + file + "\"", //执行命令
                            CreateNoWindow = true,
                            UseShellExecute = false,
                            RedirectStandardInput = true, //重定向标准输入
                            RedirectStandardOutput = true, //重定向标准输出
                            RedirectStandardError = true //重定向错误输出
                        }
                    };
                    
                    // If the tool cannot be started, Start throws; Parallel.ForEach wraps that in
                    // an AggregateException, which reaches the completion handler as args.Error.
                    process.Start();
                    lock (_processes)
                    {
                        _processes.Add(process);
                    }
                    // Standard output is read asynchronously so that neither pipe fills.
                    process.BeginOutputReadLine();
                    // Blocks until pngquant closes standard error, normally at exit. Any text
                    // replaces errorStr, so after a run it holds the last message written for any
                    // file.
                    String errString = process.StandardError.ReadToEnd();
                    if (!string.IsNullOrEmpty(errString))
                    {
                        errorStr = errString;
                    }
                    
                    // Waiting comes after standard error has been read to the end, so the wait
                    // cannot stall on a full error pipe.
                    process.WaitForExit(); //等待转化完成
                    lock (_processes)
                    {
                        // Removed before Close, so the list only holds processes whose handles are
                        // still open.
                        _processes.Remove(process);
                    }
                    process.Close(); //关闭

                    worker.ReportProgress(Interlocked.Increment(ref doneCount));
                });
        }
        
        private void RunWorkerCompleted_Handler(object sender, RunWorkerCompletedEventArgs args)
        {
            SetProcedureState(false);
            bgWorker.CancelAsync(); //多线程终止操作。急刹车
            // Only the pngquant processes this window started and that are still running are ended.
            Util.KillProcesses(_processes);

            // args.Error comes from Parallel.ForEach as an AggregateException; GetBaseException
            // gives the innermost one, such as the failure to start the tool. An exception takes
            // precedence over any text in errorStr.
            if (args.Error != null)
            {
                MessageBox.Show("运行失败\n" + args.Error.GetBaseException().Message, "消息");
            }
            else if(string.IsNullOrEmpty(errorStr))
            {
                MessageBox.Show("运行成功", "消息");
            }
            else
            {
                MessageBox.Show("运行失败\n" + errorStr, "消息");
            }
         
        }
    }
}
