// Stand-in for the updater program (AutoUpdate.exe) that the client writes from its embedded
// resources and starts with ParentProcessID=<id> when a newer version is out. It waits for that
// process to exit, says that it stands in for the updater, and exits.
using System;
using System.Diagnostics;

namespace AutoUpdate
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			foreach (string arg in args)
			{
				if (!arg.StartsWith("ParentProcessID="))
					continue;
				try
				{
					Process.GetProcessById(int.Parse(arg.Substring("ParentProcessID=".Length))).WaitForExit();
				}
				catch (ArgumentException)
				{
					// The client has already exited.
				}
			}
			Console.WriteLine("AutoUpdate stand-in: the real updater is not part of this build; nothing was updated.");
		}
	}
}
