using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Ini
{
	/// <summary>
	/// A UTF-8 .ini file of [section] headers and key=value lines, read and written in managed
	/// code. Section names and keys are compared trimmed.
	/// </summary>
	public class IniFile
	{
		private readonly string path;

		public IniFile(string path)
		{
			this.path = path;
		}

		public string IniReadValue(string section, string key)
		{
			return IniReadValue(section, key, "");
		}

		/// <summary>
		/// The value of key in section, or def when the file, the section or the key is missing.
		/// </summary>
		public string IniReadValue(string section, string key, string def)
		{
			List<string> lines = ReadLines();
			int index = FindKey(lines, section.Trim(), key.Trim(), out _);
			return index < 0 ? def : lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
		}

		/// <summary>
		/// Sets key in section, adding the section and the file when they are missing; other
		/// sections and keys are kept.
		/// </summary>
		public void WriteValue(string section, string key, string value)
		{
			List<string> lines = ReadLines();
			string line = key.Trim() + "=" + value;
			int index = FindKey(lines, section.Trim(), key.Trim(), out int end);
			if (index >= 0)
			{
				lines[index] = line;
			}
			else if (end >= 0)
			{
				lines.Insert(end, line);
			}
			else
			{
				lines.Add("[" + section.Trim() + "]");
				lines.Add(line);
			}
			File.WriteAllLines(this.path, lines, new UTF8Encoding(false));
		}

		private List<string> ReadLines()
		{
			return File.Exists(this.path) ? new List<string>(File.ReadAllLines(this.path, Encoding.UTF8)) : new List<string>();
		}

		/// <summary>
		/// The line of key in section, or -1; end is where the section's last key line ends, or -1
		/// when the section is missing.
		/// </summary>
		private static int FindKey(List<string> lines, string section, string key, out int end)
		{
			end = -1;
			bool inSection = false;
			for (int i = 0; i < lines.Count; i++)
			{
				string text = lines[i].Trim();
				if (text.StartsWith("[") && text.EndsWith("]"))
				{
					inSection = text.Substring(1, text.Length - 2).Trim() == section;
				}
				else if (inSection && text.Contains("="))
				{
					if (text.Substring(0, text.IndexOf('=')).Trim() == key)
					{
						return i;
					}
				}
				if (inSection)
				{
					end = i + 1;
				}
			}
			return -1;
		}
	}
}
