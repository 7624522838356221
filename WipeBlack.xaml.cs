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

    private readonly BackgroundWorker _bgWorker;

    /// <summary>
    /// Extensions are matched by exact string, so a mixed-case extension such as "Png" is not
    /// listed and those files are skipped.
    /// </summary>
    private readonly List<string> _fileTypeList = new()
        { "png", "PNG", "bmp", "BMP", "gif", "GIF", "jpg", "JPG", "jpeg", "JPEG" };

    /// <summary>
    /// Image count from ListFiles. The progress bar maximum is twice this.
    /// </summary>
    private int _createMaxCount;

    private string _inputPath;

    /// <summary>
    ///     是否覆盖文件名
    /// </summary>
    private bool? _isImageMis;

    private bool? _isImageMis2;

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
            var directoryInfo = new DirectoryInfo(_inputPath);
            // The output root is the output folder plus the input folder's name, e.g. D:\in\items
            // and D:\out give D:\out\items.
            var outputPath2 = _outputPath + "\\" + directoryInfo.Name;
            var count = 0;
            // The wipe pass runs only when 去黑底 is checked. ChangeName always runs, so Placements
            // text files are copied in every mode. count carries over from the wipe pass so the
            // bar keeps rising.
            if (_isImageMis2 == true)
                WipeBlackFiles(directoryInfo, "", outputPath2, ref count);
            ChangeName(outputPath2, count);
        };

        // 该事件会在每次报告进度时执行
        _bgWorker.ProgressChanged += (_, args) =>
        {
            var num = args.ProgressPercentage;
            progressBar.Value = num;
        };

        // 该事件会在进程完毕时执行
        _bgWorker.RunWorkerCompleted += (_, args) =>
        {
            progressBar.Visibility = System.Windows.Visibility.Hidden;
            btn_start.Visibility = System.Windows.Visibility.Visible;
            if (args.Error != null)
            {
                MessageBox.Show(string.Format("导出失败：{0}", args.Error.Message));
                return;
            }
            MessageBox.Show("导出完成");
        };
    }

    public void ChangeName(string outputPath2, int count)
    {
        // With both boxes checked, the wiped output goes to Util.SetDirNameBits. With only 补齐6位
        // checked, every input file is copied and renamed below. With only 去黑底 checked, nothing is
        // renamed here.
        if (_isImageMis2 == true && _isImageMis == true)
            Util.SetDirNameBits(outputPath2);
        else if (_isImageMis2 != true && _isImageMis == true)
        {
            var files = Directory.GetFiles(_inputPath, "*.*", SearchOption.AllDirectories);
            foreach (var fl in files)
            {
                // Only the first two dot-separated parts are used, so "a.b.png" is written as
                // "a.b". A file with no extension is written without one.
                var fileInfos = Path.GetFileName(fl).Split('.');
                var fileExt = fileInfos.Length > 1 ? "." + fileInfos[1].ToLower() : "";
                // Removing the input root leaves the relative path with a leading "\", e.g.
                // "\sub\12.png", which is appended to outputPath2.
                var vs = fl.Split(new[] { _inputPath }, StringSplitOptions.RemoveEmptyEntries);
                var targetPath = Path.GetDirectoryName(outputPath2 + vs[0]);
                if (string.IsNullOrEmpty(targetPath)) continue;
                // 创建导出文件
                if (!Directory.Exists(targetPath)) Directory.CreateDirectory(targetPath);

                if (int.TryParse(fileInfos[0], out var filId))
                {
                    // Example: "12.PNG" becomes "000012.png". Non-numeric names keep their base
                    // name, and their extension is lowercased.
                    var fileStr = string.Format(targetPath + "\\{0:D6}{1}", filId, fileExt);
                    File.Copy(fl, fileStr, true);
                }
                else
                {
                    var fileStr = string.Format(targetPath + "\\{0}{1}", fileInfos[0], fileExt);
                    File.Copy(fl, fileStr, true);
                }

                count++;
                _bgWorker.ReportProgress(count);
            }
        }

        // Only folders named exactly Placements are copied, at any depth, and they keep their
        // relative location.
        var dirs = Directory.GetDirectories(_inputPath, "*.*", SearchOption.AllDirectories);
        foreach (var dir in dirs)
        {
            if (Path.GetFileName(dir) != Placements)
                continue;
            if (!Directory.Exists(dir))
                return;
            var files1 = Directory.GetFiles(dir, "*.txt");
            var vs = dir.Split(new[] { _inputPath }, StringSplitOptions.RemoveEmptyEntries);
            if (vs[0] == string.Empty)
                continue;
            var targetPath2 = outputPath2 + vs[0];
            if (!Directory.Exists(targetPath2)) Directory.CreateDirectory(targetPath2);

            foreach (var dirFile in files1)
            {
                var fileInfos1 = Path.GetFileName(dirFile).Split('.');
                // Numeric names pass through int, so "007.txt" becomes "000007.txt" with padding
                // and "7.txt" without it.
                if (int.TryParse(fileInfos1[0], out var filId1))
                {
                    string fieldName1;
                    if (_isImageMis == true)
                    {
                        fieldName1 =
                            string.Format(targetPath2 + "\\{0:D6}.{1}", filId1, fileInfos1[1]);
                    }
                    else
                    {
                        fieldName1 =
                            string.Format(targetPath2 + "\\{0}.{1}", filId1, fileInfos1[1]);
                    }


                    File.Copy(dirFile, fieldName1, true);
                }
                else
                {
                    // Text files with non-numeric names keep their name unchanged.
                    var fieldName1 = Path.Combine(targetPath2, Path.GetFileName(dirFile));
                    File.Copy(dirFile, fieldName1, true);
                }

                count++;
                _bgWorker.ReportProgress(count);
            }
        }
    }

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
        // Closing this screen ends the whole process.
        Environment.Exit(0);
    }

    private void BtnCommandClicked(object sender, RoutedEventArgs e)
    {
        if (textBox2.Text.Length == 0 || textBox1.Text.Length == 0)
        {
            MessageBox.Show("请选择文件！");
            return;
        }

        if (cbMes1.IsChecked != true && cbMes2.IsChecked != true)
        {
            MessageBox.Show("未勾选功能！");
            return;
        }

        _inputPath = textBox1.Text;
        _outputPath = textBox2.Text;
        SaveFolder();

        var directoryInfo = new DirectoryInfo(_inputPath);
        // The output root is created on the UI thread before the worker starts.
        Util.CreateDir(_outputPath + "\\" + directoryInfo.Name);
        _createMaxCount = 0;
        ListFiles(new DirectoryInfo(textBox1.Text));
        progressBar.Maximum = _createMaxCount * 2;
        progressBar.Value = 0;
        progressBar.Visibility = System.Windows.Visibility.Visible;
        btn_start.Visibility = System.Windows.Visibility.Hidden;
        // Checkbox states are copied to fields here because the worker thread cannot read WPF
        // controls.
        _isImageMis = cbMes1.IsChecked;
        _isImageMis2 = cbMes2.IsChecked;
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
        // Uses the same extension test as WipeBlackFiles, so the bar total matches the images
        // processed. The extension is the text after the first dot.
        if (!info.Exists)
            return;
        if (info is not DirectoryInfo dir)
            return;
        var file = dir.GetFileSystemInfos();
        foreach (var fsInfo in file)
            if (fsInfo is FileInfo fileInfo)
            {
                var fileInfos = fileInfo.Name.Split('.');
                if (fileInfos.Length > 1 && _fileTypeList.Contains(fileInfos[1]))
                    _createMaxCount++;
            }
            else
            {
                //强制转换后，就证明这是一个文件夹，然后进行递归调用
                ListFiles(fsInfo);
            }
    }

    /// <summary>
    /// addStr is the relative subfolder path, e.g. "\a\b", so the input tree is mirrored under
    /// outputPath2. The folder is created before the Exists check, so it exists even when the
    /// source folder does not.
    /// </summary>
    private void WipeBlackFiles(FileSystemInfo info, string addStr, string outputPath2, ref int count)
    {
        var outputPath = outputPath2 + addStr;
        // 创建导出目录
        Util.CreateDir(outputPath);
        if (!info.Exists)
            return;
        if (info is not DirectoryInfo dir)
            return;
        var file = dir.GetFileSystemInfos();
        foreach (var fsInfo in file)
            if (fsInfo is FileInfo fileInfo)
            {
                var fileInfos = fileInfo.Name.Split('.');
                if (fileInfos.Length > 1 && _fileTypeList.Contains(fileInfos[1]))
                {
                    ImageLibraries.WipeBlackImage(fileInfo.FullName, outputPath, fileInfos[0]);
                    // Progress is reported before the increment, so the first image reports 0.
                    _bgWorker.ReportProgress(count);
                    count++;
                }
            }
            else
            {
                //强制转换后，就证明这是一个文件夹，然后进行递归调用
                WipeBlackFiles(fsInfo, addStr + "\\" + fsInfo.Name, outputPath2, ref count);
            }
    }
}
