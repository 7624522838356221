/*
 * Copies an input folder tree into an output folder and then encrypts or decrypts the copies in
 * place with XXTEA, leaving the input files as they are. Both button handlers follow the same
 * order: check that both folders exist, copy recursively with overwrite, clear file_list, refill
 * it with GetFiles, then open each listed file and rewrite it. Encryption puts the UTF-8 bytes of
 * a signature string before the ciphertext, and each pass uses that signature to decide which
 * files to change. Closing the window exits the whole process, because the back button only hides
 * windows.
 */
using Xxtea;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.IO;
using System.Windows.Interop;
using System.Drawing.Text;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using static WpfApp1.MapCut;

namespace WpfApp1
{
    /// <summary>
    /// EncryptTools.xaml 的交互逻辑
    /// </summary>
    public partial class EncryptTools : Window
    {

        /// <summary>
        /// GetFiles appends to this list, and the encrypt and decrypt loops rewrite every path it
        /// holds in place. Each run clears it first, so only the current output folder is listed.
        /// </summary>
        public List<string> file_list = new List<string>();

        public EncryptTools()
        {
            InitializeComponent();
        }

        private void open_input_click(object sender, RoutedEventArgs e)
        {
            // Folder picker that starts at the current text; cancelling keeps that text.
            this.text_box1.Text= this.GetButton_Click(this.text_box1.Text);
        }

        private void open_output_click(object sender, RoutedEventArgs e)
        {
            this.text_box2.Text = this.GetButton_Click(this.text_box2.Text);
        }
        private void btn_command_click(object sender, RoutedEventArgs e)
        {
            if (!Directory.Exists(this.text_box1.Text))
            {
                MessageBox.Show("请选择导入目录！");
                return;
            }

            if (!Directory.Exists(this.text_box2.Text))
            {
                MessageBox.Show("请选择导出目录！");
                return;
            }
            // The same two strings also appear in Decrypt_click. Both places must hold equal
            // values, or files written here will not be recognised or decrypted there.
            string txtSecretKey = "YOUR_SECRET_SIGN";
            string txtSecretPwd = "YOUR_SECRET_KEY";
            // Copying first means each run rewrites fresh copies of the input, because File.Copy
            // overwrites existing output files.
            CopyFile(this.text_box1.Text.ToString(), this.text_box2.Text.ToString());
            file_list.Clear();
            this.GetFiles(this.text_box2.Text.ToString());

            foreach (var file_path in file_list)
            {
                using (FileStream fileStream = new FileStream(file_path, FileMode.Open))
                {
                    // The whole file is held in memory, and the cast to int limits this to lengths
                    // that fit an int.
                    byte[] fileBytes = new byte[(int)fileStream.Length];
                    fileStream.Read(fileBytes, 0, fileBytes.Length);
                    byte[] KeyBytes = System.Text.Encoding.UTF8.GetBytes(txtSecretKey);
                    // indexOf finds the signature at any offset, so a file that holds it anywhere
                    // is left unchanged. This keeps a second pass from encrypting copies that are
                    // already encrypted.
                    if (indexOf(fileBytes, KeyBytes).Count == 0)
                    {
                        byte[] cipherBytes = Xxtea.XXTEA.Encrypt(fileBytes, txtSecretPwd);
                        // The output is the signature bytes followed by the ciphertext. With a
                        // 16-byte signature and 40 bytes of ciphertext, newBytes is 56 bytes and
                        // the ciphertext starts at offset 16.
                        byte[] newBytes = new byte[KeyBytes.Length + cipherBytes.Length];
                        KeyBytes.CopyTo(newBytes, 0);
                        cipherBytes.CopyTo(newBytes, KeyBytes.Length);
                        // After the read the stream sits at the end, so it is rewound and
                        // truncated before writing; otherwise the new bytes would follow the
                        // plaintext.
                        fileStream.Seek(0, SeekOrigin.Begin);
                        fileStream.SetLength(0);//清空原有文本
                        //开始写入
                        fileStream.Write(newBytes, 0, newBytes.Length);
                    }

                }
            }
            MessageBox.Show("加密完成！");
        }

