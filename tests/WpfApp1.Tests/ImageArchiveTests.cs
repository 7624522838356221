using System.Drawing;
using System.IO;
using Ionic.Zlib;
using Xunit;

namespace WpfApp1.Tests
{
    public class ImageArchiveTests
    {
        // 5-6-5 pixels: red, green, blue and grey. The widths (2 at 16 bits, 4 at 8) leave the
        // stored rows unpadded: Wil skips a row's padding before its pixels, Wzl after them.
        private const short Red = unchecked((short)0xF800), Green = 0x07E0, Blue = 0x001F, Grey = unchecked((short)0x8410);

        [Fact]
        public void ExportWilWritesSixteenBitImagesThroughTheWixIndex()
        {
            string dir = TestFolder.Create();
            // Title, count 2, 65536 colours; record 0 at 52 is 2×2 at offset -3,5 with its rows
            // bottom-up; slot 1 points at the end of the file, so it holds no image.
            File.WriteAllBytes(Path.Combine(dir, "a.wil"), Bytes(w =>
            {
                w.Write(new byte[44]); w.Write(2); w.Write(65536);
                Header(w, 2, 2, -3, 5);
                Pixels(w);
            }));
            File.WriteAllBytes(Path.Combine(dir, "a.wix"), Bytes(w => { w.Write(new byte[44]); w.Write(2); w.Write(52); w.Write(68); }));

            string lib = Export(dir, "a.wil");
            AssertSquare(lib, "-3", "5");
            AssertImage(lib, "000001", new Size(1, 1), new[] { "0", "0" });
        }

        [Fact]
        public void ExportWzlWritesCompressedAndPlainImagesAndEmptySlots()
        {
            string dir = TestFolder.Create();
            byte[] packed = ZlibStream.CompressBuffer(Bytes(Pixels));
            // Slot 0: 16-bit 2×2, zlib-compressed; slot 1: empty (offset 0); slot 2: 8-bit 4×1 stored
            // plain (length 0), palette indexes RRRGGGBB.
            File.WriteAllBytes(Path.Combine(dir, "b.wzl"), Bytes(w =>
            {
                w.Write(new byte[64]);
                w.Write((byte)5); w.Write((byte)1); w.Write((short)0);
                Header(w, 2, 2, 7, -2); w.Write(packed.Length); w.Write(packed);
                w.Write((byte)3); w.Write(new byte[3]);
                Header(w, 4, 1, 1, 1); w.Write(0); w.Write(new byte[] { 0xE0, 0x1C, 0x03, 0xFF });
            }));
            File.WriteAllBytes(Path.Combine(dir, "b.wzx"), Bytes(w =>
            {
                w.Write(new byte[44]); w.Write(3); w.Write(64); w.Write(0); w.Write(80 + packed.Length);
            }));

            string lib = Export(dir, "b.wzl");
            AssertSquare(lib, "7", "-2");
            AssertImage(lib, "000001", new Size(1, 1), new[] { "0", "0" });
            AssertImage(lib, "000002", new Size(4, 1), new[] { "1", "1" },
                Color.FromArgb(255, 0, 0), Color.FromArgb(0, 255, 0), Color.FromArgb(0, 0, 255), Color.FromArgb(255, 255, 255));
        }

        /// <summary>
        /// Exports the archive as the 导出wil job does, under a library name no other test uses.
        /// </summary>
        private static string Export(string dir, string file)
        {
            ImageLibraries.exportWil(dir, "out", ImageLibraries.get("ImageArchiveTests " + file, Path.Combine(dir, file)));
            return dir + "\\out";
        }

        /// <summary>
        /// Image 0 is the 2×2 of Pixels: red, green over blue, grey.
        /// </summary>
        private static void AssertSquare(string lib, string x, string y)
        {
            AssertImage(lib, "000000", new Size(2, 2), new[] { x, y },
                Color.FromArgb(0xF8, 0, 0), Color.FromArgb(0, 0xFC, 0), Color.FromArgb(0, 0, 0xF8), Color.FromArgb(0x80, 0x80, 0x80));
        }

        /// <summary>
        /// The exported image's size and pixels (row by row, top first) and its placement lines.
        /// </summary>
        private static void AssertImage(string lib, string name, Size size, string[] placement, params Color[] pixels)
        {
            using (Bitmap image = new Bitmap(lib + "\\" + name + ".bmp"))
            {
                Assert.Equal(size, image.Size);
                for (int i = 0; i < pixels.Length; i++)
                {
                    Assert.Equal(pixels[i], image.GetPixel(i % size.Width, i / size.Width));
                }
            }
            Assert.Equal(placement, File.ReadAllLines(lib + "\\Placements\\" + name + ".txt"));
        }

        /// <summary>
        /// A 2×2 of 5-6-5 pixels, rows bottom-up: blue, grey, then red, green.
        /// </summary>
        private static void Pixels(BinaryWriter w)
        {
            w.Write(Blue); w.Write(Grey); w.Write(Red); w.Write(Green);
        }

        private static void Header(BinaryWriter w, short width, short height, short x, short y)
        {
            w.Write(width); w.Write(height); w.Write(x); w.Write(y);
        }

        private static byte[] Bytes(System.Action<BinaryWriter> write)
        {
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter w = new BinaryWriter(stream))
            {
                write(w);
                w.Flush();
                return stream.ToArray();
            }
        }
    }
}
