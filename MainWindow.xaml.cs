/*
 * Main launcher window: a text box holds the server root folder, and its text drives the paths
 * handed to a set of script-processing classes. The folder is restored from saved settings under
 * this window's key, or else found by probing drives, and edits are saved back. Each processing
 * button creates a fresh processor, runs executeXml on the Mir200 or Mir200\Envir path and shows
 * the returned text. Each tool button opens a new window and hides this one, and closing this
 * window ends the whole process.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using WpfApp1.Ui;
using MessageBox = System.Windows.Forms.MessageBox;

namespace WpfApp1
{
	public partial class MainWindow : Window
	{
		/// <summary>
		/// A saved folder wins, and the drive probe runs only when nothing is saved under the key
		/// input.
		/// </summary>
		public MainWindow()
		{
			this.InitializeComponent();
			this.textBox1.Text = Util.GetFolderPath(this.FolderName, "input");
			if (this.textBox1.Text.Length == 0)
			{
				this.textBox1.Text = this.GetMirTxt();
			}
		}

		/// <summary>
		/// Environment.Exit stops the process outright, which also ends any tool window opened from
		/// here, since those buttons hide this window rather than close it.
		/// </summary>
		private void Window_Closing(object sender, CancelEventArgs e)
		{
			Environment.Exit(0);
		}

		private void BtnOpenFileClicked(object sender, RoutedEventArgs e)
		{
			System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog
			{
				Description = "请选择文件夹",
				ShowNewFolderButton = true
			};
			if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				this.textBox1.Text = folderBrowserDialog.SelectedPath;
			}
		}

		/// <summary>
		/// The two path fields are set only here, so they stay null until the box's text first
		/// changes. For example, D:\MirServer gives _mirPath D:\MirServer\Mir200 and _txtPath
		/// D:\MirServer\Mir200\Envir. Empty text gives the relative paths Mir200 and Mir200\Envir.
		/// </summary>
		private void TextChange(object sender, TextChangedEventArgs e)
		{
			this._mirPath = Path.Combine(this.textBox1.Text, "Mir200");
			this._txtPath = Path.Combine(this.textBox1.Text, "Mir200\\Envir");
			Util.SaveFolderPath(this.FolderName, "input", this.textBox1.Text);
		}

		/// <summary>
		/// Probes C: through G: in that order and returns the first drive root that has a MirServer
		/// folder. For example, it returns D:\MirServer when C: has none. It returns an empty
		/// string when no drive matches.
		/// </summary>
		private string GetMirTxt()
		{
			List<string> drives = new List<string> { "C:\\", "D:\\", "E:\\", "F:\\", "G:\\" };
			foreach (string path in drives)
			{
				string serverPath = Path.Combine(path, "MirServer");
				if (Directory.Exists(serverPath))
				{
					return serverPath;
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// Processors are created per click, so no state carries over between runs.
		/// </summary>
		private void EnterShopClick(object sender, RoutedEventArgs e)
		{
			MessageBox.Show(new SetShop().executeXml(this._txtPath), "结果");
		}

		private void EnterSafePosClick(object sender, RoutedEventArgs e)
		{
			MessageBox.Show(new SetSafePos().executeXml(this._txtPath), "结果");
		}

		private void EnterRemarkClicked(object sender, RoutedEventArgs e)
		{
			MessageBox.Show(new SetRemark().executeXml(this._txtPath), "结果");
		}

		private void EnterSuitClicked(object sender, RoutedEventArgs e)
		{
			MessageBox.Show(new SetSuit().executeXml(this._txtPath), "结果");
		}

		private void EnterNpcClicked(object sender, RoutedEventArgs e)
		{
			MessageBox.Show(new SetNpc().executeXml(this._txtPath), "结果");
		}

		private void EnterGoodsClicked(object sender, RoutedEventArgs e)
		{
			MessageBox.Show(new SetGoods().executeXml(this._txtPath), "结果");
		}

		/// <summary>
		/// The level and conceal processors take the Mir200 folder rather than Envir, and
		/// SetConceal adds Envir itself.
		/// </summary>
		private void EnterLevelClicked(object sender, RoutedEventArgs e)
		{
			MessageBox.Show(new SetLevel().executeXml(this._mirPath), "结果");
		}

		private void EnterConcealClicked(object sender, RoutedEventArgs e)
		{
			MessageBox.Show(new SetConceal().executeXml(this._mirPath), "结果");
		}

		/// <summary>
		/// Runs all eight processors in a fixed order and shows one labelled line per result. An
		/// exception from any step skips the later steps and the report, and then reaches App's
		/// dispatcher handler, which logs it to error.txt.
		/// </summary>
		private void EnterRunAllClicked(object sender, RoutedEventArgs e)
		{
			string report = string.Empty;
			report += "商城      " + new SetShop().executeXml(this._txtPath) + "\n";
			report += "安全区    " + new SetSafePos().executeXml(this._txtPath) + "\n";
			report += "添加备注  " + new SetRemark().executeXml(this._txtPath) + "\n";
			report += "套装属性  " + new SetSuit().executeXml(this._txtPath) + "\n";
			report += "NPC       " + new SetNpc().executeXml(this._txtPath) + "\n";
			report += "物品规则  " + new SetGoods().executeXml(this._txtPath) + "\n";
			report += "等级说明  " + new SetLevel().executeXml(this._mirPath) + "\n";
			report += "隐藏脚本  " + new SetConceal().executeXml(this._mirPath) + "\n";
			MessageBox.Show(report, "结果");
		}

		private void EnterMapToLowerClicked(object sender, RoutedEventArgs e)
		{
			// The map folder is built from the box's current text rather than from the cached
			// fields.
			string mapPath = Path.Combine(this.textBox1.Text, "Mir200\\Map");
			MessageBox.Show(new SetMapToLower().executeXml(this._txtPath, mapPath), "结果");
		}

		/// <summary>
		/// The tool window is shown modelessly and this window is only hidden, so the process keeps
		/// running while it is invisible.
		/// </summary>
		private void OpenDataBaseClicked(object sender, RoutedEventArgs e)
		{
			new DataBase().Show();
			this.Hide();
		}

		private void OpenWindow1Clicked(object sender, RoutedEventArgs e)
		{
			new Window1().Show();
			this.Hide();
		}

		private void OpenmapToolsClicked(object sender, RoutedEventArgs e)
		{
			new mapTools().Show();
			this.Hide();
		}

		private void OpenMapCutClicked(object sender, RoutedEventArgs e)
		{
			new MapCut().Show();
			this.Hide();
		}

		private void OpenoffsetToolsClicked(object sender, RoutedEventArgs e)
		{
			new offsetTools().Show();
			this.Hide();
		}

		private void OpenMapModifyClicked(object sender, RoutedEventArgs e)
		{
			new MapModify().Show();
			this.Hide();
		}

		private void OpenEncryptToolsClicked(object sender, RoutedEventArgs e)
		{
			new EncryptTools().Show();
			this.Hide();
		}

		private void OpenUIEncryptClicked(object sender, RoutedEventArgs e)
		{
			new UIEncrypt().Show();
			this.Hide();
		}

		private void OpenUIPngTooEtcClicked(object sender, RoutedEventArgs e)
		{
			new UIPngTooEtc().Show();
			this.Hide();
		}

		private void OpenPngToEtcClicked(object sender, RoutedEventArgs e)
		{
			new PngToEtc().Show();
			this.Hide();
		}

		private void OpenWipeBlackClicked(object sender, RoutedEventArgs e)
		{
			new WipeBlack().Show();
			this.Hide();
		}

		private void OpenTexturePackerClicked(object sender, RoutedEventArgs e)
		{
			new TexturePacker().Show();
			this.Hide();
		}

		private void OpenGenZipClicked(object sender, RoutedEventArgs e)
		{
			new GenZip().Show();
			this.Hide();
		}

		private void OpenresZipClicked(object sender, RoutedEventArgs e)
		{
			new resZip().Show();
			this.Hide();
		}

		private void OpenOutJsonClicked(object sender, RoutedEventArgs e)
		{
			new OutJson().Show();
			this.Hide();
		}

		private void OpenPlayerShowEditorClicked(object sender, RoutedEventArgs e)
		{
			new PlayerShowEditor().Show();
			this.Hide();
		}

		private void Openplayershow_tempClicked(object sender, RoutedEventArgs e)
		{
			new playershow_temp().Show();
			this.Hide();
		}

		/// <summary>
		/// 导出wil: every image of a .wil or .wzl archive as NNNNNN.bmp with Placements\NNNNNN.txt,
		/// in a folder named after the archive under the chosen folder.
		/// </summary>
		private void ExportWilClicked(object sender, RoutedEventArgs e)
		{
			System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog
			{
				Filter = "图片库 (*.wil;*.wzl)|*.wil;*.wzl",
				RestoreDirectory = true
			};
			System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog
			{
				Description = "请选择导出文件夹",
				ShowNewFolderButton = true
			};
			// The file dialog runs first, and || short-circuits, so the folder dialog opens only
			// after a file is chosen. Cancelling either dialog stops the export.
			if (openFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK || folderBrowserDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
			{
				return;
			}
			// The archive's base name, for example Hum for C:\data\Hum.wzl, is passed both to the
			// lookup and to the export.
			string name = Path.GetFileNameWithoutExtension(openFileDialog.FileName);
			tools.ImageLibrary library = ImageLibraries.get(name, openFileDialog.FileName);
			ImageLibraries.exportWil(folderBrowserDialog.SelectedPath, name, library);
			// The result text reflects only whether a library was obtained.
			MessageBox.Show(library == null ? "无法读取" + openFileDialog.FileName : "导出完成", "结果");
		}

		/// <summary>
		/// The Envir folder under Mir200, which most processors use.
		/// </summary>
		private string _txtPath;

		/// <summary>
		/// The Mir200 folder, which the level and conceal processors use.
		/// </summary>
		private string _mirPath;

		/// <summary>
		/// Key this window's saved folder is stored under, together with the entry name input.
		/// </summary>
		private readonly string FolderName = "MainWindow";
	}
}
