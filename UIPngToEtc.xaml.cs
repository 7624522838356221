/*
 * Converts every PNG under a chosen input folder in two parallel passes. The first pass runs
 * EtcTool on each file and writes an RGBA8 result with the same relative path into <output>\<input
 * folder name>\outCaChe. The second pass finds the .png files in that cache and runs CallPython on
 * each one, with a &&-joined argument string naming the cached file and its final path under
 * <output>\<input folder name>. Both passes share one running count reported to the UI, whose bar
 * maximum is twice the file total. When the worker ends, the completion handler restores the
 * buttons, ends the registered tool processes, deletes the cache and reports the outcome.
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
    /// UIPngTooEtc.xaml 的交互逻辑
    /// </summary>
    public partial class UIPngTooEtc : Window
    {
        private int _createMaxCount = 10000; //圖片個數
        private int _createCount = 0;

        private bool _isRun = true; //线程什么时候？暂停
        private System.Windows.Forms.Timer _timerGetTime;
        

        private const string FolderName = "FolderName";

        public string ReceiveMes;

        /// <summary>
        /// Static, so every instance of this window shares one token source; both passes use its
        /// token.
        /// </summary>
        private static readonly CancellationTokenSource cts = new CancellationTokenSource();
        /// <summary>
        /// Written by either pass when a tool prints to standard error. Whether it is empty decides
        /// the success message, but the failure message shows errorPngName instead.
        /// </summary>
        private string errorStr = "";
        /// <summary>
        /// Newline-separated source paths whose EtcTool call wrote to standard error; it is cleared
        /// on each start.
        /// </summary>
        public string errorPngName = "";

        BackgroundWorker bgWorker = new BackgroundWorker();
        /// <summary>
        /// Snapshot of the source PNG paths, replaced before the worker starts; only the first pass
        /// reads it.
        /// </summary>
        private List<string> filelist = new List<string>();
        // The EtcTool and CallPython processes this window started and has not yet closed;
        // guarded by lock.
        private readonly List<Process> _processes = new List<Process>();
        // Guards errorPngName, which parallel iterations append to.
        private readonly object _errorLock = new object();

        /// <summary>
        /// inPath, outName, outPath and cachePath are set on the UI thread before RunWorkerAsync
        /// and are read by worker threads afterwards.
        /// </summary>
        string inPath = "";
        string outName = "";

        string outPath = "";
        /// <summary>
        /// outPath\outCaChe holds the intermediate files between the two passes and is deleted
        /// recursively when the worker completes.
        /// </summary>
        string cachePath = "";
        

        public UIPngTooEtc()
        {
            InitializeComponent();
            // Fills the boxes from the values Util keeps under FolderName, the same entries
            // SaveVersions writes.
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
            // A new MainWindow is created each time; this window is only hidden and stays alive.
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

            // Checks that both boxes are filled and that the input folder exists; a missing output
            // folder is created below.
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
            errorPngName = "";
            // The folders are saved before the run, so they are kept even if it fails.
            SaveVersions();

            inPath = textBox1.Text;
            // The last segment of the input path, dots included, so a folder named ui.v2 gives
            // ui.v2; the second pass splits cache paths on <name>\outCaChe.
            outName = Path.GetFileName(textBox1.Text.TrimEnd('\\', '/'));

            outPath = Path.Combine(textBox2.Text, outName);
            cachePath = Path.Combine(outPath, "outCaChe");

            Util.CreateDir(outPath); //檢測創建輸出的IMG
            // The cache must exist before the worker starts, because the second pass lists it with
            // Directory.GetFiles.
            Util.CreateDir(cachePath); //檢測創建輸出的IMG
            ///获取IMG

            var pngFiles = from files in Directory.GetFiles(inPath, "*.*", SearchOption.AllDirectories)
                where files.EndsWith(".png") || files.EndsWith(".PNG") 
                select files;

           
            // The lazy query is enumerated once here; only names ending exactly in .png or .PNG
            // are taken.
            int totalLength = 0;
            filelist = new List<string>();
            foreach (string file in pngFiles)
            {
                totalLength++;
                filelist.Add(file);
            }

            // Each file is counted once per pass. With 50 files, the first pass moves the bar to
            // 50 (50%) and the second continues from 51 to 100.
            progressBar1.Maximum = totalLength * 2;

            // A new worker is made for each run, so the handlers are never attached twice to one
            // instance.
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
            // Runs on the UI thread; the value is the shared count, so 30 done against a Maximum
            // of 100 shows 30%.
            progressBar1.Value = args.ProgressPercentage;
            int percentage = args.ProgressPercentage * 100 / (int) progressBar1.Maximum;
            LabelProgress.Content = (percentage.ToString() + "%");
        }

        private String GetPythonJson( string file , string relOutPath)
        {
            
            Util.setBlank(ref file);
            Util.setBlank(ref relOutPath);
            
            String function = "PngGzip";
            
            return @"function" + @"&&" + function + @"&&" +
                   file + @"&&" + relOutPath;
        }

        private void DoWork_Handler(object sender, DoWorkEventArgs args)
        {
            
            BackgroundWorker worker = sender as BackgroundWorker;
            
            // Both tools are resolved under tools in the current directory, not beside the
            // executable.
            string root_path = Environment.CurrentDirectory;
            
            
            CancellationToken token = cts.Token;

            
            // Declared once and raised by both passes, so the second pass continues the first
            // pass's count toward twice the file total.
            int doneCount = 0;
 
            // The cache path is appended after -output, then the source file. Every EtcTool
            // instance gets -j 10, while up to ten instances run at once.
            string paramsStr = " -format RGBA8 -errormetric rgba" +   // GL_COMPRESSED_RGBA8_ETC2_EAC
                                       " -j 10" +
                                       " -effort 0" +
                                       " -output ";
            // First pass: runs one EtcTool per source file, with at most ten running at once.
            Parallel.ForEach(filelist,
                new ParallelOptions() {MaxDegreeOfParallelism = 10, CancellationToken = token},
                (file, state) =>
                {
                    // PNG转ETC
                    string relOutCachePath = file.Substring(inPath.TrimEnd('\\', '/').Length);//获取相对路径。
                    
                    if (relOutCachePath == string.Empty)
                    {
                        return;
                    };

                    // Plain concatenation, because the relative part begins with a separator (the
                    // input's trailing separator is not counted) and Path.Combine would return it
                    // alone as a rooted path.
                    string outFileFullName = cachePath + relOutCachePath;//获取输出路径//
                    
                    // Checked before any folder or process is created; Stop prevents new
                    // iterations, while running ones finish.
                    if (worker.CancellationPending)
                    {
                        args.Cancel = true; //退出DoWork函数
                        state.Stop();
                        return;
                    }
                    
                    // CreateDirectory also makes missing parents and does not fail if another
                    // iteration created the folder first.
                    string dirName = Path.GetDirectoryName(outFileFullName);
                    if (!Directory.Exists(dirName))
                    {
                        Directory.CreateDirectory(dirName);
                    }
                    
                    Process process = new Process
                    {
                        StartInfo =
                        {
                            FileName = System.IO.Path.Combine(root_path, "tools","EtcTool.exe"),
                            Arguments = paramsStr + "\"" + outFileFullName + "\" \"" + file + "\"", //执行命令
                            CreateNoWindow = true,
                            UseShellExecute = false,
                            RedirectStandardInput = true, //重定向标准输入
                            RedirectStandardOutput = true, //重定向标准输出
                            RedirectStandardError = true //重定向错误输出
                        }
                    };
                    
                    // If the tool cannot be started, Start throws; Parallel.ForEach wraps that in
                    // an AggregateException that arrives as args.Error.
                    process.Start();
                    lock (_processes)
                    {
                        _processes.Add(process);
                    }
                    // Standard output is read asynchronously so that neither pipe fills.
                    Task<string> outputTask = process.StandardOutput.ReadToEndAsync();
                    // Blocks until EtcTool closes standard error, while the task drains standard
                    // output. Any text replaces errorStr, and the source path is appended to
                    // errorPngName; two failing files give "<path1>\n<path2>\n".
                    String errString = process.StandardError.ReadToEnd();
                    Console.WriteLine("errString" + errString);
                    if (!string.IsNullOrEmpty(errString))
                    {
                        errorStr = errString;
                        lock (_errorLock)
                        {
                            errorPngName += file + "\n";
                        }
                    }
                    
                    // Waits for the output task before WaitForExit, so both pipes are empty when
                    // the wait begins.
                    String strOuput = outputTask.Result;
                    Console.WriteLine("strOuput:" + strOuput);
                    process.WaitForExit(); //等待转化完成
                    // Removed before Close, so the list only holds processes whose handles are
                    // still open.
                    lock (_processes)
                    {
                        _processes.Remove(process);
                    }
                    process.Close(); //关闭

                    worker.ReportProgress(Interlocked.Increment(ref doneCount)); 
                });

            // Second pass: it begins only after the first Parallel.ForEach has returned, and it
            // lists the .png files present in the cache at that moment.
            Parallel.ForEach(Directory.GetFiles(cachePath, "*.*", SearchOption.AllDirectories).Where(s => s.EndsWith(".png") || s.EndsWith(".PNG")),
                new ParallelOptions() {MaxDegreeOfParallelism = 10, CancellationToken = token},
                (cachedFile, state) =>
                {
                    string[] cacheFolder = new string[] {Path.Combine(outName, "outCaChe")};
                    string[] relPath =cachedFile.Split(cacheFolder, StringSplitOptions.RemoveEmptyEntries);//获取相对路径。
                    
                    if (relPath[1] == string.Empty)
                    {
                        return;
                    }
                    
                    //组合出最终输出文件路径
                    string outFile = outPath + relPath[1];
                    
                    // Same cancellation check as in the first pass, before CallPython is started.
                    if (worker.CancellationPending)
                    {
                        args.Cancel = true; //退出DoWork函数
                        state.Stop();
                        return;
                    }

                    string pythonJsonStr = GetPythonJson(cachedFile, outFile);
                    
                    // Same stream handling as the first pass: standard output is read by a task
                    // and standard error is read to the end before the wait.
                    Process process = new Process
                    {
                        StartInfo =
                        {
                            FileName = System.IO.Path.Combine(root_path, "tools","CallPython.exe"),
                            Arguments = pythonJsonStr, //执行命令
                            CreateNoWindow = true,
                            UseShellExecute = false,
                            RedirectStandardInput = true, //重定向标准输入
                            RedirectStandardOutput = true, //重定向标准输出
                            RedirectStandardError = true //重定向错误输出
                        }
                    };
                    
                    process.Start();
                    lock (_processes)
                    {
                        _processes.Add(process);
                    }
                    Task<string> outputTask = process.StandardOutput.ReadToEndAsync();
                    String errString = process.StandardError.ReadToEnd();
                    Console.WriteLine("errString" + errString);
                    // Text from CallPython sets errorStr but adds no name to errorPngName.
                    if (!string.IsNullOrEmpty(errString))
                    {
                        errorStr = errString;
                    }
                    
                    String strOuput = outputTask.Result;
                    Console.WriteLine("strOuput:" + strOuput);
                    process.WaitForExit(); //等待转化完成
                    lock (_processes)
                    {
                        _processes.Remove(process);
                    }
                    process.Close(); //关闭

                    worker.ReportProgress(Interlocked.Increment(ref doneCount));
                                                    
                });
        }
        
        private void RunWorkerCompleted_Handler(object sender, RunWorkerCompletedEventArgs args)
        {
            SetProcedureState(false);
            // The worker has already finished when this handler runs, so this call does not stop
            // any iterations.
            bgWorker.CancelAsync(); //多线程终止操作。急刹车
            // Only the processes this window started and that are still running are ended.
            Util.KillProcesses(_processes);
            
            
            /// ///清理
            if (Directory.Exists(cachePath))
            { 
                // The cache is deleted after the remaining tools are ended and before any message
                // is shown, whatever the outcome.
                Directory.Delete(cachePath, true);
            }
            
            if (args.Error != null)
            {
                // GetBaseException unwraps the AggregateException from Parallel.ForEach to its
                // innermost cause.
                MessageBox.Show("运行失败\n" + args.Error.GetBaseException().Message, "消息");
            }
            else if(string.IsNullOrEmpty(errorStr))
            {
                MessageBox.Show("运行成功", "消息");
            }
            else
            {
                // Lists errorPngName, which holds first-pass failures only; if only CallPython
                // wrote errors, the list is empty.
                MessageBox.Show("部分图片已加密无法压缩\n" + errorPngName, "消息");
            }
         
        }
    }
}
