/*
 * Comments out script lines that use any of a fixed list of command names, in every .txt file
 * under four Envir subfolders, and writes the distinct names it found to 脚本注释.txt in Envir\Data.
 * executeXml sets the paths, fills orderName, rewrites the files while collecting names into
 * writeOrder, and then writes the list. That order matters because the lookup table and the
 * collected names are shared fields. A line is disabled by prefixing a semicolon, and lines that
 * already start with one are kept unchanged. A second run therefore adds no second semicolon, but
 * the name list it writes comes out empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using WpfApp1;

namespace WpfApp1.Ui
{
	internal class SetConceal
	{
		/// <summary>
		/// inPath is the Mir200 folder. A missing subfolder makes Directory.GetFiles throw, so the
		/// fixed success text is returned only when every step completes.
		/// </summary>
		public string executeXml(string inPath)
		{
			this.usePath = inPath;
			this.envirPath = Path.Combine(inPath, "Envir");
			this.xmlPath = Path.Combine(inPath, "Envir", "Data");
			this.InitOrderName();
			this.ChangeAllTxt();
			this.WriteOrderTxt();
			return "导出成功！";
		}

		private void ChangeAllTxt()
		{
			// writeOrder is recreated here, so names from an earlier call on the same instance are
			// dropped.
			this.writeOrder = new Dictionary<string, bool>();
			List<string> folders = new List<string>();
			folders.Add("MapQuest_Def");
			folders.Add("Market_Def");
			folders.Add("QuestDiary");
			folders.Add("Robot_def");
			foreach (string folder in folders)
			{
				string[] files = Directory.GetFiles(Path.Combine(this.envirPath, folder), "*.*", SearchOption.AllDirectories);
				// EndsWith is case-sensitive here, so only names ending in lowercase .txt are
				// rewritten; a file named X.TXT is left alone.
				foreach (string file in files.Where((string s) => s.EndsWith(".txt")))
				{
					this.ReadTxtMes(file);
				}
			}
		}

		private void ReadTxtMes(string txtPath)
		{
			if (!File.Exists(txtPath))
			{
				return;
			}
			string newText = string.Empty;
			// Splitting on CRLF with empty entries removed drops blank lines, which is why line[0]
			// never sees an empty string. Files with bare LF endings come through as a single
			// line.
			string[] lines = File.ReadAllText(txtPath, Encoding.Default).Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
			int i = 0;
			while (i < lines.Length)
			{
				string line = lines[i];
				if (line[0].ToString() == ";")
				{
					newText = newText + line + "\r\n";
				}
				else
				{
					int matchKind = 0;
					// Only the first dotted word followed by a space is tested. For example, in
					// "#IF .CHECKFENGHAO x" the name is CHECKFENGHAO, which is listed, so
					// matchKind becomes 1.
					Match match = new Regex("\\.([\\w]+) ", RegexOptions.IgnoreCase).Match(line);
					Console.WriteLine(match);
					string dotCommand = match.Groups[1].Value;
					if (!string.IsNullOrEmpty(dotCommand) && this.orderName.TryGetValue(dotCommand, out _))
					{
						matchKind = 1;
					}
					// Finds a command at the start of the line followed by a space. When both
					// patterns match, this one decides which name is recorded. A two-word command such
					// as "LOADVAR HUMAN" is taken when its two words are listed together.
					string lineCommand = new Regex("^([\\w]+) ", RegexOptions.IgnoreCase).Match(line).Groups[1].Value;
					string twoWordCommand = new Regex("^([\\w]+ [\\w]+) ", RegexOptions.IgnoreCase).Match(line).Groups[1].Value;
					if (this.orderName.ContainsKey(twoWordCommand))
					{
						lineCommand = twoWordCommand;
					}
					if (!string.IsNullOrEmpty(lineCommand) && this.orderName.TryGetValue(lineCommand, out _))
					{
						matchKind = 2;
					}
					// Both kinds disable the line the same way and differ only in which name is
					// recorded. writeOrder keeps each name once across all files.
					if (matchKind == 1)
					{
						newText = newText + ";" + line + "\r\n";
						if (!this.writeOrder.TryGetValue(dotCommand, out _))
						{
							this.writeOrder.Add(dotCommand, true);
						}
					}
					else if (matchKind == 2)
					{
						newText = newText + ";" + line + "\r\n";
						if (!this.writeOrder.TryGetValue(lineCommand, out _))
						{
							this.writeOrder.Add(lineCommand, true);
						}
					}
					else
					{
						newText = newText + line + "\r\n";
					}
				}
				i++;
			}
			// FileMode.Create truncates the original in place, and Encoding.Default is used for
			// both reading and writing. WriteLine adds one more line end after the last CRLF, and
			// the split drops it again on the next read.
			using (FileStream fileStream = new FileStream(txtPath, FileMode.Create))
			{
				StreamWriter streamWriter = new StreamWriter(fileStream, Encoding.Default);
				streamWriter.WriteLine(newText);
				streamWriter.Flush();
				streamWriter.Close();
				fileStream.Close();
			}
		}

		/// <summary>
		/// Names are written one per line. When nothing was found, the file still gets created with
		/// only a line end, which replaces any previous list.
		/// </summary>
		private void WriteOrderTxt()
		{
			string listText = string.Empty;
			foreach (KeyValuePair<string, bool> pair in this.writeOrder)
			{
				listText = listText + pair.Key + "\r\n";
			}
			FileStream fileStream = new FileStream(Path.Combine(this.xmlPath, "脚本注释.txt"), FileMode.Create);
			StreamWriter streamWriter = new StreamWriter(fileStream, Encoding.Default);
			streamWriter.WriteLine(listText);
			streamWriter.Close();
			fileStream.Close();
		}

		private void InitOrderName()
		{
			// The dictionary uses the default case-sensitive comparer, so IgnoreCase affects only
			// the regex patterns. For example, relive would not match RELIVE, which is why
			// spellings such as StartElf and startELF are listed separately.
			this.orderName = new Dictionary<string, bool>();
			this.orderName.Add("MoveMonsters", true);
			this.orderName.Add("startELF", true);
			this.orderName.Add("DelMonHpEx", true);
			this.orderName.Add("DELMONHP", true);
			this.orderName.Add("CHECKMYSHOP", true);
			this.orderName.Add("CHECKSHOPNAME", true);
			this.orderName.Add("SHOWPHANTOM", true);
			this.orderName.Add("ESPStartSee", true);
			this.orderName.Add("SETSHOWITEMMSG", true);
			this.orderName.Add("PLAYMAGICBALLEFFECT", true);
			this.orderName.Add("StartElf", true);
			this.orderName.Add("STARTPICKUP", true);
			this.orderName.Add("ThroughHum", true);
			this.orderName.Add("CHECKMAPDUMMYCOUNT", true);
			this.orderName.Add("SETDUMMYCONFIGFILENAME", true);
			this.orderName.Add("LOADDUMMYCONFIGFILE", true);
			this.orderName.Add("CLOSECLIENTBUFF", true);
			this.orderName.Add("LOADVAR HUMAN", true);
			this.orderName.Add("CheckFluteCount", true);
			this.orderName.Add("GetItemStoneInfo", true);
			this.orderName.Add("SetSkillDecCD", true);
			this.orderName.Add("getCustomItemText", true);
			this.orderName.Add("ADDNAMEDATETIMELIST", true);
			this.orderName.Add("CHANGESTATE", true);
			this.orderName.Add("SetBlastHitRate", true);
			this.orderName.Add("OpenGodBless", true);
			this.orderName.Add("clearLinkItem", true);
			this.orderName.Add("LOCKUPDATEABIL", true);
			this.orderName.Add("UpdateItem", true);
			this.orderName.Add("SetCustomItemValue", true);
			this.orderName.Add("SetCustomItemAbil", true);
			this.orderName.Add("GetItemFieldValue", true);
			this.orderName.Add("SetCustomItemProgressbarValue", true);
			this.orderName.Add("SETCUSTOMITEMPROGRESSBAR", true);
			this.orderName.Add("SetCustomItemText", true);
			this.orderName.Add("SETFLUTECOUNT", true);
			this.orderName.Add("EXTRACTSTRING", true);
			this.orderName.Add("OpenStoratge", true);
			this.orderName.Add("GIVEFENGHAO", true);
			this.orderName.Add("ScatterMonItems", true);
			this.orderName.Add("CheckStorageOpen", true);
			this.orderName.Add("RangeHarm", true);
			this.orderName.Add("SetNextDamage", true);
			this.orderName.Add("CheckOnHorse", true);
			this.orderName.Add("SortVarToList", true);
			this.orderName.Add("GetCustomItemProgressbarValue", true);
			this.orderName.Add("SuperMoveMsg", true);
			this.orderName.Add("GetCustomItemProgressbar", true);
			this.orderName.Add("ClearVarp", true);
			this.orderName.Add("SCREENEFFECT", true);
			this.orderName.Add("SETSTORAGEOPEN", true);
			this.orderName.Add("SHOPSTALL", true);
			this.orderName.Add("RELIVE", true);
			this.orderName.Add("RepairWall", true);
			this.orderName.Add("CHANGEHUMNAMEFILE", true);
			this.orderName.Add("CheckUpgradeCount", true);
			this.orderName.Add("CHECKFENGHAO", true);
			this.orderName.Add("AddHumNewValue", true);
			this.orderName.Add("RECYCFENGHAO", true);
			this.orderName.Add("activationcasket", true);
		}

		/// <summary>
		/// Command names to disable, keyed exactly as they must appear in a line. Every lookup here
		/// discards the bool values.
		/// </summary>
		public Dictionary<string, bool> orderName;

		/// <summary>
		/// Distinct names found during the last ChangeAllTxt, used as a set.
		/// </summary>
		public Dictionary<string, bool> writeOrder;

		private string usePath;

		private string envirPath;

		private string xmlPath;
	}
}
