/*
 * Packs a folder tree of PNG animation frames into renamed, regrouped copies and gathers per-frame
 * offset data keyed by image hash. PackAnim.RunPackAnim finds an .ini config in the input folder.
 * Its parse_offset turns same-named text files in Placements folders into an offsets.txt of hash,
 * index and offset lines, and then the work passes to Transformers.run. Transformers rebuilds a
 * workspace under the output folder and finds the folders holding PNGs. Up to ten at a time, each
 * goes to a fresh copyFile that reads id, action and sex from the config and path, then copies the
 * frames under generated names. The run writes ModelAtlasSplitConfigs.txt and returns the packed
 * folders; when offsets are on, it also maps each new file name to its MD5 so it can be matched
 * with the hash keys of offsets_map.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using WpfApp1;


namespace WpfApp1
{
    /// <summary>
    /// Entry point for one packing run; its static fields carry state between RunPackAnim and its
    /// helpers and keep the latest call's values.
    /// </summary>
    class PackAnim
    {
        /// <summary>
        /// Full path of the config file RunPackAnim found in the input folder, or null when it
        /// found none; it is passed on as the config for Transformers and every copyFile.
        /// </summary>
        public static string configName;
        /// <summary>
        /// Static, but RunPackAnim starts it empty on each call.
        /// </summary>
        public static List<string> offsets_map_sfx = new List<string>();
        /// <summary>
        /// Packed-name-to-MD5 map from the latest Transformers.run; RunPackAnim hands this same
        /// object out through framename_map_out.
        /// </summary>
        public Dictionary<string, string> framename_map = new Dictionary<string, string>();

        /// <summary>
        /// Name of the folder holding per-frame offset text files; parse_offset looks for it two
        /// levels below the input folder.
        /// </summary>
        public static string offset_dir_name = "Placements";

        public static bool isWait = true;

        /// <summary>
        /// Static, but RunPackAnim starts it empty on each call, so a call returns only its own
        /// entries.
        /// </summary>
        public static Dictionary<string, Dictionary<string, string>> offsets_map = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// Returns offsets_map, keyed by source PNG hash. The outs report the packed PNG folders in
        /// the workspace, whether an offsets.txt was read, and the packed-name-to-hash map.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> RunPackAnim(string input_path, string output_path, int pack_type, int dif_count, out List<string> Path_list, out bool offset_support_out, out Dictionary<string, string> framename_map_out)
        {
            // Set first so the out value is defined on the early return; there it is this
            // instance's current map, which is empty unless an earlier call filled it.
            framename_map_out = framename_map;
            offset_support_out = false;
            Path_list = new List<string>();
            configName = null;
            offsets_map_sfx = new List<string>();
            offsets_map = new Dictionary<string, Dictionary<string, string>>();
            string folder_name = Path.GetFileNameWithoutExtension(input_path);
            try
            {
                foreach (string filePath in Directory.GetFiles(input_path))
                {
                    // The text after the last dot must occur inside ".ini", so a file ending in
                    // .ini matches; if several files match, the last one listed wins.
                    if (".ini".IndexOf(filePath.Substring(filePath.LastIndexOf(".") + 1)) > -1)
                    {
                        configName = new FileInfo(filePath).FullName;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("line45 === " + ex.Message);
            }
            // With no config there is nothing to pack: the empty offsets_map is returned and no
            // workspace is made, since File.Exists(null) is false.
            if (!File.Exists(configName))
            {
                return offsets_map;
            }

            string offsets_path = Path.Combine(input_path, "offsets.txt");
            Console.WriteLine("input_path === " + input_path);
            // Offsets are gathered before packing because Transformers.run receives offset_support
            // and only then records hashes for packed files.
            bool offset_support = parse_offset(offsets_path, input_path);
            offset_support_out = offset_support;
            Transformers _transformer = new Transformers();
            framename_map = _transformer.run(input_path, output_path, configName, offset_support, dif_count, out Path_list);
            framename_map_out = framename_map;
            return offsets_map;
        }


        /// <summary>
        /// Returns the file's MD5 as 32 uppercase hex digits with BitConverter's dashes removed, or
        /// null if the file cannot be opened or read.
        /// </summary>
        private string CalcMD5(string png_path)
        {
            try
            {
                FileStream get_file = new FileStream(
                   png_path, FileMode.Open, FileAccess.Read, FileShare.Read);

                MD5CryptoServiceProvider get_md5 = new MD5CryptoServiceProvider();
                string file_md5 = BitConverter.ToString(get_md5.ComputeHash(get_file)).Replace("-", "");
                get_file.Close();
                return file_md5;
            }
            catch
            {
                return null;
            }
        }


        /// <summary>
        /// Turns one frame's offset text file into records in offsets_map_sfx, each starting with
        /// the PNG's hash. Example with lines A, B, C: the first record is hash, A and B on three
        /// lines, then hash and C. A one-line file adds nothing. Returns false if the PNG cannot be
        /// hashed or the text file cannot be read.
        /// </summary>
        private bool handle_offset(string png_path, string offset_file_path)
        {
            try
            {
                string md5 = CalcMD5(png_path);
                if (md5 == null)
                {
                    return false;
                }
                StreamReader objReader = new StreamReader(offset_file_path, Encoding.Default);
                string sLine = "";
                string firstLine = "";
                int row = 0;
                while ((sLine = objReader.ReadLine()) != null)
                {
                    if (row == 0)
                    {
                        firstLine = sLine;
                    }
                    if (row == 1)
                    {
                        sLine = firstLine + "\n" + sLine;
                    }
                    row++; 
                    if (row > 1)
                    {
                        sLine = md5 + "\n" + sLine;
                        Console.WriteLine("offset_content === " + sLine);
                        offsets_map_sfx.Add(sLine);
                    }                            
                }
                objReader.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// FileMode.Create truncates any existing file, and each record's embedded newlines make it
        /// span several lines in the output; any I/O error is swallowed.
        /// </summary>
        private void SaveOffsets(string file_path)
        {
            try
            {
                FileStream fs = new FileStream(file_path, FileMode.Create);
                //获取StreamWriter对象
                StreamWriter sw = new StreamWriter(fs);
                foreach (var item in offsets_map_sfx)
                {
                    sw.WriteLine(item);
                    sw.Flush();
                }
                sw.Close();
                fs.Close();
            }
            catch
            {
                return;
            }
        }


        /// <summary>
        /// Builds offsets_map in two steps. It first regenerates offset_path from Placements
        /// folders two levels below input_path, then reads offset_path back in groups of three
        /// lines: hash, index and offset. Returns true only when offset_path exists and was read;
        /// any exception yields false.
        /// </summary>
        private bool parse_offset(string offset_path, string input_path)
        {
            try
            {
                
                Console.WriteLine("offset_path ==== " + offset_path);

                string Placements_path = Path.Combine(input_path, offset_dir_name);
                //遍历文件夹
                DirectoryInfo inputDir = new DirectoryInfo(input_path);
                foreach (DirectoryInfo directory in inputDir.GetDirectories())
                {
                    foreach (DirectoryInfo subfolder in directory.GetDirectories())
                    {
                        // Matches when "Placements" appears anywhere in the subfolder's full path.
                        // PNGs are then taken from the whole first-level folder, the Placements
                        // folder included, and paired with same-named .txt files in this
                        // subfolder.
                        if (subfolder.FullName.Contains(offset_dir_name))
                        {
                            Placements_path = subfolder.FullName;
                            string[] files = Directory.GetFiles(directory.FullName, "*.*", SearchOption.AllDirectories);
                            foreach (string file in files)
                            {
                                if (Path.GetExtension(file).ToLower() == ".png")
                                {
                                    string filename = Path.GetFileNameWithoutExtension(file);
                                    DirectoryInfo offsetDir = new DirectoryInfo(subfolder.FullName);
                                    foreach (FileInfo offset_file in offsetDir.GetFiles("*.txt"))
                                    {
                                        if (Path.GetFileNameWithoutExtension(offset_file.FullName).Equals(filename))
                                        {
                                            handle_offset(file, offset_file.FullName);
                                        }
                                    }
                                }
                            }
                            // Each save rewrites the file with every record this call has gathered
                            // so far.
                            SaveOffsets(offset_path);
                        }
                        // Second layout: a Placements folder inside the subfolder. PNGs anywhere
                        // under the subfolder are paired by base name with .txt files there, e.g.
                        // walk_0_3.png with walk_0_3.txt.
                        if (Directory.Exists(Path.Combine(subfolder.FullName, offset_dir_name)))
                        {
                            Placements_path = Path.Combine(subfolder.FullName, offset_dir_name);
                            Console.WriteLine("Placements_path === " + Placements_path);
                            //遍历偏移量文件
                            DirectoryInfo placementsDir = new DirectoryInfo(Placements_path);
                            //遍历帧文件夹
                            string[] files = Directory.GetFiles(subfolder.FullName, "*.*", SearchOption.AllDirectories);
                            foreach (string file in files)
                            {
                                if (Path.GetExtension(file).ToLower() == ".png")
                                {
                                    string filename = Path.GetFileNameWithoutExtension(file);
                                    Console.WriteLine("filename === " + filename);
                                    //判断该帧是否有偏移量
                                    
                                    foreach (FileInfo offset_file in placementsDir.GetFiles("*.txt"))
                                    {
                                        Console.WriteLine("offset_file.FullName == " + offset_file.FullName);
                                        if (Path.GetFileNameWithoutExtension(offset_file.FullName).Equals(filename))
                                        {
                                            handle_offset(file, offset_file.FullName);
                                        }
                                    }                                    
                                }
                            }
                            SaveOffsets(offset_path);
                        }
                    }
                }
                Console.WriteLine("Placements_path === " + Placements_path);
                // When no Placements folder was found, offset_path was not rewritten above, so a
                // file left by an earlier run is read if present; with none, offsets are off.
                if (!File.Exists(offset_path))
                {
                    return false;
                }
                string sLine = "";
                int row = 0;
                string key = "";
                string path_index = null;
                string offset = null;
                StreamReader objReader = new StreamReader(offset_path, Encoding.Default);
                // Lines are taken three at a time as hash, index, offset: lines H, 0, 5 give
                // offsets_map[H]["0"] = "5". One or two trailing lines are ignored.
                while ((sLine = objReader.ReadLine()) != null)
                {
                    if (row == 0)
                    {
                        key = sLine;
                    }
                    if (row == 1)
                    {
                        path_index = sLine;
                    }
                    if (row == 2)
                    {
                        offset = sLine;
                    }
                    row++; //行数增加
                    if (row > 2)
                    { //判断是否读取完成
                        // Only the first triple for a hash is stored, so each hash maps to a
                        // one-entry dictionary; later triples with the same hash are dropped.
                        if (!offsets_map.ContainsKey(key))
                        {
                            offsets_map.Add(key, new Dictionary<string, string>());
                            offsets_map[key].Add(path_index, offset);
                        }
                        row = 0; //行数清0
                    }
                }

                objReader.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }
    }

/// <summary>
/// Stages frames from the input tree into a fresh workspace and collects the results. workspace,
/// workspace_res, root and input_config are static, so every instance and every parallel worker
/// sees the values the latest run set.
/// </summary>
internal class Transformers {
		/// <summary>
		/// Folder names joined by make_workspace: the workspace is output/__tmp_for_texture__ and
		/// packed frames go to its __res__ subfolder.
		/// </summary>
		public static string __workspace__ = "__tmp_for_texture__";
		public static string __workspace_res__ = "__res__";
		public static string workspace;
		public static string workspace_res;
		public static string root;
		public static string input_config;

		private static readonly System.Threading.CancellationTokenSource cts = new System.Threading.CancellationTokenSource();
		
		/// <summary>
		/// Packed file name to MD5, merged from every folder's copyFile under framename_map_lock.
		/// </summary>
		public Dictionary<string, string> framename_map = new Dictionary<string, string>();

		public List<string> Path_List = new List<string>();
		public List<string> Work_List = new List<string>();

		private readonly object framename_map_lock = new object();

		public int file_index;

		/// <summary>
		/// Order matters. make_workspace must precede the parallel copy because each copyFile
		/// writes into workspace_res. runPack reuses Path_List, so it must follow the traversal of
		/// input_path. PathtList receives the workspace folders holding packed PNGs.
		/// </summary>
		public Dictionary<string, string> run(string input_path, string output_path, string input_config1, bool offset_support, int dif_count, out List<string> PathtList) {
			if (!System.IO.Directory.Exists(output_path)) {
				System.IO.Directory.CreateDirectory(output_path);
			}

			input_config = input_config1;
			root = input_path;
			make_workspace(output_path);
			traversal_nodes(input_path);

			// traversal_nodes adds a folder once per PNG in it, so a folder with 3 PNGs appears
			// three times; Distinct leaves one entry per folder.
			var dist_path_list = Path_List.Distinct().ToList();

		System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
        sw.Start();

       
        var opt = new System.Threading.Tasks.ParallelOptions()
        {
            MaxDegreeOfParallelism = 10,
            CancellationToken = cts.Token
        };
        List<string> outConfigList = new List<string>();
        // Each folder gets its own copyFile, so per-folder state (id, action, sex, file_list) is
        // not shared; at most ten folders run at once. outConfigList is shared and locked inside
        // transfer.
        System.Threading.Tasks.Parallel.ForEach(dist_path_list, opt,
            new Action<string>(path => {
                int png_count = 0;
                copyFile transfer = new copyFile();

                var folder = new System.IO.DirectoryInfo(path);
				// Only files directly in the folder are read; subfolders are separate entries in
				// dist_path_list. png_count counts PNGs only and is the fallback frame index when
				// a name cannot be parsed.
				foreach (var file in folder.GetFiles("*.*")) {
                    if (System.IO.Path.GetExtension(file.FullName).ToLower() == ".png") {
                        // Called once per PNG. The config and path are parsed each time, but the
                        // action is fixed by the first call, since dump_path only runs while it is
                        // empty.
                        transfer.InitFileHolder(root, path, input_config, file.FullName, workspace_res, png_count);
                        png_count++;
                    }
			    }

                Dictionary<string, string> folder_framename_map = transfer.transfer(workspace_res, offset_support, dif_count, outConfigList);
                // Workers finish in any order, so when two folders produce the same file name, the
                // one kept depends on timing; later arrivals are skipped.
                lock (framename_map_lock) {
                    if (framename_map == null) {
                        framename_map = new Dictionary<string, string>();
                    }
                    foreach (KeyValuePair<string, string> item in folder_framename_map) {
                        if (!framename_map.ContainsKey(item.Key)) {
                            framename_map.Add(item.Key, item.Value);
                        }
                    }
                }
            }));

        sw.Stop();
        System.Console.WriteLine("Normal For Cost Time:{0}", sw.ElapsedMilliseconds);


        // Path_List is cleared and refilled from workspace_res, so the returned folders are the
        // packed output folders, not the input ones.
        PathtList = runPack(output_path);

        SaveConfigs(output_path, outConfigList);

        return framename_map;
		}

        /// <summary>
        /// Writes one line per distinct entry to ModelAtlasSplitConfigs.txt in output_path,
        /// replacing any earlier file. Unlike SaveOffsets there is no try, so errors reach run's
        /// caller.
        /// </summary>
        private void SaveConfigs(string output_path, List<string> outConfigList) {
            // Distinct keeps each line's first position, so the order follows when the workers
            // added lines.
            var config_list = outConfigList.Distinct();
                FileStream fs = new FileStream(System.IO.Path.Combine(output_path, "ModelAtlasSplitConfigs.txt"), FileMode.Create);
                //获取StreamWriter对象
                StreamWriter sw = new StreamWriter(fs);
                foreach (var item in config_list) {
                    sw.WriteLine(item);
                    sw.Flush();
                }

                sw.Close();
                fs.Close();
        }

		/// <summary>
		/// Removes the whole staging folder, including the packed output in workspace_res that
		/// runPack's returned paths point into.
		/// </summary>
		public void cleanup() {
			if (System.IO.Directory.Exists(workspace)) {
				System.IO.Directory.Delete(workspace, true);
			}
		}

		public List<string> runPack(string output_path) {
			Path_List.Clear();
			traversal_nodes(workspace_res);
			return Path_List.Distinct().ToList();
		}

		/// <summary>
		/// Any workspace from a previous run is deleted first, so earlier output does not mix into
		/// this run's runPack listing.
		/// </summary>
		public void make_workspace(string output_path) {
			workspace = System.IO.Path.Combine(output_path, __workspace__);
			workspace_res = System.IO.Path.Combine(workspace, __workspace_res__);
			if (System.IO.Directory.Exists(workspace)) {
				System.IO.Directory.Delete(workspace, true);
			}
			System.IO.Directory.CreateDirectory(workspace);
			System.IO.Directory.CreateDirectory(workspace_res);
		}
		/// <summary>
		/// Depth-first: subfolders are listed before the folder itself. An exception shows a
		/// message box and skips the rest of that folder, while its parent carries on with its
		/// other entries.
		/// </summary>
		public void traversal_nodes(string path) {
			System.IO.DirectoryInfo folder = new System.IO.DirectoryInfo(path);
			try {
				foreach (System.IO.DirectoryInfo subfolder in folder.GetDirectories()) {
					traversal_nodes(subfolder.FullName);
				}
				foreach (System.IO.FileInfo file in folder.GetFiles()) {
					if (System.IO.Path.GetExtension(file.FullName).ToLower() == ".png") {
						Path_List.Add(path);
					}
				}
			} catch (Exception e) {
				System.Windows.MessageBox.Show("错误：" + e.Message);
			}
		}
	}


	/// <summary>
	/// Holds one source folder's frames and the naming facts for them, then copies them into the
	/// workspace under generated names. InitFileHolder runs once per PNG before transfer, and
	/// fields persist across those calls.
	/// </summary>
	class copyFile {
		public string action_name = "";
		public int default_sex;
		/// <summary>
		/// Category to type number used in the config line; categories not listed here produce no
		/// line.
		/// </summary>
		public Dictionary<string, int> TypeDirectory = new Dictionary<string, int>() { { "player", 1 }, { "monster", 2 }, { "npc", 3 }, { "sfx", 5 }, { "weapon", 6 }, { "shield", 7 }, { "wings", 8 }, { "hair", 9 } };

		public string category = "monster";
		/// <summary>
		/// Direction to (frame index to source PNG path); the first file seen for a given direction
		/// and index is kept.
		/// </summary>
		public Dictionary<int, Dictionary<int, string>> file_list = new Dictionary<int, Dictionary<int, string>>();
        public Dictionary<string, string> framename_map = new Dictionary<string, string>();
        public string self_action = "";
		public int self_id = -1;
		public List<string> self_node;
		public string self_root;

		/// <summary>
		/// InitFileHolder overwrites category from the config, so a value set here lasts only until
		/// the next InitFileHolder call.
		/// </summary>
		public void GetType(string type) {
			category = type;
		}

		/// <summary>
		/// Example: root C:\in and path C:\in\12\男\walk give nodes 12, 男, walk. dump_path reads the
		/// action. Then 12 is removed and looked up in the id section. If the next node contains 男
		/// or 女, the sex section gives default_sex. Last, append files the PNG.
		/// </summary>
		public void InitFileHolder(string root, string path, string config, string file, string workspace, int pngcount) {
			Ini.IniFile _config = new Ini.IniFile(config);
			category = _config.IniReadValue("category", "type");

			self_action = "";
			self_root = root;
			self_node = split_path(path, root);
			List<string> copylist = new List<string>();
			self_node.ForEach(new System.Action<string>((string i) => {
				copylist.Add(i);
			}));
			dump_path(copylist, config);

			// self_id is reset to -1 only when the folder is the root itself; a failed id lookup
			// leaves the value from an earlier call.
			if (self_node.Count == 0 || self_node[0].Length > 0) {
				if (self_node.Count > 0) {
					string id = self_node[0];
					self_node.RemoveAt(0);
					int parsedId;
					if (int.TryParse(_config.IniReadValue("id", id), out parsedId)) {
						self_id = parsedId;
					}
				} else {
					self_id = -1;
				}
			}

			if (self_node.Count > 0) {
				if (self_node[0].Contains("男")) {
					// int.Parse throws if the sex entry is not a number, and nothing in this
					// method catches it.
					default_sex = int.Parse(_config.IniReadValue("sex", "男"));
				}

				if (self_node[0].Contains("女")) {
					default_sex = int.Parse(_config.IniReadValue("sex", "女"));
				}
			}

			append(file, pngcount);
		}


        /// <summary>
        /// True when int.Parse accepts the string; null, empty, non-numeric or out-of-range input
        /// gives false.
        /// </summary>
        private bool IsNumeric(string number)

        {

            try

            {

                int.Parse(number);

                return true;

            }

            catch

            {

                return false;

            }

        }

        /// <summary>
        /// Copies every collected frame into workspace folders named from category, id, sex and
        /// action, and returns the name-to-hash map. When no action was set, as for the input root
        /// itself, it returns the empty map. Any exception shows a message box and stops the
        /// remaining copies for this folder; the map then holds what was recorded so far.
        /// </summary>
        public Dictionary<string,string> transfer(string workspace, bool offset_support, int dif_count, List<string> outConfigList) {
			try {
				if (self_action.Length == 0) {
					return framename_map;
				}
				double total_index_count = 0;
				// frame restarts at 0 for each direction, while total_index_count runs across all
				// of them and drives the split into dif_count folders.
				foreach (int direction in file_list.Keys) {
					int frame = 0;
					var group = file_list[direction];
					string folder_name = generate_folder_name(direction);

                    // 如果 dif_count 大于1, 表示配置的输出文件夹文件个数大于1
                    if (self_id!=-1 && TypeDirectory.ContainsKey(category)) {
                        // This line is written once per direction, so duplicates are expected and
                        // SaveConfigs removes them. Example: monster, id 12, sex 1, action 3,
                        // dif_count 2 gives "2,12,1,3,2". A category with no number in
                        // TypeDirectory (aaa, mount_head, mount_body) gets no line but is still
                        // packed.
                        int typeNum = GetTypeNum(category);
                        string difCount = dif_count == 1 ? "" : "," + dif_count.ToString();
                        lock (outConfigList) {
                            outConfigList.Add(string.Format("{0},{1},{2},{3}{4}", typeNum, self_id, default_sex, self_action, difCount));
                        }
                    }

                    // With dif_count 2, folder monster_0012_1_3 becomes monster_0012_1_3_0 and
                    // monster_0012_1_3_1, and the plain folder is not created.
                    List<string> folder_difs = new List<string>();
                    if (dif_count > 1) {
                        for (int _dif = 0; _dif < dif_count; _dif++) {
                            folder_difs.Add(GetDifFileName(folder_name, _dif));
                        }
                    }

					// A null folder name means self_id is -1, and then no files are copied.
					if (folder_name != null) {
						string folder_path = System.IO.Path.Combine(workspace, folder_name);
                        List<string> folder_difs_path = new List<string>();
                        if (dif_count > 1) {
                            for (int _dif = 0; _dif < dif_count; _dif++) {
                                string _folder_path = System.IO.Path.Combine(workspace, folder_difs[_dif]);
                                folder_difs_path.Add(_folder_path);
                                if (!System.IO.Directory.Exists(_folder_path)) {
                                    System.IO.Directory.CreateDirectory(_folder_path);
                                }
                            }
                        } else {
                            if (!System.IO.Directory.Exists(folder_path)) {
                                System.IO.Directory.CreateDirectory(folder_path);
                            }
                        }

                        // Example: 2 directions of 8 frames with dif_count 2 give total_count 16
                        // and frame_interval 8. Running indices 0-7 go to the _0 folder and 8-15
                        // to _1. The computed folder index stays below dif_count when every
                        // direction has the same frame count.
                        double total_count = group.Keys.Count * file_list.Keys.Count;
                        double interval = dif_count; // 分解为多快
                        double frame_interval = total_count / interval; // 每帧分块索引数   
						// The frame number follows the index parsed from the file name, so "walk_0_10"
						// comes after "walk_0_2".
						foreach (int key in group.Keys.OrderBy(k => k)) {       
							// The frame number closes gaps in the parsed indices: files indexed 2,
							// 5 and 9 become frames 0, 1 and 2.
							string file_name = generate_filename(direction, frame);                     
							if (file_name != null) {
                                string target_folder_path = "";
                                if (dif_count > 1) {
                                    
                                    int _file_index = (int) Math.Floor(total_index_count / frame_interval);
                                    target_folder_path = folder_difs_path[_file_index];
                                } else {
                                    target_folder_path = folder_path;
                                }

								// Overwrites any existing target, so two sources that map to the
								// same generated name leave the later copy.
								System.IO.File.Copy(group[key], System.IO.Path.Combine(target_folder_path, file_name), true);
                                on_copyfile(group[key], System.IO.Path.Combine(target_folder_path, file_name), file_name, offset_support);
								frame++;
								total_index_count++;
							}
						}
					}
				}
			} catch (Exception error) {
			System.Windows.MessageBox.Show("打包失败！" + error.Message);
			}
			return framename_map;
		}


        private string CalcMD5(string png_path)
        {
            try
            {
                FileStream get_file = new FileStream(
                   png_path, FileMode.Open, FileAccess.Read, FileShare.Read);

                MD5CryptoServiceProvider get_md5 = new MD5CryptoServiceProvider();
                string file_md5 = BitConverter.ToString(get_md5.ComputeHash(get_file)).Replace("-", "");
                get_file.Close();
                return file_md5;
            }
            catch
            {
                return null;
            }
        }


        /// <summary>
        /// Records the packed name with the MD5 of the copy, which equals that of the source PNG,
        /// the key parse_offset used for offsets_map. Add throws on a name already in the map, and
        /// transfer's catch reports it.
        /// </summary>
        private void on_copyfile(string from_path, string to_path, string filename, bool offset_support)
        {
            if (offset_support)
            {
                string md5 = CalcMD5(to_path);
                framename_map.Add(filename, md5);
            }
        }

		/// <summary>
		/// Files the PNG under its direction and frame index; nothing is added while self_action is
		/// empty.
		/// </summary>
		public void append(string file, int png_count) {
			try {
				if (self_action.Length > 0) {
					int path_index = 0;
					int direction = dump_file(file, png_count, out path_index);
					if (!file_list.ContainsKey(direction)) {
						file_list.Add(direction, new Dictionary<int, string>());
					}

					if (!file_list[direction].ContainsKey(path_index)) {
						file_list[direction].Add(path_index, file);
					}

				}
			} catch (Exception e) {
				System.Console.WriteLine(e.Message);
			}
		}

		/// <summary>
		/// Reads direction and index from an underscore name: walk_0_10 gives direction 0 and index
		/// 10. With fewer than three parts or a non-number, the direction is 0 and the index is
		/// png_count, the file's position among the folder's PNGs.
		/// </summary>
		public int dump_file(string file, int png_count, out int path_index) {
			string filename = System.IO.Path.GetFileNameWithoutExtension(file);
			try {
				string[] nodes = filename.Split('_');
				path_index = int.Parse(nodes[2]);
				return int.Parse(nodes[1]);
			} catch (Exception) {
				path_index = png_count;
				return 0;
			}
		}

		/// <summary>
		/// Drops the first node, then looks up each following folder name in the action section
		/// until one gives a non-empty value; if the list runs out, the action is "0". Nodes 12, 男,
		/// walk with only walk listed give walk's value. It does nothing once self_action is set or
		/// when the list is empty.
		/// </summary>
		public void dump_path(List<string> path, string config) {
			Ini.IniFile _config = new Ini.IniFile(config);
			while (self_action.Length == 0 && path.Count > 0) {
				path.RemoveAt(0);
				if (path.Count > 0) {
					string dir = path[0];
					self_action = _config.IniReadValue("action", dir);
				} else {
					self_action = "0";
				}
			}
		}

		/// <summary>
		/// Collects the folder names between root and path, outermost first: root C:\in and path
		/// C:\in\12\walk give 12, walk. It compares lengths only, so path must lie under root.
		/// </summary>
		public List<string> split_path(string path, string root) {
			List<string> nodes = new List<string>();
			while (path.Length > root.Length) {
				string node = System.IO.Path.GetFileName(path);
				path = System.IO.Path.GetDirectoryName(path);
				nodes.Insert(0, node);
			}
			return nodes;
		}

		/// <summary>
		/// Example: monster, id 12, sex 1, action 3 gives monster_0012_1_3, and sfx with direction
		/// 4 gives sfx_0012_4. Only sfx and shield put the direction in the folder name; the others
		/// share one folder across directions. Returns null when no id was found.
		/// </summary>
		public string generate_folder_name(int direction) {
			if (self_id != -1) {
				switch (category) {
					case "aaa":
					return string.Format(category + "_{0:D4}", self_id);
					case "mount_head":
					return string.Format(category + "_{0:D4}", self_id);
					case "mount_body":
					return string.Format(category + "_{0:D4}_{1}", self_id, self_action);
					case "sfx":
					return string.Format(category + "_{0:D4}_{1:G}", self_id, direction);
					case "shield":
					return string.Format(category + "_{0:D4}_{1:G}", self_id, direction);
					default:
					return string.Format(category + "_{0:D4}_{1}_{2}", self_id, default_sex, self_action);
				}
			}else {
				return null;
			}
		}

        /// <summary>
        /// Appends the split index: monster_0012_1_3 with 1 gives monster_0012_1_3_1.
        /// </summary>
        public string GetDifFileName(string folder, int _dif) {
            return string.Format(folder+"_{0}", _dif);
        }

		/// <summary>
		/// Example: monster, id 12, sex 1, action 3, direction 4, frame 7 gives
		/// monster_0012_1_3_4_0007.png. The aaa form carries neither direction nor action.
		/// </summary>
		public string generate_filename(int direction, int frame) {
			if (self_id != -1) {
				switch (category) {
					case "aaa":
					return string.Format(category + "_{0:D4}_{1:D4}.png", self_id, frame);
					case "mount_head":
					return string.Format(category + "_{0:D4}_{1}_{2:G}_{3:D4}.png", self_id, self_action, direction, frame);
					case "mount_body":
					return string.Format(category + "_{0:D4}_{1}_{2:G}_{3:D4}.png", self_id, self_action, direction, frame);
					case "sfx":
					return string.Format(category + "_{0:D4}_{1:G}_{2:D4}.png", self_id, direction, frame);
					case "shield":
					return string.Format(category + "_{0:D4}_{1:G}_{2:D4}.png", self_id, direction, frame);
					default:
					return string.Format(category + "_{0:D4}_{1}_{2}_{3:G}_{4:D4}.png", self_id, default_sex, self_action, direction, frame);
				}
			}else {
				return null;
			}
		}

        /// <summary>
        /// Throws KeyNotFoundException for a category missing from TypeDirectory; transfer checks
        /// ContainsKey first.
        /// </summary>
        public int GetTypeNum(string typeStr) {
            return TypeDirectory[typeStr];
        }
    }
}
