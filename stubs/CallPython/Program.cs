// Plain stand-in for the CallPython tool, not the real one: no texture packer, ETC encoder or
// asset builder. It does plain file work so that the windows' jobs run end to end.
// Argument: "function&&<op>&&<field>&&..." (a path with spaces comes quoted, the quotes dropped by
// the command line). Success is no output on stderr.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;

namespace CallPython
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            try
            {
                // Joining the pieces back keeps a field whole if a space reached the command line.
                string[] f = string.Join(" ", args).Split(new[] { "&&" }, StringSplitOptions.None);
                if (f.Length < 4 || f[0] != "function")
                    throw new ArgumentException("expected function&&<op>&&<fields...>");
                switch (f[1])
                {
                    case "Packer":
                        if (f.Length < 5) throw new ArgumentException("Packer needs name, input, output");
                        Pack(f[2], f[3], f[4]);
                        break;
                    case "PngGzip":
                        Gzip(f[2], f[3]);
                        break;
                    case "pngToEtc2":
                        PngToEtc2(f[2], f[3]);
                        break;
                    case "gen_assets_dev":
                    case "gmassets_hot_res":
                        CopyTree(f[2], f[3]);
                        Console.WriteLine("copied " + f[2] + " -> " + f[3]);
                        break;
                    default:
                        throw new ArgumentException("unknown function " + f[1]);
                }
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("CallPython stand-in: " + e.Message);
                return 1;
            }
        }

        private static IEnumerable<string> Pngs(string dir)
        {
            return Directory.GetFiles(dir, "*", SearchOption.AllDirectories)
                .Where(p => p.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                .OrderBy(p => p, StringComparer.Ordinal);
        }

        private static string Rel(string root, string path)
        {
            return path.Substring(root.TrimEnd('\\', '/').Length + 1).Replace('\\', '/');
        }

        /// <summary>Places the PNGs left to right (a new row past 4096 px) in name.png and writes
        /// name.plist with a frames dict keyed by file name, each offset {0,0}.</summary>
        private static void Pack(string name, string input, string output)
        {
            var files = Pngs(input).ToList();
            if (files.Count == 0) throw new IOException("no png files in " + input);
            var images = files.Select(p => { using (var i = Image.FromFile(p)) return new Bitmap(i); }).ToList();
            var rects = new List<Rectangle>();
            int x = 0, y = 0, rowH = 0, width = 0;
            foreach (var img in images)
            {
                if (x > 0 && x + img.Width > 4096) { x = 0; y += rowH; rowH = 0; }
                rects.Add(new Rectangle(x, y, img.Width, img.Height));
                x += img.Width;
                rowH = Math.Max(rowH, img.Height);
                width = Math.Max(width, x);
            }
            int height = y + rowH;
            Directory.CreateDirectory(output);
            using (var sheet = new Bitmap(width, height, PixelFormat.Format32bppArgb))
            {
                using (var g = Graphics.FromImage(sheet))
                {
                    g.Clear(Color.Transparent);
                    for (int i = 0; i < images.Count; i++)
                        g.DrawImage(images[i], rects[i]);
                }
                sheet.Save(Path.Combine(output, name + ".png"), ImageFormat.Png);
            }
            images.ForEach(i => i.Dispose());

            var frames = new XElement("dict");
            for (int i = 0; i < files.Count; i++)
            {
                Rectangle r = rects[i];
                frames.Add(new XElement("key", Rel(input, files[i])), new XElement("dict",
                    new XElement("key", "frame"), new XElement("string", $"{{{{{r.X},{r.Y}}},{{{r.Width},{r.Height}}}}}"),
                    new XElement("key", "offset"), new XElement("string", "{0,0}"),
                    new XElement("key", "rotated"), new XElement("false"),
                    new XElement("key", "sourceColorRect"), new XElement("string", $"{{{{0,0}},{{{r.Width},{r.Height}}}}}"),
                    new XElement("key", "sourceSize"), new XElement("string", $"{{{r.Width},{r.Height}}}")));
            }
            var metadata = new XElement("dict",
                new XElement("key", "format"), new XElement("integer", 2),
                new XElement("key", "realTextureFileName"), new XElement("string", name + ".png"),
                new XElement("key", "size"), new XElement("string", $"{{{width},{height}}}"),
                new XElement("key", "textureFileName"), new XElement("string", name + ".png"));
            var plist = new XElement("plist", new XAttribute("version", "1.0"),
                new XElement("dict", new XElement("key", "frames"), frames, new XElement("key", "metadata"), metadata));
            new XDocument(new XDeclaration("1.0", "UTF-8", null), plist).Save(Path.Combine(output, name + ".plist"));
            Console.WriteLine("packed " + files.Count + " png into " + Path.Combine(output, name + ".png"));
        }

        private static void Gzip(string file, string destination)
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(destination));
            Directory.CreateDirectory(dir);
            using (var src = File.OpenRead(file))
            using (var dst = File.Create(destination))
            using (var gz = new GZipStream(dst, CompressionMode.Compress))
                src.CopyTo(gz);
        }

        /// <summary>Copies each PNG to the same relative place under output, printing the
        /// "png file count:N" and "convertPng name" lines the window counts.</summary>
        private static void PngToEtc2(string input, string output)
        {
            var files = Pngs(input).ToList();
            Console.WriteLine("png file count:" + files.Count);
            foreach (string file in files)
            {
                string target = Path.Combine(output, Rel(input, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
                Console.WriteLine("convertPng " + Path.GetFileNameWithoutExtension(file));
            }
        }

        private static void CopyTree(string src, string dst)
        {
            Directory.CreateDirectory(dst);
            foreach (string file in Directory.GetFiles(src))
                File.Copy(file, Path.Combine(dst, Path.GetFileName(file)), true);
            foreach (string dir in Directory.GetDirectories(src))
                CopyTree(dir, Path.Combine(dst, Path.GetFileName(dir)));
        }
    }
}
