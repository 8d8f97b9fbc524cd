/*
 * Static helpers for Windows shortcuts, file reading, the server region and error logging.
 * Shortcuts to the running assembly are created through the Windows Script Host COM object and
 * removed by file name. ReadFile retries until a file can be read, and GetServerRegion uses it to
 * read the game's UserSettings.txt. Both logging methods swallow their own errors, so they can be
 * called from catch blocks.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Win32;
using IWshRuntimeLibrary;
using ESOTradeDesktop.Resources;

namespace ESOTradeDesktop
{
	public static class Util
	{
		#region Const

		private const string ErrorLogFolderName = "ErrorLog";

		#endregion

		#region Public Static Functions

		public static void CreateShortCut(Environment.SpecialFolder folder)
		{
			CreateShortCut(folder, string.Empty);
		}

		public static void CreateShortCut(Environment.SpecialFolder folder, string arguments)
		{
			var shortcutFolder = Environment.GetFolderPath(folder);
			var shell = new WshShell();
			// The name ApplicationName + ".lnk" must match the one RemoveShortCut deletes.
			var shortcut = (IWshShortcut)shell.CreateShortcut(System.IO.Path.Combine(shortcutFolder, StringResource.ApplicationName + ".lnk"));
			shortcut.TargetPath = Assembly.GetExecutingAssembly().Location;
			shortcut.Arguments = arguments;
			shortcut.Save();
			// Releases the COM objects now instead of waiting for finalization.
			Marshal.ReleaseComObject(shortcut);
			Marshal.ReleaseComObject(shell);
		}

		public static void RemoveShortCut(Environment.SpecialFolder folder)
		{
			var shortcutFolder = Environment.GetFolderPath(folder);
			System.IO.File.Delete(System.IO.Path.Combine(shortcutFolder, StringResource.ApplicationName + ".lnk"));
		}

		/// <summary>
		/// Retries once a second, without limit, on any exception, such as a file locked by another
		/// process. A missing file loops forever as well, so callers check that it exists first, as
		/// GetServerRegion does.
		/// </summary>
		public static string ReadFile(string filePath)
		{
			string content;
			while (true)
			{
				try
				{
					using (var sr = new StreamReader(filePath))
					{
						content = sr.ReadToEnd();
						break;
					}
				}
				catch
				{
				}
				Thread.Sleep(1000);
			}
			return content;
		}

		public static ServerRegion GetServerRegion()
		{
			// Resolved against the current directory, which App sets to the executable's folder,
			// three levels up.
			var userSettingsPath = System.IO.Path.GetFullPath("../../../UserSettings.txt");
			if (!System.IO.File.Exists(userSettingsPath))
				return ServerRegion.Unknown;
			using (var sr = new StringReader(ReadFile(userSettingsPath)))
			{
				string line;
				while ((line = sr.ReadLine()) != null)
				{
					// Matches lines such as SET lastplatform "Live": group 1 is the setting name
					// and group 2 is the quoted value.
					Regex regex = new Regex(@"SET (.*) ""(.*)""");
					Match match = regex.Match(line);

					if (match.Success)
					{
						var setting = match.Groups[1].Value;
						var value = match.Groups[2].Value;

						// The first line that decides wins. lastplatform Live gives NA and Live-EU
						// gives EU; a lastrealm value starting NA or EU gives that region. Names
						// are compared case-insensitively and values case-sensitively; other
						// values fall through to later lines.
						if (setting.ToLower() == "lastplatform")
						{
							if (value == "Live")
								return ServerRegion.NA;
							else if (value == "Live-EU")
								return ServerRegion.EU;
						}
						else if (setting.ToLower() == "lastrealm")
						{
							if (value.StartsWith("NA"))
								return ServerRegion.NA;
							else if (value.StartsWith("EU"))
								return ServerRegion.EU;
						}
					}
				}
			}
			return ServerRegion.Unknown;
		}

		public static void LogError(Exception e)
		{
			LogMsg(e.ToString());
		}

		public static void LogMsg(string msg)
		{
			try
			{
				// One file per local day, named in yyyy-MM-dd form.
				var fileName = DateTime.Now.ToString("yyyy-MM-dd") + ".log";
				// Logs go to ErrorLog under the current directory.
				var filePath = System.IO.Path.Combine(ErrorLogFolderName, fileName);

				Directory.CreateDirectory(ErrorLogFolderName);

				// Opened in append mode, so each entry is added after earlier entries for that
				// day.
				using (StreamWriter sw = new StreamWriter(filePath, true))
				{
					sw.WriteLine(DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString());
					sw.WriteLine("---------------------------------------------------------------------");
					sw.WriteLine(msg);
				}
			}
			catch
			{
			}
		}

		#endregion
	}
}
