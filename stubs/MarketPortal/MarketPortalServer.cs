// Stand-in for the trading site (Constants.SiteUri): its API paths and bodies as the client uses
// them (TTCCmd, HTTPService, WebLoginView, JsonModels), on HttpListener, with JSON through
// JavaScriptSerializer. The sign-in is a plain stand-in with no password.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using ESOTradeDesktop.JsonModels;

namespace MarketPortal
{
	public class MarketPortalServer : IDisposable
	{
		private const string SessionCookie = "session";

		private class Account
		{
			public string GameUID;
			public List<ESOTradeEntry> Trades = new List<ESOTradeEntry>();
		}

		private readonly HttpListener _listener = new HttpListener();
		private readonly JavaScriptSerializer _json = new JavaScriptSerializer();
		private readonly object _lock = new object();
		private readonly int _listingLimit;
		private readonly Version _clientVersion;
		private readonly string _addonVersion;
		private readonly Dictionary<string, string> _sessions = new Dictionary<string, string>();
		private readonly Dictionary<string, Account> _accounts = new Dictionary<string, Account>();
		private readonly List<ESOTradeEntry> _autoRecordedEntries = new List<ESOTradeEntry>();
		private readonly List<string> _itemLinks = new List<string>();
		private int _nextTradeID = 1;
		private int _priceTableVersion;

		public MarketPortalServer(string prefix, int listingLimit, string clientVersion, string addonVersion)
		{
			string ownVersion = typeof(ESOTradeDesktop.Constants).Assembly.GetName().Version.ToString();
			_listener.Prefixes.Add(prefix);
			_listingLimit = listingLimit;
			_clientVersion = new Version(clientVersion ?? ownVersion);
			_addonVersion = addonVersion ?? ownVersion;
		}

		public void Start()
		{
			_listener.Start();
			new Thread(Listen) { IsBackground = true }.Start();
		}

		public void Dispose()
		{
			_listener.Close();
		}

		private void Listen()
		{
			while (_listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = _listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				try
				{
					lock (_lock)
						Handle(context.Request, context.Response);
				}
				catch (Exception ex)
				{
					context.Response.StatusCode = 400;
					Write(context.Response, "text/plain", ex.Message);
				}
				context.Response.Close();
			}
		}

		private void Handle(HttpListenerRequest request, HttpListenerResponse response)
		{
			string path = request.Url.AbsolutePath.TrimEnd('/');
			Cookie cookie = request.Cookies[SessionCookie];
			string user = null;
			if (cookie != null)
				_sessions.TryGetValue(cookie.Value, out user);
			Account account = user == null ? null : _accounts[user];

			string clientVersion = request.Headers["ClientVersion"];
			if (clientVersion != null && new Version(clientVersion) < _clientVersion && path != "/api/GetTradeClientVersion")
			{
				// The client reports an HTTP error status as ErrorClientOutOfDate.
				response.StatusCode = 426;
				response.StatusDescription = "Upgrade Required";
				return;
			}

			switch (path)
			{
				case "/Account/Login":
					Login(request, response);
					return;
				case "/Account/SetGameUID":
					if (account == null)
						break;
					if (!string.IsNullOrEmpty(request.QueryString["uid"]))
						account.GameUID = request.QueryString["uid"];
					Write(response, "text/html", account.GameUID != null
						? "<p>Game UID: " + WebUtility.HtmlEncode(account.GameUID) + "</p>"
						: "<form action=\"/Account/SetGameUID\"><input type=\"hidden\" name=\"platform\" value=\"pc\" />Game UID: <input name=\"uid\" value=\"@\" /> <input type=\"submit\" /></form>");
					return;
				case "/api/IsUserAuthorizedToPost":
					Reply(response, new CheckAuthorizeResult { IsSuccess = true, IsLoggedIn = account != null, IsGameUIDSet = account != null && account.GameUID != null });
					return;
				case "/api/GetTradeClientVersion":
					Reply(response, new GetClientVersionResult { IsSuccess = true, ClientVersion = _clientVersion.ToString(), AddonVersion = _addonVersion, PriceTableVersion = _priceTableVersion });
					return;
				case "/Download/PriceTable":
					response.ContentType = "application/zip";
					byte[] zip = PriceTableZip();
					response.OutputStream.Write(zip, 0, zip.Length);
					return;
				case "/api/PC/Trade/PostAutoRecordedEntry":
					_autoRecordedEntries.AddRange(Read<List<ESOTradeEntry>>(request));
					_priceTableVersion++;
					Reply(response, new RequestResult { IsSuccess = true });
					return;
				case "/api/PC/Trade/RecordItemLinks":
					_itemLinks.AddRange(Read<List<string>>(request));
					Reply(response, new RequestResult { IsSuccess = true });
					return;
			}

			if (account == null || !path.StartsWith("/api/PC/Trade/"))
			{
				response.StatusCode = account == null ? 401 : 404;
				return;
			}
			switch (path)
			{
				case "/api/PC/Trade/GetAllPostedTrades":
					Reply(response, account.Trades);
					return;
				case "/api/PC/Trade/PostTrade":
					Reply(response, PostTrades(account, Read<List<ESOTradeEntry>>(request)));
					return;
				case "/api/PC/Trade/DeleteTrade":
					var ids = Read<List<int?>>(request);
					if (account.Trades.RemoveAll(x => ids.Contains(x.ID)) > 0)
						_priceTableVersion++;
					Reply(response, new RequestResult { IsSuccess = true });
					return;
				case "/api/PC/Trade/UpdateGuildKioskID":
					int kioskID = int.Parse(request.QueryString["guildKioskLocationID"]);
					foreach (var trade in account.Trades.Where(x => x.GuildName == request.QueryString["guildName"]))
						trade.GuildKioskLocationID = kioskID;
					Reply(response, new PostTradeResult { IsSuccess = true });
					return;
			}
			response.StatusCode = 404;
		}

