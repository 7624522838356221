/*
 * Exercises splitImage. Most tests build numbered 1×1 frames in a temporary folder, write a
 * config.json of actions, run RunSplit into a second folder and compare the output files with the
 * input frames by MD5, so a frame counts as placed only when its bytes match exactly. One test
 * calls GetPngSize directly over two frames to check the growing crop box. Another runs twice on
 * the same folder with different configs, so the second run must use defaults for the keys its
 * config lacks.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WpfApp1.ObjectHelper;
using Xunit;

namespace WpfApp1.Tests
{
    public class SplitImageTests
    {
        /// <summary>
        /// Frames 000000.png... of distinct colours, each with a Placements offset file when asked.
        /// </summary>
        private static string MakeFrames(int[] ids, bool placements)
        {
            string dir = TestFolder.Create();
            if (placements)
            {
                Directory.CreateDirectory(Path.Combine(dir, "Placements"));
            }
            foreach (int id in ids)
            {
                using (Bitmap bitmap = new Bitmap(1, 1))
                {
                    // A red channel of id × 30 makes each frame's bytes, and so its hash,
                    // distinct; an id above 8 would put red past 255, which Color.FromArgb
                    // rejects.
                    bitmap.SetPixel(0, 0, Color.FromArgb(255, id * 30, 0, 0));
                    bitmap.Save(Path.Combine(dir, string.Format("{0:D6}.png", id)));
                }
                if (placements)
                {
                    // Each offset file holds X = id and Y = -id on separate lines; for id 0 that
                    // gives "-0", and the offsets.txt expectation repeats it as text.
                    File.WriteAllText(Path.Combine(dir, "Placements", string.Format("{0:D6}.txt", id)), id + "\n-" + id + "\n");
                }
            }
            return dir;
        }

        /// <summary>
        /// config.json as btn_save_json writes it; useOffset is the grid's 使用偏移 (是 stores 否).
        /// </summary>
        private static void WriteConfig(string dir, bool gender, params (string start, string output, bool useOffset)[] rows)
        {
            // Every action spans two frames with no skip and one direction; useOffset true maps to
            // ignor_offset 否, so offsets are kept.
            List<ActionsInfo> actions = rows.Select(r => new ActionsInfo
            {
                start = r.start, frame = "2", skip = "0", output = r.output, dir = "1",
                no_act_name = NoActEnum.否, ignor_offset = r.useOffset ? IgnoreOffsetEnum.否 : IgnoreOffsetEnum.是
            }).ToList();
            var jsonObj = new JObject
            {
                {"gender_support", gender ? 1 : 0},
                {"Special_tag", 0},
                {"image_format", 6},
                {"start_img", 0},
                {"type_combobox", 1},
                {"actions", JArray.FromObject(actions)}
            };
            File.WriteAllText(Path.Combine(dir, "config.json"), JsonConvert.SerializeObject(jsonObj, Formatting.Indented) + "\n");
        }

        private static string Md5(string path)
        {
            using (MD5 md5 = MD5.Create())
            {
                // Uppercase hex digest with the dashes removed, used only to compare file
                // contents.
                return System.BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(path))).Replace("-", "");
            }
        }

        [Fact]
        public void SplitCutsActionsIntoFoldersAndKeepsOffsetsOnlyWhereUsed()
        {
            string input = MakeFrames(new[] { 0, 1, 2, 3 }, true);
            // Stand starts at frame 0 and walk at frame 2, two frames each: stand takes 000000 and
            // 000001, walk takes 000002 and 000003.
            WriteConfig(input, false, ("0", "stand", true), ("2", "walk", false));

            string result = new splitImage().RunSplit(input, TestFolder.Create(), out string output, out string noTxt);

            Assert.Equal("执行成功", result);
            Assert.Equal("", noTxt);
            // Output goes into a folder named 0, then one folder per action, with files named
            // after the action, then 0, then the frame's index within the action.
            string stand = Path.Combine(output, "0", "stand");
            string walk = Path.Combine(output, "0", "walk");
            Assert.Equal(Md5(Path.Combine(input, "000001.png")), Md5(Path.Combine(stand, "stand_0_0001.png")));
            Assert.Equal(Md5(Path.Combine(input, "000003.png")), Md5(Path.Combine(walk, "walk_0_0001.png")));
            // Only stand (使用偏移 是) adds "md5, X, Y" entries; walk (使用偏移 否) adds none.
            string[] expected =
            {
                Md5(Path.Combine(stand, "stand_0_0000.png")), "0", "-0",
                Md5(Path.Combine(stand, "stand_0_0001.png")), "1", "-1",
            };
            Assert.Equal(expected, File.ReadAllLines(Path.Combine(output, "offsets.txt")));
        }

        [Fact]
        public void GenderSupportPutsPackPairsIntoMaleAndFemaleFolders()
        {
            // Gender support splits the four frames into pairs: 000000 and 000001 go under 男, and
            // 000002 and 000003 go under 女 as that pack's frames 0 and 1.
            string input = MakeFrames(new[] { 0, 1, 2, 3 }, false);
            WriteConfig(input, true, ("0", "stand", true));

            new splitImage().RunSplit(input, TestFolder.Create(), out string output, out _);

            Assert.Equal(Md5(Path.Combine(input, "000000.png")), Md5(Path.Combine(output, "0", "男", "stand", "stand_0_0000.png")));
            Assert.Equal(Md5(Path.Combine(input, "000003.png")), Md5(Path.Combine(output, "0", "女", "stand", "stand_0_0001.png")));
        }

        [Fact]
        public void ConfigWithoutStartImgOrFormatUsesDefaultsAfterOneThatSetThem()
        {
            // The first run sets image_format 4 and start_img 2; its result is ignored, and it
            // only comes before the second run.
            string input = MakeFrames(new[] { 0, 1, 2, 3, 4, 5, 6, 7 }, false);
            string action = "\"actions\": [{\"start\": \"0\", \"frame\": \"4\", \"skip\": \"0\", \"output\": \"stand\", \"dir\": \"1\"}]";
            File.WriteAllText(Path.Combine(input, "config.json"), "{\"image_format\": 4, \"start_img\": 2, " + action + "}");
            new splitImage().RunSplit(input, TestFolder.Create(), out _, out _);
            // The second config holds only actions, so the naming format and the start frame must
            // fall back to their defaults.
            File.WriteAllText(Path.Combine(input, "config.json"), "{" + action + "}");

            string result = new splitImage().RunSplit(input, TestFolder.Create(), out string output, out _);

            // Default "{0:D6}" names and start 0: packs of four frames begin at 0 and 4.
            Assert.Equal("执行成功", result);
            Assert.Equal(Md5(Path.Combine(input, "000004.png")), Md5(Path.Combine(output, "1", "stand", "stand_0_0000.png")));
            // Eight frames in packs of four fill folders 0 and 1 only.
            Assert.False(Directory.Exists(Path.Combine(output, "2")));
        }

        [Fact]
        public void CropBoxCoversEveryFramesOpaquePixels()
        {
            // Width and height start at 0 and the offsets at 480, beyond the 10×10 frame, so the
            // first frame's opaque box replaces these seed values.
            int width = 0, height = 0, offsetX = 480, offsetY = 480;
            foreach (Point opaque in new[] { new Point(2, 3), new Point(9, 9) })
            {
                Bitmap frame = new Bitmap(10, 10);
                frame.SetPixel(opaque.X, opaque.Y, Color.Red);
                // Each call takes the running box and returns it widened to include this frame's
                // opaque pixels.
                splitImage.GetPngSize(frame, offsetX, offsetY, width, height, out width, out height, out offsetX, out offsetY);
            }

            // Opaque pixels at (2,3) and (9,9) give left 2 and top 3, width 9 − 2 + 1 = 8 and
            // height 9 − 3 + 1 = 7.
            Assert.Equal(new[] { 2, 3, 8, 7 }, new[] { offsetX, offsetY, width, height });
        }

        [Fact]
        public void MissingFrameReportsFailure()
        {
            // Frame 000001 is absent, so the two-frame stand action starting at 0 cannot be
            // filled.
            string input = MakeFrames(new[] { 0, 2 }, false);
            WriteConfig(input, false, ("0", "stand", true));

            string result = new splitImage().RunSplit(input, TestFolder.Create(), out _, out _);

            Assert.Equal("执行失败，导入目录错误", result);
        }
    }
}
