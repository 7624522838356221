/*
 * A window that shows a dropped image, lets the user shift it by mouse drag or arrow keys, and
 * saves that shift to disk. The offset is kept in image_pos and copied into the X and Y of tlt so
 * that the display follows it. Keyboard handling only starts once file_path has been set by a
 * drop. Space or the save button calls create_file, which calls saveOffset. saveOffset merges the
 * offset, keyed by the image's name without extension, into a JSON file named equip_offest.txt in
 * the image's folder. The other handlers pick a background colour, choose a folder or a model
 * image, or go back to the main window.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace WpfApp1 {
    /// <summary>
    /// PlayerShowEditor.xaml 的交互逻辑
    /// </summary>
    public partial class PlayerShowEditor : Window {
        /// <summary>
        /// Path of the last dropped image. While it is null or empty, keys are ignored. Delete and
        /// Backspace set it back to null.
        /// </summary>
        string file_path;
        /// <summary>
        /// Mouse position relative to image_open, taken at mouse-down. img_MouseMove measures each
        /// drag step against it.
        /// </summary>
        private Point previousMousePoint = new Point(0, 0);
        private bool isMouseLeftButtonDown = false;
        /// <summary>
        /// Current offset, starting at (0,0). Drag and keys both update it, and create_file saves
        /// it truncated to int.
        /// </summary>
        private Point image_pos;

        public PlayerShowEditor() {
            InitializeComponent();
        }

        /// <summary>
        /// Converts a GDI+ bitmap into a frozen WPF image by encoding it as PNG in memory. The
        /// passed bitmap is changed: black pixels become transparent and its DPI is set to 72. WPF
        /// sizes images by 96/DPI, so a 100-pixel-wide image shows about 133 units wide. OnLoad
        /// decodes the image during EndInit, before the using block disposes the stream.
        /// </summary>
        private static System.Windows.Media.Imaging.BitmapImage BitmapToBitmapImage(System.Drawing.Bitmap bitmap) {
            bitmap.MakeTransparent(System.Drawing.Color.Black);
            bitmap.SetResolution(72, 72);
            var image = new System.Windows.Media.Imaging.BitmapImage();
            using (var ms = new System.IO.MemoryStream()) {
                bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                // Saving leaves the position at the end; decoding reads from the position.
                ms.Position = 0;
                image.BeginInit();
                image.StreamSource = ms;
                image.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                image.EndInit();
                image.Freeze();
            }

            return image;
        }
        /// <summary>
        /// Only the first dropped file is used. image_pos and tlt are not reset, so a newly dropped
        /// image keeps the previous offset.
        /// </summary>
        private void grid_drop(object sender, DragEventArgs e) {
            Array droppedFiles = (Array)e.Data.GetData(DataFormats.FileDrop);
            file_path = droppedFiles.GetValue(0).ToString();
            System.Console.WriteLine("fileName ==== " + file_path);
            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(file_path, false);
            image_open.Source = BitmapToBitmapImage(bitmap);
            textblock.Text = "文件位置： " + file_path;
        }

        //鼠标按下事件处理
        private void img_MouseDown(object sender, MouseButtonEventArgs e) {
            //标记为“可拖动”
            isMouseLeftButtonDown = true;
            //记录鼠标位置
            previousMousePoint = e.GetPosition(image_open);
        }

        //鼠标移出Image事件处理
        private void img_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e) {
            //结束拖动
            isMouseLeftButtonDown = false;
        }

        //鼠标移动事件处理
        private void img_MouseMove(object sender, MouseEventArgs e) {
            // Moves tlt by the distance from the mouse-down point, with each part truncated toward
            // zero. For example, from (10,10) to (13.7,8.2), X grows by 3 and Y drops by 1, since
            // -1.8 becomes -1. image_pos is then copied from tlt so that keys and saving carry on
            // from the dragged position.
            if (isMouseLeftButtonDown) {
                Point currentMousePoint = e.GetPosition(image_open);
                tlt.X += (int)(currentMousePoint.X - previousMousePoint.X);
                tlt.Y += (int)(currentMousePoint.Y - previousMousePoint.Y);
                image_pos.X = tlt.X;
                image_pos.Y = tlt.Y;
                offset_pos.Content = "坐标：X = " + ((int)image_pos.X).ToString() + " ； Y = " + ((int)image_pos.Y).ToString();
            }
        }

        //鼠标松开事件处理
        private void img_MouseUp(object sender, MouseButtonEventArgs e) {
            //结束拖动
            isMouseLeftButtonDown = false;
        }

        //键盘事件
        private void p_keydown(object sender, KeyEventArgs e) {

            // Keys do nothing until an image has been dropped, and again after it has been cleared
            // with Delete.
            if (file_path != null && file_path.Length > 0) {
                // Ctrl+arrow moves 10 pixels; the plain-arrow checks below skip it, so an arrow
                // alone moves 1.
                if (e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control) && e.Key == Key.Left) {
                    image_pos.X = image_pos.X - 10;
                    tlt.X = (int)image_pos.X;
                }
                if (e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control) && e.Key == Key.Right) {
                    image_pos.X = image_pos.X + 10;
                    tlt.X = (int)image_pos.X;
                }

                if (e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control) && e.Key == Key.Down) {
                    image_pos.Y = image_pos.Y + 10;
                    tlt.Y = (int)image_pos.Y;
                }
                if (e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control) && e.Key == Key.Up) {
                    image_pos.Y = image_pos.Y - 10;
                    tlt.Y = (int)image_pos.Y;
                }


                if (!e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control) && e.Key == Key.Left) {
                    image_pos.X = image_pos.X - 1;
                    tlt.X = (int)image_pos.X;
                }
                if (!e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control) && e.Key == Key.Right) {
                    image_pos.X = image_pos.X + 1;
                    tlt.X = (int)image_pos.X;
                }
                if (!e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control) && e.Key == Key.Down) {
                    image_pos.Y = image_pos.Y + 1;
                    tlt.Y = (int)image_pos.Y;
                }
                if (!e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control) && e.Key == Key.Up) {
                    image_pos.Y = image_pos.Y - 1;
                    tlt.Y = (int)image_pos.Y;
                }
                // The label is refreshed on every key press here, arrow or not.
                offset_pos.Content = "坐标：X = " + ((int)image_pos.X).ToString() + " ； Y = " + ((int)image_pos.Y).ToString();
                // Space saves the current offset, the same as the save button.
                if (e.Key == Key.Space) {
                    create_file();
                }
                // Clears the image and path but leaves image_pos and tlt as they are, so the next
                // image starts at the same offset.
                if (e.Key == Key.Delete || e.Key == Key.Back) {
                    image_open.Source = null;
                    file_path = null;
                    file_name.Content = "文件： ";
                }
            }
        }

        //取色
        private void choise_color(object sender, RoutedEventArgs e) {
            // The GDI+ brush is only used to read the colour's ARGB parts into a WPF colour.
            System.Windows.Forms.ColorDialog colorDialog = new System.Windows.Forms.ColorDialog();
            if (colorDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                System.Drawing.SolidBrush drawingBrush = new System.Drawing.SolidBrush(colorDialog.Color);
                var brush = new SolidColorBrush(
                    Color.FromArgb(
                        drawingBrush.Color.A,
                        drawingBrush.Color.R,
                        drawingBrush.Color.G,
                        drawingBrush.Color.B
                        )
                    );
                // The same brush goes on the button, so the button shows the chosen colour.
                image_canvas.Background = brush;
                color_btn.Background = brush;
            }
        }

        //返回
        private void back_event(object sender, RoutedEventArgs e) {
            // The window is hidden rather than closed. Hiding does not raise Closing, so
            // window_close does not run.
            MainWindow mw = new MainWindow();
            mw.Show();
            this.Hide();
        }

        private void window_close(object sender, System.ComponentModel.CancelEventArgs e) {
            // Ends the whole process, including any hidden windows.
            Environment.Exit(0);
        }

        private void create_file() {

            // The extension-less name becomes the JSON key, so C:\a\hat.png is saved as "hat". A
            // null path, as after Delete, gives null here and shows the prompt.
            string filename = System.IO.Path.GetFileNameWithoutExtension(file_path);
            if (filename == null || filename.Length == 0) {
                MessageBox.Show("请放入图片！");
                return;
            }

            try {
                // The offset file goes into the image's own folder. Any exception from saveOffset
                // replaces the success message with its text.
                DirectoryInfo parent = System.IO.Directory.GetParent(file_path);
                System.Console.WriteLine("fileName ===== " + parent.FullName);

                saveOffset(parent.FullName, filename, (int)image_pos.X, (int)image_pos.Y);
                MessageBox.Show("生成成功!");
            } catch (System.Exception e) {
                MessageBox.Show(e.Message);
            }

        }

        private void btn_save(object sender, RoutedEventArgs e) {
            create_file();
        }
        /// <summary>
        /// Shows a folder dialog preset to path_dir. If the dialog is cancelled, path_dir comes
        /// back unchanged.
        /// </summary>
        public string GetButton_Click(string path_dir) {
            System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();

            var source = PresentationSource.FromVisual(this);
            fbd.Description = "请选择文件夹";
            string foldPath = path_dir;
            fbd.ShowNewFolderButton = true;
            fbd.SelectedPath = foldPath;

            // A value is returned whether OK was clicked
            if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                foldPath = fbd.SelectedPath.ToString();
            }

            return foldPath;
        }
        private void open_file(object sender, RoutedEventArgs e) {
            // The canvas is shown when the box has text, the same as in txt_change. Nothing here
            // hides it again.
            textbox1.Text = GetButton_Click(textbox1.Text.ToString());
            if (textbox1.Text.Length > 0) {
                image_canvas.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// An empty file gives an empty dictionary, which is what a file newly created by
        /// saveOffset contains. A parse failure is rethrown with its message prefixed.
        /// </summary>
        private Dictionary<string, Object> JsonToDictionary(string path) {
            string text = System.IO.File.ReadAllText(path);
            System.Console.WriteLine("jsonData ==== " + text);
            if (text == null || text.Length == 0) {
                return new Dictionary<string, object>();
            }

            JavaScriptSerializer js = new JavaScriptSerializer();
            try {
                return js.Deserialize<Dictionary<string, object>>(text);
            } catch (System.Exception e) {
                throw new System.Exception("读取错误: " + e.Message);
            }
        }

        [DllImport("kernel32.dll")]
        public static extern System.IntPtr _lopen(string lpPathName, int iReadWrite);

        /// <summary>
        /// Flags for _lopen: open for reading and writing, without denying sharing to others.
        /// </summary>
        public const int OF_READWRITE = 2;
        public const int OF_SHARE_DENY_NONE = 0x40;
        public static readonly System.IntPtr HFILE_ERROR = new System.IntPtr(-1);

        /// <summary>
        /// Returns 0 if the file does not exist and 2 if it cannot be opened for reading and
        /// writing. Otherwise it closes the handle it opened and returns 1.
        /// </summary>
        public static int IsFileOpen(string path) {
            if (!File.Exists(path)) {
                return 0;
            }
            System.IntPtr handle = _lopen(path, OF_READWRITE | OF_SHARE_DENY_NONE);
            if (handle == HFILE_ERROR) {
                return 2;
            }
            CloseHandle(handle);
            return 1;
        }
        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        public static extern bool CloseHandle(System.IntPtr hObject);

        /// <summary>
        /// Reads the existing JSON, replaces this file's entry and rewrites the whole file as
        /// indented JSON. For example, with {"hat":{"x":1,"y":2}} already saved, saving hat at
        /// (5,-3) replaces that entry. Saving hat at (0,0) removes it and adds nothing back. Other
        /// names' entries are written back as they were read.
        /// </summary>
        public void saveOffset(string input_path, string filename, int offsetx, int offsety) {
            try {
                System.Console.WriteLine("input_path ==== " + input_path);

                string filePath = System.IO.Path.Combine(input_path, "equip_offest.txt");
                Dictionary<string, Object> jsonData = new Dictionary<string, Object>();

                if (System.IO.File.Exists(filePath)) {
                    // Clears a read-only flag so the file can be rewritten later.
                    System.IO.File.SetAttributes(filePath, System.IO.FileAttributes.Normal); //只读的文件设置为可写
                    jsonData = JsonToDictionary(filePath);
                } else if (!System.IO.File.Exists(filePath)) {
                    // Creates an empty file and closes its handle straight away, so the attribute
                    // call and the later rewrite can open it.
                    System.IO.File.Create(filePath).Close();
                    System.IO.File.SetAttributes(filePath, System.IO.FileAttributes.Normal); //只读的文件设置为可写
                }

                Dictionary<string, int> offset = new Dictionary<string, int>();


                // The old entry is removed first because Dictionary.Add throws on a key that is
                // already there.
                if (jsonData.ContainsKey(filename)) {
                    jsonData.Remove(filename);
                }
                System.Console.WriteLine("offsetx === " + offsetx.ToString() + " offsety ==== " + offsety.ToString());

                // A zero offset on both axes stores no entry at all.
                if (!offsetx.Equals(0) || !offsety.Equals(0)) {
                    offset.Add("x", offsetx);
                    offset.Add("y", offsety);
                    jsonData.Add(filename, offset);
                }

                // The warning does not stop the write below; any failure there is passed on by the
                // outer catch.
                if (IsFileOpen(filePath) == 2) {
                    MessageBox.Show("equip_offest.txt文件被占用！");
                }
                System.IO.File.SetAttributes(filePath, System.IO.FileAttributes.Normal); //只读的文件设置为可写
                // FileMode.Create truncates the file, so only the merged dictionary remains.
                using (var fs = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite)) {

                    StreamWriter sw = new StreamWriter(fs);
                    //Write the contents.
                    string json = Newtonsoft.Json.JsonConvert.SerializeObject(jsonData, Newtonsoft.Json.Formatting.Indented);

                    sw.WriteLine(json);
                    // Closing the writer flushes the JSON to the stream. Without it the buffered
                    // text could be lost when the stream is disposed.
                    sw.Close();
                    fs.Dispose();
                    fs.Close();
                }


            } catch (System.Exception e) {
                // Passed on to create_file, which shows it instead of the success message.
                throw new System.Exception("保存错误: " + e.Message);
            }
        }

        /// <summary>
        /// Typing a non-empty folder path shows the canvas. Clearing the box does not hide it.
        /// </summary>
        private void txt_change(object sender, System.Windows.Controls.TextChangedEventArgs e) {
            if (textbox1.Text.Length > 0) {
                image_canvas.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Lets the user pick a model image and shows it in image_model through the same
        /// conversion, so black pixels become transparent. Errors from the dialog or from loading
        /// the image are shown in a message box.
        /// </summary>
        private void open_model(object sender, RoutedEventArgs e) {
            try {
                System.Windows.Forms.OpenFileDialog openDialog = new System.Windows.Forms.OpenFileDialog();
                // After a pick the box holds the model's file path, so its folder is used.
                openDialog.InitialDirectory = File.Exists(text_model.Text) ? System.IO.Path.GetDirectoryName(text_model.Text) : text_model.Text;
                // The first filter, for PNG and JPG, is the one selected by FilterIndex 1.
                openDialog.Filter = "裸模图像 (*.png;*.jpg)|*.png;*.jpg|All files (*.*)|*.*";
                openDialog.FilterIndex = 1;
                openDialog.RestoreDirectory = false;
                if (openDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                    text_model.Text = openDialog.FileName;
                    System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(text_model.Text, false);
                    image_model.Source = BitmapToBitmapImage(bitmap);
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
                return;
            }
        }
    }
}
