/*
 * Runs an external packing tool on a user-chosen folder and shows when it has finished. The input
 * and output folders are remembered between sessions. Pressing start hides the buttons, empties an
 * output subfolder named after the input folder, and launches tools\CallPython.exe with one
 * &&-separated argument string. The tool's stdout and stderr lines arrive on background threads
 * through the two events, and every stderr line is kept in ErrorMes. When the process exits, its
 * handler clears _isRun and reports the result, and a 200 ms timer on the window's thread then
 * shows the buttons again.
 */
#region

using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using MessageBox = System.Windows.MessageBox;
using System.Windows.Controls;
using Application = System.Windows.Forms.Application;
using Timer = System.Windows.Forms.Timer;

#endregion

namespace WpfApp1;

/// <summary>
/// Signature for handlers of one line of the tool's standard output, passed without its newline.
/// </summary>
public delegate void DelStdTexturePacker(string result);
public delegate void DelErrTexturePacker(string result);

public partial class TexturePacker
{
    /// <summary>
    /// Set to true when a run starts and to false by the Exited handler; HandleTime polls it to
    /// know when to restore the buttons.
    /// </summary>
    private bool _isRun = true;
    /// <summary>
    /// Created anew for each run and stopped by HandleTime once that run has ended.
    /// </summary>
    private Timer _timerGetTime;
    /// <summary>
    /// The helper process this window started last; closing the window kills it if it still runs.
    /// </summary>
    private Process _cmdProcess;
    /// <summary>
    /// Collects each stderr line of the current run followed by a '|', e.g. "a|b|"; it is emptied
    /// at start, and an empty value at exit means success.
    /// </summary>
    public string ErrorMes;

    /// <summary>
    /// Attaching the logging handlers here makes lines raised through ReadStdOutput and
    /// ReadErrOutput reach them.
    /// </summary>
    public TexturePacker()
    {
        InitializeComponent();
        textBox1.Text = FolderPathHelper.GetLastPath("TexturePacker", "input");
        textBox2.Text = FolderPathHelper.GetLastPath("TexturePacker", "output");
        ReadStdOutput += ReadStdOutputAction;
        ReadErrOutput += ReadErrOutputAction;
    }

    public event DelStdTexturePacker ReadStdOutput;

    public event DelErrTexturePacker ReadErrOutput;

    /// <summary>
    /// Opens the folder dialog at the saved folder for pathType; on OK the choice is saved and
    /// returned, on cancel the saved folder is returned unchanged. Failures to read or save the
    /// path are shown and then rethrown.
    /// </summary>
    public string GetButton_Click(string pathType)
    {
        var dlg = new System.Windows.Forms.FolderBrowserDialog
        {
            Description = "请选择文件夹"
        };

        // 是否显示新建文件夹按钮
        dlg.ShowNewFolderButton = true;
        string pathStr;
        try
        {
            pathStr = FolderPathHelper.GetLastPath("TexturePacker", pathType);
        }
        catch (Exception exception)
        {
            MessageBox.Show(string.Format("获取路径失败：{0}", exception));
            throw;
        }

        dlg.SelectedPath = pathStr;
        if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
            pathStr = dlg.SelectedPath;

            try
            {
                FolderPathHelper.SavePath("TexturePacker", pathType, pathStr);
            }
            catch (Exception exception)
            {
                MessageBox.Show(string.Format("保存路径失败：{0}", exception));
                throw;
            }
        }

