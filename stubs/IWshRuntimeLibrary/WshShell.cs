// Stand-in for Windows Script Host's COM library (IWshRuntimeLibrary), which can't be had off
// Windows. A Windows build with Visual Studio's MSBuild references the real COM library instead.
// Save() writes a small text file at the shortcut's path, holding the target and the arguments.
using System.IO;

namespace IWshRuntimeLibrary
{
	public class WshShell
	{
		public object CreateShortcut(string pathLink)
		{
			return new IWshShortcut(pathLink);
		}
	}

	public class IWshShortcut
	{
		private readonly string _path;

		internal IWshShortcut(string path)
		{
			_path = path;
		}

		public string TargetPath { get; set; }
		public string Arguments { get; set; }

		public void Save()
		{
			File.WriteAllText(_path, TargetPath + " " + Arguments);
		}
	}
}
