/*
 * Runs one asset-generation job from a WPF window. The user picks an input folder, an output
 * folder and an optional patch folder and types a version; a button click checks these, saves them
 * and starts tools/CallPython.exe with an &&-joined argument string. The last-used folders and
 * version are restored under the gen_zip key when the window is built. The helper's stdout and
 * stderr lines pass through the two events, and only stderr is kept; an empty errorStr at exit
 * means success. The Exited handler clears _isRun, and a 500 ms WinForms timer on the UI thread
 * sees that and shows the start and back buttons again.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using MessageBox = System.Windows.MessageBox;
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;
using Application = System.Windows.Forms.Application;
using WindowsTimer = System.Windows.Forms.Timer;
using System.Text.RegularExpressions;
using WpfApp1;

namespace WpfApp1 {
    /// <summary>
    /// Signature for a handler of one stdout line from the helper; the line arrives without its
    /// newline.
    /// </summary>
    public delegate void DelReadStdOutputGen(string result);
    public delegate void DelReadErrOutputGen(string result);

    public partial class GenZip : Window {
        /// <summary>
        /// Set to true just before each run, cleared by CmdProcess_Exited and polled by HandleTime.
        /// </summary>
        bool _isRun = true;
        /// <summary>
        /// Created anew for each run and stopped by HandleTime once that run is over.
        /// </summary>
        WindowsTimer _timerGetTime;
        /// <summary>
        /// The helper started by the last run; closing the window kills it if it is still running.
        /// </summary>
        Process _process;

        /// <summary>
        /// Raised once per non-null stdout line; the constructor attaches ReadStdOutputAction.
        /// </summary>
        public event DelReadStdOutputGen ReadStdOutput; // 当需要的时候，调用委托

        /// <summary>
        /// Raised once per non-null stderr line; its handler collects the text into errorStr.
        /// </summary>
        public event DelReadErrOutputGen ReadErrOutput;

        public GenZip() {
            InitializeComponent();
            // Fills the three folder boxes from the values stored under gen_zip, one key per box.
            textBox1.Text = FolderPathHelper.GetLastPath(FolderName, "input");
            textBox2.Text = FolderPathHelper.GetLastPath(FolderName, "output");
            textBox4.Text = FolderPathHelper.GetLastPath(FolderName, "dlc");
            ReadStdOutput += new DelReadStdOutputGen(ReadStdOutputAction);
            ReadErrOutput += new DelReadErrOutputGen(ReadErrOutputAction);
            // The version box itself stays empty; the last version only appears as a hint in the
            // label.
            string version = FolderPathHelper.GetLastPath(FolderName, "versions");
            if(!string.IsNullOrEmpty(version)) {
                VersionsLab.Content += "  上次版本号: " + version;
            }
        }
        /// <summary>
        /// Storage key for every path and the version that this window saves or restores.
        /// </summary>
        const string FolderName = "gen_zip";
        /// <summary>
        /// Opens a folder picker at the path last saved for pathType. On OK the chosen folder is
        /// saved and returned. On cancel the saved path is returned unchanged, so the caller's box
        /// is reset to it even if the user had typed something else. Read or save failures are
        /// shown and then rethrown to the click handler.
        /// </summary>
        public string GetButton_Click(string pathType) {
            FolderBrowserDialog OpenFile = new FolderBrowserDialog();
            OpenFile.Description = "请选择文件夹";
            OpenFile.ShowNewFolderButton = true;
            string SelectedPath = "";
            try {
                SelectedPath = FolderPathHelper.GetLastPath(FolderName, pathType);
            }
            catch(Exception ex) {
                MessageBox.Show(string.Format("获取路径失败：{0}", ex));
                throw;
            }
            OpenFile.SelectedPath = SelectedPath;
            if(OpenFile.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                SelectedPath = OpenFile.SelectedPath.ToString();
                try {
                    FolderPathHelper.SavePath(FolderName, pathType, SelectedPath);
                }
                catch(Exception ex) {
                    MessageBox.Show(string.Format("保存路径失败：{0}", ex));
                    throw;
                }

            }
            return SelectedPath;
        }
        /// <summary>
        /// Each click builds a new MainWindow; this window is only hidden and keeps its field
        /// values.
        /// </summary>
        private void back_event(object sender, RoutedEventArgs e) {
            MainWindow mainWindow = new MainWindow();
            mainWindow.Show();
            this.Hide();
        }

        private void BtnOpenFileClicked(object sender, RoutedEventArgs e) {
            this.textBox1.Text = GetButton_Click("input");
        }
        private void BtnOutFileClicked(object sender, RoutedEventArgs e) {
            this.textBox2.Text = GetButton_Click("output");
        }
        /// <summary>
        /// Stores the version, input and output at the start of a run; the patch folder is stored
        /// only when it is picked through the dialog.
        /// </summary>
        private void SaveVersions() {
            Util.SaveFolderPath(FolderName, "versions", textBox3.Text);
            Util.SaveFolderPath(FolderName, "input", textBox1.Text);
            Util.SaveFolderPath(FolderName, "output", textBox2.Text);
        }

        /// <summary>
        /// True hides start and back, so a second run or leaving the window cannot begin while the
        /// helper runs; false brings them back and clears the status label.
        /// </summary>
        void SetProcedureState(bool state) {
            if(state) {
                btn_start.Visibility = Visibility.Hidden;
                btn_return.Visibility = Visibility.Hidden;
                label_desc.Content = "程序运行中请勿关闭程序...";
            }
            else {
                btn_start.Visibility = Visibility.Visible;
                btn_return.Visibility = Visibility.Visible;
                label_desc.Content = "";
            }
        }
        private void open_dlc(object sender, RoutedEventArgs e) {
            this.textBox4.Text = GetButton_Click("dlc");
        }

        /// <summary>
        /// Environment.Exit ends the whole process. Back hides windows instead of closing them, so
        /// hidden windows would otherwise keep the app alive. The helper this window started is
        /// killed first if it is still running.
        /// </summary>
        private void windows_close(object sender, System.ComponentModel.CancelEventArgs e) {
            if(_process != null && !_process.HasExited) {
                _process.Kill();
            }
            System.Environment.Exit(0);
        }

        /// <summary>
        /// Builds the helper's single argument from the values after Util.setBlank has handled each
        /// by reference, in the order function, gen_assets_dev, input, output, version, patch.
        /// Whitespace is removed only from the version here, so a version typed as 1. 2 gives the
        /// folder output_1. 2 but the argument 1.2.
        /// </summary>
        private string GetPythonJson(string outPath, string outStr) {
            string func = "gen_assets_dev";
            var version = Regex.Replace(textBox3.Text, "\\s", "");
            var inPath = textBox1.Text;
            Util.setBlank(ref inPath);
            Util.setBlank(ref outPath);
            Util.setBlank(ref version);
            Util.setBlank(ref outStr);
            return "function&&" + func + "&&" + inPath + "&&" + outPath + "&&" + version + "&&" + outStr;
        }

        /// <summary>
        /// Checks run in order and stop at the first failure: both folders filled, a version typed,
        /// input and output existing, and a patch folder existing only if one is given.
        /// </summary>
        private void BtnCommandClicked(object sender, RoutedEventArgs e) {
            if(textBox2.Text.Length == 0 || textBox1.Text.Length == 0) {
                MessageBox.Show("请选择文件！");
                return;
            }
            if(textBox3.Text.Length == 0) {
                MessageBox.Show("请输入版本号！");
                return;
            }
            if(!Directory.Exists(this.textBox1.Text)) {
                MessageBox.Show("导入目录不存在");
                return;
            }
            if(!Directory.Exists(this.textBox2.Text)) {
                MessageBox.Show("导出目录不存在");
                return;
            }
            if(textBox4.Text.Length != 0 && !Directory.Exists(this.textBox4.Text)) {
                MessageBox.Show("热更补丁目录不存在");
                return;
            }

            // The UI is locked and the previous run's errors are cleared before launch, so
            // errorStr holds only this run's stderr.
            SetProcedureState(true);
            _isRun = true;
            SaveVersions();
            errorStr = "";
            // The helper is found relative to the working directory, under tools/CallPython.exe.
            var toolsDic = Environment.CurrentDirectory;
            // A stab subfolder inside the patch folder is preferred. With an empty patch box the
            // probe is the relative path stab, resolved against the working directory.
            string stab = Path.Combine(textBox4.Text, "stab");
            var dlcPath = Directory.Exists(stab) ? stab : textBox4.Text;

            // Output goes into output_<version> inside the chosen output folder, for example
            // output_1.2.
            string outPath = Path.Combine(textBox2.Text, "output_" + textBox3.Text);
            Util.CreateDir(outPath);
            Console.WriteLine("out_2====" + dlcPath);
            string cmd = GetPythonJson(outPath, dlcPath);

            // Lets pending WinForms messages run before the helper starts.
            Application.DoEvents();
            Process p = new Process {
                StartInfo = {
                    FileName = Path.Combine(toolsDic, "tools", "CallPython.exe"),
                    Arguments = cmd,
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                }
            };
            p.OutputDataReceived += new DataReceivedEventHandler(P_OutputDataReceived);
            p.ErrorDataReceived += new DataReceivedEventHandler(P_ErrorDataReceived);
            // Exited is raised only when this is true.
            p.EnableRaisingEvents = true;
            p.Exited += CmdProcess_Exited;
            try {
                p.Start();
            }
            catch(System.ComponentModel.Win32Exception ex) {
                MessageBox.Show("运行失败\n" + ex.Message, "结果");
                SetProcedureState(false);
                return;
            }
            // Stored only after a successful start, so windows_close never tries to kill a process
            // that was not launched.
            _process = p;
            // Asynchronous reading can begin only after Start; each line then reaches the handlers
            // on a background thread.
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();

            // Exited runs off the UI thread, so the buttons are restored from this timer's Tick,
            // which runs on the UI thread, once _isRun turns false. A helper that ends 1.2 s after
            // launch is noticed at the 1.5 s tick.
            _timerGetTime = new WindowsTimer();
            _timerGetTime.Tick += new System.EventHandler(this.HandleTime);
            _timerGetTime.Interval = 500;
            _timerGetTime.Enabled = true;
            _timerGetTime.Start();
        }

        /// <summary>
        /// Does nothing while the run lasts; the first tick after it ends stops the timer and
        /// unlocks the UI.
        /// </summary>
        public void HandleTime(Object myObject, EventArgs myEventArgs) {
            if(!_isRun) {
                _timerGetTime.Stop();
                SetProcedureState(false);
            }
        }

        /// <summary>
        /// Null Data marks the end of the stream and is dropped.
        /// </summary>
        private void P_OutputDataReceived(object sender, DataReceivedEventArgs e) {
            if(e.Data != null)
                this.ReadStdOutput?.Invoke(e.Data); // 激发一个事件
        }
        private void P_ErrorDataReceived(object sender, DataReceivedEventArgs e) {
            if(e.Data != null)
                this.ReadErrOutput?.Invoke(e.Data); // 激发一个事件
        }
        /// <summary>
        /// Stdout is only written to the console and is not kept.
        /// </summary>
        private void ReadStdOutputAction(string result) {
            Console.WriteLine(result + " ReadStdOutputAction");
        }
        private void ReadErrOutputAction(string result) {
            Console.WriteLine(result + " ReadErrOutputAction");
            // Lines are appended with no separator, so lines a and b become ab.
            errorStr += result;
        }
        /// <summary>
        /// Stderr text of the current run; any text present at exit makes the result a failure.
        /// </summary>
        string errorStr;
        private void CmdProcess_Exited(object sender, EventArgs e) {
            // Waits until the asynchronous readers have delivered the last error lines.
            ((Process)sender).WaitForExit();
            // Cleared before the message box, so the timer can unlock the UI while the box is
            // still open.
            _isRun = false;
            if(string.IsNullOrEmpty(errorStr)) {
                Console.WriteLine("运行成功");
                MessageBox.Show("运行成功\n已生成文件dev/data_config/webres.json", "结果");
            }
            else
                MessageBox.Show("运行失败\n" + errorStr, "结果");
        }
    }
}
