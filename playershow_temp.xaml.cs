/*
 * A window for placing a dropped image by hand and saving its offset. grid_drop loads the first
 * dropped file through System.Drawing, makes black transparent and shows it in image_open.
 * Dragging with the left mouse button, or the arrow keys (1 unit, 10 with Ctrl), moves the
 * transform tlt and keeps image_pos equal to it; offset_pos shows the values. Space or the save
 * button calls create_file, which stores the offset in equip_offest.txt in the image's folder.
 * That file is a JSON object keyed by file name without extension; the name's earlier entry is
 * replaced, and it is dropped when both offsets are zero. Other handlers set a background color, a
 * folder that shows the canvas, and which model image is visible.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace WpfApp1
{
    public partial class playershow_temp : Window
    {
        /// <summary>
        /// Set by grid_drop and cleared by Delete or Backspace; p_keydown ignores every key while
        /// it is null or empty.
        /// </summary>
        private string file_path;
        /// <summary>
        /// True from a mouse-down on the image until mouse-up or the pointer leaves it;
        /// img_MouseMove moves the image only while it is true.
        /// </summary>
        private bool isMouseLeftButtonDown;
        /// <summary>
        /// Combined with OF_SHARE_DENY_NONE as the mode passed to _lopen in IsFileOpen.
        /// </summary>
        public const int OF_READWRITE = 2;
        public const int OF_SHARE_DENY_NONE = 64;
        /// <summary>
        /// The offset that gets saved; mouse and key handlers keep it equal to tlt.
        /// </summary>
        private Point image_pos;
        /// <summary>
        /// The value _lopen returns when it cannot open the file, compared in IsFileOpen.
        /// </summary>
        public static readonly IntPtr HFILE_ERROR = new IntPtr(-1);
        /// <summary>
        /// Set in img_MouseDown; img_MouseMove adds the difference between the current position and
        /// this point to tlt.
        /// </summary>
        private Point previousMousePoint = new Point(0.0, 0.0);

        [DllImport("kernel32.dll")]
        public static extern IntPtr _lopen(string lpPathName, int iReadWrite);

        [DllImport("kernel32.dll")]
        public static extern bool CloseHandle(IntPtr hObject);

        public playershow_temp()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Changes the passed bitmap itself: black pixels become transparent and the resolution is
        /// set to 96 DPI. It then encodes it as PNG into memory and decodes that into a frozen
        /// BitmapImage.
        /// </summary>
        private static BitmapImage BitmapToBitmapImage(System.Drawing.Bitmap bitmap)
        {
            bitmap.MakeTransparent(System.Drawing.Color.Black);
            bitmap.SetResolution(96f, 96f);
            BitmapImage bitmapImage = new BitmapImage();
            using (MemoryStream memoryStream = new MemoryStream())
            {
                bitmap.Save(memoryStream, ImageFormat.Png);
                // Saving leaves the position at the end; decoding reads from the position.
                memoryStream.Position = 0;
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memoryStream;
                // OnLoad reads all the data during EndInit; the stream is disposed when the using
                // block ends, so a deferred load would have nothing to read.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
                bitmapImage.Freeze();
            }
            return bitmapImage;
        }

        /// <summary>
        /// Only the first of several dropped files is used.
        /// </summary>
        private void grid_drop(object sender, DragEventArgs e)
        {
            this.file_path = ((Array)e.Data.GetData(DataFormats.FileDrop)).GetValue(0).ToString();
            Console.WriteLine("fileName ==== " + this.file_path);
            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(this.file_path);
            this.image_open.Source = playershow_temp.BitmapToBitmapImage(bitmap);
            this.textblock.Text = "文件位置： " + this.file_path;
        }

        private void img_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.isMouseLeftButtonDown = true;
            this.previousMousePoint = e.GetPosition(this.image_open);
        }

        private void img_MouseLeave(object sender, MouseEventArgs e) => this.isMouseLeftButtonDown = false;

        private void img_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.isMouseLeftButtonDown)
            {
                Point position = e.GetPosition(this.image_open);
                // The int cast drops the fraction toward zero, so a move of 2.7 adds 2 and one of
                // -2.7 adds -2.
                this.tlt.X += (int)(position.X - this.previousMousePoint.X);
                this.tlt.Y += (int)(position.Y - this.previousMousePoint.Y);
                // Copying tlt back lets arrow keys and saving continue from where dragging left
                // the image.
                this.image_pos.X = this.tlt.X;
                this.image_pos.Y = this.tlt.Y;
                this.offset_pos.Content = "坐标：X = " + ((int)this.image_pos.X).ToString() + " ； Y = " + ((int)this.image_pos.Y).ToString();
            }
        }

        private void img_MouseUp(object sender, MouseButtonEventArgs e) => this.isMouseLeftButtonDown = false;

        /// <summary>
        /// Each arrow check is separate. With Ctrl held, one press moves 10, else 1: image_pos.X 5
        /// with Ctrl+Left gives -5, without Ctrl gives 4.
        /// </summary>
        private void p_keydown(object sender, KeyEventArgs e)
        {
            if (this.file_path == null || this.file_path.Length <= 0)
                return;
            if (e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control) && e.Key == Key.Left)
            {
                this.image_pos.X -= 10.0;
                this.tlt.X = (int)this.image_pos.X;
            }
            if (e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control) && e.Key == Key.Right)
            {
                this.image_pos.X += 10.0;
                this.tlt.X = (int)this.image_pos.X;
            }
            if (e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control) && e.Key == Key.Down)
            {
                this.image_pos.Y += 10.0;
                this.tlt.Y = (int)this.image_pos.Y;
            }
            if (e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control) && e.Key == Key.Up)
            {
                this.image_pos.Y -= 10.0;
                this.tlt.Y = (int)this.image_pos.Y;
            }
            if (!e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control) && e.Key == Key.Left)
            {
                this.image_pos.X -= 1.0;
                this.tlt.X = (int)this.image_pos.X;
            }
            if (!e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control) && e.Key == Key.Right)
            {
                this.image_pos.X += 1.0;
                this.tlt.X = (int)this.image_pos.X;
            }
            if (!e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control) && e.Key == Key.Down)
            {
                this.image_pos.Y += 1.0;
                this.tlt.Y = (int)this.image_pos.Y;
            }
            if (!e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control) && e.Key == Key.Up)
            {
                this.image_pos.Y -= 1.0;
                this.tlt.Y = (int)this.image_pos.Y;
            }
            // Runs for any key once an image is loaded, not only arrows.
            this.offset_pos.Content = "坐标：X = " + ((int)this.image_pos.X).ToString() + " ； Y = " + ((int)this.image_pos.Y).ToString();
            // Saving comes after the position update, so it uses the current offset.
            if (e.Key == Key.Space)
                this.create_file();
            // Delete and Backspace clear the image and path, but image_pos and tlt keep their
            // values.
            if (e.Key != Key.Delete && e.Key != Key.Back)
                return;
            this.image_open.Source = null;
            this.file_path = null;
            this.file_name.Content = "文件： ";
        }

        /// <summary>
        /// Copies the dialog's ARGB values into a WPF brush and gives the same brush to both the
        /// canvas and the button; cancel changes nothing.
        /// </summary>
        private void choise_color(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.ColorDialog colorDialog = new System.Windows.Forms.ColorDialog();
            if (colorDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;
            System.Drawing.SolidBrush solidBrush = new System.Drawing.SolidBrush(colorDialog.Color);
            System.Windows.Media.SolidColorBrush solidColorBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(solidBrush.Color.A, solidBrush.Color.R, solidBrush.Color.G, solidBrush.Color.B));
            this.image_canvas.Background = solidColorBrush;
            this.color_btn.Background = solidColorBrush;
        }

        private void back_event(object sender, RoutedEventArgs e)
        {
            new MainWindow().Show();
            this.Hide();
        }

        private void window_close(object sender, CancelEventArgs e) => Environment.Exit(0);

        /// <summary>
        /// Path.GetFileNameWithoutExtension returns null for a null path, so with no image loaded,
        /// or after Delete, only the prompt is shown. Any exception from saveOffset is shown
        /// instead of the success message.
        /// </summary>
        private void create_file()
        {
            string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(this.file_path);
            if (fileNameWithoutExtension == null || fileNameWithoutExtension.Length == 0)
            {
                MessageBox.Show("请放入图片！");
            }
            else
            {
                try
                {
                    // The offsets file is kept in the folder of the image, not the folder in
                    // textbox1.
                    DirectoryInfo parent = Directory.GetParent(this.file_path);
                    Console.WriteLine("fileName ===== " + parent.FullName);
                    this.saveOffset(parent.FullName, fileNameWithoutExtension, (int)this.image_pos.X, (int)this.image_pos.Y);
                    MessageBox.Show("生成成功!");
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        private void btn_save(object sender, RoutedEventArgs e) => this.create_file();

        /// <summary>
        /// Opens at path_dir and returns it unchanged if the dialog is cancelled.
        /// </summary>
        public string GetButton_Click(string path_dir)
        {
            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            PresentationSource.FromVisual(this);
            folderBrowserDialog.Description = "请选择文件夹";
            string selectedPath = path_dir;
            folderBrowserDialog.ShowNewFolderButton = true;
            folderBrowserDialog.SelectedPath = selectedPath;
            if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                selectedPath = folderBrowserDialog.SelectedPath.ToString();
            return selectedPath;
        }

        /// <summary>
        /// Any non-empty result shows the canvas; this handler never hides it.
        /// </summary>
        private void open_file(object sender, RoutedEventArgs e)
        {
            this.textbox1.Text = this.GetButton_Click(this.textbox1.Text.ToString());
            if (this.textbox1.Text.Length <= 0)
                return;
            this.image_canvas.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// An empty file, as left by File.Create in saveOffset, gives an empty dictionary. A parse
        /// error is rethrown with the 读取错误 prefix, which saveOffset wraps again, giving "保存错误:
        /// 读取错误: …".
        /// </summary>
        private Dictionary<string, object> JsonToDictionary(string path)
        {
            string input = File.ReadAllText(path);
            Console.WriteLine("jsonData ==== " + input);
            if (input == null || input.Length == 0)
                return new Dictionary<string, object>();
            try
            {
                return new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(input);
            }
            catch (Exception ex)
            {
                throw new Exception("读取错误: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns 0 if the file does not exist, 2 if _lopen cannot open it for read and write, and
        /// 1 if it opened; the handle is then closed.
        /// </summary>
        public static int IsFileOpen(string path)
        {
            if (!File.Exists(path))
                return 0;
            IntPtr handle = playershow_temp._lopen(path, OF_READWRITE | OF_SHARE_DENY_NONE);
            if (handle == playershow_temp.HFILE_ERROR)
                return 2;
            playershow_temp.CloseHandle(handle);
            return 1;
        }

        /// <summary>
        /// Entries for other file names are kept and written back. For "sword.png" at (3, -2) the
        /// entry becomes "sword": {"x": 3, "y": -2}; at (0, 0) its entry is removed and none is
        /// added.
        /// </summary>
        public void saveOffset(string input_path, string filename, int offsetx, int offsety)
        {
            try
            {
                Console.WriteLine("input_path ==== " + input_path);
                string filePath = Path.Combine(input_path, "equip_offest.txt");
                Dictionary<string, object> jsonObj = new Dictionary<string, object>();
                if (File.Exists(filePath))
                {
                    // Clearing attributes such as read-only lets the later write open the file.
                    File.SetAttributes(filePath, FileAttributes.Normal);
                    jsonObj = this.JsonToDictionary(filePath);
                }
                else if (!File.Exists(filePath))
                {
                    File.Create(filePath).Close();
                    File.SetAttributes(filePath, FileAttributes.Normal);
                }
                Dictionary<string, int> offset = new Dictionary<string, int>();
                if (jsonObj.ContainsKey(filename))
                    jsonObj.Remove(filename);
                Console.WriteLine("offsetx === " + offsetx.ToString() + " offsety ==== " + offsety.ToString());
                if (offsetx != 0 || offsety != 0)
                {
                    offset.Add("x", offsetx);
                    offset.Add("y", offsety);
                    jsonObj.Add(filename, offset);
                }
                // A file in use only shows a message; the write still runs, and if it fails the
                // catch below wraps the error.
                if (playershow_temp.IsFileOpen(filePath) == 2)
                    MessageBox.Show("equip_offest.txt文件被占用！");
                File.SetAttributes(filePath, FileAttributes.Normal);
                // FileMode.Create truncates, so the whole object replaces the old content.
                using (FileStream fileStream = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite))
                {
                    StreamWriter streamWriter = new StreamWriter(fileStream);
                    string json = Newtonsoft.Json.JsonConvert.SerializeObject(jsonObj, Newtonsoft.Json.Formatting.Indented);
                    streamWriter.WriteLine(json);
                    streamWriter.Close();
                    fileStream.Dispose();
                    fileStream.Close();
                }
            }
            catch (Exception ex)
            {
                // Passed on to create_file, which shows it instead of the success message.
                throw new Exception("保存错误: " + ex.Message);
            }
        }

        /// <summary>
        /// Does the same as open_file when the path is typed: a non-empty path shows the canvas.
        /// </summary>
        private void txt_change(object sender, TextChangedEventArgs e)
        {
            if (this.textbox1.Text.Length <= 0)
                return;
            this.image_canvas.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Index 0 shows the male grid and 1 the female grid; any other index, such as -1 with
        /// nothing chosen, changes nothing.
        /// </summary>
        private void change_mode(object sender, EventArgs e)
        {
            if (this.sex_combobox.SelectedIndex == 0)
            {
                this.grid_male.Visibility = Visibility.Visible;
                this.grid_female.Visibility = Visibility.Hidden;
            }
            else
            {
                if (this.sex_combobox.SelectedIndex != 1)
                    return;
                this.grid_male.Visibility = Visibility.Hidden;
                this.grid_female.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 显示模特 shows or hides both model Images. change_mode only switches their grids, so
        /// the chosen sex's model shows while the box is ticked.
        /// </summary>
        private void check_mode(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so an indeterminate box counts as unticked and hides
            // both models.
            Visibility visibility = this.mode_check.IsChecked == true ? Visibility.Visible : Visibility.Hidden;
            this.image_mode.Visibility = visibility;
            this.image_mode_female.Visibility = visibility;
        }
    }
}