        return pathStr;
    }

    /// <summary>
    /// Hides this window instead of closing it, so Windows_close does not run and the application
    /// keeps going.
    /// </summary>
    private void back_event(object sender, RoutedEventArgs e)
    {
        var window = new MainWindow();
        window.Show();
        Hide();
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
    ///     更新运行状态
    /// </summary>
    /// <param name="state"></param>
    public void SetProcedureState(bool state)
    {
        // True hides the start and return buttons while the tool runs, so no second run or
        // navigation can begin; false brings them back and clears the label.
        if (state)
        {
            btn_start.Visibility = System.Windows.Visibility.Hidden;
            btn_return.Visibility = System.Windows.Visibility.Hidden;
            label_desc.Content = "程序运行中请勿关闭程序...";
        }
        else
        {
            btn_start.Visibility = System.Windows.Visibility.Visible;
            btn_return.Visibility = System.Windows.Visibility.Visible;
            label_desc.Content = "";
        }
    }

    private void Windows_close(object sender, CancelEventArgs e)
    {
        // Kills only the helper started by this screen, if it is still running; it may exit on
        // its own at any moment.
        if (_cmdProcess != null)
        {
            try
            {
                if (!_cmdProcess.HasExited) _cmdProcess.Kill();
            }
            catch (InvalidOperationException)
            {
            }
        }

        // Ends the whole process, including windows that were only hidden.
        Environment.Exit(0);
    }

    /// <summary>
    /// Joins six fields with "&amp;&amp;" into the tool's single argument, e.g. items, D:\in\items,
    /// D:\out\items and 2#1 give
    /// function&amp;&amp;Packer&amp;&amp;items&amp;&amp;D:\in\items&amp;&amp;D:\out\items&amp;&amp;2#1
    /// if setBlank leaves the paths as they are.
    /// </summary>
    private string GetPythonJson(string cName, string packPath, string outStr, string trimInner)
    {
        Util.setBlank(ref packPath);
        Util.setBlank(ref outStr);

        var func = "Packer";
        return $"function&&{func}&&{cName}&&{packPath}&&{outStr}&&{trimInner}";
    }

    private void BtnCommandClicked(object sender, RoutedEventArgs e)
    {
        if (textBox2.Text.Length == 0 || textBox1.Text.Length == 0)
        {
            MessageBox.Show("请选择文件！");
            return;
        }

        SetProcedureState(true);
        
        // Reset before the process starts so a previous run's end state or errors do not carry
        // over.
        _isRun = true;
        ErrorMes = string.Empty;
        // The output subfolder takes the last segment of the input path, e.g. D:\in\items gives
        // items and D:\in\my.items gives my.items. A drive root has none and is refused.
        var inputFolderName = Path.GetFileName(textBox1.Text.TrimEnd('\\', '/'));
        if (inputFolderName.Length == 0)
        {
            MessageBox.Show("请选择磁盘根目录以外的文件夹！");
            SetProcedureState(false);
            return;
        }
        var trimInner = GetTStr(mes1.Text, mes2.Text);
        // Deletes and recreates the output subfolder before the tool starts.
        var outputPath = GetOutPath(inputFolderName);
        var startupPath = Environment.CurrentDirectory; //获取应用程序的当前工作目录
        var json = GetPythonJson(inputFolderName, textBox1.Text, outputPath, trimInner);
        Application.DoEvents();

        // UseShellExecute must be false for the three streams to be redirected.
        var cmdProcess = new Process
        {
            StartInfo =
            {
                FileName = Path.Combine(startupPath, "tools", "CallPython.exe"),
                Arguments = json,
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            }
        };

        cmdProcess.OutputDataReceived += OutputDataReceivedFunc;
        cmdProcess.ErrorDataReceived += ErrorDataReceivedFunc;
        // Without EnableRaisingEvents the Exited event is never raised and the buttons would not
        // come back.
        cmdProcess.EnableRaisingEvents = true;
        cmdProcess.Exited += CmdProcess_Exited;
        // Stored before Start so Windows_close can kill the process even if the window closes
        // right after launch.
        _cmdProcess = cmdProcess;
        cmdProcess.Start();
        // Allowed only after Start; each call begins reading its stream line by line and raises
        // the matching DataReceived handler.
        cmdProcess.BeginOutputReadLine();
        cmdProcess.BeginErrorReadLine();
        _timerGetTime = new Timer();
        _timerGetTime.Tick += HandleTime;
        _timerGetTime.Interval = 200;
        _timerGetTime.Enabled = true;
        _timerGetTime.Start();
    }

    /// <summary>
    /// Returns textBox2\name, e.g. D:\out\items, as an empty folder by deleting any existing one
    /// with its contents. If deleting or creating fails, the error only goes to the console and the
    /// path is still returned.
    /// </summary>
    private string GetOutPath(string name)
    {
        var outputPath = Path.Combine(textBox2.Text, name);
        try
        {
            if (Directory.Exists(outputPath)) Directory.Delete(outputPath, true);

            // 创建导出目录
            Directory.CreateDirectory(outputPath);
        }
        catch (Exception)
        {
            Console.WriteLine("文件夹被占用");
        }

        return outputPath;
    }

    /// <summary>
    /// Runs on the window's thread, so the buttons are updated there rather than from the exit
    /// handler's thread.
    /// </summary>
    public void HandleTime(object myObject, EventArgs myEventArgs)
    {
        if (!_isRun)
        {
            _timerGetTime.Stop();
            SetProcedureState(false);
        }
    }
    
    private void OutputDataReceivedFunc(object sender, DataReceivedEventArgs e)
    {
        // A null Data marks the end of the stream and is not passed on.
        if (e.Data != null)
        {
            ReadStdOutput?.Invoke(e.Data);
        }
    }

    private void ErrorDataReceivedFunc(object sender, DataReceivedEventArgs e)
    {
        if (e.Data != null)
        {
            ReadErrOutput?.Invoke(e.Data);
        }
    }

    private void ReadStdOutputAction(string result)
    {
        Console.WriteLine(result + " ReadStdOutputAction");
    }

    private void ReadErrOutputAction(string result)
    {
        Console.WriteLine(result + " ReadErrOutputAction");
        // Any stderr line, even a warning, makes the run count as failed.
        ErrorMes += result + "|";
    }

    private void CmdProcess_Exited(object? sender, EventArgs e)
    {
        // Waits until the asynchronous readers have passed on every stderr line.
        ((Process)sender).WaitForExit();
        // Cleared only after the streams are drained, so the buttons come back after the last
        // error line has been read.
        _isRun = false;

        // Success depends only on whether anything reached stderr; the exit code is not checked.
        if (string.IsNullOrEmpty(ErrorMes))
        {
            MessageBox.Show("运行成功", "结果");
        }
        else
        {
            MessageBox.Show("运行失败", "结果");
        }
    }

    /// <summary>
    /// Joins the two text boxes with '#', e.g. 2 and 1 give 2#1.
    /// </summary>
    private string GetTStr(string trim, string inner)
    {
        return $"{trim}#{inner}";
    }
}