        /// <summary>
        /// Plain scan that returns every start offset where pattern occurs, overlapping ones
        /// included: data {1,1,1} with pattern {1,1} gives [0, 1]. Empty data, or a pattern longer
        /// than data, gives an empty list.
        /// </summary>
        public static List<int> indexOf(byte[] data, byte[] pattern)
        {
            List<int> result = new List<int>();
            if (data.Length == 0 || data.Length < pattern.Length)
            {
                return result;
            }
            // Last offset at which a whole pattern still fits: 10 bytes of data and a 4-byte
            // pattern give 6.
            int lastMaxIndex = data.Length - pattern.Length;
            for (int i = 0; i <= lastMaxIndex; i++)
            {
                int dataIndexTemp = i;
                int j = 0;
                for (; j < pattern.Length; j++)
                {
                    if (data[dataIndexTemp] != pattern[j])
                    {
                        break;
                    }
                    //当前data值等于patten的值， 则 data索引+1， pattern比较下一个新值
                    dataIndexTemp++;
                }
                // A match is decided by j reaching pattern.Length.
                if (j == pattern.Length)
                {
                    result.Add(i);
                }
            }
            return result;
        }
        /// <summary>
        /// Recursively mirrors srcPath into aimPath, creating folders as needed and overwriting
        /// files that have the same name.
        /// </summary>
        private static void CopyFile(string srcPath, string aimPath)
        {
            try
            {

                // 检查目标目录是否以目录分割字符结束如果不是则添加之

                if (aimPath[aimPath.Length - 1] != Path.DirectorySeparatorChar)

                    aimPath += Path.DirectorySeparatorChar;

                // 判断目标目录是否存在如果不存在则新建之

                if (!Directory.Exists(aimPath))

                    Directory.CreateDirectory(aimPath);

                // 得到源目录的文件列表，该里面是包含文件以及目录路径的一个数组

                string[] fileList = Directory.GetFileSystemEntries(srcPath);

                //遍历所有的文件和目录

                foreach (string file in fileList)

                {

                    //先当作目录处理如果存在这个目录就递归Copy该目录下面的文件

                    if (Directory.Exists(file))

                        //递归Copy目录

                        CopyFile(file, aimPath + Path.GetFileName(file));

                    // 否则直接Copy文件

                    else

                        File.Copy(file, aimPath + Path.GetFileName(file), true);

                }
            }
            catch (Exception ex)
            {
                throw;
            }

        }


        /// <summary>
        /// Depth-first walk that adds full file paths to file_list, the files of a folder before
        /// those of its subfolders. It never clears the list, so callers clear it first.
        /// </summary>
        public void GetFiles(string dir)
        {
            DirectoryInfo currdir = new DirectoryInfo(dir);
            FileInfo[] subFile = currdir.GetFiles();
            foreach (FileInfo fileInfo in subFile)
            {
                file_list.Add(fileInfo.FullName);
            }
            DirectoryInfo[] subDir = currdir.GetDirectories();
            foreach (DirectoryInfo directoryInfo in subDir)
            {
                this.GetFiles(directoryInfo.FullName);
            }

        }


        /// <summary>
        /// Shows a folder picker that starts at input_dir and returns the chosen folder, or
        /// input_dir unchanged if the dialog is not confirmed.
        /// </summary>
        public string GetButton_Click(string input_dir)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            System.Windows.PresentationSource source = System.Windows.PresentationSource.FromVisual(this);
            dialog.Description = "请选择文件夹";
            string path_dir = input_dir;
            dialog.ShowNewFolderButton = true;
            dialog.SelectedPath = path_dir;
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                path_dir = dialog.SelectedPath.ToString();
            }

            return path_dir;
        }
        /// <summary>
        /// Same copy-then-rewrite flow as encryption. Only copies that start with the signature are
        /// rewritten: the bytes after it are decrypted and saved as they were before encryption.
        /// </summary>
        private void Decrypt_click(object sender, RoutedEventArgs e)
        {
            if (!Directory.Exists(this.text_box1.Text))
            {
                MessageBox.Show("请选择导入目录！");
                return;
            }

            if (!Directory.Exists(this.text_box2.Text))
            {
                MessageBox.Show("请选择导出目录！");
                return;
            }
            string txtSecretKey = "YOUR_SECRET_SIGN";
            string txtSecretPwd = "YOUR_SECRET_KEY";
            CopyFile(this.text_box1.Text.ToString(), this.text_box2.Text.ToString());
            file_list.Clear();
            this.GetFiles(this.text_box2.Text.ToString());

            foreach (var file_path in file_list)
            {
                using (FileStream fileStream = new FileStream(file_path, FileMode.Open))
                {
                    byte[] fileBytes = new byte[(int)fileStream.Length];
                    fileStream.Read(fileBytes, 0, fileBytes.Length);//Stream读取器的Read方法将字节流文件写入到fileBytes数组中
                    byte[] KeyBytes = Encoding.UTF8.GetBytes(txtSecretKey);
                    // The signature is checked only at the start of the file, where encryption
                    // writes it; files without it stay as they were copied.
                    if (fileBytes.Take(KeyBytes.Length).SequenceEqual(KeyBytes))
                    {
                        // Only the leading signature is removed. The remaining bytes are the raw
                        // ciphertext written by encryption.
                        byte[] newBytes = Xxtea.XXTEA.Decrypt(fileBytes.Skip(KeyBytes.Length).ToArray(), txtSecretPwd);
                        // Rewind and truncate as in encryption, so the plaintext replaces the file
                        // content instead of following it.
                        fileStream.Seek(0, SeekOrigin.Begin);
                        fileStream.SetLength(0);//清空原有文本
                        //开始写入
                        fileStream.Write(newBytes, 0, newBytes.Length);
                    }

                }
            }
            MessageBox.Show("解密完成！");
        }

        private void back_event(object sender, RoutedEventArgs e)
        {
            // Each return creates a new MainWindow, and this window is only hidden, so it stays
            // alive.
            MainWindow MainWin = new MainWindow();
            MainWin.Show();
            this.Hide();
        }
        private void window_close(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Exits the process so that hidden windows do not keep the application running.
            Environment.Exit(0);
        }
    }
}
