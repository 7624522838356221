using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace WpfApp1
{
	/// <summary>
	/// Shared helpers: remembered folders, paths handed to tools\CallPython.exe, frame renaming,
	/// black-background removal and the little-endian readers of the image archives.
	/// </summary>
	internal static class Util
	{
		/// <summary>
		/// The 配置文件 beside the program that holds the remembered folders, one section a window.
		/// </summary>
		private static readonly string FolderConfigPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FolderPath.ini");

		private static readonly object FolderConfigLock = new object();

		private static readonly List<string> ImageTypes = new List<string> { "png", "bmp", "gif", "jpg", "jpeg" };

		/// <summary>
		/// The folder last saved under window and key, or "" when none was saved.
		/// </summary>
		public static string GetFolderPath(string window, string key)
		{
			lock (FolderConfigLock)
			{
				return new Ini.IniFile(FolderConfigPath).IniReadValue(window, key);
			}
		}

		public static void SaveFolderPath(string window, string key, string path)
		{
			lock (FolderConfigLock)
			{
				new Ini.IniFile(FolderConfigPath).WriteValue(window, key, path);
			}
		}

		/// <summary>
		/// Kills those of a window's started processes that still run, and empties the list. The
		/// windows add and remove their processes under the list's lock.
		/// </summary>
		public static void KillProcesses(List<System.Diagnostics.Process> processes)
		{
			lock (processes)
			{
				foreach (System.Diagnostics.Process p in processes)
				{
					// The child may exit between the check and the kill.
					try { if (!p.HasExited) p.Kill(); } catch (InvalidOperationException) { }
				}
				processes.Clear();
			}
		}

		public static string GetClipboardData()
		{
			return System.Windows.Clipboard.GetText();
		}

		/// <summary>
		/// True when the text holds a character in U+4E00–U+9FA5.
		/// </summary>
		public static bool IsChina(string text)
		{
			return Regex.IsMatch(text, @"[\u4e00-\u9fa5]");
		}

		public static void CreateDir(string path)
		{
			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}
		}

		/// <summary>
		/// Quotes a path that holds spaces, so that it stays one field of the unquoted
		/// "function&amp;&amp;op&amp;&amp;a&amp;&amp;b" argument; the command line drops the quotes again.
		/// </summary>
		public static void setBlank(ref string path)
		{
			if (path.Contains(" "))
			{
				path = "\"" + path + "\"";
			}
		}

		/// <summary>
		/// Renames every numbered file under dir, Placements\*.txt included, to six digits and a
		/// lower-case extension: "12.PNG" becomes "000012.png".
		/// </summary>
		public static void SetDirNameBits(string dir)
		{
			foreach (string file in Directory.GetFiles(dir, "*.*", SearchOption.AllDirectories))
			{
				string[] parts = Path.GetFileName(file).Split('.');
				if (parts.Length != 2 || !int.TryParse(parts[0], out int id))
				{
					continue;
				}
				string target = Path.Combine(Path.GetDirectoryName(file), string.Format("{0:D6}.{1}", id, parts[1].ToLower()));
				if (target != file && !File.Exists(target))
				{
					File.Move(file, target);
				}
			}
		}

		/// <summary>
		/// Copies the tree srcDir into dstDir; images are saved as .png with pure black made
		/// transparent, other files are copied as they are.
		/// </summary>
		public static void WipeBlack(string srcDir, string dstDir)
		{
			CreateDir(dstDir);
			foreach (string file in Directory.GetFiles(srcDir))
			{
				string[] parts = Path.GetFileName(file).Split('.');
				if (parts.Length > 1 && ImageTypes.Contains(parts[1].ToLower()))
				{
					ImageLibraries.WipeBlackImage(file, dstDir, parts[0]);
				}
				else
				{
					File.Copy(file, Path.Combine(dstDir, Path.GetFileName(file)), true);
				}
			}
			foreach (string dir in Directory.GetDirectories(srcDir))
			{
				WipeBlack(dir, Path.Combine(dstDir, Path.GetFileName(dir)));
			}
		}

		/// <summary>
		/// The program's own folder.
		/// </summary>
		public static string getRootPath()
		{
			return AppDomain.CurrentDomain.BaseDirectory;
		}

		public static int readIntLE(Stream stream)
		{
			byte[] bytes = new byte[4];
			stream.Read(bytes, 0, 4);
			return BitConverter.ToInt32(bytes, 0);
		}

		public static int readUnsignedShortLE(Stream stream)
		{
			return stream.ReadByte() | (stream.ReadByte() << 8);
		}

		public static short readShortLE(Stream stream)
		{
			return (short)readUnsignedShortLE(stream);
		}

		public static short getShortByBytes(byte[] bytes, int index)
		{
			return (short)(bytes[index] | (bytes[index + 1] << 8));
		}

		/// <summary>
		/// 256 colours give 8 bits, 65536 give 16, 16777216 give 24.
		/// </summary>
		public static int colorCountToBitCount(int colorCount)
		{
			switch (colorCount)
			{
				case 256:
					return 8;
				case 65536:
					return 16;
				case 16777216:
					return 24;
				default:
					return 32;
			}
		}

		/// <summary>
		/// The bytes of a row of that many bits, padded to whole 4-byte words.
		/// </summary>
		public static int widthBytes(int bits)
		{
			return (bits + 31) / 32 * 4;
		}

		/// <summary>
		/// The padding at the end of a row of width pixels of bitCount bits.
		/// </summary>
		public static int skipBytes(int bitCount, int width)
		{
			return widthBytes(bitCount * width) - (bitCount * width + 7) / 8;
		}

		public static string formatImageName(int index)
		{
			return string.Format("{0:D6}", index);
		}

		/// <summary>
		/// A plain 256-colour table built here, not the game's own palette (none ships with this
		/// code): index bits RRRGGGBB. Columns 1, 2 and 3 hold R, G and B; column 0 is unused.
		/// </summary>
		public static int[,] getPalletes()
		{
			int[,] palletes = new int[256, 4];
			for (int i = 0; i < 256; i++)
			{
				palletes[i, 1] = (i >> 5) * 255 / 7;
				palletes[i, 2] = ((i >> 2) & 7) * 255 / 7;
				palletes[i, 3] = (i & 3) * 255 / 3;
			}
			return palletes;
		}
	}

	/// <summary>
	/// The remembered folders under the names the newer windows use; the store is Util's.
	/// </summary>
	internal static class FolderPathHelper
	{
		public static string GetLastPath(string window, string key)
		{
			return Util.GetFolderPath(window, key);
		}

		public static void SavePath(string window, string key, string path)
		{
			Util.SaveFolderPath(window, key, path);
		}
	}
}