		private void Login(HttpListenerRequest request, HttpListenerResponse response)
		{
			string user = request.QueryString["user"];
			string returnUrl = request.QueryString["returnUrl"] ?? string.Empty;
			if (string.IsNullOrEmpty(user))
			{
				Write(response, "text/html", "<p>Stand-in sign-in: add user=NAME to this address.</p><form action=\"/Account/Login\">"
					+ "<input type=\"hidden\" name=\"returnUrl\" value=\"" + WebUtility.HtmlEncode(returnUrl) + "\" />"
					+ "User: <input name=\"user\" /> <input type=\"submit\" /></form>");
				return;
			}
			string token = Guid.NewGuid().ToString("N");
			_sessions[token] = user;
			if (!_accounts.ContainsKey(user))
				_accounts[user] = new Account();
			response.AppendHeader("Set-Cookie", SessionCookie + "=" + token + "; Path=/");
			// The return address is taken as a path on this site.
			response.Redirect(new Uri(request.Url, "/" + returnUrl.TrimStart('/')).ToString());
		}

		private BulkPostTradeResult PostTrades(Account account, List<ESOTradeEntry> entries)
		{
			if (account.GameUID == null)
				return new BulkPostTradeResult { IsSuccess = false, Code = 1001 };

			var results = new List<PostTradeResult>();
			foreach (var entry in entries)
			{
				if (account.Trades.Count >= _listingLimit)
				{
					results.Add(new PostTradeResult { IsSuccess = false, Code = 1003 });
					continue;
				}
				entry.ID = _nextTradeID++;
				account.Trades.Add(entry);
				results.Add(new PostTradeResult { IsSuccess = true, TradeID = entry.ID.Value });
			}
			if (results.Any(x => x.IsSuccess))
				_priceTableVersion++;
			return new BulkPostTradeResult { IsSuccess = true, PostTradeResults = results.ToArray() };
		}

		// PriceTable.lua: the version line that the client reads, then the average unit price
		// per item ID over every listing held.
		private byte[] PriceTableZip()
		{
			var prices = _accounts.Values.SelectMany(x => x.Trades).Concat(_autoRecordedEntries)
				.Where(x => x.TradeAsset.Item.ID != null)
				.GroupBy(x => x.TradeAsset.Item.ID.Value)
				.OrderBy(x => x.Key);
			var lua = new StringBuilder();
			lua.Append("--Version = ").Append(_priceTableVersion).Append("\nPriceTable =\n{\n");
			foreach (var item in prices)
				lua.AppendFormat(CultureInfo.InvariantCulture, "\t[{0}] = {1},\n", item.Key, Math.Round(item.Average(x => x.TradeAsset.UnitPrice), 2));
			lua.Append("}\n");

			using (var stream = new MemoryStream())
			{
				using (var archive = new ZipArchive(stream, ZipArchiveMode.Create))
				using (var writer = new StreamWriter(archive.CreateEntry("PriceTable.lua").Open()))
					writer.Write(lua.ToString());
				return stream.ToArray();
			}
		}

		private T Read<T>(HttpListenerRequest request)
		{
			using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
				return _json.Deserialize<T>(reader.ReadToEnd());
		}

		private void Reply(HttpListenerResponse response, object result)
		{
			Write(response, "application/json", _json.Serialize(result));
		}

		private static void Write(HttpListenerResponse response, string contentType, string text)
		{
			byte[] body = Encoding.UTF8.GetBytes(text);
			response.ContentType = contentType + "; charset=utf-8";
			response.OutputStream.Write(body, 0, body.Length);
		}
	}
}
