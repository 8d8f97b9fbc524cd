// Stand-in for the trading site (Constants.SiteUri): a small working replacement of its API and
// sign-in, holding its data in memory. Usage:
//   MarketPortal.exe [address, default http://127.0.0.1:5080/] [listing limit, default 100]
//                    [client version] [add-on version]  (both default to the client's own version)
using System;
using System.Threading;

namespace MarketPortal
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
			int listingLimit = args.Length > 1 ? int.Parse(args[1]) : 100;
			var server = new MarketPortalServer(prefix, listingLimit, args.Length > 2 ? args[2] : null, args.Length > 3 ? args[3] : null);
			server.Start();
			Console.WriteLine("Market portal stand-in listening on " + prefix + "; sign in at " + prefix + "Account/Login?user=NAME");
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
