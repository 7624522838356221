/*
 * Runs a two-step sprite tool window: a split step and a pack step. The split step saves the split
 * grid to config.json in the input folder and runs splitImage. The pack step writes config.ini and
 * calls PackAnim, then packs each prepared folder with its own CallPython.exe process, at most ten
 * at a time, on a BackgroundWorker. FolderPathHelper remembers the folders under input1, output1,
 * input2 and output2, and the split's returned folder becomes the pack input. Pack output always
 * goes to the next numbered 导出图片_N folder inside the pack input, chosen by CheckOutPutDir. After
 * packing, optional black-background removal and plist offset correction run on the UI thread, and
 * then the scratch workspace is deleted.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using Ini;
using System.Xml.Linq;
using System.Windows.Input;
using System.Text.RegularExpressions;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using System.Diagnostics;
using System.Xml;
using System.Runtime.InteropServices;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ICSharpCode.SharpZipLib.Zip;
using WpfApp1.ObjectHelper;
using System.Threading.Tasks;
using System.Linq.Expressions;
using Microsoft.Extensions.Configuration;

namespace WpfApp1
{
    /// <summary>
    /// restools.xaml 的交互逻辑
    /// </summary>
    public partial class Window1 : Window
    {
        public delegate void SetText(string text);
        /// <summary>
        /// Cleared at the start of each pack run and set by any packer whose output reports
        /// pictureTooBig:. When it is set, RunWorkerCompleted_Handler shows the too-big message and
        /// skips plist correction.
        /// </summary>
        private bool _isError = false;
        /// <summary>
        /// Created the first time a pack run starts and added to canvas_progess. Later runs only
        /// make it visible again and reset its value to 0.
        /// </summary>
        private ProgressBar _progressBar;
        /// <summary>
        /// Histogram of byte values filled by check_no_image: 256 counters, one for each possible
        /// channel value. check_png_name allocates it before each call, and check_no_image needs
        /// that because it only clears the array.
        /// </summary>
        private int[] countPixel;
        public static int chooseIndex = 0;
        public static string FileName = "";
        private int file_num;
        /// <summary>
        /// Static, so every Window1 instance shares it. Comboxclick copies its entries into
        /// comboBox1 on each click.
        /// </summary>
        public static List<string> fiellist = new List<string>();
        private string input_path;
        private bool _isDebugMode = false;
        /// <summary>
        /// Number of folders RunPackAnim handed to the packer. It is the progress bar's maximum and
        /// the divisor for the percentage label, so it is set before any progress is reported.
        /// </summary>
        private int _maxFile = 0;
        /// <summary>
        /// Count of the most frequent byte value in the image check_no_image examined last.
        /// </summary>
        private int _maxPixel = 0;
        /// <summary>
        /// Set by RunPackAnim. When it is false, ChangePlist leaves every plist untouched.
        /// </summary>
        private bool offset_support = false;
        private string output_path;
        private string pack_path_file;
        /// <summary>
        /// Scratch folder under the pack output, whose __res__ subfolder supplies each packer's
        /// source path. WipeBlack and the pack folder lists skip it, and Cleanup deletes it after
        /// every run.
        /// </summary>
        private readonly string __workspace__ = "__tmp_for_texture__";
        private readonly string __workspace_res__ = "__res__";
        private int selectIndex;
        private Stopwatch stopWatch;
        /// <summary>
        /// Static, so all Window1 instances share one token source. Its token is passed to the
        /// Parallel.ForEach in DoWork_Handler.
        /// </summary>
        private static readonly CancellationTokenSource cts = new CancellationTokenSource();

        /// <summary>
        /// Extensions WipeBlack treats as images. Both lower and upper case are listed because
        /// List.Contains compares case-sensitively, so a mixed spelling such as Png is copied
        /// rather than processed.
        /// </summary>
        private readonly List<string> _fileTypeList = new List<string>() { "png", "PNG", "bmp", "BMP","gif", "GIF", "jpg", "JPG", "jpeg", "JPEG" };

        /// <summary>
        /// Table of display names and action values used to translate the split grid's output
        /// column. split_action_info rebuilds it, and so does Addsplitlist when it loads
        /// config.json.
        /// </summary>
        public List<CategoryInfo> actionsNameList = new List<CategoryInfo>();
        private int alpha = 1;
        /// <summary>
        /// Replaced by a fresh worker on every pack run. back_event and window_close cancel
        /// whichever worker is current.
        /// </summary>
        private BackgroundWorker bgWorker = new BackgroundWorker();
        private ObservableCollection<FileListInfo> filelist = new ObservableCollection<FileListInfo>();
        /// <summary>
        /// Filled by RunPackAnim. It maps a plist frame name to the source file name whose offsets
        /// correct_offset_node applies.
        /// </summary>
        private Dictionary<string, string> framename_map = new Dictionary<string, string>();
        private List<string> New_Path_list = new List<string>();
        /// <summary>
        /// Returned by RunPackAnim. For each file name it holds key/value pairs of x and y offset
        /// text, and correct_offset_node applies the last pair of a file.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> offsets_map = new Dictionary<string, Dictionary<string, string>>();
        private List<string> Path_list = new List<string>();
        /// <summary>
        /// Packer processes still running. Up to ten parallel iterations add and remove entries at
        /// once, so every access locks the list itself; back, close and completion kill whatever
        /// remains.
        /// </summary>
        private readonly List<Process> _packProcesses = new List<Process>();
        /// <summary>
        /// Row collection behind split_action_list. Addsplitlist and split_action_info replace it
        /// and MenuItem_Click removes rows from it, so it has to stay the grid's ItemsSource.
        /// </summary>
        private ObservableCollection<SplitActionInfo> splitactionlist = new ObservableCollection<SplitActionInfo>();

        public Window1()
        {
            InitializeComponent();
            // InitLoadView touches the XAML controls, so it can only run after InitializeComponent
            // has created them.
            InitLoadView();
        }

        /// <summary>
        /// Parsed from TypeQg before each pack run, falling back to 1 when blank or not a number.
        /// It is passed to RunPackAnim and multiplies the too-big count in ManageNum.
        /// </summary>
        private int qgCount;
        /// <summary>
        /// Reset to 1 for each pack run, raised to the largest pictureTooBig count reported, then
        /// rounded by ManageNum to 2, 4 or 8.
        /// </summary>
        private int tjCount;
        /// <summary>
        /// Prefix of the black-background-removed copy. WipeBlack writes to 去黑底导出图片_N beside 导出图片_N
        /// in the pack input folder.
        /// </summary>
        private string blackPath = "去黑底";
        /// <summary>
        /// Prefix of the numbered pack output folders. CheckOutPutDir scans for it, and Addpacklist
        /// leaves out every folder whose name contains it.
        /// </summary>
        private string _outPutDir = "导出图片_";
        /// <summary>
        /// Highest N that CheckOutPutDir found, plus one. WipeBlack, RunWorkerCompleted_Handler and
        /// BtnCommandClicked build folder names from its current value.
        /// </summary>
        private int outPutCount = 0;

        private void LoadData(object sender, RoutedEventArgs e)
        {
            
        }
        /// <summary>
        /// Stops a running pack before leaving. Cancelling only prevents packers that have not
        /// started yet, so the running processes are killed as well. A new MainWindow is then shown
        /// and this window is hidden, not closed.
        /// </summary>
        private void back_event(object sender, RoutedEventArgs e)
        {
            if (bgWorker.IsBusy)
            {
                bgWorker.CancelAsync();
            }
            Util.KillProcesses(_packProcesses);
            MainWindow main = new MainWindow();
            main.Show();
            this.Hide();
            

        }

        /// <summary>
        /// 保存源文件夹路径
        /// </summary>
        /// <param name="pathType">input1 input2 output1 output2</param>
        /// <param name="_path">文件夹路径</param>
        public void SaveFolderPath(string pathType, string _path)
        {
            // A failure is shown in a message box and then rethrown, so the calling event handler
            // receives the exception too.
            try
            {
                //保存路径到配置文件
                FolderPathHelper.SavePath("ResTools", pathType, _path);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(string.Format("保存路径失败：{0}", ex));
                throw;
            }
        }

        /// <summary>
        /// Writes the chosen folder into the box only when the dialog returns OK. Setting Text
        /// raises that box's TextChanged event, which runs any handler attached to it.
        /// </summary>
        private void OpenFolder(TextBox box)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog
            {
                Description = "请选择文件夹",
                ShowNewFolderButton = true
            };
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                box.Text = dialog.SelectedPath;
            }
        }

        private void BtnOpenFileClicked(object sender, RoutedEventArgs e)
        {
            OpenFolder(textBox1);
        }

        private void BtnOpenFileClicked2(object sender, RoutedEventArgs e)
        {
            OpenFolder(textBox2);
        }

        private void BtnOpenFileGrid1(object sender, RoutedEventArgs e)
        {
            OpenFolder(gridBox1);
        }

        private void BtnOutFileGrid2(object sender, RoutedEventArgs e)
        {
            OpenFolder(gridBox2);
        }
        /// <summary>
        /// Opens in split mode with the last split input and output folders. A remembered input
        /// folder that no longer exists is cleared instead of loaded.
        /// </summary>
        private void InitLoadView()
        {
            grid_split.Visibility = Visibility.Visible;
            grid_packer.Visibility = Visibility.Hidden;
            textBox1.Text = FolderPathHelper.GetLastPath("ResTools", "input1");
            textBox2.Text = FolderPathHelper.GetLastPath("ResTools", "output1");
            if (!string.IsNullOrEmpty(textBox1.Text) )
            {
                if (Directory.Exists(textBox1.Text))
                {
                    Addsplitlist();
                }
                else
                {
                    textBox1.Text = string.Empty;
                }
            }
        }

        /// <summary>
        /// Only a folder that exists reloads the split rows from its config.json and is remembered
        /// as input1, so half-typed paths leave the grid alone.
        /// </summary>
        private void input_text_change1(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(textBox1.Text) && Directory.Exists(textBox1.Text))
            {
                Addsplitlist();
                
                SaveFolderPath("input1", this.textBox1.Text);
            }
        }

        /// <summary>
        /// Addpacklist returns at once for an empty or missing folder, but the text is saved as
        /// input2 whatever it contains.
        /// </summary>
        private void input_text_change2(object sender, TextChangedEventArgs e)
        {
            Addpacklist();
                SaveFolderPath("input2", this.gridBox1.Text);
           
        }

        private void radioButton1_CheckedChanged(object sender, RoutedEventArgs e)
        {
            grid_packer.Visibility = Visibility.Hidden;
            grid_split.Visibility = Visibility.Visible;
        }

        private void radioButton2_CheckedChanged(object sender, RoutedEventArgs e)
        {
            JumpMakeResouce();
        }


        /// <summary>
        /// Switches to pack mode with the remembered pack folders. When the input folder exists,
        /// Addpacklist calls CheckOutPutDir, which replaces the restored output2 with the next free
        /// numbered folder.
        /// </summary>
        private void JumpMakeResouce()
        {
            gridBox1.Text = FolderPathHelper.GetLastPath("ResTools", "input2");
            gridBox2.Text = FolderPathHelper.GetLastPath("ResTools", "output2");
            grid_packer.Visibility = Visibility.Visible;
            grid_split.Visibility = Visibility.Hidden;

            // Set in code because the split step also reaches this method without a radio button
            // click.
            RaBtn1.IsChecked = false;
            RaBtn2.IsChecked = true;

            Addpacklist();
        }

        /// <summary>
        /// Split step: checks the folders and the type, checks for offset files, saves the grid to
        /// config.json and runs the split. It then records the split's returned folder as the pack
        /// input and switches to pack mode.
        /// </summary>
        private void BtnCommandClicked(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(textBox1.Text))
            {
                System.Windows.MessageBox.Show(this, "导入目录不能为空", "提示");
                return;
            }

            if (string.IsNullOrEmpty(textBox2.Text))
            {
                System.Windows.MessageBox.Show(this, "导出目录不能为空", "提示");
                return;
            }

            if (type_combobox.SelectedIndex == -1)
            {
                System.Windows.MessageBox.Show(this, "请选择序列帧类型", "提示");
                return;
            }

            Util.SetDirNameBits(textBox1.Text);

            //检查坐标偏移量
            var placementsPath = Path.Combine(textBox1.Text, "Placements");
            // Offset files are required only when the input folder has a Placements subfolder.
            // Every png anywhere below the input then needs Placements\<name>.txt in its own
            // folder.
            if (Directory.Exists(placementsPath))
            {
                CheckLackOffsets(out List<string> pixelList);
                if (pixelList.Count > 0)
                {
                    // Joins the missing paths one per line; two paths a.txt and b.txt give
                    // "a.txt\nb.txt\n".
                    string lackStr = pixelList.Aggregate("", (string current, string txtStr) => 
                    {
                        return current + txtStr + "\n";
                    });
                    System.Windows.MessageBox.Show("缺少坐标偏移文件\n" + lackStr, "错误");
                    return;
                }
            }

            System.Console.WriteLine("output_dir  === " + type_combobox.SelectedIndex.ToString());

            label_desc.Content = "程序运行中...";

            //spltiImage
            btn_save_json();

            // DoEvents lets the window repaint the running label before the split blocks the UI
            // thread.
            System.Windows.Forms.Application.DoEvents();

            splitImage split = new splitImage();
      
            // RunSplit returns a result message and, through _input_path, the folder the pack step
            // should read. The second out value is discarded.
            string splitResult = split.RunSplit(textBox1.Text, textBox2.Text, out string _input_path, out string _);

            SaveFolderPath("output1", textBox2.Text);
            // The split's returned folder becomes the pack input, so JumpMakeResouce below starts
            // from it.
            SaveFolderPath("input2", _input_path);

            // Built from the current outPutCount. CheckOutPutDir saves output2 again when
            // JumpMakeResouce loads a folder that exists.
            string _output_path = Path.Combine(_input_path, _outPutDir + this.outPutCount.ToString());
            SaveFolderPath("output2", _output_path);

            System.Windows.MessageBox.Show("可以执行资源打包", splitResult);
            label_desc.Content = "";

            JumpMakeResouce();

        }


        /// <summary>
        /// Collects, for every .png or .PNG file in the input tree, the expected offset path
        /// Placements\&lt;name&gt;.txt in that file's folder, and keeps only the paths not on disk.
        /// An empty list means every frame has its offset file.
        /// </summary>
        private void CheckLackOffsets(out List<string> txtList)
        {
            txtList = new List<string>();
            // EndsWith compares case-sensitively, so only these two spellings of the extension are
            // checked.
            foreach (var file in Directory.GetFiles(textBox1.Text, "*.*", SearchOption.AllDirectories).Where(s => s.EndsWith(".png") || s.EndsWith(".PNG")))
            {
                var filedir = Path.GetDirectoryName(file);
                var filename = Path.GetFileNameWithoutExtension(file);
                var newPath = Path.Combine(filedir, "Placements", filename + ".txt");
                System.Console.WriteLine(newPath);
                if (!System.IO.File.Exists(newPath))
                {
                    txtList.Add(newPath);
                }
            }
        }

        /// <summary>
        /// Rebuilds config.json from the split grid. Every row with a start value becomes an
        /// action, and the form fields add the gender flag, effect flag, start image and type
        /// index.
        /// </summary>
        private void btn_save_json()
        {
            string jsonPath = Path.Combine(textBox1.Text, "config.json");
            if (File.Exists(jsonPath))
            {
                // Deleted first because FileMode.OpenOrCreate below does not truncate, so shorter
                // JSON written into the old file would leave its tail behind.
                File.Delete(jsonPath);
            }
            // This local hides the field of the same name and reads whatever collection the grid
            // is showing.
            ObservableCollection<SplitActionInfo> splitactionlist = this.split_action_list.ItemsSource as ObservableCollection<SplitActionInfo>;
            int i = 0;
            List<ActionsInfo> actions = new List<ActionsInfo>();
            //保存json
            for (; i < this.split_action_list.Items.Count; i++)
            {
                // Rows with an empty start are padding rows and are left out; an empty skip is
                // written as "0".
                if (splitactionlist[i].start.Length > 0)
                {
                    ActionsInfo newAction = new ActionsInfo();
                    newAction.start = splitactionlist[i].start;
                    newAction.frame = splitactionlist[i].frame;
                    newAction.skip = splitactionlist[i].skip;
                    if (newAction.skip.Length == 0)
                    {
                        newAction.skip = "0";
                    }
                    // The grid shows the display name, and GetactionValuesByName turns it into the
                    // action value, e.g. 行走 becomes walk.
                    newAction.output = GetactionValuesByName(splitactionlist[i].output);
                    // A dir of 0 is written as "1". A blank dir leaves dir unset on the action.
                    if (splitactionlist[i].dir != null && splitactionlist[i].dir.Trim().Length > 0)
                    {
                        if (int.Parse(splitactionlist[i].dir) == 0)
                        {
                            newAction.dir = "1";
                        }
                        else
                        {
                            newAction.dir = splitactionlist[i].dir;
                        }
                    }
                    // The grid text and the enum member are opposite: 否 stores NoActEnum.是 and 是
                    // stores NoActEnum.否. Addsplitlist reads a stored "0" or missing value back as
                    // 是. ignor_offset below follows the same pattern.
                    if (splitactionlist[i].no_act_name.Length > 0)
                    {
                        if (splitactionlist[i].no_act_name == "否")
                        {
                            newAction.no_act_name = NoActEnum.是;
                        }
                        if (splitactionlist[i].no_act_name == "是")
                        {
                            newAction.no_act_name = NoActEnum.否;
                        }
                    }
                    if (splitactionlist[i].ignor_offset.Length > 0)
                    {
              
                        if (splitactionlist[i].ignor_offset == "是")
                        {
                            newAction.ignor_offset = IgnoreOffsetEnum.否;
                        }
                        if (splitactionlist[i].ignor_offset == "否")
                        {
                            newAction.ignor_offset = IgnoreOffsetEnum.是;
                        }
                    }
                        actions.Add(newAction);
                }
            }

            // image_format is always written as 6, whatever image_format shows. Special_tag is 1
            // for any text other than 不属于特效, and start_img and the type index fall back to 0 when
            // their text is empty.
            var jsonObj = new JObject
            {
                {"gender_support",  gender_support.Text=="是"?1:0},
                {"Special_tag",   Special_tag.Text=="不属于特效"?0:1  }, //0 不属于特效   1属于特效
                {"image_format",   6},
                {"start_img",   start_img.Text.Length>0?int.Parse(start_img.Text):0},
                {"type_combobox", type_combobox.Text.Length>0?type_combobox.SelectedIndex:0 },
                {"actions", JArray.FromObject(actions)}
            };

            //序列化
            string jsonstr = JsonConvert.SerializeObject(jsonObj, Newtonsoft.Json.Formatting.Indented);

            FileStream fs = new FileStream(jsonPath, FileMode.OpenOrCreate);
            StreamWriter SW = new StreamWriter(fs);
            SW.WriteLine(jsonstr);
            SW.Close();
            fs.Close();
        }


        /// <summary>
        /// Pack step: checks the form, picks the next numbered output folder, writes config.ini,
        /// then starts DoWork_Handler on a new BackgroundWorker. The rest of the run finishes in
        /// RunWorkerCompleted_Handler.
        /// </summary>
        private void BtnCommandClicked2(object sender, RoutedEventArgs e)
        {

            if (gridBox1.Text.Length == 0)
            {
                System.Windows.MessageBox.Show("请选择导入文件目录！");
                return;
            }
            if (gridBox2.Text.Length == 0)
            {
                System.Windows.MessageBox.Show("请选择导出文件目录！");
                return;
            }
            if (typecombobox.SelectedIndex == -1)
            {
                System.Windows.MessageBox.Show("请选择文件类型！");
                return;
            }
            // Overwrites gridBox2 with <input>\导出图片_N, N one above the highest existing number. A
            // folder typed into gridBox2 is therefore replaced, and each run writes to a new
            // folder.
            CheckOutPutDir();

            btn_sure();

            // tjCount starts at 1 on every run, and DoWork_Handler can only raise it.
            this.tjCount = 1;

            Util.CreateDir(gridBox2.Text);

            System.Windows.Forms.Application.DoEvents();
            // Hidden so a second run cannot start while this one works. RunWorkerCompleted_Handler
            // shows it again on every ending.
            btn_command2.Visibility = Visibility.Hidden;


            // 是否压缩图片质量  最终图片质量  qgCount为1质量不变 大于1动态变换质量值
            // An empty count (config.ini without one) packs as 1, the combo's default.
            if (!int.TryParse(this.TypeQg.Text, out this.qgCount))
            {
                this.qgCount = 1;
            }


            //alpha
            try
            {
                // A blank or non-numeric alpha falls back to 1. The value is passed to every
                // packer call.
                if (!int.TryParse(alpha_value.Text, out this.alpha))
                {
                    this.alpha = 1;
                }
           
                   // Cleared so a previous run's too-big result does not carry over into this run.
                   _isError = false;
                
                // Copied into fields because DoWork_Handler runs off the UI thread, and WPF
                // controls throw when read from another thread.
                this.input_path = gridBox1.Text;
                this.output_path = gridBox2.Text;

                this.LabelProgress.Visibility = Visibility.Visible;
                this.LabelProgress.Content = "0%";
               
                if (_progressBar == null)
                {
                    // Its Maximum is reset to the folder count on every progress report.
                    MyProgressBar _myProgressBar = new MyProgressBar((int)this.canvas_progess.Width, 20, 0, 100);
                    this._progressBar = _myProgressBar.getProgressBar();
                    this.canvas_progess.Children.Add(_progressBar);
                }
                else
                {
                    this._progressBar.Visibility = Visibility.Visible;
                    this._progressBar.Value = 0;
                }

                // A new worker per run, so each handler below is attached once. Reusing one worker
                // would add the handlers again on each click and run each of them several times.
                this.bgWorker = new BackgroundWorker();
                this.bgWorker.WorkerReportsProgress = true;
                bgWorker.WorkerSupportsCancellation = true;
                bgWorker.DoWork += new DoWorkEventHandler(this.DoWork_Handler);
                bgWorker.ProgressChanged += new ProgressChangedEventHandler(this.ProgressChanged_Handler);
                bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.RunWorkerCompleted_Handler);

                // file_num restarts at 0 so progress counts from zero. Path_list itself is
                // replaced inside DoWork_Handler.
                this.New_Path_list = this.Path_list;
                this.file_num = 0;

                //执行后台进程
                if (!bgWorker.IsBusy)
                {
                    // The worker was just created, so IsBusy is false and the run always starts
                    // here.
                    bgWorker.RunWorkerAsync();
                }
            }
            catch(Exception error)
            {
                // Only failures while preparing the run land here. Errors inside DoWork_Handler
                // arrive through args.Error in the completion handler instead.
                System.Windows.MessageBox.Show("执行失败:" + error.Message);
                label_desc.Content = "";
                btn_command2.Visibility = Visibility.Visible;
            }
     

        }

        /// <summary>
        /// 确定图集配置
        /// </summary>
        private void btn_sure()
        {
            // Writes the pack settings to config.ini in the pack input folder, creating an empty
            // file first when none exists. Addpacklist reads category/type, the [id] entries and
            // div/count back from it.
            string iniPath = Path.Combine(gridBox1.Text, "config.ini");
            if (!System.IO.File.Exists(iniPath))
            {
                FileStream stream = new FileStream(iniPath,FileMode.Create);
                stream.Close();
            }
            Ini.IniFile configIni = new Ini.IniFile(iniPath);
            //存储资源 动作配置
            configIni.WriteValue("category", "type", typecombobox.SelectedValue.ToString());
            
            // Action rows come from the grid's current source, so edits made through action_change
            // are saved.
            ObservableCollection<ActionListInfo> actionlist = this.action_list.ItemsSource as ObservableCollection<ActionListInfo>;
            int i = 0;
            for (; i < action_list.Items.Count; i++)
            {
                if (actionlist[i].action_name.Trim().Length > 0)
                {
                    // Rows with a blank name are skipped. The key is passed untrimmed; IniFile trims it.
                    configIni.WriteValue("action", actionlist[i].action_name, actionlist[i].action_id);
                }

            }

            //存储资源 文件ID配置
            ObservableCollection<FileListInfo> filelist = this.fileinfo_list.ItemsSource as ObservableCollection<FileListInfo>;
            // Each folder row writes its id under [id], keyed by folder name. Addpacklist looks
            // these ids up again for each folder.
            for (int index = 0; index < this.fileinfo_list.Items.Count; index++)
            {
                if (filelist[index].file_name.Trim().Length > 0)
                {
                    configIni.WriteValue("id", filelist[index].file_name, filelist[index].file_id);
                }

            }

            // The label texts "男" and "女" serve as the INI keys, the folder names splitImage makes.
            configIni.WriteValue("sex", this.label_male.Content.ToString(), male_id.Text);
            configIni.WriteValue("sex", this.label_female.Content.ToString(), female_id.Text);

            configIni.WriteValue("div", "count", this.TypeQg.Text);

        }

        /// <summary>
        /// When cbMes2 is checked, mirrors the pack output tree into 去黑底导出图片_N under the pack
        /// input. Image files go through ImageLibraries.WipeBlackImage, other files are copied
        /// unchanged, and subfolders recurse with their relative path appended.
        /// </summary>
        private void WipeBlack()
        {
            string sourcePath = this.gridBox2.Text;

            // Uses the current outPutCount, so the name matches this run's 导出图片_N, e.g. 导出图片_3
            // pairs with 去黑底导出图片_3.
            string outputPath = Path.Combine(this.gridBox1.Text, this.blackPath + this._outPutDir + this.outPutCount.ToString());


            void SaveImage(FileSystemInfo info, string addStr)
            {
                if (!info.Exists)
                    return;

                DirectoryInfo dirInfo = info as DirectoryInfo;
                if (dirInfo == null)
                    return;

                //工作空间忽略
                if (info.Name == __workspace__)
                    return;

                //要保存的文件夹
                string saveDir = outputPath + addStr;
                Util.CreateDir(saveDir);

                var allFileSystemInfos = dirInfo.GetFileSystemInfos();
                foreach (var fileSystemInfo in allFileSystemInfos)
                {
                    FileInfo fileInfo = fileSystemInfo as FileInfo;
                    if (fileInfo != null)
                    {
                        // Splitting on '.' takes the text after the first dot as the extension, so
                        // a.png gives png and the base name a is passed on as the output name.
                        string[] nameParts = fileInfo.Name.Split('.');

                        if (_fileTypeList.Contains(nameParts[1]))
                        {
                            ImageLibraries.WipeBlackImage(fileInfo.FullName, saveDir, nameParts[0]);

                        }
                        else
                        {
                            string newPath = saveDir + "\\" + fileSystemInfo.Name;
                            // Existing files are overwritten, so a second pass into the same
                            // folder replaces them.
                            File.Copy(fileSystemInfo.FullName, newPath, true);
                        }
                    }
                    else
                    {
                        // addStr grows by one level per call, e.g. \hero and then \hero\sub, so
                        // output\hero\a.png is handed over with 去黑底导出图片_3\hero as its target
                        // folder.
                        SaveImage(fileSystemInfo, addStr + "\\" + fileSystemInfo.Name);
                    }
                }
            }

            // The whole pass is skipped unless the box is checked, which lets
            // RunWorkerCompleted_Handler call this on every successful run.
            if (this.cbMes2.IsChecked == true)
            {
                DirectoryInfo sourceInfo = new DirectoryInfo(sourcePath);
                SaveImage(sourceInfo, "");
               
            }

        }

        /// <summary>
        /// Binds the eight asset categories. Name is what the box shows, and Value is what btn_sure
        /// writes to config.ini as category/type.
        /// </summary>
        private void AddComboBoxList()
        {
            List<CategoryInfo> products = new List<CategoryInfo>();
            products.Add(new CategoryInfo() { Name = "怪物模型", Value = "monster" });
            products.Add(new CategoryInfo() { Name = "特效", Value = "sfx" });
            products.Add(new CategoryInfo() { Name = "npc", Value = "npc" });
            products.Add(new CategoryInfo() { Name = "头发", Value = "hair" });
            products.Add(new CategoryInfo() { Name = "玩家模型", Value = "player" });
            products.Add(new CategoryInfo() { Name = "武器", Value = "weapon" });
            products.Add(new CategoryInfo() { Name = "翅膀", Value = "wings" });
            products.Add(new CategoryInfo() { Name = "盾牌", Value = "shield" });
            typecombobox.ItemsSource = products;
            typecombobox.DisplayMemberPath = "Name";
            typecombobox.SelectedValuePath = "Value";
        }

        // 初始化序列帧类别列表
        private void Addsplitlist()
        {
            // Cleared first so the grid does not keep showing the previous folder's rows.
            split_action_list.ItemsSource = null;
           
            string jsonpath = Path.Combine(textBox1.Text, "config.json");
            System.Console.WriteLine(File.Exists(jsonpath).ToString() + "=== " + jsonpath);
            // Without config.json the grid gets 19 empty rows to fill in.
            if (!File.Exists(jsonpath))
            {
       
                split_action_list.ItemsSource = split_action_info();
            }
            else
            {
                StreamReader file = File.OpenText(jsonpath);

                // gender_support is compared as text, so the 0 and 1 that btn_save_json writes
                // show as 否 and 是. Any other value leaves the field as it was.
                JsonData data = JsonConvert.DeserializeObject<JsonData>(file.ReadToEnd());

                splitactionlist = new ObservableCollection<SplitActionInfo>();
                if (data.gender_support != null)
                {
                    switch (data.gender_support)
                    {
                        case "0":
                            this.gender_support.Text = "否"; break;
                        case "1":
                            this.gender_support.Text = "是"; break;
                        default:
                            break;
                    }
                }

                // The restored type index also decides, in ChangeAddBtnVisible at the end, whether
                // btnAdd is shown.
                this.type_combobox.SelectedIndex = data.type_combobox;

                // A missing or 0 Special_tag shows 不属于特效, and 1 shows 属于特效. Any other value leaves
                // the field as it was.
                if (data.Special_tag == null || data.Special_tag == "0")
                {
                    this.Special_tag.Text = "不属于特效";
                }
                else if (data.Special_tag == "1")
                {
                    this.Special_tag.Text = "属于特效";
                }
                if (data.start_img != null)
                {
                    this.start_img.Text = data.start_img;
                }

                System.Console.WriteLine("data.actions.Count === " + data.actions.Count.ToString());

                for (int i = 0; i < data.actions.Count; i++)
                {

                    // The name table is rebuilt before each action is converted, so
                    // GetactionNameByValues can turn values such as walk back into names such as
                    // 行走.
                    actionsNameList = new List<CategoryInfo>();
                    actionsNameList.Add(new CategoryInfo() { Name = "待机", Value = "stand" });
                    actionsNameList.Add(new CategoryInfo() { Name = "物理攻击", Value = "attack" });
                    actionsNameList.Add(new CategoryInfo() { Name = "魔法攻击", Value = "attack2" });
                    actionsNameList.Add(new CategoryInfo() { Name = "行走", Value = "walk" });
                    actionsNameList.Add(new CategoryInfo() { Name = "出生", Value = "born" });
                    actionsNameList.Add(new CategoryInfo() { Name = "死亡", Value = "die" });
                    actionsNameList.Add(new CategoryInfo() { Name = "跑步", Value = "run" });
                    actionsNameList.Add(new CategoryInfo() { Name = "采矿", Value = "mining" });
                    actionsNameList.Add(new CategoryInfo() { Name = "展示", Value = "Showstand" });
                    actionsNameList.Add(new CategoryInfo() { Name = "采集", Value = "sitdown" });
                    actionsNameList.Add(new CategoryInfo() { Name = "预备攻击", Value = "ready" });
                    actionsNameList.Add(new CategoryInfo() { Name = "被攻击", Value = "stuck" });
                    actionsNameList.Add(new CategoryInfo() { Name = "特效", Value = "sfx" });


                    string dirStr = "";
                    string noActName = "否";
                    string ignoreOff = "否";
                    // A missing dir shows as blank. A missing or 0 no_act_name or ignor_offset
                    // shows as 是, the reverse of btn_save_json's mapping.
                    if (data.actions[i].dir != null)
                    {
                        dirStr = data.actions[i].dir;
                    }
                    if (data.actions[i].no_act_name == null || data.actions[i].no_act_name == "0")
                    {
                        noActName = "是";
                    }
                    if (data.actions[i].ignor_offset == null || data.actions[i].ignor_offset == "0")
                    {
                        ignoreOff = "是";
                    }
                    splitactionlist.Add(new SplitActionInfo(data.actions[i].start, data.actions[i].frame, data.actions[i].skip, GetactionNameByValues(data.actions[i].output), dirStr, noActName, ignoreOff));
                }

                // Ten empty rows follow the loaded actions so more can be typed in. btn_save_json
                // drops them again because their start is empty.
                var j = 0;
                while (j < 10)
                {
                    splitactionlist.Add(new SplitActionInfo("", "", "", "", "", "", ""));
                    j++;
                }
                split_action_list.ItemsSource = splitactionlist;
                file.Close();

            }
            // Runs on both branches, so btnAdd always matches the type shown after a reload.
            ChangeAddBtnVisible();
        }

        // 初始化资源打包文件列表
        private void Addpacklist()
        {


            // Fills the pack panel for the folder in gridBox1: the output folder, the category,
            // the quality count, the action table, and one row per subfolder with its id from
            // config.ini when that file exists.
            if (string.IsNullOrEmpty(gridBox1.Text))
            {
                return;
            }
            if(!Directory.Exists(gridBox1.Text))
            {
                return;
            }
            // Runs before any list is built, so gridBox2 already names this folder's next 导出图片_N.
            CheckOutPutDir();

            string filePath = Path.Combine(gridBox1.Text, "config.ini");
            // Without config.ini every folder row starts with an empty id, and the category is
            // taken from the split type index.
            if (!File.Exists(filePath))
            {
                AddComboBoxList();
                this.fileinfo_list.ItemsSource = null;
                this.fileinfo_list.ItemsSource = filelist_info();
                this.action_list.ItemsSource = actionlist_info();


                // Split type indexes 0 to 3 map to 玩家模型, 怪物模型, npc and 特效. Any other index leaves
                // the category box unchanged.
                switch (type_combobox.SelectedIndex)
                {
                    case 0:
                        this.typecombobox.Text = "玩家模型";
                        break;
                    case 1:
                        this.typecombobox.Text = "怪物模型";
                        break;
                    case 2:
                        this.typecombobox.Text = "npc";
                        break;
                    case 3:
                        this.typecombobox.Text = "特效";
                        break;
                    default:
                        break;
                }

            }
            else
            {

                this.fileinfo_list.ItemsSource = null;
                List<CategoryInfo> products = new List<CategoryInfo>();
                products.Add(new CategoryInfo() { Name = "怪物模型", Value = "monster" });
                products.Add(new CategoryInfo() { Name = "特效", Value = "sfx" });
                products.Add(new CategoryInfo() { Name = "npc", Value = "npc" });
                products.Add(new CategoryInfo() { Name = "头发", Value = "hair" });
                products.Add(new CategoryInfo() { Name = "玩家模型", Value = "player" });
                products.Add(new CategoryInfo() { Name = "武器", Value = "weapon" });
                products.Add(new CategoryInfo() { Name = "翅膀", Value = "wings" });
                products.Add(new CategoryInfo() { Name = "盾牌", Value = "shield" });
                typecombobox.ItemsSource = products;
                typecombobox.DisplayMemberPath = "Name";
                typecombobox.SelectedValuePath = "Value";

                // An unknown or empty category/type matches none of the cases and leaves the box
                // unchanged.
                Ini.IniFile configIni = new Ini.IniFile(filePath);
                string type = configIni.IniReadValue("category", "type", "");
                if (type == "monster")
                {
                    this.typecombobox.Text = "怪物模型";
                }
 
                if (type == "sfx")
                {
                    this.typecombobox.Text = "特效";
                }
                if (type == "npc")
                {
                    this.typecombobox.Text = "npc";
                }
                if (type == "hair")
                {
                    this.typecombobox.Text = "头发";
                }
                if (type == "player")
                {
                    this.typecombobox.Text = "玩家模型";
                }
                if (type == "weapon")
                {
                    this.typecombobox.Text = "武器";
                }
                if (type == "wings")
                {
                    this.typecombobox.Text = "翅膀";
                }
                if (type == "shield")
                {
                    this.typecombobox.Text = "盾牌";
                }

                // An empty count is allowed here, and BtnCommandClicked2 reads it as 1.
                this.TypeQg.Text = configIni.IniReadValue("div", "count", "");

                // In both branches the action rows come from actionlist_info's default table.
                this.action_list.ItemsSource = actionlist_info();

                ObservableCollection<FileListInfo> filelist = new ObservableCollection<FileListInfo>();
                if (Directory.Exists(gridBox1.Text))
                {
                    List<string> list = new List<string>();
                    foreach (string dir in Directory.GetDirectories(gridBox1.Text))
                    {
                        list.Add(dir);
                    }
                    // Compare sorts the folders by their names read as integers, so 2 comes before
                    // 10.
                    list.Sort(Compare);

                    foreach (var dir in list)
                    {
                        string path_name = System.IO.Path.GetFileName(dir);
                        // Skips output folders, meaning any name containing 导出图片_ and so also
                        // 去黑底导出图片_N, and skips the workspace folder.
                        if (!path_name.Contains(this._outPutDir)&& path_name != __workspace__)
                        {
                            // A folder with no [id] entry gets an empty id.
                            string idvalue = configIni.IniReadValue("id", path_name, "");

                            filelist.Add(new FileListInfo(path_name, idvalue));
                        }
                    }
                }
                Console.WriteLine(filelist);

                this.fileinfo_list.ItemsSource = filelist;
            }
            
        }

        //进度条进度
        private void ProgressChanged_Handler(object sender, ProgressChangedEventArgs args)
        {
            // ProgressPercentage carries the number of finished folders, not a percentage. With 12
            // folders and 3 done the bar stands at 3 of 12 and the label shows 3*100/12 = 25%.
            this._progressBar.Maximum = this._maxFile;
            this._progressBar.Value = args.ProgressPercentage;
            this.LabelProgress.Content = (args.ProgressPercentage * 100 / _maxFile).ToString() + "%";
        }

        /// <summary>
        /// Builds the packer's argument string with fields joined by &amp;&amp;, for example
        /// function&amp;&amp;Packer&amp;&amp;hero&amp;&amp;&lt;workspace
        /// res&gt;\hero&amp;&amp;&lt;output&gt;&amp;&amp;1. Util.setBlank adjusts both paths by
        /// reference first.
        /// </summary>
        private string GetPythonJson(string cName, string packPath, string outStr, int alpha)
        {
            Util.setBlank(ref packPath);
            Util.setBlank(ref outStr);
           
            string packerName = "Packer";

            return string.Format("function&&{0}&&{1}&&{2}&&{3}&&{4}",
                packerName,
                cName,
                packPath,
                outStr,
                alpha
                );
        }


        /// <summary>
        /// 执行资源打包
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void DoWork_Handler(object sender, DoWorkEventArgs args)
        {

            // Runs on the worker thread. RunPackAnim first prepares the inputs and returns the
            // offset data and the folder list. Each folder in Path_list is then packed by its own
            // CallPython.exe process, at most ten at once.
            this.Path_list = new List<string>();
            PackAnim packAnim = new PackAnim();
            // Also fills offset_support and framename_map, which ChangePlist uses after the run.
            this.offsets_map = packAnim.RunPackAnim(this.input_path, this.output_path, 0, this.qgCount, out this.Path_list, out this.offset_support, out this.framename_map);
            // Set before any progress is reported, because ProgressChanged_Handler divides by it.
            this._maxFile = this.Path_list.Count;
            BackgroundWorker worker = sender as BackgroundWorker;

            this.stopWatch = new Stopwatch();

            var workspace = Path.Combine(this.output_path, __workspace__);

            var workspace_res = Path.Combine(workspace, __workspace_res__);

            // The packer is looked up under tools in the current directory, so the process's
            // working directory has to contain that folder.
            string root_path = Environment.CurrentDirectory;

            System.Threading.CancellationToken token = cts.Token;
            // The static cts token can stop the whole loop. Cancellation through the worker is
            // checked separately for each folder below.
            Parallel.ForEach(this.Path_list, new ParallelOptions
            {
                MaxDegreeOfParallelism = 10, CancellationToken = token
            }, (@file, state) =>
            {
                var f_name = Path.GetFileName(@file);
                // Each Path_list entry is combined with the workspace __res__ folder to form the
                // packer's source path.
                var src_path = Path.Combine(workspace_res,@file);

                this.pack_path_file = src_path;

                // Checked before a process starts, so a cancel starts no new packers and ends the
                // loop, but does not stop processes already running.
                if (worker.CancellationPending)
                {
                    args.Cancel = true;
                    state.Stop();
                    return;
                }

                // Whitespace is removed before the folder name becomes the packer's name argument,
                // so hero 01 becomes hero01.
                string path_name = Regex.Replace(f_name, @"\s", "");

                string jsonStr = GetPythonJson(path_name, src_path, output_path, alpha);

                Process p = new Process();
                p.StartInfo.FileName = Path.Combine(root_path, "tools", "CallPython.exe");
                p.StartInfo.Arguments = jsonStr;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardInput = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;
                p.Start();
                // Registered so back_event, window_close and the completion handler can kill it.
                // The lock is needed because other iterations add and remove entries at the same
                // time.
                lock (_packProcesses)
                {
                    _packProcesses.Add(p);
                }
                // stdout is read alongside stderr so neither pipe fills while the other is read.
                Task<string> outTask = p.StandardOutput.ReadToEndAsync();
                string errString = p.StandardError.ReadToEnd();
                Console.WriteLine("errString"+ errString);

                string strOuput = outTask.Result;
                Console.WriteLine("strOuput:"+ strOuput);

                p.WaitForExit();
                lock (_packProcesses)
                {
                    _packProcesses.Remove(p);
                }
                p.Close();

                // The packer reports an oversize image in stdout as pictureTooBig:<n>. Log text
                // followed by pictureTooBig:3 splits into two parts, and the 3 is parsed;
                // surrounding whitespace is allowed.
                if (strOuput.Contains("pictureTooBig:"))
                {
                    var tooBigStr = strOuput.Split(new string[] { "pictureTooBig:" }, StringSplitOptions.RemoveEmptyEntries);
                    int.TryParse(tooBigStr[1], out int tooBig);

                    // tjCount keeps the largest count reported, and ManageNum then rounds it, e.g.
                    // 3 with qgCount 1 gives 4.
                    if (tooBig > this.tjCount)
                    {
                        this.tjCount = tooBig;
                    }
                    this.tjCount = ManageNum(this.tjCount);
                    _isError = true;
                }
                // Interlocked keeps the count correct across parallel iterations. ReportProgress
                // hands the finished count to the UI thread.
                int doneNum = Interlocked.Increment(ref file_num);
                worker.ReportProgress(doneNum);
            });
        }

        /// <summary>
        /// Runs on the UI thread after DoWork_Handler ends. Every ending restores the button and
        /// hides the progress display. Each of the four endings (error, cancel, too big, success)
        /// runs CleanProcess before showing its message.
        /// </summary>
        private void RunWorkerCompleted_Handler(object sender, RunWorkerCompletedEventArgs args)
        {
            void CleanProcess()
            {
                // Counting the output folders again moves gridBox2 on to the next N once this
                // run's folder exists, so the next run does not reuse it.
                CheckOutPutDir();

                this.Cleanup();
                Util.KillProcesses(_packProcesses);
            }
            this.btn_command2.Visibility = Visibility.Visible;
            if (this._progressBar != null)
            {
                this._progressBar.Visibility = Visibility.Hidden;
            }
            
            this.LabelProgress.Visibility = Visibility.Hidden;

            // A failed or cancelled pack is neither post-processed nor reported as done.
            if (args.Error != null)
            {
                CleanProcess();
                System.Windows.MessageBox.Show("执行失败:" + args.Error.Message, "消息");
                return;
            }
            if (args.Cancelled)
            {
                CleanProcess();
                System.Windows.MessageBox.Show("后台任务已经被取消。", "消息");
                return;
            }

            // Runs before the too-big check, so the black-removed copy is made even when the run
            // then reports oversize images.
            this.WipeBlack();

            if (_isError)
            {

                CleanProcess();

                System.Windows.MessageBox.Show("图片太大 图片无法导出", "消息");
                return;
            }
            string outpath;
            // With cbMes2 checked, plists in both the normal folder and the black-removed folder
            // are corrected, and the message names the black-removed folder.
            if (cbMes2.IsChecked == true)
            {
                outpath = Path.Combine(this.gridBox1.Text, this.blackPath + this._outPutDir + this.outPutCount.ToString());
                ChangePlist(gridBox2.Text);
                ChangePlist(outpath);
            }
            else
            {
                ChangePlist(gridBox2.Text);
                outpath = gridBox2.Text;
            }
            CleanProcess();

            System.Windows.MessageBox.Show("任务完成\n图片导出目录:" + outpath + "\n已生成文件ModelAtlasSplitConfigs.txt", "消息");
        }

        /// <summary>
        /// Uses output_path from the start of the run, not gridBox2, which CheckOutPutDir has
        /// already moved on to the next folder.
        /// </summary>
        private void Cleanup()
        {
            string workspacePath = Path.Combine(output_path, __workspace__);
            if (Directory.Exists(workspacePath))
                Directory.Delete(workspacePath, true);
        }


        /// <summary>
        /// 管理数量
        /// </summary>
        /// <param name="tooBigCount">过大文件数</param>
        /// <returns>新数量</returns>
        private int ManageNum(int tooBigCount)
        {
            // Scales the too-big count by qgCount and rounds it up to 2, 4 or 8: 1*1 gives 2, 2*2
            // = 4 gives 4, 3*2 = 6 gives 8, and 0 gives 2.
            int newNum = tooBigCount * this.qgCount;
            if (newNum > 4)
            {
                return 8;
            }
            else if (newNum > 2)
            {
                return 4;
            }
            else
            {
                return 2;
            }
        }


        /// <summary>
        /// Finds the highest N among folders named 导出图片_N or 去黑底导出图片_N under the pack input. It
        /// sets outPutCount to N+1, points gridBox2 at 导出图片_(N+1) and saves that as output2. With
        /// no such folders the first output is 导出图片_1.
        /// </summary>
        private void CheckOutPutDir()
        {
            this.outPutCount = 0;
            foreach (var dir in Directory.GetDirectories(gridBox1.Text))
            {
                string path_name = Path.GetFileName(dir);
                if (path_name.Contains(this._outPutDir))
                {
                    // Splitting on the prefix turns 去黑底导出图片_3 into [去黑底, 3] and 导出图片_5 into [5],
                    // because the empty leading part is dropped. A number that does not parse
                    // counts as 0.
                    var nameParts = path_name.Split(new string[] { this._outPutDir }, StringSplitOptions.RemoveEmptyEntries);
                    int folderNumber = 0;
                    if (nameParts[0] == this.blackPath)
                    {
                        if (int.TryParse(nameParts[1], out int parsed))
                        {
                            folderNumber = parsed;
                        }
                    }
                    else
                    {
                        if (int.TryParse(nameParts[0], out int parsed))
                        {
                            folderNumber = parsed;
                        }
                    }

                    if (this.outPutCount < folderNumber)
                    {
                        this.outPutCount = folderNumber;
                    }
                }
            }
            this.outPutCount++;

            string newOutPath = Path.Combine(gridBox1.Text, this._outPutDir + this.outPutCount.ToString());
            this.gridBox2.Text = newOutPath;

            SaveFolderPath("output2", newOutPath);
            
        }

        /// <summary>
        /// Walks the children of a plist frames dict, which alternate key and dict. An even index
        /// holds the frame name, and the odd index after it holds that frame's properties. Inside a
        /// frame, the element after the key offset is rewritten through correct_offset_node.
        /// Returns whether any offset was rewritten; on an exception it shows a message and returns
        /// the result so far.
        /// </summary>
        private bool check_plist_offset(IEnumerable<XElement> enumerable)
        {
            int index = 0;
            string frameName = "";
            bool isChange = false;
            try
            {
                foreach (var item in enumerable)
                {
                    if (index % 2 == 0)
                    {
                        frameName = item.Value;
                    }
                    else
                    {
                        bool offsetNext = false;
                        foreach (var childEle in item.Elements())
                        {
                            if (offsetNext)
                            {
                                string offsetText;
                                correct_offset_node(childEle, frameName, out offsetText);

                                childEle.Value = offsetText;
                                isChange = true;
                                // Only the first offset value of a frame is rewritten before
                                // moving to the next frame.
                                break;
                            }
                            if (childEle.Value == "offset")
                            {
                                offsetNext = true;
                            }
                        }
                    }
                    index++;
                }
                return isChange;
            }
            catch (Exception error)
            {
                System.Windows.MessageBox.Show("check_plist_offset_err：" + error.Message);
                return isChange;
            }
           
        }

        /// <summary>
        /// Only plists directly inside the folder are returned, because GetFiles does not search
        /// subfolders here.
        /// </summary>
        private List<string> find_plist_file(string find_path)
        {
            List<string> plistPaths = new List<string>();
            DirectoryInfo fileDir = new DirectoryInfo(find_path);
            FileInfo[] files = fileDir.GetFiles("*.plist");
            foreach (FileInfo fileInfo in files)
            {
                plistPaths.Add(fileInfo.FullName);
            }
            return plistPaths;
        }

        /// <summary>
        /// Adds the source file's offset to a plist offset string such as {3,-2}: x gains the
        /// pair's key and y loses its value, so pair (5,4) gives {8,-6}. When the file has no
        /// offsets, the value is rewritten unchanged. A frame missing from framename_map yields an
        /// empty string.
        /// </summary>
        private void correct_offset_node(XElement offset_node, string frame_name, out string offset_node_string)
        {
            if (this.framename_map.ContainsKey(frame_name))
            {
                string file_name = this.framename_map[frame_name];

                string[] pair = new string[0];
                string[] offset_node_pair = offset_node.Value.Replace("{", "").Replace("}", "").Split(char.Parse(","));
                if(file_name == null)
                {
                    Console.WriteLine("no");
                }
                if (file_name != null && this.offsets_map.ContainsKey(file_name))
                {
                    // Each pass overwrites pair, so only the file's last pair is applied.
                    foreach (KeyValuePair<string, string> keyValuePair in this.offsets_map[file_name])
                    {
                        pair = new string[] { keyValuePair.Key, keyValuePair.Value };
                    }
                    int dis_x = int.Parse(offset_node_pair[0]) + int.Parse(pair[0]);
                    int dis_y = int.Parse(offset_node_pair[1]) - int.Parse(pair[1]);
                    offset_node_string = "{"+string.Format("{0:G},{1:G}", dis_x, dis_y)+"}";
                }
                else
                {
                    int x = int.Parse(offset_node_pair[0]);
                    int y = int.Parse(offset_node_pair[1]);
                    offset_node_string = "{" + string.Format("{0:G},{1:G}", x, y) + "}";
                }
            }
            else
            {
                offset_node_string = "";
            }
        }

        /// <summary>
        /// Runs only when the pack run reported offset support. The root's first dict holds the
        /// frames dict as its first dict child, and a file is saved only when one of its offsets
        /// changed. Any error is shown and ends the pass.
        /// </summary>
        private void ChangePlist(string outPutPath)
        {
            try
            {
                List<string> plists = find_plist_file(outPutPath);
                if (this.offset_support)
                {
                    foreach (var plistFile in plists)
                    {
                        XElement root = XDocument.Load(plistFile).Root;
                        XElement rootDict = root.Element("dict");
                        XElement framesDict = rootDict.Element("dict");

                        IEnumerable<XElement> children = framesDict.Elements();

                        bool isChange = this.check_plist_offset(children);

                        if (isChange)
                        {
                            root.Save(plistFile);

                        }
                    }
                }
            }
            catch(Exception error)
            {
                System.Windows.MessageBox.Show("changePlist_err：" + error.Message);
            }
           
        }

        /// <summary>
        /// Stops the pack and kills the packers, then ends the whole process with Environment.Exit,
        /// so every other window closes with this one.
        /// </summary>
        private void window_close(object sender, CancelEventArgs e)
        {
            if (bgWorker.IsBusy)
            {
                bgWorker.CancelAsync();
            }
            Util.KillProcesses(_packProcesses);
            System.Environment.Exit(0);
        }

        /// <summary>
        /// Undoes an insertion that makes the whole text fail to parse as a double. Typing a after
        /// 12 gives 12a, which fails, so the a is removed and the caret goes back to where it was
        /// inserted.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textbox = sender as TextBox;

            TextChange[] change = new TextChange[e.Changes.Count];
            e.Changes.CopyTo(change, 0);

            // Only the first reported change is examined.
            int offset = change[0].Offset;
            if (change[0].AddedLength > 0)
            {

                double number = 0;
                if (!Double.TryParse(textbox.Text, out number))
                {
                    textbox.Text = textbox.Text.Remove(offset, change[0].AddedLength);
                    textbox.Select(offset, 0);
                }

            }
        }

        /// <summary>
        /// The delegate stores each visited entry's Value before it compares the name, so when Find
        /// stops at the first entry whose Name matches, actionValue holds that entry's Value; 死亡
        /// gives die.
        /// </summary>
        private  string GetactionValuesByName(string output_name)
        {
            string actionValue=null;
            actionsNameList.Find(delegate (CategoryInfo category) {
                actionValue = category.Value;
                return category.Name.Equals(output_name);
            });
            return actionValue;
        }

        /// <summary>
        /// Reverse lookup by the same method, from value to display name; Showstand gives 展示.
        /// </summary>
        private string GetactionNameByValues(string output_value)
        {
            string actionValue = null;
            actionsNameList.Find(delegate (CategoryInfo category) {
                actionValue = category.Name;
                return category.Value.Equals(output_value);
            });
            return actionValue;
        }

   

        /// <summary>
        /// Opens the edit panel for whichever list raised the event, relabels it and loads the
        /// selected row. _listType and selectIndex tell action_change where to write back. Nothing
        /// happens until both lists have a source.
        /// </summary>
        private void item_change(object sender, SelectionChangedEventArgs e)
        {
            if( action_list.ItemsSource == null || fileinfo_list.ItemsSource == null)
            {
                return;
            }
            this.grid_edite.Visibility = Visibility.Visible;
            ListView senderList = (ListView)sender;
            if (senderList == this.action_list)
            {
                this.label_refresh.Content = "修改动作数据";
                this.label_name.Content = "动作名称";
                this.label_id.Content = "对应动作编号";
                this._listType = "action_list";
                selectIndex = this.action_list.SelectedIndex;
                if (action_list.SelectedItem != null)
                {
                    ActionListInfo actionInfo = (ActionListInfo)action_list.SelectedItems[0];
                    this.textbox_action_name.Text = actionInfo.action_name;
                    this.textbox_action_id.Text = actionInfo.action_id;
                }

            }
            if (senderList == this.fileinfo_list)
            {
                this.label_refresh.Content = "修改文件数据";
                this.label_name.Content = "文件名称";
                this.label_id.Content = "对应文件编号";
                this._listType = "fileinfo_list";
                selectIndex = this.fileinfo_list.SelectedIndex;
                if (fileinfo_list.SelectedItem != null)
                {
                    FileListInfo fileinfo = (FileListInfo)fileinfo_list.SelectedItems[0];
                    this.textbox_action_name.Text = fileinfo.file_name;
                    this.textbox_action_id.Text = fileinfo.file_id;
                }
            }
        }


        private string _listType = "";
        /// <summary>
        /// Writes the panel's two text boxes back into the row that item_change remembered, then
        /// hides the panel.
        /// </summary>
        private void action_change(object sender, RoutedEventArgs e)
        {
            if (this._listType == "action_list")
            {

                ActionListInfo item = this.action_list.Items[selectIndex] as ActionListInfo;
                if (item != null)
                {
                    item.action_name = this.textbox_action_name.Text;
                    item.action_id = this.textbox_action_id.Text;
                }
            }
            if (this._listType == "fileinfo_list")
            {
                FileListInfo item = this.fileinfo_list.Items[selectIndex] as FileListInfo;
                if (item != null)
                {
                    item.file_name = this.textbox_action_name.Text;
                    item.file_id = this.textbox_action_id.Text;
                }


            }

            this.grid_edite.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Rejects typed text that contains any character other than a digit, a dot or a minus
        /// sign.
        /// </summary>
        private void tb_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex reg = new Regex(@"[^0-9.-]+");
            e.Handled = reg.IsMatch(e.Text);
        }





        /// <summary>
        /// Listed keys pass only when no modifier is held, so Shift+1 is blocked. Every other key
        /// is swallowed, including Delete, Tab and the main-row minus key.
        /// </summary>
        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            //允许 数字  小键盘  backspace  左右箭头  减号 
            if ((e.Key >= Key.D0 && e.Key <= Key.D9)
                || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
                || e.Key == Key.Back
                || e.Key == Key.Left
                || e.Key == Key.Right
                || e.Key == Key.Subtract
                )
            {
                if (e.KeyboardDevice.Modifiers != ModifierKeys.None)//检查是否按住shift键
                {
                    e.Handled = true;

                    return;
                }
            }
            else
            {

                e.Handled = true;

            }
        }

        /// <summary>
        /// Returns 19 blank rows for a folder without config.json and resets the name table that
        /// both lookup methods use. The splitactionlist field is replaced as well, which is the
        /// collection MenuItem_Click deletes from.
        /// </summary>
        private ObservableCollection<SplitActionInfo> split_action_info()
        {
            splitactionlist = new ObservableCollection<SplitActionInfo>();
            splitactionlist.Add(new SplitActionInfo("", "", "", "", "", "", ""));
            splitactionlist.Add(new SplitActionInfo("", "", "", "", "", "", ""));
            splitactionlist.Add(new SplitActionInfo("", "", "", "", "", "", ""));
            splitactionlist.Add(new SplitActionInfo("", "", "", "", "", "", ""));
            splitactionlist.Add(new SplitActionInfo("", "", "", "", "", "", ""));
            splitactionlist.Add(new SplitActionInfo("", "", "", "", "", "", ""));
            splitactionlist.Add(new SplitActionInfo("", "", "", "", "", "", ""));
            splitactionlist.Add(new SplitActionInfo("", "", "", "", "", "", ""));
            splitactionlist.Add(new SplitActionInfo("", "", "", "", "", "", ""));
            splitactionlist.Add(new SplitActionInfo("", "", "", "", "", "", ""));
            splitactionlist.Add(new SplitActionInfo("", "", "", "", "", "", ""));
            splitactionlist.Add(new SplitActionInfo("", "", "", "", "", "", ""));
            splitactionlist.Add(new SplitActionInfo("", "", "", "", "", "", ""));
            splitactionlist.Add(new SplitActionInfo("", "", "", "", "", "", ""));
            splitactionlist.Add(new SplitActionInfo("", "", "", "", "", "", ""));
            splitactionlist.Add(new SplitActionInfo("", "", "", "", "", "", ""));
            splitactionlist.Add(new SplitActionInfo("", "", "", "", "", "", ""));
            splitactionlist.Add(new SplitActionInfo("", "", "", "", "", "", ""));
            splitactionlist.Add(new SplitActionInfo("", "", "", "", "", "", ""));

            actionsNameList = new List<CategoryInfo>();
            actionsNameList.Add(new CategoryInfo() { Name = "待机", Value = "stand" });
            actionsNameList.Add(new CategoryInfo() { Name = "物理攻击", Value = "attack" });
            actionsNameList.Add(new CategoryInfo() { Name = "魔法攻击", Value = "attack2" });
            actionsNameList.Add(new CategoryInfo() { Name = "行走", Value = "walk" });
            actionsNameList.Add(new CategoryInfo() { Name = "出生", Value = "born" });
            actionsNameList.Add(new CategoryInfo() { Name = "死亡", Value = "die" });
            actionsNameList.Add(new CategoryInfo() { Name = "跑步", Value = "run" });
            actionsNameList.Add(new CategoryInfo() { Name = "采矿", Value = "mining" });
            actionsNameList.Add(new CategoryInfo() { Name = "展示", Value = "Showstand" });
            actionsNameList.Add(new CategoryInfo() { Name = "采集", Value = "sitdown" });
            actionsNameList.Add(new CategoryInfo() { Name = "预备攻击", Value = "ready" });
            actionsNameList.Add(new CategoryInfo() { Name = "被攻击", Value = "stuck" });
            actionsNameList.Add(new CategoryInfo() { Name = "特效", Value = "sfx" });
            return this.splitactionlist;
        }

        /// <summary>
        /// Default table of action names and ids for config.ini. stand, idle and sfx share id 0.
        /// </summary>
        private ObservableCollection<ActionListInfo> actionlist_info()
        {

            return new ObservableCollection<ActionListInfo>() {

                new ActionListInfo("stand", "0"),
                new ActionListInfo("idle", "0"),
                new ActionListInfo("walk", "1"),
                new ActionListInfo("attack", "2"),
                new ActionListInfo("attack2", "3"),
                new ActionListInfo("die", "4"),
                new ActionListInfo("run", "5"),
                new ActionListInfo("Showstand ", "6"),
                new ActionListInfo("stuck", "7"),
                new ActionListInfo("sitdown   ", "8"),
                 new ActionListInfo("born", "9"),
                 new ActionListInfo("mining", "10"),
                 new ActionListInfo("ready", "11"),
                new ActionListInfo("sfx", "0")
    };
        }

        /// <summary>
        /// One row per subfolder of the pack input, sorted numerically, with empty ids. Only a
        /// folder named exactly 导出图片_ and the workspace folder are skipped. A missing folder gives
        /// three blank rows.
        /// </summary>
        private ObservableCollection<FileListInfo> filelist_info()
        {
            filelist = new ObservableCollection<FileListInfo>();
            if (Directory.Exists(gridBox1.Text))
            {
                List<string> list = new List<string>();
                foreach (string dir in Directory.GetDirectories(gridBox1.Text))
                {
                    list.Add(dir);
                }
                list.Sort(Compare);

                foreach (var dir in list)
                {

                    string path_name = System.IO.Path.GetFileName(dir);
                    if (path_name != this._outPutDir && path_name != __workspace__)
                    {
                        filelist.Add(new FileListInfo(path_name, ""));
                    }
                }
            }
            else
            {
                filelist.Add(new FileListInfo("", ""));
                filelist.Add(new FileListInfo("", ""));
                filelist.Add(new FileListInfo("", ""));
            }
            return this.filelist;
        }

        /// <summary>
        /// Orders folder paths by their last name part read as an integer. Names that do not parse
        /// count as 0, so hair sorts together with 0 and ahead of 2 and 10.
        /// </summary>
        private int Compare(string x, string y)
        {
            string xname = System.IO.Path.GetFileName(x);
            string yname = System.IO.Path.GetFileName(y);
            int xnameInt = 0;
            int ynameInt = 0;

            int.TryParse(xname,out xnameInt);
            int.TryParse(yname, out ynameInt);

            return xnameInt.CompareTo(ynameInt);
        }

        private void IdSort()
        {
            

        }



        /// <summary>
        /// Rebuilds comboBox1 from the static fiellist on each click. A null or empty list leaves
        /// the box empty.
        /// </summary>
        private void Comboxclick(object sender, MouseButtonEventArgs e)
        {
            this.comboBox1.Items.Clear();
            if (fiellist != null && fiellist.Any())
            {
                foreach (var item1 in fiellist)
                {
                    comboBox1.Items.Add(item1);
                }

            }
        }



        /// <summary>
        /// Deletes the selected split row from the field collection behind the grid. Without a
        /// selection nothing is removed and a message is shown.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            int selectedRow = this.split_action_list.SelectedIndex;
            if (this.split_action_list.ItemsSource != null && this.split_action_list.SelectedItems.Count>0)
            {
                this.splitactionlist.RemoveAt(selectedRow);
                this.split_action_list.ItemsSource = this.splitactionlist;
            }
            else
            {
                System.Windows.MessageBox.Show("不能删除!");
            }
        }


        /// <summary>
        /// Looks in the top level of the split input folder for a .png or .bmp whose base name
        /// equals filename exactly, and returns check_no_image's verdict. A name with no such file
        /// returns false, so btn_createJson counts it as a frame.
        /// </summary>
        bool check_png_name(string filename)
        {
            DirectoryInfo fileDir = new DirectoryInfo(this.textBox1.Text);

            FileInfo[] files = fileDir.GetFiles();
            try
            {
                foreach (FileInfo fileInfo in files)
                {
                    string filetype = Path.GetExtension(fileInfo.FullName).ToLower();
                    if ((filetype == ".png" | filetype == ".bmp") && Path.GetFileNameWithoutExtension(fileInfo.FullName).Equals(filename))
                    {
                        using (FileStream fs = new FileStream(fileInfo.FullName, FileMode.Open))
                        {
                            // The image is copied while the stream is still open; GDI+ reads
                            // the stream lazily.
                            System.Drawing.Image image = new Bitmap(System.Drawing.Image.FromStream(fs));
                            fs.Close();
                            // The histogram has to exist before check_no_image runs, because that
                            // method only clears it.
                            countPixel = new int[256];
                            System.Console.WriteLine("file ===================================" + fs);
                            return check_no_image(image);
                        }
                    }
                }
            }
            catch(Exception error)
            {
                System.Windows.MessageBox.Show(error.Message);
                return false;
            }
            return false;
        }

        /// <summary>
        /// Treats an image as blank when nearly every RGB byte has the same value. At 100x100
        /// pixels len is 30000; if 29950 bytes share one value, 50 differ, which is under 100, so
        /// it returns true. The second test allows differences up to one percent of the pixel
        /// count, e.g. 10000 for 1000x1000.
        /// </summary>
        private bool check_no_image(System.Drawing.Image img)
        {
            Bitmap bitmap = new Bitmap(img);
            Rectangle rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            // Locking as Format24bppRgb gives three bytes per pixel whatever the source format is,
            // with alpha dropped.
            BitmapData data = bitmap.LockBits(rect, ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            IntPtr imgPtr = data.Scan0;
            // The image is locked as 24-bit RGB and three bytes per pixel are read row by row,
            // skipping the stride padding.
            int len = bitmap.Width * bitmap.Height * 3;
            byte[] rgbValues = new byte[len];
            for (int y = 0; y < bitmap.Height; y++)
            {
                Marshal.Copy(imgPtr + y * data.Stride, rgbValues, y * bitmap.Width * 3, bitmap.Width * 3);
            }
           
            byte channelValue = 0;
            this._maxPixel = 0;
            Array.Clear(countPixel, 0, 256);
            for (int i = 0; i < len; ++i)
            {
                channelValue = rgbValues[i];
                countPixel[channelValue] += 1;
                if (countPixel[channelValue] > _maxPixel)
                {
                    _maxPixel = countPixel[channelValue];
                }

            }
            Console.WriteLine("bytes = {0} maxPixel= {1}", len, _maxPixel);
            bitmap.UnlockBits(data);
            if (len - _maxPixel < 100)
            {
                return true;
            }

            if (len - _maxPixel < (bitmap.Width * bitmap.Height / 100))
                return true;

            return false;
        }

        /// <summary>
        /// Generates config.json for a preset layout chosen by type_combobox: player, monster, npc
        /// or effect. For each action it counts how many of its first images are blank (skip) and
        /// how many are not (frame), then reloads the grid from the new file. Any exception, such
        /// as a non-number in image_format or start_img, is shown as a message.
        /// </summary>
        private void btn_createJson(object sender, RoutedEventArgs e)
        {
            try
            {
                Util.SetDirNameBits(this.textBox1.Text);
                System.Console.WriteLine("type_combobox.SelectedIndex ===== " + this.type_combobox.SelectedIndex);
                // An enum's GetHashCode returns its underlying integer, so the combobox order has
                // to match AnimType's values.
                if (this.type_combobox.SelectedIndex == AnimType.Player.GetHashCode())
                {
            

                    string createPath = Path.Combine(this.textBox1.Text, "config.json");
                    if (File.Exists(createPath))
                    {
                        File.Delete(createPath);
                    }
                    if (this.start_img.Text.Length == 0)
                    {
                        this.start_img.Text = "0";
                    }
                    int firstImage = int.Parse(this.start_img.Text);
                    // Action starts are offsets from the first image. Each block holds 8
                    // directions, so the names checked per action are the gap to the next start
                    // divided by 8: (64-0)/8 = 8 for stand and (200-192)/8 = 1 for ready.
                    List<int> startList = new List<int>() { firstImage, firstImage + 64, firstImage + 128, firstImage + 192, firstImage + 200,
                    firstImage + 264,firstImage + 392,firstImage + 456,firstImage + 472,firstImage + 536};

                    List<string> actionlist = new List<string>() { "stand", "walk", "run","ready", "attack", "mining", "attack2", "sitdown", "stuck"
                    ,"die"};
                    int actionlistindex = 0;
                    //结构化 ActonsInfo
                    List<ActionsInfo> actions = new List<ActionsInfo>();

                    JObject jsonObj = new JObject { };
                    foreach (var start in startList)
                    {

                        ActionsInfo action = new ActionsInfo();
                        int frameCount = 0;
                        int skipCount = 0;
                        var formatNum = int.Parse(this.image_format.Text);
                        // image_format sets the zero padding of the file names, so with 4 the
                        // image 12 is looked up as 0012.
                        var formatStr = "{0:D" + formatNum.ToString() + "}";
                        try
                        {
                            // mining always checks 8 names, whatever its gap to the next start.
                            if (actionlist[actionlistindex] == "mining")
                            {

                                for (int i = 0; i < 8; i++)
                                {
                                    string name = String.Format(formatStr, start + i);




                                    if (check_png_name(name))
                                    {
                                        skipCount++;
                                    }
                                    else
                                    {
                                        frameCount++;

                                    }

                                }
                            }
                            else
                            {
                                // For die, the last entry, startList[actionlistindex + 1] is out
                                // of range before the first pass, so the catch below checks 8
                                // names instead.
                                for (int i = 0; i < (startList[actionlistindex + 1] - startList[actionlistindex]) / 8; i++)
                                {
                                    string name = String.Format(formatStr, start + i);




                                    if (check_png_name(name))
                                    {
                                        skipCount++;
                                    }
                                    else
                                    {
                                        frameCount++;

                                    }

                                }
                            }

                        }
                        catch
                        {
                            for (int i = 0; i < 8; i++)
                            {
                                string name = String.Format(formatStr, start + i);




                                if (check_png_name(name))
                                {
                                    skipCount++;
                                }
                                else
                                {
                                    frameCount++;

                                }

                            }
                        }


                        action.frame = frameCount.ToString();
                        action.skip = skipCount.ToString();
                        action.start = startList[actionlistindex].ToString();
                        action.output = actionlist[actionlistindex];
                        // Every generated player action gets 8 directions and 否 for both flags.
                        action.dir = "8";
                        action.no_act_name = NoActEnum.否;
                        action.ignor_offset = IgnoreOffsetEnum.否;


                        actions.Add(action);
                        actionlistindex++;

                    }

                    jsonObj.Add("gender_support", this.gender_support.Text == "是" ? 1 : 0);  //1 能
                    jsonObj.Add("Special_tag", 0);  //0 不属于特效   1属于特效
                    jsonObj.Add("type_combobox", this.type_combobox.Text.Length > 0 ? type_combobox.SelectedIndex : 0);
                    jsonObj.Add("start_img", this.start_img.Text.Length > 0 ? int.Parse(this.start_img.Text) : 0);
                    jsonObj.Add("actions", JArray.FromObject(actions));



                    //序列化
                    string jsonstr = JsonConvert.SerializeObject(jsonObj, Newtonsoft.Json.Formatting.Indented);

                    FileStream fs = new FileStream(createPath, FileMode.OpenOrCreate);
                    StreamWriter SW = new StreamWriter(fs);
                    System.Console.WriteLine("output ==== " + jsonstr);
                    SW.WriteLine(jsonstr);
                    SW.Close();
                    fs.Close();
                    System.Windows.MessageBox.Show("配置完成！");

                    // Reloads the grid from the file just written.
                    Addsplitlist();


                }
                else if (this.type_combobox.SelectedIndex == AnimType.Monster.GetHashCode())
                {
           
               

                    string createPath = Path.Combine(this.textBox1.Text, "config.json");
                    if (File.Exists(createPath))
                    {
                        File.Delete(createPath);
                    }
                    if (this.start_img.Text.Length == 0)
                    {
                        this.start_img.Text = "0";
                    }
                    int directionCount = 8;
                    int firstImage = int.Parse(this.start_img.Text);
                    // Monster layout: a gap of 80 over 8 directions checks 10 names per action,
                    // stuck checks (260-240)/8 = 2, and die, the last entry, falls to the catch
                    // and checks 10.
                    List<int> startList = new List<int>() { firstImage, firstImage + 80, firstImage + 160, firstImage + 240, firstImage + 260
                    };

                    List<string> actionlist = new List<string>() { "stand", "walk",  "attack", "stuck"
                    ,"die"};
                    int actionlistindex = 0;
                    //结构化 ActonsInfo
                    List<ActionsInfo> actions = new List<ActionsInfo>();

                    JObject jsonObj = new JObject { };
                    foreach (var start in startList)
                    {

                        ActionsInfo action = new ActionsInfo();
                        int frameCount = 0;
                        int skipCount = 0;
                        var formatNum = int.Parse(this.image_format.Text);
                        var formatStr = "{0:D" + formatNum.ToString() + "}";

                        try
                        {
                            System.Console.WriteLine("action_index ==== " + actionlistindex.ToString());
                            for (int i = 0; i < (startList[actionlistindex + 1] - startList[actionlistindex]) / directionCount; i++)
                            {
                                string name = String.Format(formatStr, start + i);




                                if (check_png_name(name))
                                {
                                    skipCount++;
                                }
                                else
                                {
                                    frameCount++;

                                }

                            }
                        }
                        catch
                        {
                            for (int i = 0; i < 10; i++)
                            {
                                string name = String.Format(formatStr, start + i);




                                if (check_png_name(name))
                                {
                                    skipCount++;
                                }
                                else
                                {
                                    frameCount++;

                                }

                            }
                        }

                        action.frame = frameCount.ToString();
                        action.skip = skipCount.ToString();
                        action.start = startList[actionlistindex].ToString();
                        action.output = actionlist[actionlistindex];
                        action.dir = "8";
                        action.no_act_name = NoActEnum.否;
                        action.ignor_offset = IgnoreOffsetEnum.否;


                        actions.Add(action);
                        actionlistindex++;

                    }

                    jsonObj.Add("gender_support", this.gender_support.Text == "是" ? 1 : 0);  //1 能
                    jsonObj.Add("Special_tag", 0);  //0 不属于特效   1属于特效
                    jsonObj.Add("type_combobox", this.type_combobox.Text.Length > 0 ? type_combobox.SelectedIndex : 0);
                    jsonObj.Add("start_img", this.start_img.Text.Length > 0 ? int.Parse(this.start_img.Text) : 0);
                    jsonObj.Add("actions", JArray.FromObject(actions));


                    //序列化
                    string jsonstr = JsonConvert.SerializeObject(jsonObj, Newtonsoft.Json.Formatting.Indented);

                    FileStream fs = new FileStream(createPath, FileMode.OpenOrCreate);
                    StreamWriter SW = new StreamWriter(fs);
                    System.Console.WriteLine("output ==== " + jsonstr);
                    SW.WriteLine(jsonstr);
                    SW.Close();
                    fs.Close();
                    System.Windows.MessageBox.Show("配置完成！");

                    Addsplitlist();


                }
                else if (this.type_combobox.SelectedIndex == AnimType.NPC.GetHashCode())
                {
   
           

                    string createPath = Path.Combine(this.textBox1.Text, "config.json");
                    if (File.Exists(createPath))
                    {
                        File.Delete(createPath);
                    }
                    if (this.start_img.Text.Length == 0)
                    {
                        this.start_img.Text = "0";
                    }
                    int directionCount = 3;
                    int firstImage = int.Parse(this.start_img.Text);
                    // NPC layout with 3 directions: stand checks 30/3 = 10 names, and attack has
                    // no next start, so the catch checks 10.
                    List<int> startList = new List<int>() { firstImage, firstImage + 30
                    };

                    List<string> actionlist = new List<string>() { "stand", "attack" };
                    int actionlistindex = 0;
                    //结构化 ActonsInfo
                    List<ActionsInfo> actions = new List<ActionsInfo>();

                    JObject jsonObj = new JObject { };
                    foreach (var start in startList)
                    {

                        ActionsInfo action = new ActionsInfo();
                        int frameCount = 0;
                        int skipCount = 0;
                        var formatNum = int.Parse(this.image_format.Text);
                        var formatStr = "{0:D" + formatNum.ToString() + "}";

                        try
                        {
                            System.Console.WriteLine("action_index === " + actionlistindex.ToString());
                            for (int i = 0; i < (startList[actionlistindex + 1] - startList[actionlistindex]) / directionCount; i++)
                            {
                                string name = String.Format(formatStr, start + i);




                                if (check_png_name(name))
                                {
                                    skipCount++;
                                }
                                else
                                {
                                    frameCount++;

                                }

                            }
                        }
                        catch
                        {
                            for (int i = 0; i < 10; i++)
                            {
                                string name = String.Format(formatStr, start + i);




                                if (check_png_name(name))
                                {
                                    skipCount++;
                                }
                                else
                                {
                                    frameCount++;

                                }

                            }
                        }

                        action.frame = frameCount.ToString();
                        action.skip = skipCount.ToString();
                        action.start = startList[actionlistindex].ToString();
                        action.output = actionlist[actionlistindex];
                        action.dir = "3";
                        action.no_act_name = NoActEnum.否;
                        action.ignor_offset = IgnoreOffsetEnum.否;


                        actions.Add(action);
                        actionlistindex++;

                    }

                    jsonObj.Add("gender_support", this.gender_support.Text == "是" ? 1 : 0);  //1 能
                    jsonObj.Add("Special_tag", 0);  //0 不属于特效   1属于特效
                    jsonObj.Add("type_combobox", this.type_combobox.Text.Length > 0 ? type_combobox.SelectedIndex : 0);
                    jsonObj.Add("start_img", this.start_img.Text.Length > 0 ? int.Parse(this.start_img.Text) : 0);
                    jsonObj.Add("actions", JArray.FromObject(actions));



                    //序列化
                    string jsonstr = JsonConvert.SerializeObject(jsonObj, Newtonsoft.Json.Formatting.Indented);
                    FileStream fs = new FileStream(createPath, FileMode.OpenOrCreate);
                    StreamWriter SW = new StreamWriter(fs);
                    System.Console.WriteLine("output ==== " + jsonstr);
                    SW.WriteLine(jsonstr);
                    SW.Close();
                    fs.Close();
                    System.Windows.MessageBox.Show("配置完成！");

                    Addsplitlist();
                }
                else if (this.type_combobox.SelectedIndex == AnimType.Sfx.GetHashCode())
                {


                    string createPath = Path.Combine(this.textBox1.Text, "config.json");
                    if (File.Exists(createPath))
                    {
                        File.Delete(createPath);
                    }
                    if (this.start_img.Text.Length == 0)
                    {
                        this.start_img.Text = "0";
                    }
                    // An effect gets a single sfx action with 10 frames, no skip and one
                    // direction, without checking any image. Special_tag is written as 1.
                    int directionCount = 1;
                    int firstImage = int.Parse(this.start_img.Text);
                    List<int> startList = new List<int>() { firstImage
                    };

                    List<string> actionlist = new List<string>() { "sfx" };
                    int actionlistindex = 0;
                    //结构化 ActonsInfo
                    List<ActionsInfo> actions = new List<ActionsInfo>();

                    JObject jsonObj = new JObject { };
                    foreach (var start in startList)
                    {

                        ActionsInfo action = new ActionsInfo();
                        int frameCount = 10;
                        int skipCount = 0;

                        action.frame = frameCount.ToString();
                        action.skip = skipCount.ToString();
                        action.start = startList[actionlistindex].ToString();
                        action.output = actionlist[actionlistindex];
                        action.dir = directionCount.ToString();
                        action.no_act_name = NoActEnum.否;
                        action.ignor_offset = IgnoreOffsetEnum.否;


                        actions.Add(action);
                        actionlistindex++;

                    }

                    jsonObj.Add("gender_support", this.gender_support.Text == "是" ? 1 : 0);  //1 能
                    jsonObj.Add("Special_tag", 1);  //0 不属于特效   1属于特效
                    jsonObj.Add("type_combobox", this.type_combobox.Text.Length > 0 ? type_combobox.SelectedIndex : 0);
                    jsonObj.Add("start_img", this.start_img.Text.Length > 0 ? int.Parse(this.start_img.Text) : 0);
                    jsonObj.Add("actions", JArray.FromObject(actions));


                    //序列化
                    string jsonstr = JsonConvert.SerializeObject(jsonObj, Newtonsoft.Json.Formatting.Indented);

                    FileStream fs = new FileStream(createPath, FileMode.OpenOrCreate);
                    StreamWriter SW = new StreamWriter(fs);
                    SW.WriteLine(jsonstr);
                    SW.Close();
                    fs.Close();
                    System.Windows.MessageBox.Show("配置完成！");
                    Addsplitlist();


                }
                else
                {
                    System.Windows.MessageBox.Show("请选择序列帧类型！");
                }

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }


        }

        /// <summary>
        /// Appends one sfx action after the last action in the grid and rewrites config.json. The
        /// new start is the last start plus (frame + skip) times its directions, so start 0, frame
        /// 10, skip 0 and dir 1 give 10. With no actions it uses start_img's text. The reload then
        /// runs ChangeAddBtnVisible again.
        /// </summary>
        private void BtnAddClicked(object sender, RoutedEventArgs e)
        {

            string createPath = Path.Combine(this.textBox1.Text, "config.json");
            if (File.Exists(createPath))
            {
                File.Delete(createPath);
            }
          
            // GetActionsList also deletes config.json, and it reads the rows before the reload
            // below replaces them.
            List<ActionsInfo> actions = GetActionsList();

            JObject jsonObj = new JObject { };

            ActionsInfo action = new ActionsInfo();
            int frameCount = 10;
            int skipCount = 0;
           
            string start = start_img.Text;
            if (actions.Count > 0)
            {
                var lastAction = actions.Last();
                System.Console.WriteLine(lastAction);
                int lastStart = int.Parse(lastAction.start);
                int lastFrameCount = int.Parse(lastAction.frame);
                int lastSkip = int.Parse(lastAction.skip);
                // An empty dir counts as 8 directions, as in the split.
                int lastDirectionCount = string.IsNullOrEmpty(lastAction.dir) ? 8 : int.Parse(lastAction.dir);
                start = (lastStart + (lastFrameCount + lastSkip) * lastDirectionCount).ToString();
            }

            action.frame = frameCount.ToString();
            action.skip = skipCount.ToString();
            action.start = start;
            action.output = "sfx";
            action.dir = "1";
            action.no_act_name = NoActEnum.否;
            action.ignor_offset = IgnoreOffsetEnum.否;

            actions.Add(action);

            jsonObj.Add("gender_support", this.gender_support.Text == "是" ? 1 : 0);  //1 能
            jsonObj.Add("Special_tag", 1);  //0 不属于特效   1属于特效
            jsonObj.Add("type_combobox", this.type_combobox.Text.Length > 0 ? type_combobox.SelectedIndex : 0);
            jsonObj.Add("start_img", this.start_img.Text.Length > 0 ? int.Parse(this.start_img.Text) : 0);
            jsonObj.Add("actions", JArray.FromObject(actions));


            //序列化
            string jsonstr = JsonConvert.SerializeObject(jsonObj, Newtonsoft.Json.Formatting.Indented);

            FileStream fs = new FileStream(createPath, FileMode.OpenOrCreate);
            StreamWriter SW = new StreamWriter(fs);
            SW.WriteLine(jsonstr);
            SW.Close();
            fs.Close();
            Addsplitlist();
        }

        /// <summary>
        /// Same row conversion as btn_save_json, including the opposite 是/否 mapping, and it deletes
        /// config.json too, so the caller has to write the file again afterwards.
        /// </summary>
        private List<ActionsInfo> GetActionsList()
        {


            string jsonPath = Path.Combine(textBox1.Text, "config.json");
            if (File.Exists(jsonPath))
            {
                File.Delete(jsonPath);
            }


            ObservableCollection<SplitActionInfo> splitactionlist = this.split_action_list.ItemsSource as ObservableCollection<SplitActionInfo>;
            int i = 0;
            List<ActionsInfo> actions = new List<ActionsInfo>();
            //保存json
            for (; i < this.split_action_list.Items.Count; i++)
            {
                if (splitactionlist[i].start.Length > 0)
                {
                    ActionsInfo newAction = new ActionsInfo();
                    newAction.start = splitactionlist[i].start;
                    newAction.frame = splitactionlist[i].frame;
                    newAction.skip = splitactionlist[i].skip;

                    if (newAction.skip.Length == 0)
                    {
                        newAction.skip = "0";
                    }
                    newAction.output = GetactionValuesByName(splitactionlist[i].output);

                    if (splitactionlist[i].dir != null && splitactionlist[i].dir.Trim().Length > 0)
                    {
                        if (int.Parse(splitactionlist[i].dir) == 0)
                        {
                            newAction.dir = "1";
                        }
                        else
                        {
                            newAction.dir = splitactionlist[i].dir;
                        }
                    }

                    if (splitactionlist[i].no_act_name.Length > 0)
                    {
                        if (splitactionlist[i].no_act_name == "否")
                        {
                            newAction.no_act_name = NoActEnum.是;
                        }
                        if (splitactionlist[i].no_act_name == "是")
                        {
                            newAction.no_act_name = NoActEnum.否;
                        }

                    }
                    if (splitactionlist[i].ignor_offset.Length > 0)
                    {

                        if (splitactionlist[i].ignor_offset == "是")
                        {
                            newAction.ignor_offset = IgnoreOffsetEnum.否;
                        }
                        if (splitactionlist[i].ignor_offset == "否")
                        {
                            newAction.ignor_offset = IgnoreOffsetEnum.是;
                        }
                    }


                    actions.Add(newAction);
                }
            }
            return actions;
        }

        /// <summary>
        /// btnAdd appears only for the effect type, since BtnAddClicked appends sfx actions.
        /// </summary>
        private void ChangeAddBtnVisible()
        {
            if(this.type_combobox.SelectedIndex == AnimType.Sfx.GetHashCode())
            {
                btnAdd.Visibility = Visibility.Visible;
            }
            else
            {
                btnAdd.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Wraps a raw window handle as a WinForms IWin32Window, the owner type that WinForms
        /// dialogs accept. Handle is implemented explicitly, so it can only be reached through an
        /// IWin32Window reference.
        /// </summary>
        public class OldWindow : System.Windows.Forms.IWin32Window
        {
            private readonly IntPtr _handle;

            public OldWindow(IntPtr handle)
            {
                _handle = handle;
            }

            IntPtr System.Windows.Forms.IWin32Window.Handle
            {
                get { return _handle; }
            }
        }
    }
}
