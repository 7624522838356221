using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using WpfApp1.tools;

namespace WpfApp1
{
	/// <summary>
	/// Reads a .wil image archive and, when one exists, the .wix index with the same base name. The
	/// .wil stream stays open after loading because getTex reads pixel data from it on demand.
	/// </summary>
	internal class Wil : ImageLibrary
	{
		public Wil(string path)
		{
			Console.WriteLine(path);
			this.wilPath = path;
			this.wixPath = Path.ChangeExtension(path, ".wix");
			this.loaded = false;
			this.imageCount = 0;
			// Loading happens here. If the .wil cannot be opened, loaded stays false and every
			// later lookup returns null.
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
				System.Windows.Forms.MessageBox.Show(ex.Message, "错误提示", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
				return;
			}
			bool flag = false;
			if (!File.Exists(this.wixPath))
			{
				flag = true;
			}
			byte[] array = new byte[44];
			this.br_wil.Read(array, 0, 44);
			Encoding.Default.GetString(array);
			this.imageCount = Util.readIntLE(this.br_wil);
			// There is one slot more than there are images. The last slot holds the file length,
			// so an image's byte size is always the next offset minus its own.
			this.offsetList = new int[this.imageCount + 1];
			this.offsetList[this.imageCount] = (int)this.br_wil.Length;
			this.bitCount = Util.colorCountToBitCount(Util.readIntLE(this.br_wil));
			if (this.bitCount == 8)
			{
				this.br_wil.Seek(4L, SeekOrigin.Begin);
			}
			// With an index file, offsets come from it. Without one, the archive is walked record
			// by record starting at byte 1080.
			if (!flag)
			{
				this.br_wix = new FileStream(this.wixPath, FileMode.Open, FileAccess.Read, FileShare.Read);
				// The index also starts with a 44-byte header, then an entry count, then that many
				// little-endian offsets.
				this.br_wix.Seek(44L, SeekOrigin.Begin);
				int num = Util.readIntLE(this.br_wix);
				for (int i = 0; i < num; i++)
				{
					this.offsetList[i] = Util.readIntLE(this.br_wix);
				}
				this.br_wix.Close();
			}
			else
			{
				this.imageInfos = new ImageInfo[this.imageCount];
				// Each record is an 8-byte header (width, height, offset X, offset Y) followed by
				// its pixel data.
				int num2 = 1080;
				if (this.bitCount == 8)
				{
					int j = 0;
					while (j < this.imageCount)
					{
						this.offsetList[j] = num2;
						// Fewer than 9 bytes left cannot hold a header plus data. The slot stays
						// null but still gets an offset.
						if (num2 + 9 > (int)this.br_wil.Length)
						{
							this.imageInfos[j] = null;
						}
						else
						{
							this.br_wil.Seek((long)num2, SeekOrigin.Begin);
							short width = (short)Util.readUnsignedShortLE(this.br_wil);
							short height = (short)Util.readUnsignedShortLE(this.br_wil);
							num2 += 8;
							// A 1x1 record is a placeholder with one pixel byte. It is stepped
							// over and left null.
							if (width == 1 && height == 1)
							{
								num2++;
								this.imageInfos[j] = null;
							}
							else
							{
								ImageInfo info = new ImageInfo();
								info.setColorBit((byte)this.bitCount);
								info.setWidth(width);
								info.setHeight(height);
								info.setOffsetX((short)Util.readShortLE(this.br_wil));
								info.setOffsetY((short)Util.readShortLE(this.br_wil));
								this.imageInfos[j] = info;
								// Steps past the pixel block, whose size is Util.widthBytes of the
								// row's bit length times the height.
								num2 += Util.widthBytes(this.bitCount * (int)width) * (int)height;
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
						this.offsetList[k] = num2;
						// This is the same walk as above, except a placeholder here carries 4
						// pixel bytes, so the minimum record is 12 bytes.
						if (num2 + 12 > (int)this.br_wil.Length)
						{
							this.imageInfos[k] = null;
						}
						else
						{
							this.br_wil.Seek((long)num2, SeekOrigin.Begin);
							short width2 = (short)Util.readUnsignedShortLE(this.br_wil);
							short height2 = (short)Util.readUnsignedShortLE(this.br_wil);
							num2 += 8;
							if (width2 == 1 && height2 == 1)
							{
								num2 += 4;
								this.imageInfos[k] = null;
							}
							else
							{
								ImageInfo info = new ImageInfo();
								info.setColorBit((byte)this.bitCount);
								info.setWidth(width2);
								info.setHeight(height2);
								info.setOffsetX((short)Util.readShortLE(this.br_wil));
								info.setOffsetY((short)Util.readShortLE(this.br_wil));
								this.imageInfos[k] = info;
								num2 += Util.widthBytes(this.bitCount * (int)width2) * (int)height2;
							}
						}
						k++;
					}
					this.loaded = true;
				}
				return;
			}
			// Only reached with an index file. Headers are read at the indexed offsets instead of
			// being walked.
			this.imageInfos = new ImageInfo[this.imageCount];
			for (int l = 0; l < this.imageCount; l++)
			{
				int num4 = this.offsetList[l];
				if (num4 + 9 > (int)this.br_wil.Length)
				{
					this.imageInfos[l] = null;
				}
				else
				{
					// This is the pixel-data size between this offset and the next. Under 2 bytes
					// is treated as no image.
					int num5 = this.offsetList[l + 1] - num4 - 8;
					if (num5 < 2)
					{
						this.imageInfos[l] = null;
					}
					else
					{
						ImageInfo info = new ImageInfo();
						info.setColorBit((byte)this.bitCount);
						this.br_wil.Seek((long)num4, SeekOrigin.Begin);
						info.setWidth((short)Util.readUnsignedShortLE(this.br_wil));
						info.setHeight((short)Util.readUnsignedShortLE(this.br_wil));
						info.setOffsetX((short)Util.readShortLE(this.br_wil));
						info.setOffsetY((short)Util.readShortLE(this.br_wil));
						this.imageInfos[l] = info;
					}
				}
			}
			this.loaded = true;
		}

		/// <summary>
		/// Decodes one image into a buffer with 3 bytes per pixel. All calls share the open
		/// stream's position, so they must not run concurrently.
		/// </summary>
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
			byte[] array = null;
			int[,] palletes = Util.getPalletes();
			if (array == null)
			{
				this.br_wil.Seek((long)(this.offsetList[index] + 8), SeekOrigin.Begin);
				int num = this.offsetList[index + 1] - this.offsetList[index] - 8;
				array = new byte[num];
				for (int i = 0; i < num; i++)
				{
					array[i] = (byte)this.br_wil.ReadByte();
				}
				// A single data byte is rendered as one palette colour at 1x1.
				if (array.Length == 1)
				{
					return new Texture(new byte[]
					{
						(byte)palletes[(int)array[0] & 255, 3],
						(byte)palletes[(int)array[0] & 255, 2],
						(byte)palletes[(int)array[0] & 255, 1]
					}, 1, 1, false);
				}
			}
			byte[] array2 = new byte[imageInfo.getWidth() * imageInfo.getHeight() * 3];
			if (this.bitCount == 8)
			{
				int num2 = 0;
				// Rows are stored bottom-up, so the output row index counts down from the last
				// row.
				int num3 = (int)imageInfo.getHeight() - 1;
				while (num3 >= 0)
				{
					for (int j = 0; j < (int)imageInfo.getWidth(); j++)
					{
						if (j == 0)
						{
							// Each source row begins after the padding that Util.skipBytes reports
							// for this width.
							num2 += Util.skipBytes(8, (int)imageInfo.getWidth());
						}
						int num4 = (j + num3 * (int)imageInfo.getWidth()) * 3;
						int num5 = num2++;
						array2[num4] = (byte)palletes[(int)array[num5] & 255, 3];
						array2[num4 + 1] = (byte)palletes[(int)array[num5] & 255, 2];
						array2[num4 + 2] = (byte)palletes[(int)array[num5] & 255, 1];
					}
					num3--;
				}
			}
			else if (this.bitCount == 16)
			{
				byte[] array3 = array;
				int num6 = 0;
				int num7 = (int)imageInfo.getHeight() - 1;
				while (num7 >= 0)
				{
					for (int k = 0; k < (int)imageInfo.getWidth(); k++)
					{
						if (k == 0)
						{
							num6 += Util.skipBytes(16, (int)imageInfo.getWidth());
						}
						short shortByBytes = Util.getShortByBytes(array3, num6);
						// Splits a 5-6-5 pixel into three 8-bit values. For example, 0xFFFF gives
						// 0xF8, 0xFC and 0xF8, and the low field is stored first.
						byte b = (byte)(((int)shortByBytes & 63488) >> 8);
						byte b2 = (byte)(((int)shortByBytes & 2016) >> 3);
						byte b3 = (byte)(((int)shortByBytes & 31) << 3);
						int num8 = (k + num7 * (int)imageInfo.getWidth()) * 3;
						array2[num8] = b3;
						array2[num8 + 1] = b2;
						array2[num8 + 2] = b;
						num6 += 2;
					}
					num7--;
				}
			}
			// Only 8- and 16-bit data are decoded. Any other depth returns an all-zero buffer.
			return new Texture(array2, (int)imageInfo.getWidth(), (int)imageInfo.getHeight(), false);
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

		private FileStream br_wil;

		private FileStream br_wix;

		private int bitCount;

		private ImageInfo[] imageInfos;

		private int[] offsetList;
	}
}
