/*
 * Splits numbered PNG files from one folder into batch folders and moves oversized images aside.
 * runPacker takes the numeric part of each file name and creates folders 0, 1 and so on inside the
 * input folder. It copies each file into the folder given by its number divided by the batch size.
 * It then checks every batch folder in parallel, moving images wider and taller than 260 pixels
 * into too_bigger_textures under the output folder. Results come back as a status string, and
 * errors are also shown in message boxes; packMapTitle separately runs TexturePacker through
 * cmd.exe.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace WpfApp1
{
    class title_packer
    {
        /// <summary>
        /// Shared by all instances; its token is passed to the copy loop so that loop can be
        /// cancelled.
        /// </summary>
        private static readonly CancellationTokenSource cts = new CancellationTokenSource();

        /// <summary>
        /// Creates the output folder through Util.CreateDir before packing, so the oversized-image
        /// folder can later be created inside it.
        /// </summary>
        public string PackerTitle(string input_path, string output_path, string name, string split_size, out double pack_count)
        {
            Util.CreateDir(output_path);
            return runPacker(input_path, name, output_path, split_size, out pack_count);
        }

        /// <summary>
        /// pack_count receives the number of batch folders; the return value is 运行成功 or the message
        /// of the exception that stopped the run.
        /// </summary>
        public string runPacker( string path,  string name,  string output_path,  string split_size, out double pack_count)
        {
            DirectoryInfo d = new DirectoryInfo(path);
            double fileCount = 0;
            double max_idx = -1;
            List<string> filesName = new List<string>();

            //获取指定文件个数
            foreach (FileInfo file in d.GetFiles("*.png"))
            {
                fileCount += 1;
                filesName.Add(file.Name);
                // The index is the name up to the first dot, so 12.png gives 12. Names that are
                // not numbers are counted but do not change the highest index and are not copied
                // later.
                if (double.TryParse(file.Name.Split('.')[0], out double idx) && idx > max_idx)
                {
                    max_idx = idx;
                }
            }
            Console.WriteLine("file_count === " + fileCount.ToString());
            //需要打包的list包数
            // Enough batch folders for the highest file number, e.g. files 1 to 10 with batch size
            // 10 give folders 0 and 1.
            pack_count = getPackIdx(max_idx, int.Parse(split_size)) + 1;
            Console.WriteLine("====" + Math.Ceiling(pack_count).ToString());

            //创建目录
            for (int dir_idx = 0; dir_idx < pack_count; dir_idx++)
            {
                var single_pack_dir_path = Path.Combine(path, dir_idx.ToString());
                // An existing batch folder is deleted with its contents, so each run starts from
                // empty folders and no files from earlier runs remain.
                if (Directory.Exists(single_pack_dir_path))
                {
                    Directory.Delete(single_pack_dir_path, true);
                }
                if (!Directory.Exists(single_pack_dir_path))
                {
                    Directory.CreateDirectory(single_pack_dir_path);
                }
            }

            Stopwatch stopwatch_noparallel = new Stopwatch();
            stopwatch_noparallel.Start();
            //复制文件到目录
            CancellationToken ct = cts.Token;
            try
            {
                // Up to 10 files are copied at once. Distinct file names give distinct target
                // paths, so no two tasks write the same file.
                Parallel.ForEach(filesName, new ParallelOptions { MaxDegreeOfParallelism = 10, CancellationToken = ct },
                    (filename) =>
                    {
                        if (double.TryParse(filename.Split('.')[0], out double file_idx))
                        {
                            double pack_idx = getPackIdx(file_idx, int.Parse(split_size));
                            // The copy keeps the file name with name as a prefix; e.g. name tex
                            // and file 12.png with batch size 10 go to folder 1 as tex12.png.
                            String copyPath = Path.Combine(path, pack_idx.ToString(), name + filename);
                            String sourcePath = Path.Combine(path, filename);
                            copyFile(sourcePath, copyPath);
                        }
                    }
                );
            }
            catch (Exception e)
            {
               // A copy failure, already shown once by copyFile, arrives here as the parallel
               // loop's exception and ends the run before any filtering.
               MessageBox.Show(e.Message);
               return e.Message;
            }

            string bigger_alias_png_path = Path.Combine(output_path, "bigger_alias.png");
            string tmp_bigger_path = Path.Combine(output_path, "too_bigger_textures");
            if (!Directory.Exists(tmp_bigger_path))
            {
                Directory.CreateDirectory(tmp_bigger_path);
            }
            try
            {
                // Each batch folder is filtered by its own task, up to 10 at once; pack_count is a
                // whole number, so the cast drops nothing.
                var loopRes = Parallel.For(0, (int)pack_count, new ParallelOptions { MaxDegreeOfParallelism = 10 },
                     (dir_idx) =>
                     {
                         string pack_path = Path.Combine(path, dir_idx.ToString());
                         if (Directory.Exists(tmp_bigger_path))
                         {
                             filter_more_bigger_png(pack_path, bigger_alias_png_path, tmp_bigger_path);
                         }

                     }
                );
                Console.WriteLine("是否完成:{0}", loopRes.IsCompleted);

                stopwatch_noparallel.Stop();


                Console.WriteLine("Parallel ===============" + stopwatch_noparallel.ElapsedMilliseconds + " ");
                return "运行成功";
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                return e.Message;
            }
        }
        /// <summary>
        /// Starts cmd.exe and sends the TexturePacker command followed by &amp;exit so the shell
        /// quits after running it. Any text on the error stream, once apostrophes are removed,
        /// counts as failure.
        /// </summary>
        public static string packMapTitle(string name, string path, string out_path)
        {
            string command = "TexturePacker";
            Process p = new Process();
            p.StartInfo.FileName = "cmd.exe";
            p.StartInfo.CreateNoWindow = true;//不显示程序窗口
            p.StartInfo.UseShellExecute = false;//是否使用操作系统shell启动
            p.StartInfo.RedirectStandardInput = true;//接受来自调用程序的输入信息
            p.StartInfo.RedirectStandardOutput = true;//由调用程序获取输出信息
            p.StartInfo.RedirectStandardError = true;//重定向标准错误输出

            p.Start();

            p.StandardInput.WriteLine(command + "&exit"); //设置需要执行的打包命令 假定安装到环境变量 
            p.StandardInput.AutoFlush = true;

            // Closing input sends end-of-file to cmd once the command has been written.
            p.StandardInput.Close();
            // Standard output is read alongside, so neither pipe fills and blocks cmd.
            Task<string> output = p.StandardOutput.ReadToEndAsync();
            string resultString = p.StandardError.ReadToEnd();
            Console.WriteLine("resultString ===== " + resultString);
            resultString = resultString.Replace("'", "");
            // On failure the method returns without waiting for the process to exit.
            if (resultString.Length > 0)
            {
                MessageBox.Show("erro:" + resultString);
                return "程序运行失败";
            }
            p.WaitForExit();
            p.Close();
            Console.WriteLine("exe Close");
            
            return "运行成功";
        }

        /// <summary>
        /// Opens each PNG in one batch folder to read its size and moves it to tmp_bigger_path when
        /// both sides exceed 260 pixels: a 300×300 image moves, a 300×200 image stays.
        /// </summary>
        private void filter_more_bigger_png(string pack_path, string bigger_alias_png_path, string tmp_bigger_path)
        {
            List<string> filesName = new List<string>();
            DirectoryInfo d = new DirectoryInfo(pack_path);
            foreach (FileInfo file in d.GetFiles("*.png"))
            {
                filesName.Add(file.Name);
            }
            foreach (string png_name in filesName)
            {
                string pngPath = Path.Combine(pack_path, png_name);
                try
                {
                    using (FileStream PngFileStream = new FileStream(pngPath, FileMode.Open, FileAccess.Read))
                    {

                        System.Drawing.Image png = System.Drawing.Image.FromStream(PngFileStream);

                        int png_width = png.Width;
                        int png_height = png.Height;

                        if (png_width > 260 && png_height > 260)
                        {
                            string source_path = Path.Combine(pack_path, png_name);
                            string target_path = Path.Combine(tmp_bigger_path, png_name);
                            // The stream is closed before the move, because an open read stream
                            // keeps the file from being moved.
                            PngFileStream.Close();
                            File.Move(source_path, target_path);
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failure is shown for that file and the loop goes on with the next one.
                    MessageBox.Show("文件 " + pngPath + " 错误:" + e.Message);
                }
            }
        }
        /// <summary>
        /// Batch number for a file index; e.g. index 25 with batch size 10 gives floor(2.5) = 2.
        /// </summary>
        private double getPackIdx(double file_idx, int split_size)
        {
            return Math.Floor(file_idx / (split_size));
        }


        private void copyFile(string from_path, string to_path)
        {
            try
            {
                // Overwrites an existing target file.
                File.Copy(from_path, to_path, true);
            }
            catch (Exception e)
            {
                // Shown, then passed on so that runPacker reports the failure.
                MessageBox.Show(e.Message);
                throw;
            }
        }

    }
}
