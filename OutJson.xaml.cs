/*
 * A window that scans the scene, anim and mp3 subfolders of a chosen folder for .map, .png, .plist
 * and .mp3 files, and writes their paths, relative to that folder, as an indented JSON array to
 * data_config/downloadpack.json inside it. The folder is held in textBox1, which starts from
 * Util.GetFolderPath and is saved with Util.SaveFolderPath once BtnCommandClicked's checks pass.
 * BtnCommandClicked needs a non-empty path and an existing data_config folder before it calls
 * Setdownloadpack. Paths containing a character matched by IsChina are left out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

using Newtonsoft.Json;

namespace WpfApp1
{
    public partial class OutJson : Window
    {
        /// <summary>
        /// Key passed with "input" to both Util calls, so the constructor reads the same entry that
        /// BtnCommandClicked saves.
        /// </summary>
        private string FolderName = "OutJson";
        public OutJson()
        {
            this.InitializeComponent();
            textBox1.Text = Util.GetFolderPath(FolderName, "input");
        }
        private void back_event(object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow = new MainWindow();
            mainWindow.Show();
            this.Hide();
        }
        private void BtnOpenFileClicked(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog{
                Description="请选择文件夹",
                ShowNewFolderButton=true,
            };
            // On cancel the text box keeps its previous path.
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                this.textBox1.Text = dialog.SelectedPath;
            }
        }
        /// <summary>
        /// Ends the whole process, including any MainWindow that is only hidden.
        /// </summary>
        private void Windows_close(object sender, System.ComponentModel.CancelEventArgs e) => Environment.Exit(0);
        /// <summary>
        /// Returns true at the first character in the range 一 to 龥, so one such character is
        /// enough; an empty string returns false.
        /// </summary>
        public bool IsChina(string CString)
        {
            foreach (char ch in CString)
            {
                if (new Regex("^[一-龥]$").IsMatch(ch.ToString()))
                    return true;
            }
            return false;
        }
        private void Setdownloadpack()
        {
            string input_dir = textBox1.Text;
            List<string> pack_paths = new List<string>();
            List<string> keyStrs = new List<string>();
            keyStrs.Add("scene");
            keyStrs.Add("anim");
            keyStrs.Add("mp3");
            // A missing subfolder is skipped. Output order follows scene, anim, mp3, then the
            // order Directory.GetFiles returns.
            foreach (string keyStr in keyStrs)
            {
                string searchPath = System.IO.Path.Combine(input_dir, keyStr);
                if (Directory.Exists(searchPath))
                {
                    // EndsWith is case-sensitive here, so only all-lowercase or all-uppercase
                    // extensions match; "a.Png" is left out.
                    foreach (string path in Directory.GetFiles(searchPath, "*.*", SearchOption.AllDirectories).Where<string>(s =>
                           s.EndsWith(".map") || s.EndsWith(".MAP") || s.EndsWith(".png") || s.EndsWith(".PNG") || s.EndsWith(".plist") || s.EndsWith(".PLIST") || s.EndsWith(".mp3") || s.EndsWith(".MP3")))
                    {
                        // Removes the root folder and its backslash, switches to forward slashes,
                        // then splits at the last dot only. For example, root C:\res and file
                        // C:\res\scene\a.1\b.c.PNG give "scene/a.1/b.c" and "PNG".
                        string[] pathAndExtension = Regex.Split(path.Split(new string[] { this.textBox1.Text + "\\" }, StringSplitOptions.RemoveEmptyEntries)[0].Replace("\\", "/"), @"\.(?=[^.]*$)");
                        // The extension is lowercased, so the example above becomes
                        // "scene/a.1/b.c.png".
                        string pack_path = pathAndExtension[0] + "." + pathAndExtension[1].ToLower();
                        if (!this.IsChina(pack_path))
                            pack_paths.Add(pack_path);
                    }
                }
            }

            // With no matching files this is an empty JSON array.
            string output = JsonConvert.SerializeObject(pack_paths, Formatting.Indented);
            string outfile = Path.Combine(this.textBox1.Text, "data_config", "downloadpack.json");
            // OpenOrCreate does not truncate, so without this delete a shorter new list would
            // leave old bytes after it.
            if (File.Exists(outfile))
            {
                File.Delete(outfile);
            }
            // The data_config folder must exist, which BtnCommandClicked checks first.
            FileStream fileStream = new FileStream(outfile, FileMode.OpenOrCreate);
            StreamWriter streamWriter = new StreamWriter(fileStream);
            Console.WriteLine("output ==== " + output);
            streamWriter.WriteLine(output);
            streamWriter.Close();
            fileStream.Close();

            MessageBox.Show("运行成功\n已在data_config文件夹生成文件downloadpack.json");
        }
        private void BtnCommandClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.textBox1.Text.Length == 0)
            {
                System.Windows.MessageBox.Show("请选择文件！");
                return;
            }
            if (!Directory.Exists(Path.Combine(this.textBox1.Text, "data_config")))
            {
                System.Windows.MessageBox.Show("路径下没有data_config文件夹", "提示");
                return;
            }
            // The path is saved only after both checks pass.
            Util.SaveFolderPath(this.FolderName,"input",this.textBox1.Text);
            Setdownloadpack();
        }
    }
}
