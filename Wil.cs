/*
 * Reads a .wil image archive and its optional .wix index, and decodes single images on request.
 * The constructor opens the archive at once and reads the image count and color depth. It then
 * builds an offset table, either from the index file or, when that is missing, by walking the
 * records one after another. Each usable record also gets an ImageInfo holding its size and draw
 * offsets. The archive stream stays open, and getTex seeks it to decode one image from 8-bit
 * palette or 16-bit 5-6-5 pixels; getTex and getImageInfo return null when loading failed.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using WpfApp1.tools;

namespace WpfApp1
{
	internal class Wil : ImageLibrary
	{
		public Wil(string path)
		{
			Console.WriteLine(path);
			this.wilPath = path;
			this.wixPath = Path.ChangeExtension(path, ".wix");
			this.loaded = false;
			this.imageCount = 0;
			this.readWil();
		}

		public void readWil()
		{
			try
			{
				this.br_wil = new FileStream(this.wilPath, FileMode.Open, FileAccess.Read, FileShare.Read);
			}
			catch (IOException ex)
			{
				// An IOException, which includes a missing file, is reported and leaves loaded
				// false, so later getTex and getImageInfo calls return null.
				System.Windows.Forms.MessageBox.Show(ex.Message, "错误提示", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
				return;
			}
			bool noIndexFile = false;
			if (!File.Exists(this.wixPath))
			{
				noIndexFile = true;
			}
			byte[] header = new byte[44];
			this.br_wil.Read(header, 0, 44);
			Encoding.Default.GetString(header);
			// The image count and color count follow the 44-byte header as little-endian ints.
			this.imageCount = Util.readIntLE(this.br_wil);
			// One extra slot holds the file length, so the size of image i is offsetList[i + 1] -
			// offsetList[i]. For example, with 3 images in a 5000-byte file, offsetList[3] is
			// 5000.
			this.offsetList = new int[this.imageCount + 1];
			this.offsetList[this.imageCount] = (int)this.br_wil.Length;
			this.bitCount = Util.colorCountToBitCount(Util.readIntLE(this.br_wil));
			if (this.bitCount == 8)
			{
				this.br_wil.Seek(4L, SeekOrigin.Begin);
			}
			if (!noIndexFile)
			{
				this.br_wix = new FileStream(this.wixPath, FileMode.Open, FileAccess.Read, FileShare.Read);
				// The index count follows the index file's own 44-byte header and is followed by
				// one int offset per image.
				this.br_wix.Seek(44L, SeekOrigin.Begin);
				int indexCount = Util.readIntLE(this.br_wix);
				for (int i = 0; i < indexCount; i++)
				{
					this.offsetList[i] = Util.readIntLE(this.br_wix);
				}
				this.br_wix.Close();
			}
			else
			{
				this.imageInfos = new ImageInfo[this.imageCount];
				// Without an index, records are found by walking forward from byte 1080. Each
				// record has an 8-byte header of width, height, x offset and y offset, followed by
				// its pixel rows.
				int recordOffset = 1080;
				if (this.bitCount == 8)
				{
					int j = 0;
					while (j < this.imageCount)
					{
						this.offsetList[j] = recordOffset;
						// When a header would run past the end of the file, the entry is null and
						// recordOffset stops advancing, so every later entry gets the same offset
						// and is null too.
						if (recordOffset + 9 > (int)this.br_wil.Length)
						{
							this.imageInfos[j] = null;
						}
						else
						{
							this.br_wil.Seek(recordOffset, SeekOrigin.Begin);
							short width = (short)Util.readUnsignedShortLE(this.br_wil);
							short height = (short)Util.readUnsignedShortLE(this.br_wil);
							recordOffset += 8;
							// A 1x1 record marks an empty slot. It is skipped with one trailing
							// byte here (four in the other branch) and gets no ImageInfo.
							if (width == 1 && height == 1)
							{
								recordOffset++;
								this.imageInfos[j] = null;
							}
							else
							{
								ImageInfo info = new ImageInfo();
								info.setColorBit((byte)this.bitCount);
								info.setWidth(width);
								info.setHeight(height);
								info.setOffsetX(Util.readShortLE(this.br_wil));
								info.setOffsetY(Util.readShortLE(this.br_wil));
								this.imageInfos[j] = info;
								// The pixel bytes are Util.widthBytes of the row's bit width times
								// the height. For example, an 8-bit image 30 wide and 20 high adds
								// widthBytes(240) * 20.
								recordOffset += Util.widthBytes(this.bitCount * width) * height;
							}
						}
						j++;
					}
					this.loaded = true;
				}
				else
				{
					int k = 0;
					while (k < this.imageCount)
					{
						this.offsetList[k] = recordOffset;
						if (recordOffset + 12 > (int)this.br_wil.Length)
						{
							this.imageInfos[k] = null;
						}
						else
						{
							this.br_wil.Seek(recordOffset, SeekOrigin.Begin);
							short width2 = (short)Util.readUnsignedShortLE(this.br_wil);
							short height2 = (short)Util.readUnsignedShortLE(this.br_wil);
							recordOffset += 8;
							if (width2 == 1 && height2 == 1)
							{
								recordOffset += 4;
								this.imageInfos[k] = null;
							}
							else
							{
								ImageInfo info = new ImageInfo();
								info.setColorBit((byte)this.bitCount);
								info.setWidth(width2);
								info.setHeight(height2);
								info.setOffsetX(Util.readShortLE(this.br_wil));
								info.setOffsetY(Util.readShortLE(this.br_wil));
								this.imageInfos[k] = info;
								recordOffset += Util.widthBytes(this.bitCount * width2) * height2;
							}
						}
						k++;
					}
					this.loaded = true;
				}
				return;
			}
			this.imageInfos = new ImageInfo[this.imageCount];
			for (int l = 0; l < this.imageCount; l++)
			{
				int offset = this.offsetList[l];
				if (offset + 9 > (int)this.br_wil.Length)
				{
					this.imageInfos[l] = null;
				}
				else
				{
					// Entries with fewer than 2 data bytes after the 8-byte header are treated as
					// empty. For example, offsets 1000 and 1009 leave 1 byte, so that entry gets
					// null.
					int dataSize = this.offsetList[l + 1] - offset - 8;
					if (dataSize < 2)
					{
						this.imageInfos[l] = null;
					}
					else
					{
						ImageInfo info = new ImageInfo();
						info.setColorBit((byte)this.bitCount);
						this.br_wil.Seek(offset, SeekOrigin.Begin);
						info.setWidth((short)Util.readUnsignedShortLE(this.br_wil));
						info.setHeight((short)Util.readUnsignedShortLE(this.br_wil));
						info.setOffsetX(Util.readShortLE(this.br_wil));
						info.setOffsetY(Util.readShortLE(this.br_wil));
						this.imageInfos[l] = info;
					}
				}
			}
			this.loaded = true;
		}

		public override Texture getTex(int index)
		{
			if (!this.loaded)
			{
				return null;
			}
			if (index < 0)
			{
				return null;
			}
			if (index >= this.imageCount)
			{
				return null;
			}
			if (this.imageInfos[index] == null)
			{
				return null;
			}
			ImageInfo imageInfo = this.imageInfos[index];
			byte[] data = null;
			int[,] palletes = Util.getPalletes();
			if (data == null)
			{
				// Data starts after the 8-byte record header and runs up to the next offset. The
				// stream is shared by all calls, so it is repositioned on every call.
				this.br_wil.Seek(this.offsetList[index] + 8, SeekOrigin.Begin);
				int dataSize = this.offsetList[index + 1] - this.offsetList[index] - 8;
				data = new byte[dataSize];
				for (int i = 0; i < dataSize; i++)
				{
					data[i] = (byte)this.br_wil.ReadByte();
				}
				// A single data byte yields a 1x1 texture built from that palette entry.
				if (data.Length == 1)
				{
					return new Texture(new byte[]
					{
						(byte)palletes[data[0] & 255, 3],
						(byte)palletes[data[0] & 255, 2],
						(byte)palletes[data[0] & 255, 1]
					}, 1, 1, false);
				}
			}
			byte[] pixels = new byte[imageInfo.getWidth() * imageInfo.getHeight() * 3];
			if (this.bitCount == 8)
			{
				int srcPos = 0;
				// Source rows are read into output rows from the last to the first, so the first
				// row read fills the bottom of the texture. Before each row, srcPos advances by
				// Util.skipBytes for the row width.
				int row = imageInfo.getHeight() - 1;
				while (row >= 0)
				{
					for (int j = 0; j < imageInfo.getWidth(); j++)
					{
						if (j == 0)
						{
							srcPos += Util.skipBytes(8, imageInfo.getWidth());
						}
						int dst = (j + row * imageInfo.getWidth()) * 3;
						int src = srcPos++;
						pixels[dst] = (byte)palletes[data[src] & 255, 3];
						pixels[dst + 1] = (byte)palletes[data[src] & 255, 2];
						pixels[dst + 2] = (byte)palletes[data[src] & 255, 1];
					}
					row--;
				}
			}
			else if (this.bitCount == 16)
			{
				int srcPos = 0;
				int row = imageInfo.getHeight() - 1;
				while (row >= 0)
				{
					for (int k = 0; k < imageInfo.getWidth(); k++)
					{
						if (k == 0)
						{
							srcPos += Util.skipBytes(16, imageInfo.getWidth());
						}
						short shortByBytes = Util.getShortByBytes(data, srcPos);
						// 5-6-5 unpacking shifts each field into the top of a byte, leaving the
						// low bits zero. For example, 0xFFFF gives red 248, green 252 and blue
						// 248.
						byte red = (byte)((shortByBytes & 63488) >> 8);
						byte green = (byte)((shortByBytes & 2016) >> 3);
						byte blue = (byte)((shortByBytes & 31) << 3);
						int dst = (k + row * imageInfo.getWidth()) * 3;
						// Output bytes are written as blue, green, red.
						pixels[dst] = blue;
						pixels[dst + 1] = green;
						pixels[dst + 2] = red;
						srcPos += 2;
					}
					row--;
				}
			}
			// For any bit depth other than 8 or 16, the buffer stays all zero, so a black image of
			// the right size is returned.
			return new Texture(pixels, imageInfo.getWidth(), imageInfo.getHeight(), false);
		}

		public override bool isLoaded()
		{
			return this.loaded;
		}

		public override int getImageCount()
		{
			return this.imageCount;
		}

		public int getBitCount()
		{
			return this.bitCount;
		}

		public ImageInfo[] getImageInfos()
		{
			return this.imageInfos;
		}

		/// <summary>
		/// Returns null for a failed load, for an index outside 0..imageCount-1, or for an empty
		/// slot.
		/// </summary>
		public override ImageInfo getImageInfo(int index)
		{
			if (!this.loaded)
			{
				return null;
			}
			if (index < 0)
			{
				return null;
			}
			if (index >= this.imageCount)
			{
				return null;
			}
			return this.imageInfos[index];
		}

		private string wilPath;

		private string wixPath;

		private bool loaded;

		private int imageCount;

		private ImageInfo imageInfo;

		/// <summary>
		/// Kept open after readWil for use by getTex. The .wix stream is closed once its offsets
		/// are read.
		/// </summary>
		private FileStream br_wil;

		private FileStream br_wix;

		private int bitCount;

		private ImageInfo[] imageInfos;

		private int[] offsetList;
	}
}
