/*
 * Appends plain-text entries to a per-day log file under the user's Personal folder. Exception
 * entries are always attempted and any failure while logging is swallowed, while info entries are
 * written only when enableInfo is set and, unlike write, let file errors reach the caller. A
 * static flag shared by both paths puts the program and environment header in front of the first
 * entry of the process only. Each call opens the file in append mode and closes it again, so no
 * writer is kept between calls.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace R3X_Dispatcher.util
{
	public class ErrorLogger
	{
		/// <summary>
		/// Cleared once the header is written; because it is process-wide, a log file started on a
		/// later day gets no header.
		/// </summary>
		private static bool addProgramInfoHeader = true;
		private static bool enableInfo = false;

		public static void writeInfo(string info)
		{
			// When info logging is off, this returns before any directory or file is touched.
			if (false == enableInfo)
			{
				return;
			}
			using (StreamWriter writer = new StreamWriter(getLogfile(), true))
			{
				addHeaderToLog(writer);
				writer.WriteLine("Info:       " + info);
			}
		}

		public static void write(System.Exception exception, string hint = "")
		{
			try
			{
				using (StreamWriter writer = new StreamWriter(getLogfile(), true))
				{
					addHeaderToLog(writer);
					writer.WriteLine("Date:       " + System.DateTime.Now);
					if (hint != "")
					{
						writer.WriteLine("Text:       " + hint);
					}

					if (exception != null)
					{
						writer.WriteLine("Message:    " + exception.Message);
						writer.WriteLine("Source:     " + exception.Source);
						writer.WriteLine("TargetSite: " + exception.TargetSite);
						// A null stack trace is logged as an empty field instead of throwing
						// inside the logger.
						writer.WriteLine("StackTrace: " + ((exception.StackTrace == null) ? "" : exception.StackTrace.TrimStart(new char[] { })));
					}

					writer.WriteLine();
					writer.WriteLine("------------------------------------------------------------------------------------------");
					writer.Close();
				}
			}
			catch
			{
			}
		}

		private static void addHeaderToLog(StreamWriter writer)
		{
			if (addProgramInfoHeader)
			{
				string launcher_dir = Path.GetFullPath(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
				string app_version = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;

				string win_version = "";
				try
				{
					// A missing key or value ends up in the catch or as null, leaving the Windows
					// version blank without stopping the header.
					win_version = (string)Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion").GetValue("ProductName");
				}
				catch
				{
				}

				writer.WriteLine("------------------------------------------------------------------------------------------");
				writer.WriteLine("-  R3X dispatcher");
				writer.WriteLine("-");
				writer.WriteLine("-  App version:       " + app_version);
				writer.WriteLine("-  App dir:           " + launcher_dir);
				writer.WriteLine("-  Windows version:   " + win_version);
				writer.WriteLine("-  Framework version: " + System.Runtime.InteropServices.RuntimeEnvironment.GetSystemVersion());
				writer.WriteLine("------------------------------------------------------------------------------------------");
				writer.WriteLine();

				// Reset only after all header lines have been written, so an exception before this
				// point leaves the header pending for the next call.
				addProgramInfoHeader = false;
			}
		}

		private static string getLogfile()
		{
			string logdir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Device Manager\\Logfiles\\");
			// Creates the whole folder chain if needed; an existing folder is left as it is.
			Directory.CreateDirectory(logdir);
			// One file per calendar day, named with the date as yyyyMMdd.
			return Path.Combine(logdir, "R3X_Dispatcher_ErrorLog_" + DateTime.Now.ToString("yyyyMMdd") + ".txt");
		}
	}
}
