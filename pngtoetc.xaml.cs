/*
 * Runs a PNG-to-ETC conversion through an external tool and shows its progress. The window
 * remembers its input and output folders through FolderPathHelper and Util, starts
 * tools\CallPython.exe with an &&-separated argument string, and reads the tool's output and error
 * lines asynchronously. Handlers on the reader threads update shared counters and message text. A
 * 200 ms UI timer turns the counters into a percentage. When the process exits, the Exited handler
 * clears _isRun so the next timer tick restores the idle layout, then reports failed images, error
 * output or success.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Windows.Forms;
using Application = System.Windows.Forms.Application;
using System.Threading;
using System.ComponentModel;

namespace WpfApp1
{
    /// <summary>
    /// Each handler receives one line of the converter's output, without its line ending.
    /// </summary>
    public delegate void DelReadStdOutput(string result);
    public delegate void DelReadErrOutput(string result);

    /// <summary>
    /// pngtoetc.xaml 的交互逻辑
    /// </summary>
    public partial class PngToEtc : System.Windows.Window
    {
        /// <summary>
        /// Key under which this window's input and output folders are stored and looked up.
        /// </summary>
        private const string FolderName = "pngToEtc";
        /// <summary>
        /// Number of converted images reported so far in the current run; reset to 0 at each start.
        /// </summary>
        private int _createCount;
        /// <summary>
        /// Expected image total and the divisor of the progress percentage. It stays 10000 until
        /// the converter reports its count, and a reported 0 becomes 1.
        /// </summary>
        private int _createMaxCount = 10000;
        private System.Windows.Forms.Timer _timerGetTime;
        /// <summary>
        /// Cleared by the Exited handler; on its next tick after that, the timer stops and restores
        /// the buttons.
        /// </summary>
        private bool _isRun = true;
        /// <summary>
        /// Collects every error-stream line of the current run, joined with no separator.
        /// </summary>
        private string _errorStr;
        /// <summary>
        /// Null until the first conversion error line arrives, then each such line followed by '|'.
        /// Concatenating onto null starts from an empty string.
        /// </summary>
        public string ReceiveMes;
        /// <summary>
        /// The converter started by the last run; closing the window kills it if it is still
        /// running.
        /// </summary>
        private Process _process;
        /// <summary>
        /// Fills both path boxes with the last saved folders and subscribes the window's own line
        /// handlers, so lines raised during a run reach the counters.
        /// </summary>
        public PngToEtc()
        {
            InitializeComponent();
            textBox1.Text = FolderPathHelper.GetLastPath(FolderName, "input");
            textBox2.Text = FolderPathHelper.GetLastPath(FolderName, "output");
            // 注册事件
            ReadStdOutput += ReadStdOutputAction;
            ReadErrOutput += ReadErrOutputAction;
        }

        /// <summary>
        /// Raised on the process's reader threads, not the UI thread, once for each non-null line.
        /// </summary>
        public event DelReadStdOutput ReadStdOutput;
        public event DelReadErrOutput ReadErrOutput;

        /// <summary>
        /// Shows a folder picker opened at the last saved path for pathType and returns the chosen
        /// folder. On cancel it returns the saved path unchanged; a new choice is saved before
        /// returning. A failure reading or saving the path is shown in a message box and then
        /// rethrown to the caller.
        /// </summary>
        public string GetButton_Click(string pathType)
        {
            var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog { Description = "请选择文件夹" };
            //从配置文件获取上次路径
            folderBrowserDialog.ShowNewFolderButton = true;
            string folderPath;
            try
            {
                folderPath = FolderPathHelper.GetLastPath(FolderName, pathType);
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(string.Format("获取路径失败：{0}", exception));
                throw;
            }

            folderBrowserDialog.SelectedPath = folderPath;
            if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                folderPath=folderBrowserDialog.SelectedPath;
                try
                {
                    FolderPathHelper.SavePath(FolderName, pathType, folderPath);
                }
                catch (Exception exception)
                {
                    System.Windows.MessageBox.Show(string.Format("保存路径失败：{0}", exception));
                    throw;
                }
            }

            return folderPath;
        }

        /// <summary>
        /// Shows a new main window and only hides this one, so its fields and any running process
        /// remain.
        /// </summary>
        private void back_event(object sender, RoutedEventArgs e)
        {
            var mainWindow = new MainWindow();
            mainWindow.Show();
            this.Hide();
        }

        private void BtnOpenFileClicked(object sender, RoutedEventArgs e)
        {
            textBox1.Text = GetButton_Click("input");
        }

        private void BtnOutFileClicked(object sender, RoutedEventArgs e)
        {
            textBox2.Text = GetButton_Click("output");
        }

        /// <summary>
        /// True switches to the running layout, hiding start and return and showing the progress
        /// bar at 0%; false restores the idle layout.
        /// </summary>
        public void SetProcedureState(bool state)
        {
            if (state)
            {
                btn_start.Visibility = Visibility.Hidden;
                btn_return.Visibility = Visibility.Hidden;
                progressBar1.Visibility = Visibility.Visible;
                LabelProgress.Visibility = Visibility.Visible;
                LabelProgress.Content = "0%";
                label_desc.Content = "程序运行中请勿关闭程序...";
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

        /// <summary>
        /// Kills the converter this window started, if it is still running, so it does not keep
        /// running after the window is gone.
        /// </summary>
        private void Windows_close(object sender, CancelEventArgs e)
        {
            if (_process != null && !_process.HasExited)
            {
                _process.Kill();
            }

            // Ends the whole application with exit code 0, including any windows that were only
            // hidden.
            System.Environment.Exit(0);
        }

        /// <summary>
        /// Stores the current box contents, so the next window opens with them.
        /// </summary>
        private void SaveVersions()
        {
            Util.SaveFolderPath(FolderName, "input", textBox1.Text);
            Util.SaveFolderPath(FolderName, "output", textBox2.Text);
        }


        /// <summary>
        /// Builds the tool's argument from the word function, the function name, input and output
        /// joined by &amp;&amp;; e.g. input in and output out give
        /// function&amp;&amp;pngToEtc2&amp;&amp;in&amp;&amp;out. Util.setBlank may rewrite each
        /// path by reference first.
        /// </summary>
        private string GetPythonJson()
        {
            var input = textBox1.Text;
            var output = textBox2.Text;
            Util.setBlank(ref input);
            Util.setBlank(ref output);
            var function_name = "pngToEtc2";
            return $"function&&{function_name}&&{input}&&{output}";
        }

        private void BtnCommandClicked(object sender, RoutedEventArgs e)
        {
            // Both folders are required; nothing starts if either box is empty.
            if (textBox2.Text.Length == 0 || textBox1.Text.Length == 0)
            {
                System.Windows.MessageBox.Show("请选择文件！");
                return;
            }
            // State from a previous run is reset before the new process can raise any line.
            SetProcedureState(true);
            _isRun = true;
            _createCount = 0;
            _errorStr = "";
            ReceiveMes = null;
            SaveVersions();
            // The tool is located under the current working directory, which need not be the
            // executable's folder.
            var currDirPath = Environment.CurrentDirectory;
            string arg= GetPythonJson();
            // Lets the window repaint into the running layout before the process starts.
            Application.DoEvents();
            var process = new Process
            {
                StartInfo =
                {
                    FileName = Path.Combine(currDirPath, "tools", "CallPython.exe"),
                    Arguments = arg,
                    CreateNoWindow = true,//不显示程序窗口
                    UseShellExecute = false,//是否使用操作系统shell启动
                    RedirectStandardInput = true,//接受来自调用程序的输入信息
                    RedirectStandardOutput = true, //由调用程序获取输出信息 重定向标准输出 
                    RedirectStandardError = true, //输出错误信息  
                }
            };
            // Handlers are attached before Start so no line or exit is missed; Exited fires only
            // because EnableRaisingEvents is set.
            process.OutputDataReceived += OutputDataReceivedFunc;
            process.ErrorDataReceived += ErrorDataReceivedFunc;
            process.EnableRaisingEvents = true;// 将EnableRaisingEvents设置为true         
            process.Exited += CmdProcess_Exited; //执行完成
            try
            {
                process.Start();
            }
            catch (Win32Exception ex)
            {
                // If the executable cannot be started, the idle layout is restored and no timer is
                // created.
                System.Windows.MessageBox.Show("运行失败\n" + ex.Message, "结果");
                SetProcedureState(false);
                return;
            }
            // Stored only after a successful start, so the close handler only kills a process that
            // actually started.
            _process = process;
            // Asynchronous reading can begin only after Start; from then on each line goes to the
            // DataReceived handlers.
            process.BeginOutputReadLine();//开始异步读取  
            process.BeginErrorReadLine();//开始异步读取  

            // A Windows Forms timer ticks on the UI thread, so it can update controls that the
            // reader threads must not touch.
            _timerGetTime = new System.Windows.Forms.Timer();
            _timerGetTime.Tick += new System.EventHandler(HandleTime);
            _timerGetTime.Interval = 200;
            _timerGetTime.Enabled = true;
            //启动定时器
            _timerGetTime.Start();
        }

        /// <summary>
        /// Polled every 200 ms during a run. Example: 37 converted of 150 expected gives 3700 / 150
        /// = 24 with integer division. The result is capped at 100 if more conversions are reported
        /// than the announced count.
        /// </summary>
        public void HandleTime(object myObject, EventArgs myEventArgs)
        {
            if (!_isRun)
            {
                // Stops polling once the process has exited and switches back to the idle layout.
                _timerGetTime.Stop();
                SetProcedureState(false);
                return;
            }
            var percent = _createCount * 100 / _createMaxCount;
            percent = percent > 100 ? 100 : percent;
            progressBar1.Value = percent;
            LabelProgress.Content = percent.ToString() + "%";
        }

        private void OutputDataReceivedFunc(object sender, DataReceivedEventArgs e)
        {
            // Data is null when the stream closes; only real lines are passed on.
            if (e.Data != null)
            {
                ReadStdOutput?.Invoke(e.Data);
            }
        }

        //输出错误信息
        private void ErrorDataReceivedFunc(object sender, DataReceivedEventArgs e)
        {
            if (e.Data != null)
            {
                ReadErrOutput?.Invoke(e.Data);
            }
        }


        /// <summary>
        /// Interprets one output line. The count line sets the expected total, each line containing
        /// convertPng counts one converted image, and conversion error lines are saved whole for
        /// the final report.
        /// </summary>
        private void ReadStdOutputAction(string result)
        {
            Console.WriteLine(" ReadStdOutputAction:"+result);
            if (result.Contains("png file count:"))
            {
                string[] parts = result.Split(new string[] { "png file count:" }, StringSplitOptions.RemoveEmptyEntries);
                // Expects the marker at the start of the line, so parts[0] is the count text.
                // int.Parse throws if it is not a number.
                _createMaxCount = int.Parse(parts[0]);
                // A zero count is replaced by 1 so the progress division never divides by zero.
                _createMaxCount = _createMaxCount != 0 ? _createMaxCount : 1;
                Console.WriteLine("_createMaxCount "+_createMaxCount.ToString());
            }

            if (result.Contains("convertPng"))
            {
                _createCount++;
            }
            if (result.Contains("convert error!!!!!,-----------------> "))
            {
                ReceiveMes += result + "|";
            }
        }

        void ReadErrOutputAction(string result)
        {
            Console.WriteLine(" ReadErrOutputAction:" + result);
            _errorStr += result;
        }
        /// <summary>
        /// Runs when the converter exits, on a thread other than the UI thread.
        /// </summary>
        private void CmdProcess_Exited(object sender, EventArgs e)
        {
            // Waits until the asynchronous readers have delivered the last output and error lines.
            ((Process)sender).WaitForExit();
            Console.WriteLine("end:"+ReceiveMes);
            // The timer sees this on its next tick and restores the layout.
            _isRun = false;
            // ReceiveMes stays null unless some conversion error line arrived; null or empty with no
            // error output means every image converted.
            if (ReceiveMes!=null && ReceiveMes != string.Empty)
            {
                // Splits the saved lines on the error marker and on '|', keeping the text that
                // followed each marker. For example, lines whose text after the marker is a and b
                // give entries for a and b, each listed with .png appended.
                string[] failedNames = ReceiveMes.Split(new string[] { "convert error!!!!!,----------------->", "|" }, StringSplitOptions.RemoveEmptyEntries);
                string MsgStr = "图片格式错误 无法压缩\n";
                foreach (var failedName in failedNames)
                {
                    MsgStr += failedName+".png\n";
                }
                if (string.IsNullOrEmpty(MsgStr))
                {
                    System.Windows.MessageBox.Show("运行失败\n"+_errorStr, "结果");
                }
                else
                {
                    System.Windows.MessageBox.Show(MsgStr);
                }
            }
            else if (!string.IsNullOrEmpty(_errorStr))
            {
                // The converter wrote only to its error stream, e.g. when it crashed.
                System.Windows.MessageBox.Show("运行失败\n" + _errorStr, "结果");
            }
            else
            {
                Console.WriteLine("运行成功");
                System.Windows.MessageBox.Show("运行成功");
            }
        }
    }
}
