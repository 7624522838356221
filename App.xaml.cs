/*
 * Hooks the AppDomain and WPF dispatcher unhandled-exception events before base startup runs.
 * Exceptions raised on the UI thread are printed to the console, marked handled so the application
 * keeps running, and logged to error.txt.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;

namespace WpfApp1
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
		protected override void OnExit(ExitEventArgs e)
		{
			base.OnExit(e);
		}

		protected override void OnStartup(StartupEventArgs e)
		{
			AppDomain.CurrentDomain.UnhandledException += this.CurrentDomain_UnhandledException;
			App.Current.DispatcherUnhandledException += this.Current_DispatcherUnhandledException;
			base.OnStartup(e);
		}

		private void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			Console.WriteLine(e.Exception);
			e.Handled = true;
			// The path is relative and the file is opened without append, so error.txt sits in the
			// current working directory and holds only the most recent exception.
			using (StreamWriter streamWriter = new StreamWriter("error.txt"))
			{
				streamWriter.WriteLine("开始记录日志");
				streamWriter.WriteLine(string.Concat(new string[]
				{
					e.Exception.Message,
					"\r\n",
					e.Exception.StackTrace
				}));
			}
		}

		private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			Exception ex = e.ExceptionObject as Exception;
		}
	}
}
