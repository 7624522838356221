/*
 * Runs a hot-resource packing job from a WPF window. The input folder must itself be a stab folder
 * or hold mod_fgcq/stab. That folder, an output_<version> folder and an optional patch folder are
 * joined into an && argument string for tools/CallPython.exe. Paths and version are restored from
 * and saved under the res_zip key. Stdout lines collect in receiveMes and stderr lines in
 * errorStr, and an empty errorStr at exit counts as success. The Exited handler waits for the
 * streams, closes exep and clears isRun, and then a 500 ms WinForms timer unlocks the start and
 * back buttons on the UI thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Windows.Interop;
using System.IO;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using WpfApp1;
using MessageBox = System.Windows.MessageBox;
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;
using Application = System.Windows.Forms.Application;
using WindowsTimer = System.Windows.Forms.Timer;

namespace WpfApp1 {
    /// <summary>
    /// Handler signature for one stdout line of the helper, without its newline.
    /// </summary>
    public delegate void DelReadStdOutputRes(string result);
    public delegate void DelReadErrOutputRes(string result);

    public partial class resZip : Window {

        /// <summary>
        /// Fired once per non-null stdout line. The constructor attaches ReadStdOutputAction, so
        /// p_OutputDataReceived can call it without a null check.
        /// </summary>
        public event DelReadStdOutputRes ReadStdOutput; // 当需要的时候，调用委托

        /// <summary>
        /// Fired once per non-null stderr line; ReadErrOutputAction appends the line to errorStr.
        /// </summary>
        public event DelReadErrOutputRes ReadErrOutput;
        /// <summary>
        /// Kept in a field so the Exited handler can close it, and closing the window can kill it
        /// while it is still running.
        /// </summary>
        Process exep;
        /// <summary>
        /// Key under which this window's folders and version are stored, separate from the gen_zip
        /// key.
        /// </summary>
        const string FolderName = "res_zip";
        public resZip() {

            InitializeComponent();
            // Restores the input, output and patch folders from the last saved values.
            textBox1.Text = FolderPathHelper.GetLastPath(FolderName, "input");
            textBox2.Text = FolderPathHelper.GetLastPath(FolderName, "output");
            textBox4.Text = FolderPathHelper.GetLastPath(FolderName, "dlc");

            ReadStdOutput += new DelReadStdOutputRes(ReadStdOutputAction);
            ReadErrOutput += new DelReadErrOutputRes(ReadErrOutputAction);
            // Shown only in the label; the version box is left empty.
            string version = FolderPathHelper.GetLastPath(FolderName, "versions");
            if(!string.IsNullOrEmpty(version)) {
                VersionsLab.Content += "  上次版本号: " + version;
            }
        }
        /// <summary>
        /// Folder picker that starts at the path saved for path_type. A confirmed choice is saved
        /// and returned. On cancel it returns the saved path, which replaces whatever the box held.
        /// Read and save failures are shown and rethrown.
        /// </summary>
        public string GetButton_Click(string path_type) {
            FolderBrowserDialog OpenFile = new FolderBrowserDialog();
            System.Windows.PresentationSource presentationSource = System.Windows.PresentationSource.FromVisual(this);
            OpenFile.Description = "请选择文件夹";
            string SelectedPath = "";
            OpenFile.ShowNewFolderButton = true;
            try {
                SelectedPath = FolderPathHelper.GetLastPath(FolderName, path_type);
            }
            catch(Exception ex) {
                MessageBox.Show("获取路径失败：" + ex.ToString());
                throw ex;
            }
            OpenFile.SelectedPath = SelectedPath;
            if(OpenFile.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                SelectedPath = OpenFile.SelectedPath.ToString();
                try {
                    FolderPathHelper.SavePath(FolderName, path_type, SelectedPath);
                }
                catch(Exception ex) {
                    MessageBox.Show("保存路径失败：" + ex.ToString());
                    throw ex;
                }
            }

            return SelectedPath;
        }
        /// <summary>
        /// A fresh MainWindow is shown each time, while this one is only hidden.
        /// </summary>
        private void back_event(object sender, RoutedEventArgs e) {
            MainWindow mainWindow = new MainWindow();
            mainWindow.Show();
            this.Hide();
        }

        private void btnOpenFileClicked(object sender, RoutedEventArgs e) {
            this.textBox1.Text = GetButton_Click("input");
        }
        private void btnOutFileClicked(object sender, RoutedEventArgs e) {
            this.textBox2.Text = GetButton_Click("output");
        }
        /// <summary>
        /// While a run is active, start and back are hidden and a do-not-close notice is shown;
        /// false undoes both.
        /// </summary>
        private void setProcedureState(bool state) {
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
        /// Saves the version, input and output at run start; the patch folder is saved only through
        /// the picker.
        /// </summary>
        private void SaveVersions() {
            FolderPathHelper.SavePath(FolderName, "versions", textBox3.Text);
            Util.SaveFolderPath(FolderName, "input", textBox1.Text);
            Util.SaveFolderPath(FolderName, "output", textBox2.Text);
        }
        private void windows_close(object sender, System.ComponentModel.CancelEventArgs e) {
            if(exep != null) {
                // After the Exited handler has closed it (or if it never started), exep no longer
                // has a process and HasExited throws.
                try {
                    if(!exep.HasExited)
                        exep.Kill();
                }
                catch(InvalidOperationException) {
                }
            }
            Environment.Exit(0);
        }

        /// <summary>
        /// Argument order is function, gmassets_hot_res, patch folder, output folder, version, DLC
        /// path, joined with &amp;&amp;. Whitespace is stripped from the version here, so 2 .1
        /// becomes 2.1 in the argument while the output folder keeps output_2 .1.
        /// </summary>
        private string GetPythonJson(string inPath, string outPath, string outStr) {
            Util.setBlank(ref inPath);
            Util.setBlank(ref outPath);
            Util.setBlank(ref outStr);
            var func = "gmassets_hot_res";
            var version = Regex.Replace(textBox3.Text, "\\s", "");
            return "function&&" + func + "&&" + inPath + "&&" + outPath + "&&" + version + "&&" + outStr;
        }

        private void btnCommandClicked(object sender, RoutedEventArgs e) {
            if(textBox2.Text.Length == 0 || textBox1.Text.Length == 0) {
                MessageBox.Show("请选择文件！", "提示");
                return;
            }
            if(textBox3.Text.Length == 0) {
                MessageBox.Show("请输入版本号！", "提示");
                return;
            }
            // C:\work\stab gives stab, so the input itself is the patch folder. C:\work\stab\ with
            // a trailing separator gives an empty name and falls through to the mod_fgcq/stab
            // probe.
            var folder_name = Path.GetFileNameWithoutExtension(this.textBox1.Text);
            var mod_stab_path = Path.Combine(textBox1.Text, "mod_fgcq/stab");
            var patch_path = "";
            if(folder_name == "stab") {
                patch_path = this.textBox1.Text;
            }
            else if(Directory.Exists(mod_stab_path)) {
                patch_path = mod_stab_path;
            }
            if(string.IsNullOrEmpty(patch_path)) {
                MessageBox.Show("没有找到stab文件夹！", "提示");
                return;
            }
            // Locking the UI and clearing errorStr come first, so the result reflects only this
            // run.
            setProcedureState(true);
            isRun = true;
            SaveVersions();
            errorStr = "";
            var toolsDic = Environment.CurrentDirectory;
            // A stab subfolder of the patch folder wins; otherwise the patch box is passed on as
            // typed, even when empty.
            string stab = Path.Combine(textBox4.Text, "stab");
            var dlcPath = Directory.Exists(stab) ? stab : textBox4.Text;
            // Created before the helper starts, for example output_2.1 under the output folder.
            string outPath = Path.Combine(textBox2.Text, "output_" + textBox3.Text);
            Util.CreateDir(outPath);

            string cmd = GetPythonJson(patch_path, outPath, dlcPath);

            Application.DoEvents();
            // Each run puts a new Process object into the field, replacing the previous run's
            // object.
            exep = new Process();
            exep.StartInfo.FileName = Path.Combine(toolsDic, "tools", "CallPython.exe");
            exep.StartInfo.Arguments = cmd;
            exep.StartInfo.CreateNoWindow = true;
            exep.StartInfo.UseShellExecute = false;
            exep.StartInfo.RedirectStandardInput = true;
            exep.StartInfo.RedirectStandardOutput = true;
            exep.StartInfo.RedirectStandardError = true;
            exep.OutputDataReceived += new DataReceivedEventHandler(p_OutputDataReceived);
            exep.ErrorDataReceived += new DataReceivedEventHandler(p_ErrorDataReceived);
            // Without this, Exited never fires, isRun stays true and the buttons stay hidden.
            exep.EnableRaisingEvents = true;
            exep.Exited += CmdProcess_Exited;
            try {
                exep.Start();
            }
            catch(System.ComponentModel.Win32Exception ex) {
                MessageBox.Show("运行失败\n" + ex.Message, "结果");
                setProcedureState(false);
                return;
            }
            // Asynchronous reading has to follow Start; lines then arrive on background threads.
            exep.BeginOutputReadLine();
            exep.BeginErrorReadLine();
            // Polls isRun every 500 ms on the UI thread, because Exited fires on another thread.
            // An exit at 0.7 s is seen at the 1.0 s tick.
            timerGetTime = new System.Windows.Forms.Timer();
            timerGetTime.Tick += new System.EventHandler(this.HandleTime);
            timerGetTime.Interval = 500;
            timerGetTime.Enabled = true;
            timerGetTime.Start();
        }

        private WindowsTimer timerGetTime;
        /// <summary>
        /// Stdout lines of every run, appended without separators; nothing in this class resets it.
        /// </summary>
        public string receiveMes;
        /// <summary>
        /// Stderr of the current run, reset at each start; non-empty at exit means failure.
        /// </summary>
        private string errorStr;
        /// <summary>
        /// Set true at run start and false in CmdProcess_Exited; HandleTime reads it.
        /// </summary>
        bool isRun = true;
        /// <summary>
        /// The first tick after the run ends stops the timer and shows the buttons again.
        /// </summary>
        public void HandleTime(Object myObject, EventArgs myEventArgs) {
            if(!isRun) {
                timerGetTime.Stop();
                setProcedureState(false);
            }
        }
        /// <summary>
        /// Null Data signals the end of the stream and is skipped.
        /// </summary>
        private void p_OutputDataReceived(object sender, DataReceivedEventArgs e) {
            if(e.Data != null)
                this.ReadStdOutput(e.Data); // 激发一个事件
        }
        private void p_ErrorDataReceived(object sender, DataReceivedEventArgs e) {
            if(e.Data != null)
                this.ReadErrOutput(e.Data); // 激发一个事件
        }
        private void ReadStdOutputAction(string result) {
            Console.WriteLine(result + " ReadStdOutputAction");
            receiveMes += result;
        }
        private void ReadErrOutputAction(string result) {
            Console.WriteLine(result + " ReadErrOutputAction");
            errorStr += result;

        }
        /// <summary>
        /// Runs on a non-UI thread. Close comes after the wait, so the readers finish first. isRun
        /// is cleared before the message box, which lets the timer unlock the UI while the box is
        /// open.
        /// </summary>
        private void CmdProcess_Exited(object sender, EventArgs e) {
            // Waits until the asynchronous readers have delivered the last error lines.
            exep.WaitForExit();
            exep.Close();
            isRun = false;
            if(string.IsNullOrEmpty(errorStr))
                MessageBox.Show("运行成功", "结果");
            else
                MessageBox.Show("运行失败\n" + errorStr, "结果");
        }

        /// <summary>
        /// Wraps a raw window handle as a WinForms IWin32Window, the owner type that WinForms
        /// dialogs accept; the handle is returned exactly as it was passed in.
        /// </summary>
        public class OldWindow : System.Windows.Forms.IWin32Window {
            private IntPtr _handle;
            public OldWindow(IntPtr handle) {
                _handle = handle;
            }
            IntPtr System.Windows.Forms.IWin32Window.Handle {
                get {
                    return _handle;
                }
            }
        }
    }
}
