/*
 * Reads a .wzl archive's index and headers once, in the constructor, and decodes single images on
 * request. readWzl first loads every slot offset from the .wzx, then reads each record's 16-byte
 * header from the .wzl into an ImageInfo. getTex reopens the .wzl for each call, seeks past the
 * record's header, reads either the compressed length or one image of stride-padded rows, inflates
 * the data when needed and turns the bottom-up rows into top-down 3-byte pixels. When either file
 * is missing, nothing is read: isLoaded stays false and the count is 0.
 */
using System;
using System.IO;
using Ionic.Zlib;

namespace WpfApp1.tools
{
    /// <summary>
    /// Reads a .wzl image archive through its .wzx index: a 44-byte title, an image count and one
    /// offset a slot (0 for an empty slot). Each record is a 16-byte header (pixel format 3 =
    /// 8-bit or 5 = 16-bit, compression flag, 2 reserved bytes, width, height, offset X, offset Y,
    /// data length), then the rows bottom-up, zlib-compressed when the length is not 0.
    /// </summary>
    internal class Wzl : ImageLibrary
    {
        private readonly string wzlPath;

        private bool loaded;

        private int[] offsetList = new int[0];

        /// <summary>
        /// Empty arrays rather than null, so a missing file gives a count of 0 and every
        /// getImageInfo call returns null.
        /// </summary>
        private ImageInfo[] imageInfos = new ImageInfo[0];

        public Wzl(string path)
        {
            this.wzlPath = path;
            this.readWzl(Path.ChangeExtension(path, ".wzx"));
        }

        private void readWzl(string wzxPath)
        {
            if (!File.Exists(this.wzlPath) || !File.Exists(wzxPath))
            {
                return;
            }
            using (FileStream wzx = new FileStream(wzxPath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                wzx.Seek(44L, SeekOrigin.Begin);
                // The image count sits at byte 44, right after the title, and that many
                // little-endian offsets follow it.
                this.offsetList = new int[Util.readIntLE(wzx)];
                for (int i = 0; i < this.offsetList.Length; i++)
                {
                    this.offsetList[i] = Util.readIntLE(wzx);
                }
            }
            this.imageInfos = new ImageInfo[this.offsetList.Length];
            using (FileStream wzl = new FileStream(this.wzlPath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                for (int i = 0; i < this.offsetList.Length; i++)
                {
                    // Offset 0 marks an empty slot, and a header that would run past the end of
                    // the file is skipped too; either way the slot's info stays null.
                    if (this.offsetList[i] == 0 || this.offsetList[i] + 16 > wzl.Length)
                    {
                        continue;
                    }
                    wzl.Seek(this.offsetList[i], SeekOrigin.Begin);
                    ImageInfo info = new ImageInfo();
                    // Format byte 5 means 16-bit; any other value is read as 8-bit.
                    info.setColorBit((byte)(wzl.ReadByte() == 5 ? 16 : 8));
                    // Skips the compression flag and the two reserved bytes; compression is
                    // decided from the length field instead.
                    wzl.Seek(3L, SeekOrigin.Current);
                    info.setWidth(Util.readUnsignedShortLE(wzl));
                    info.setHeight(Util.readUnsignedShortLE(wzl));
                    info.setOffsetX(Util.readShortLE(wzl));
                    info.setOffsetY(Util.readShortLE(wzl));
                    info.setLength(Util.readIntLE(wzl));
                    info.wzlCompressed = info.getLength() != 0;
                    this.imageInfos[i] = info;
                }
            }
            this.loaded = true;
        }

        public override int getImageCount()
        {
            return this.imageInfos.Length;
        }

        public override ImageInfo getImageInfo(int index)
        {
            // Indexes out of range and empty slots both give null, which getTex passes back as
            // null.
            return index >= 0 && index < this.imageInfos.Length ? this.imageInfos[index] : null;
        }

        /// <summary>
        /// Decodes one image as Wil.getTex does: 8-bit through the palette, 16-bit as 5-6-5.
        /// </summary>
        public override Texture getTex(int index)
        {
            ImageInfo info = this.getImageInfo(index);
            if (info == null)
            {
                return null;
            }
            int width = info.getWidth();
            int height = info.getHeight();
            int bits = info.getColorBit();
            // Bytes per stored row, from Util.widthBytes; indexing each row by stride skips any
            // padding that follows its pixels.
            int stride = Util.widthBytes(bits * width);
            byte[] data;
            using (FileStream wzl = new FileStream(this.wzlPath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                wzl.Seek(this.offsetList[index] + 16, SeekOrigin.Begin);
                // A plain record's length is 0, so its size comes from the header instead: stride
                // × height bytes.
                data = new byte[info.wzlCompressed ? info.getLength() : stride * height];
                wzl.Read(data, 0, data.Length);
            }
            if (info.wzlCompressed)
            {
                data = ZlibStream.UncompressBuffer(data);
            }
            int[,] palletes = Util.getPalletes();
            byte[] pixels = new byte[width * height * 3];
            for (int y = 0; y < height; y++)
            {
                // Stored rows run bottom-up, so output row y reads stored row height − 1 − y; with
                // height 2, output row 0 reads the second stored row.
                int src = (height - 1 - y) * stride;
                for (int x = 0; x < width; x++)
                {
                    int dst = (y * width + x) * 3;
                    if (bits == 8)
                    {
                        int color = data[src + x];
                        pixels[dst] = (byte)palletes[color, 3];
                        pixels[dst + 1] = (byte)palletes[color, 2];
                        pixels[dst + 2] = (byte)palletes[color, 1];
                    }
                    else
                    {
                        int color = (ushort)Util.getShortByBytes(data, src + x * 2);
                        // The 5-6-5 value is expanded into bytes in blue, green, red order: 0xF800
                        // gives 0, 0, 0xF8, and grey 0x8410 gives 0x80 for each byte.
                        pixels[dst] = (byte)((color & 31) << 3);
                        pixels[dst + 1] = (byte)((color & 2016) >> 3);
                        pixels[dst + 2] = (byte)((color & 63488) >> 8);
                    }
                }
            }
            return new Texture(pixels, width, height, false);
        }

        public override bool isLoaded()
        {
            return this.loaded;
        }
    }
}
