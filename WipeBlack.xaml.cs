/*
 * Processes a folder tree of images in the background with two optional steps and a progress bar.
 * Starting a run copies the chosen paths and check boxes into fields, counts the images with
 * ListFiles to size the bar, and hands off to a BackgroundWorker. If _removeBlack is set, the
 * worker first passes each image through ImageLibraries.WipeBlackImage into a mirrored tree under
 * output\inputName. ChangeName then handles renaming and copies the .txt files of every folder
 * named Placements. One shared count runs through both steps and is reported as the bar's value.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Application = System.Windows.Forms.Application;

#endregion

namespace WpfApp1;

public partial class WipeBlack
{
    /// <summary>
    ///     放置点
    /// </summary>
    public const string Placements = "Placements";

    /// <summary>
    /// Runs DoWork off the window's thread; ProgressChanged and RunWorkerCompleted come back on it,
    /// so they may touch controls.
    /// </summary>
    private readonly BackgroundWorker _bgWorker;

    /// <summary>
    /// Matched against the second dot-separated part of a name, case-sensitively, so a.png and
    /// a.PNG count but a.Png and a.b.png do not.
    /// </summary>
    private readonly List<string> _fileTypeList = new()
        { "png", "PNG", "bmp", "BMP", "gif", "GIF", "jpg", "JPG", "jpeg", "JPEG" };

    /// <summary>
    /// Number of images ListFiles found; the bar's maximum is twice this value.
    /// </summary>
    private int _createMaxCount;

    /// <summary>
    /// Copied from textBox1 when a run starts, so the worker reads this field instead of the
    /// control.
    /// </summary>
    private string _inputPath;

    /// <summary>
    ///     是否覆盖文件名
    /// </summary>
    private bool? _padNames;

    /// <summary>
    /// Taken from cbMes2.IsChecked; only true counts, so null and false both skip the black-removal
    /// step.
    /// </summary>
    private bool? _removeBlack;

    /// <summary>
    /// Output root folder, copied from textBox2 when a run starts.
    /// </summary>
    private string _outputPath;

    public WipeBlack()
    {
        InitializeComponent();
        textBox1.Text = FolderPathHelper.GetLastPath("wipeBlack", "input");
        textBox2.Text = FolderPathHelper.GetLastPath("wipeBlack", "output");
        _inputPath = textBox1.Text;
        _outputPath = textBox2.Text;
        _bgWorker = new BackgroundWorker
        {
            WorkerReportsProgress = true,
            WorkerSupportsCancellation = true
        };
        // 调用 异步进程
        _bgWorker.DoWork += (_, _) =>
        {
            // The output tree root is the output folder plus the input folder's own name, e.g.
            // D:\out and D:\in\imgs give D:\out\imgs.
            var directoryInfo = new DirectoryInfo(_inputPath);
            var outputRoot = _outputPath + "\\" + directoryInfo.Name;
            // count is passed by ref, so progress numbering continues from WipeBlackFiles into
            // ChangeName.
            var count = 0;
            if (_removeBlack == true)
                WipeBlackFiles(directoryInfo, "", outputRoot, ref count);
            ChangeName(outputRoot, count);
        };

        // 该事件会在每次报告进度时执行
        _bgWorker.ProgressChanged += (_, args) =>
        {
            // The value is the running count itself, not a percentage, which is why the bar's
            // maximum is set from the image count.
            progressBar.Value = args.ProgressPercentage;
        };

        // 该事件会在进程完毕时执行
        _bgWorker.RunWorkerCompleted += (_, args) =>
        {
            progressBar.Visibility = System.Windows.Visibility.Hidden;
            btn_start.Visibility = System.Windows.Visibility.Visible;
            // An exception thrown in DoWork arrives here as args.Error and is shown instead of the
            // completion message.
            if (args.Error != null)
            {
                MessageBox.Show(string.Format("导出失败：{0}", args.Error.Message));
                return;
            }
            MessageBox.Show("导出完成");
        };
    }

    public void ChangeName(string outputRoot, int count)
    {
        // With both options the output tree goes to Util.SetDirNameBits; with padding alone the
        // input files are copied under padded names; with removal alone nothing happens here. The
        // Placements step below runs in every case.
        if (_removeBlack == true && _padNames == true)
            Util.SetDirNameBits(outputRoot);
        else if (_removeBlack != true && _padNames == true)
        {
            // Every file under the input tree is copied, not only the listed image types.
            var files = Directory.GetFiles(_inputPath, "*.*", SearchOption.AllDirectories);
            foreach (var filePath in files)
            {
                // Only the first two dot-separated parts are used, so "a.b.png" is written as
                // "a.b". A file with no extension is written without one.
                var nameParts = Path.GetFileName(filePath).Split('.');
                // The extension is lowercased, e.g. 12.PNG gives .png.
                var fileExt = nameParts.Length > 1 ? "." + nameParts[1].ToLower() : "";
                // Removing the input root leaves the relative path with a leading "\", e.g.
                // "\sub\12.png", which is appended to outputRoot.
                var relativeParts = filePath.Split(new[] { _inputPath }, StringSplitOptions.RemoveEmptyEntries);
                var targetPath = Path.GetDirectoryName(outputRoot + relativeParts[0]);
                if (string.IsNullOrEmpty(targetPath)) continue;
                // 创建导出文件
                if (!Directory.Exists(targetPath)) Directory.CreateDirectory(targetPath);

                // Numeric names are zero-padded to six digits, e.g. 12.PNG becomes 000012.png;
                // other names keep only their first part.
                if (int.TryParse(nameParts[0], out var fileNumber))
                {
                    var targetFile = string.Format(targetPath + "\\{0:D6}{1}", fileNumber, fileExt);
                    // Existing files in the target folder are overwritten.
                    File.Copy(filePath, targetFile, true);
                }
                else
                {
                    var targetFile = string.Format(targetPath + "\\{0}{1}", nameParts[0], fileExt);
                    File.Copy(filePath, targetFile, true);
                }

                count++;
                _bgWorker.ReportProgress(count);
            }
        }

        // Each folder named exactly Placements anywhere below the input has its .txt files copied
        // to the matching folder under outputRoot.
        var dirs = Directory.GetDirectories(_inputPath, "*.*", SearchOption.AllDirectories);
        foreach (var dir in dirs)
        {
            if (Path.GetFileName(dir) != Placements)
                continue;
            // A folder that vanished since the listing ends the whole method, so any later
            // Placements folders are skipped.
            if (!Directory.Exists(dir))
                return;
            var txtFiles = Directory.GetFiles(dir, "*.txt");
            var relativeParts = dir.Split(new[] { _inputPath }, StringSplitOptions.RemoveEmptyEntries);
            if (relativeParts[0] == string.Empty)
                continue;
            var targetPath = outputRoot + relativeParts[0];
            if (!Directory.Exists(targetPath)) Directory.CreateDirectory(targetPath);

            foreach (var dirFile in txtFiles)
            {
                var nameParts = Path.GetFileName(dirFile).Split('.');
                // E.g. 7.txt becomes 000007.txt when padding is on and stays 7.txt otherwise;
                // non-numeric names are copied unchanged.
                if (int.TryParse(nameParts[0], out var fileNumber))
                {
                    string targetFile;
                    if (_padNames == true)
                    {
                        targetFile =
                            string.Format(targetPath + "\\{0:D6}.{1}", fileNumber, nameParts[1]);
                    }
                    else
                    {
                        targetFile =
                            string.Format(targetPath + "\\{0}.{1}", fileNumber, nameParts[1]);
                    }


                    File.Copy(dirFile, targetFile, true);
                }
                else
                {
                    var targetFile = Path.Combine(targetPath, Path.GetFileName(dirFile));
                    File.Copy(dirFile, targetFile, true);
                }

                count++;
                _bgWorker.ReportProgress(count);
            }
        }
    }

    /// <summary>
    /// Same dialog flow as in TexturePacker, but the paths are stored under the wipeBlack key.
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
            pathStr = FolderPathHelper.GetLastPath("wipeBlack", pathType);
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
                FolderPathHelper.SavePath("wipeBlack", pathType, pathStr);
            }
            catch (Exception exception)
            {
                MessageBox.Show(string.Format("保存路径失败：{0}", exception));
                throw;
            }
        }

        return pathStr;
    }


    private void SaveFolder()
    {
        // Saves the text in the boxes, so paths typed by hand are remembered as well as chosen
        // ones.
        FolderPathHelper.SavePath("wipeBlack", "input", textBox1.Text);
        FolderPathHelper.SavePath("wipeBlack", "output", textBox2.Text);
    }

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

    private void Windows_close(object sender, CancelEventArgs e)
    {
        // Ends the whole process, including hidden windows and a worker that is still running.
        Environment.Exit(0);
    }

    private void BtnCommandClicked(object sender, RoutedEventArgs e)
    {
        if (textBox2.Text.Length == 0 || textBox1.Text.Length == 0)
        {
            MessageBox.Show("请选择文件！");
            return;
        }

        // Without either option the worker would only copy Placements files.
        if (cbMes1.IsChecked != true && cbMes2.IsChecked != true)
        {
            MessageBox.Show("未勾选功能！");
            return;
        }

        _inputPath = textBox1.Text;
        _outputPath = textBox2.Text;
        SaveFolder();

        var directoryInfo = new DirectoryInfo(_inputPath);
        // The output root is created here, before counting and before the worker starts.
        Util.CreateDir(_outputPath + "\\" + directoryInfo.Name);
        _createMaxCount = 0;
        ListFiles(new DirectoryInfo(textBox1.Text));
        // E.g. 50 images give a maximum of 100.
        progressBar.Maximum = _createMaxCount * 2;
        progressBar.Value = 0;
        progressBar.Visibility = System.Windows.Visibility.Visible;
        btn_start.Visibility = System.Windows.Visibility.Hidden;
        // Captured on the window's thread before the worker starts, so the worker reads fixed
        // values.
        _padNames = cbMes1.IsChecked;
        _removeBlack = cbMes2.IsChecked;
        if (!_bgWorker.IsBusy)
            _bgWorker.RunWorkerAsync();
    }

    /// <summary>
    ///     列出文件夹中所有的文件和文件夹
    ///     预警循环掉坑
    /// </summary>
    /// <param name="info">需要查询的文件或文件夹</param>
    public void ListFiles(FileSystemInfo info)
    {
        // Recursively counts files whose second dot-separated part is in _fileTypeList, the same
        // test WipeBlackFiles applies, so the count matches the images it processes.
        if (!info.Exists)
            return;
        if (info is not DirectoryInfo dir)
            return;
        var entries = dir.GetFileSystemInfos();
        foreach (var fsInfo in entries)
            if (fsInfo is FileInfo fileInfo)
            {
                var nameParts = fileInfo.Name.Split('.');
                if (nameParts.Length > 1 && _fileTypeList.Contains(nameParts[1]))
                    _createMaxCount++;
            }
            else
            {
                //强制转换后，就证明这是一个文件夹，然后进行递归调用
                ListFiles(fsInfo);
            }
    }

    /// <summary>
    /// relativeDir is the relative subfolder path, e.g. "\a\b", so the input tree is mirrored under
    /// outputRoot. The folder is created before the Exists check, so it exists even when the
    /// source folder does not.
    /// </summary>
    private void WipeBlackFiles(FileSystemInfo info, string relativeDir, string outputRoot, ref int count)
    {
        // E.g. outputRoot D:\out\imgs and relativeDir \a give D:\out\imgs\a.
        var outputPath = outputRoot + relativeDir;
        // 创建导出目录
        Util.CreateDir(outputPath);
        if (!info.Exists)
            return;
        if (info is not DirectoryInfo dir)
            return;
        var entries = dir.GetFileSystemInfos();
        foreach (var fsInfo in entries)
            if (fsInfo is FileInfo fileInfo)
            {
                var nameParts = fileInfo.Name.Split('.');
                if (nameParts.Length > 1 && _fileTypeList.Contains(nameParts[1]))
                {
                    // Receives the name before the first dot, e.g. img for img.png, and the
                    // mirrored folder to write into.
                    ImageLibraries.WipeBlackImage(fileInfo.FullName, outputPath, nameParts[0]);
                    // Progress is reported before the increment, so the first image reports 0.
                    _bgWorker.ReportProgress(count);
                    count++;
                }
            }
            else
            {
                //强制转换后，就证明这是一个文件夹，然后进行递归调用
                WipeBlackFiles(fsInfo, relativeDir + "\\" + fsInfo.Name, outputRoot, ref count);
            }
    }
}
