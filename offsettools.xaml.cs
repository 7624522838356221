/*
 * Builds a JSON file of x and y offsets from a folder of small text files. The user picks an input
 * folder and an output folder through GetButton_Click, and a radio button sets the shared
 * chooseIndex to 1 for equip or 2 for hair. btncommand then passes both paths and that type to
 * saveOffset. saveOffset reads each .txt file in the input's Placements subfolder, takes its first
 * two lines as x and y, and writes the nonzero pairs, keyed by file name, as indented JSON to a
 * file named after the type in the output folder. Until a radio button is picked, the command does
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;
using Application = System.Windows.Application;
using DataFormats = System.Windows.DataFormats;
using DragDropEffects = System.Windows.DragDropEffects;
using DragEventArgs = System.Windows.DragEventArgs;
using ListBox = System.Windows.Controls.ListBox;
using MessageBox = System.Windows.MessageBox;
using Rectangle = System.Drawing.Rectangle;
using TextBox = System.Windows.Controls.TextBox;

namespace WpfApp1
{
    /// <summary>
    /// OffsetTools.xaml 的交互逻辑
    /// </summary>
    public partial class offsetTools : Window
    {
        /// <summary>
        /// 资源文件夹名称
        /// </summary>
        public static string offset_dir_name = "Placements";
        /// <summary>
        /// Static, so the choice is shared by every offsetTools instance and outlives this window.
        /// The value 0 means no type has been picked, and btncommand ignores it.
        /// </summary>
        public static int chooseIndex = 0;

        /// <summary>  
        /// 创建一个类实现这个接口  
        /// IWin32Window - 针对实现了Win32窗体类的界面(在System.Windows.Forms命令空间中)
        /// 定义Handle属性，表示类包含窗体的句柄
        /// </summary>  
        public class OldWindow : System.Windows.Forms.IWin32Window
        {
            IntPtr _handle;

            public OldWindow(IntPtr handle)
            {
                _handle = handle;
            }
            #region IWin32Window 成员  

            /// <summary>  
            /// Returns the handle to the Win32 window this object represents.  
            /// </summary>  
            IntPtr System.Windows.Forms.IWin32Window.Handle
            {
                get { return _handle; }
            }
            #endregion
        }


        public offsetTools()
        {
            InitializeComponent();
        }

        private void back_event(object sender, RoutedEventArgs e)
        {
            MainWindow window = new MainWindow();
            window.Show();
            this.Hide();
        }
        /// <summary>
        /// Shows a folder browser at input_dir and returns the chosen folder. If the dialog is
        /// cancelled it returns input_dir unchanged, so an empty box stays empty.
        /// </summary>
        public string GetButton_Click(string input_dir)
        {

            System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
            PresentationSource source = PresentationSource.FromVisual(this); //获取当前窗口的源，source有可能为空
            fbd.Description = "请选择文件夹";
            string result = input_dir;
            if (input_dir != "None")
            {
                fbd.ShowNewFolderButton = true;
                fbd.SelectedPath = input_dir;
                if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    result = fbd.SelectedPath.ToString();
                }
            }
            else
            {
                fbd.ShowNewFolderButton = true;
                fbd.SelectedPath = input_dir;
                if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    result = fbd.SelectedPath.ToString();
                }
            }

            return result;
        }

        private void open_input_path(object sender, RoutedEventArgs e)
        {
            textbox1.Text = GetButton_Click(textbox1.Text.ToString());
        }

        private void open_output_path(object sender, RoutedEventArgs e)
        {
            textbox2.Text = GetButton_Click(textbox2.Text.ToString());
        }

        private void btncommand(object sender, RoutedEventArgs e)
        {
            // At most one branch runs, since chooseIndex holds a single value. Both boxes must be
            // non-empty. The label is shown while saveOffset runs on the UI thread and is hidden
            // again after it returns.
            if (textbox1.Text.Length > 0 && textbox2.Text.Length > 0 && chooseIndex == 1)
            {
                this.label_desc.Visibility = Visibility.Visible;
                Thread.Sleep(1000);
                System.Windows.Forms.Application.DoEvents();
                saveOffset(textbox1.Text.ToString(), textbox2.Text.ToString(),"equip");
            }
            if (textbox1.Text.Length > 0 && textbox2.Text.Length > 0 && chooseIndex == 2)
            {
                this.label_desc.Visibility = Visibility.Visible;
                Thread.Sleep(1000);
                System.Windows.Forms.Application.DoEvents();
                saveOffset(textbox1.Text.ToString(), textbox2.Text.ToString(), "hair");
            }
            this.label_desc.Visibility = Visibility.Hidden;
        }


        /// <summary>
        /// Reads the whole file and deserializes it into a string-keyed dictionary. A parse failure
        /// is rethrown as a plain Exception carrying only the original message.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, object> JsonToDictionary(string path)
        {
            string jsonStr = File.ReadAllText(path);
            System.Web.Script.Serialization.JavaScriptSerializer _js_convert = new System.Web.Script.Serialization.JavaScriptSerializer();
            try
            {
                return _js_convert.Deserialize<System.Collections.Generic.Dictionary<string, object>>(jsonStr);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// input_path must contain a Placements subfolder. output_path receives type plus
        /// _offest.txt, for example equip_offest.txt.
        /// </summary>
        public void saveOffset(string input_path, string output_path,string type)
        {
            string save_file = System.IO.Path.Combine(output_path, type+ "_offest.txt");
            string placements_dir = System.IO.Path.Combine(input_path, offset_dir_name);
            Dictionary<string, object> offsets = new Dictionary<string, object>();
            string file_key = "";
            DirectoryInfo folder = new DirectoryInfo(placements_dir);
            // A missing Placements folder stops the run with a message, keeping the old output.
            if (!folder.Exists)
            {
                MessageBox.Show("找不到目录：" + placements_dir);
                return;
            }
            // The old output is deleted before any input is read, so a later non-integer line ends
            // the run with no output file left at all.
            if (File.Exists(save_file))
            {
                File.Delete(save_file);
            }
            // Each .txt file yields at most one entry, keyed by its name without extension, and is
            // read in the system's default ANSI code page.
            foreach (FileInfo file in folder.GetFiles("*.txt"))
            {
                file_key = System.IO.Path.GetFileNameWithoutExtension(file.FullName);
                StreamReader sr = new StreamReader(file.FullName, Encoding.Default);
                String line;
                int offset_x = 0;
                int offset_y = 0;
                // index counts the lines read so far. Only the first two lines are parsed; the
                // content of any later line is ignored.
                int index = 0;
                Dictionary<string, int> xy_cordinate = new Dictionary<string, int>();
                while ((line = sr.ReadLine()) != null)
                {
                    // A first or second line that is not an integer stops the whole run with a
                    // message naming the file, and nothing is written.
                    if (index == 0 && !int.TryParse(line, out offset_x) || index == 1 && !int.TryParse(line, out offset_y))
                    {
                        sr.Close();
                        MessageBox.Show("偏移不是整数：" + file.FullName);
                        return;
                    }
                    index++;
                    // From the second line on, the entry is removed and added again with the same
                    // values, so a longer file still gives one entry, and a file with fewer than
                    // two lines gives none. For example, a.txt holding 5 and -3 yields "a": {"x":
                    // 5, "y": -3}, while 0 and 0 is left out.
                    if (index > 1)
                    {
                        if (offsets.ContainsKey(file_key))
                        {
                            offsets.Remove(file_key);
                        }
                        if (offset_x != 0 || offset_y != 0)
                        {
                            xy_cordinate["x"] = offset_x;
                            xy_cordinate["y"] = offset_y;
                            offsets.Add(file_key, xy_cordinate);
                        }
                    }
                }
                sr.Close();
            }
            // The file was deleted above, so OpenOrCreate starts a new one. An empty offsets
            // dictionary still writes {}.
            FileStream fs = new FileStream(save_file, FileMode.OpenOrCreate);
            StreamWriter sw = new StreamWriter(fs);
            string output_json = Newtonsoft.Json.JsonConvert.SerializeObject(offsets, Newtonsoft.Json.Formatting.Indented);
            sw.WriteLine(output_json);
            sw.Close();
            fs.Close();
        }

        private void radioButton1_CheckedChanged(object sender, RoutedEventArgs e)
        {
            // Selects equip for the next run; the hair button below sets 2.
            chooseIndex = 1;
        }

        private void radioButton2_CheckedChanged(object sender, RoutedEventArgs e)
        {
            chooseIndex = 2;
        }

        private void window_close(object sender, CancelEventArgs e)
        {
            // Closing this window ends the process, including windows hidden by back_event.
            System.Environment.Exit(0);
        }
    }
}
