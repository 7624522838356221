/*
 * Lets the user pick a .map file, shows the version number kept in its header, and writes an
 * edited version back into that file. openFileClick fills the path box and calls readMap, which
 * parses the header into _headerInfo and then calls refreshInfo to show the version. saveClick
 * later opens the path in the box again and rewrites only the reserved block. Back returns to a
 * new MainWindow, and closing ends the process.
 */
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using Rectangle = System.Drawing.Rectangle;
using TextBox = System.Windows.Controls.TextBox;

namespace WpfApp1
{
    /// <summary>
    /// MapModify.xaml 的交互逻辑
    /// </summary>
    public partial class MapModify : Window
    {
        /// <summary>
        /// Filled by readMap from the header in this order: width and height as little-endian
        /// 16-bit values, then 16 title bytes, 8 time bytes, 23 reserved bytes and one flag byte,
        /// 52 bytes in all. The reserved block therefore begins at byte offset 28.
        /// </summary>
        public MapHeaderInfo _headerInfo;
        public MapModify()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Closing this window ends the whole process, including any windows that the back buttons
        /// only hid.
        /// </summary>
        private void window_close(object sender, CancelEventArgs e)
        {
            System.Environment.Exit(0);
        }

        private void backClick(object sender, RoutedEventArgs e)
        {
            // A fresh MainWindow is shown each time, and this window is hidden rather than closed,
            // so it stays in memory.
            MainWindow window = new MainWindow();
            window.Show();
            this.Hide();
        }

        private void openFileClick(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
            string input_dir = Util.getRootPath();
            // Falls back to Util.getRootPath() unless the box already holds the path of an
            // existing file, whose folder is then used.
            if (text_file.Text.Length > 0 && File.Exists(text_file.Text))
            {
                input_dir = System.IO.Path.GetDirectoryName(text_file.Text);
            }
            dialog.InitialDirectory = input_dir;
            dialog.Filter = "地图文件文件 (*.map)|*.map|All files (*.*)|*.*";
            dialog.FilterIndex = 1;
            dialog.RestoreDirectory = false;
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string path = dialog.FileName;
                text_file.Text = path;
                readMap(path);
            }
        }

        public void readMap(string path)
        {
            try
            {
                // Fields are read one after another from the start of the stream, so these reads
                // must stay in header order. Only IOException is caught and shown here; other
                // exceptions reach the caller.
                using (FileStream mapFile = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    this._headerInfo.Width = (ushort)Util.readUnsignedShortLE(mapFile);
                    this._headerInfo.Height = (ushort)Util.readUnsignedShortLE(mapFile);
                    byte[] titleBytes = new byte[16];
                    mapFile.Read(titleBytes, 0, 16);
                    this._headerInfo.Title = Encoding.ASCII.GetChars(titleBytes);
                    byte[] timeBytes = new byte[8];
                    mapFile.Read(timeBytes, 0, 8);
                    this._headerInfo.UpdateTime = Encoding.ASCII.GetChars(timeBytes);
                    byte[] reserved = new byte[23];
                    mapFile.Read(reserved, 0, 23);
                    this._headerInfo.Reserved = Encoding.ASCII.GetChars(reserved);
                    byte[] flag = new byte[1];
                    mapFile.Read(flag, 0, 1);
                    this._headerInfo.Flag = Convert.ToChar(flag[0]);
                    refreshInfo();
                    mapFile.Close();
                }
            }
            catch (IOException e)
            {
                MessageBox.Show(e.Message, "错误提示");
            }
        }

        private void refreshInfo()
        {
            // The version is the character code of the first reserved byte, so a file whose
            // reserved block starts with byte 7 shows 7.
            int version = _headerInfo.Reserved[0];
            versionText.Text = version.ToString();
        }

        private void saveClick(object sender, RoutedEventArgs e)
        {
            // An empty version box makes saving do nothing, with no message.
            if (versionText.Text.Length > 0)
            {
                byte[] outputBytes = new byte[23];
                byte[] versionBytes = new byte[1];
                // The version is one byte, so only a number from 0 to 255 is accepted.
                if (!byte.TryParse(versionText.Text, out versionBytes[0]))
                {
                    MessageBox.Show("版本号须为0到255的数字", "错误提示");
                    return;
                }
                // versionBytes has one element, so only outputBytes[0] receives the version and
                // the other 22 bytes stay zero. Saving 3 writes 3 followed by 22 zero bytes.
                for (int i = 0; i < 23; i++)
                {
                    if (versionBytes.Length > i)
                    {
                        outputBytes[i] = versionBytes[i];
                    }
                    
                }
                try
                {
                    // The write goes to the path currently in the text box, which need not be the
                    // file last read. OpenOrCreate creates the file if it is missing, and any
                    // exception falls to the catch below.
                    using (FileStream mapFile = new FileStream(text_file.Text, FileMode.OpenOrCreate, FileAccess.Write))
                    {
                        // Offset 28 skips width, height, title and time, so the write replaces
                        // exactly the 23-byte reserved block and leaves the rest of the file
                        // unchanged.
                        mapFile.Seek(28, SeekOrigin.Begin);
                        mapFile.Write(outputBytes, 0, outputBytes.Length);
                        mapFile.Close();
                        MessageBox.Show( "修改成功", "提示");
                    }
                }
                catch
                {
                    MessageBox.Show("修改失败", "错误提示");
                }
            }
        }

    }
}
