/*
 * Keeps a desktop trade client in sync with a web service. On start, Initialize checks the client
 * version and exits to run an updater when the server reports a newer one; it may also refresh a
 * price-table add-on, checks login and fetches the user's posted listings. It then parses the
 * game's Lua saved-variables file, uploads auto-recorded store entries in batches, and diffs the
 * user's own guild listings against the cached listings to delete and post trades and report kiosk
 * changes. A file watcher re-runs the parse and a two-hour timer re-runs the price-table step. One
 * shared instance reports progress through busy, status and message events, and buffers messages
 * while nothing listens.
 */
using Lua;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Timers;
using System.Web.Script.Serialization;

namespace ESOTradeDesktop
{
	public class TTCCmd
	{
		/// <summary>
		/// Set once by the static constructor; the private constructor keeps any other instance
		/// from being created.
		/// </summary>
		public static TTCCmd Instance { get; private set; }

		public bool IsLoggedIn { get; private set; }
		public bool IsGameUIDSet { get; private set; }
		/// <summary>
		/// Both flags come from the last successful AttemptLogin. ParseAndUpload diffs and posts
		/// the user's own listings only when this is true, and otherwise sends a warning.
		/// </summary>
		public bool CanPostSelfTrade
		{
			get { return IsLoggedIn && IsGameUIDSet; }
		}

		/// <summary>
		/// A plain flag, not a nesting count, so whichever method calls UpdateIsBusy last decides
		/// its value.
		/// </summary>
		public bool IsBusy { get; private set; }
		public string Status { get; private set; }

		public event EventHandler<bool> IsBusyChanged;
		public event EventHandler<string> StatusChanged;
		public event EventHandler<ConsoleMessage> MessageReceived;
		public event EventHandler<DateTime> DataSynced;

		private FileSystemWatcher _watcher;
		/// <summary>
		/// Cached copy of the user's posted trades. RetrieveAllCurrentListings replaces it,
		/// PostTrades adds to it and DeleteTrades removes from it. ParseAndUpload uses it as the
		/// baseline for deciding what to delete and post.
		/// </summary>
		private List<JsonModels.ESOTradeEntry> _currentListings;
		/// <summary>
		/// Serializes ParseAndUpload, because watcher Changed events arrive on thread-pool threads
		/// and could otherwise run two parses at once.
		/// </summary>
		private object _updateTradeListLock;
		/// <summary>
		/// Holds messages only while MessageReceived has no subscribers. It is capped at
		/// Constants.MessageListMaxCount by dropping the oldest entry, and ReadBuffer drains it.
		/// </summary>
		private Queue<ConsoleMessage> _messageBuffer;

		/// <summary>
		/// Checked between batches in ParseAndUpload, so a stop request ends the upload loops after
		/// the current batch. Nothing resets it.
		/// </summary>
		private bool _isStopping;
		/// <summary>
		/// Makes the "checking login" console message appear once, while the status text is still
		/// updated on every call.
		/// </summary>
		private bool _hasShownCheckLogin;

		static TTCCmd()
		{
			Instance = new TTCCmd();
		}

		private TTCCmd()
		{
			IsLoggedIn = false;
			IsGameUIDSet = false;
			_hasShownCheckLogin = false;
			_updateTradeListLock = new object();
			_messageBuffer = new Queue<ConsoleMessage>();
			_currentListings = new List<JsonModels.ESOTradeEntry>();
		}

		~TTCCmd()
		{
			if (_watcher != null)
				_watcher.Dispose();
		}

		/// <summary>
		/// Only sets the flag. It does not stop the watcher or the timer, or interrupt a request
		/// that is already running.
		/// </summary>
		public void RequestStop()
		{
			this._isStopping = true;
		}

		/// <summary>
		/// Order matters here. CheckForUpdate may end the process, and AttemptLogin must run before
		/// ParseAndUpload because posting own trades needs CanPostSelfTrade and _currentListings.
		/// AttemptLogin rethrows on connection failure, so Initialize then stops before the parse,
		/// the watcher and the timer.
		/// </summary>
		public void Initialize()
		{
			UpdateStatus(Resources.StringResource.Ready);

			if (Properties.Settings.Default.AutoStartMethod == (int)AutoStartMethod.StartESO)
			{
				try
				{
					// A failed launch is reported and logged, but startup continues.
					System.Diagnostics.Process.Start(Properties.Settings.Default.ESOPath);
				}
				catch (Exception ex)
				{
					SendMessage(Resources.StringResource.ErrorUnableToLaunchESO);
					Util.LogError(ex);
				}
			}
			CheckForUpdate();
			if (Properties.Settings.Default.EnableItemPriceUpdate)
				UpdatePriceTable();

			AttemptLogin();
			ParseAndUpload();

			SendMessage("TTC localization google sheet (https://goo.gl/q6xBPq)");

			_watcher = new FileSystemWatcher();
			_watcher.Path = Constants.SavedVariableDirectory;
			_watcher.Filter = Constants.SavedVariableFileName;
			// Only content writes trigger the watcher. One save can raise several Changed events,
			// and each one re-runs ParseAndUpload under the lock.
			_watcher.NotifyFilter = NotifyFilters.LastWrite;
			_watcher.Changed += new FileSystemEventHandler(SavedVarFile_Changed);
			_watcher.EnableRaisingEvents = true;

			// The interval is in milliseconds, so 7,200,000 ms is two hours. Elapsed fires on a
			// pool thread and repeats, because AutoReset defaults to true.
			System.Timers.Timer priceTableTimer = new System.Timers.Timer(7200000);
			priceTableTimer.Elapsed += PriceTableTimerElapsed;
			priceTableTimer.Start();
		}

		public IEnumerable<ConsoleMessage> ReadBuffer()
		{
			ConsoleMessage[] messages;
			// Copying and clearing under the same SyncRoot means a concurrent SendMessage cannot
			// enqueue between the two steps and be lost. The result is oldest-first, and an empty
			// array when nothing is buffered.
			lock (((System.Collections.ICollection)_messageBuffer).SyncRoot)
			{
				messages = _messageBuffer.ToArray();
				_messageBuffer.Clear();
			}
			return messages;
		}

		private void SendMessage(string msg)
		{
			SendMessage(msg, MessageType.Normal);
		}

		private void SendMessage(string msg, MessageType msgType)
		{
			ConsoleMessage cmsg = new ConsoleMessage(msg, msgType);
			// When any handler is attached, the message is delivered synchronously on the calling
			// thread and never buffered. Otherwise it is queued; if the cap were 3, a fourth
			// enqueue would drop the first message.
			if (MessageReceived != null)
			{
				MessageReceived(this, cmsg);
				return;
			}

			lock (((System.Collections.ICollection)_messageBuffer).SyncRoot)
			{
				_messageBuffer.Enqueue(cmsg);
				if (_messageBuffer.Count > Constants.MessageListMaxCount)
					_messageBuffer.Dequeue();
			}
		}

		private void CheckForUpdate()
		{
			JavaScriptSerializer serializer = new JavaScriptSerializer();

			UpdateStatus(Resources.StringResource.MsgConnectingToServer);
			UriBuilder u = new UriBuilder(Constants.SiteUri);
			u.Path = "/api/GetTradeClientVersion";

			bool success = false;
			string result = null;

			// Up to 10 attempts. The success path reaches the break after the first good response,
			// and each failure sleeps 10 s and continues, including after the last attempt. That
			// is roughly 100 s before giving up and exiting with code 1.
			for (int i = 0; i < 10; i++)
			{
				try
				{
					result = Web.HTTPService.Get(u.Uri);
					success = true;
				}
				catch (Exception ex)
				{
					Util.LogError(ex);
					SendMessage(Resources.StringResource.ErrorCantConnectToServer, MessageType.Warning);
					Thread.Sleep(10000);
					continue;
				}

				break;
			}
			if (!success)
			{
				System.Windows.MessageBox.Show(Resources.StringResource.ErrorCantConnectToServer);
				Environment.Exit(1);
			}

			JsonModels.GetClientVersionResult gcvResult = serializer.Deserialize<JsonModels.GetClientVersionResult>(result);

			Assembly a = Assembly.GetExecutingAssembly();
			string resourceNamespace = "ESOTradeDesktop.Updater";
			string[] filenames = new string[] { "AutoUpdate.exe", "AutoUpdate.exe.config" };

			if (new Version(gcvResult.ClientVersion) > a.GetName().Version)
			{
				var res = System.Windows.MessageBox.Show(Resources.StringResource.MsgLatestVersionRequired, Resources.StringResource.Update, System.Windows.MessageBoxButton.YesNo);
				// Declining the update ends the process, so the client never keeps running on an
				// older version.
				if (res != System.Windows.MessageBoxResult.Yes)
					Environment.Exit(0);

				Directory.CreateDirectory(Constants.UpdaterDir);
				foreach (var file in filenames)
				{
					// Resource names are the namespace plus the file name. FileMode.Create
					// overwrites copies left from an earlier update.
					using (Stream resource = a.GetManifestResourceStream($"{resourceNamespace}.{file}"))
					using (FileStream rawStream = new FileStream(Path.Combine(Constants.UpdaterDir, file), FileMode.Create))
						resource.CopyTo(rawStream);
				}

				if (!File.Exists(Constants.UpdaterPath))
				{
					System.Windows.MessageBox.Show(Resources.StringResource.ErrorUpdaterMissing);
					Environment.Exit(2);
				}

				// The updater receives this process's ID as ParentProcessID=<id>, and the client
				// exits right after starting it.
				System.Diagnostics.Process.Start(Constants.UpdaterPath, $"ParentProcessID={System.Diagnostics.Process.GetCurrentProcess().Id}");
				Environment.Exit(0);
			}
		}

		public void AttemptLogin()
		{
			UpdateIsBusy(true);

			// The flags change only when the server reports IsSuccess. An unsuccessful result
			// keeps their previous values. Any exception is logged and rethrown, wrapped in the
			// connect-error message, and the finally block still clears busy and resets the
			// status.
			if (!_hasShownCheckLogin)
			{
				SendMessage(Resources.StringResource.MsgCheckingLogin);
				_hasShownCheckLogin = true;
			}
			UpdateStatus(Resources.StringResource.MsgCheckingLogin);
			try
			{
				JsonModels.CheckAuthorizeResult checkAuthResult = Web.HTTPService.GetCheckAuthResult();

				if (checkAuthResult.IsSuccess)
				{
					if (checkAuthResult.IsLoggedIn && checkAuthResult.IsGameUIDSet)
					{
						SendMessage(Resources.StringResource.MsgLoginSuccessful, MessageType.Success);
						// This runs before the flags are assigned and clears IsBusy itself, before
						// this method's finally block does.
						RetrieveAllCurrentListings();
					}
					IsLoggedIn = checkAuthResult.IsLoggedIn;
					IsGameUIDSet = checkAuthResult.IsGameUIDSet;
				}
			}
			catch (Exception ex)
			{
				Util.LogError(ex);
				throw new Exception(Resources.StringResource.ErrorCantConnectToServer, ex);
			}
			finally
			{
				UpdateIsBusy(false);
				UpdateStatus(Resources.StringResource.Ready);
			}
		}

		private void RetrieveAllCurrentListings()
		{
			UpdateIsBusy(true);
			UriBuilder builder = new UriBuilder(Constants.SiteUri);
			builder.Path = "/api/PC/Trade/GetAllPostedTrades";

			try
			{
				string result = Web.HTTPService.Get(builder.Uri);
				JavaScriptSerializer serializer = new JavaScriptSerializer();
				// A successful fetch replaces the list object wholesale. On failure the list is
				// emptied, so the next diff treats every parsed entry as new and posts it.
				_currentListings = serializer.Deserialize<List<JsonModels.ESOTradeEntry>>(result);
			}
			catch (Exception ex)
			{
				SendMessage(Resources.StringResource.ErrorFailedToSyncListings, MessageType.Error);
				Util.LogError(ex);
				_currentListings.Clear();
			}

			UpdateIsBusy(false);
			UpdateStatus(Resources.StringResource.Ready);
		}

		private void UpdatePriceTable()
		{
			// The local version is read from a first line such as "--Version = 42", which gives
			// 42. A missing file or a different first line gives 0, so any positive server version
			// triggers a download.
			string priceTableVersionLuaStart = "--Version = ";
			UriBuilder u = new UriBuilder(Constants.SiteUri);
			u.Path = "/api/GetTradeClientVersion";
			UpdateStatus(Resources.StringResource.MsgUpdatingItemPrice);
			UpdateIsBusy(true);
			int priceTableVersion = 0;
			if (File.Exists(Constants.PriceTablePath))
			{
				using (StreamReader sr = new StreamReader(Constants.PriceTablePath))
				{
					string line = sr.ReadLine();
					if (line.StartsWith(priceTableVersionLuaStart))
						priceTableVersion = int.Parse(line.Replace(priceTableVersionLuaStart, string.Empty));
				}
			}
			string tmpZipPath = "PriceTable.zip";

			try
			{
				string result = Web.HTTPService.Get(u.Uri);
				JavaScriptSerializer serializer = new JavaScriptSerializer();
				JsonModels.GetClientVersionResult gcvResult = serializer.Deserialize<JsonModels.GetClientVersionResult>(result);

				if (gcvResult.IsSuccess)
				{
					// Download only when the server's version is strictly greater. For example,
					// local 42 and server 43 updates; 42 and 42 does not.
					if (gcvResult.PriceTableVersion > priceTableVersion)
					{
						u.Path = "/Download/PriceTable";
						using (var client = new WebClient())
						{
							// The zip is written relative to the working directory, and the
							// finally block removes it whether extraction succeeds or not.
							client.DownloadFile(u.Uri, tmpZipPath);
						}

						// Old files are deleted first because ExtractToDirectory throws when a
						// target file already exists.
						File.Delete(Constants.PriceTablePath);

						foreach (string targetFile in Directory.GetFiles(Constants.AddonDirectory, Constants.ItemLookUpTablePattern))
						{
							File.Delete(targetFile);
						}

						System.IO.Compression.ZipFile.ExtractToDirectory(tmpZipPath, Constants.AddonDirectory);

						SendMessage(Resources.StringResource.MsgUpdateItemPriceSuccess, MessageType.Success);
					}
					else
					{
						SendMessage(Resources.StringResource.MsgItemPriceNoUpdateNeeded, MessageType.Success);
					}
				}
				else
				{
					SendMessage(Resources.StringResource.MsgUpdateItemPriceFail, MessageType.Error);
				}
			}
			catch (Exception ex)
			{
				SendMessage(Resources.StringResource.MsgUpdateItemPriceFail, MessageType.Error);
				Util.LogError(ex);
			}
			finally
			{
				if (File.Exists(tmpZipPath))
					File.Delete(tmpZipPath);
			}
			UpdateIsBusy(false);
			UpdateStatus(Resources.StringResource.Ready);
		}

		private void PostTrades(IEnumerable<JsonModels.ESOTradeEntry> tradeModels)
		{
			// An empty batch returns before any request is made. tradeModels is usually a
			// Skip/Take query, so Count, ToList and ElementAt each enumerate it again.
			if (tradeModels.Count() == 0)
				return;

			UpdateStatus(Resources.StringResource.MsgPostingTrade);
			UriBuilder u = new UriBuilder(Constants.SiteUri);
			u.Path = "/api/PC/Trade/PostTrade";

			try
			{
				string result = Web.HTTPService.PostJson(u.Uri, tradeModels.ToList());
				JavaScriptSerializer serializer = new JavaScriptSerializer();
				JsonModels.BulkPostTradeResult postTradeResult = serializer.Deserialize<JsonModels.BulkPostTradeResult>(result);
				if (postTradeResult.IsSuccess)
				{
					// Results are matched to inputs by position, so result i belongs to
					// tradeModels.ElementAt(i). This relies on the server answering in request
					// order. Successful entries get the server's TradeID and join
					// _currentListings.
					for (int i = 0; i < postTradeResult.PostTradeResults.Length; i++)
					{
						var tradeResult = postTradeResult.PostTradeResults[i];
						var trade = tradeModels.ElementAt(i);
						if (tradeResult.IsSuccess)
						{
							trade.ID = tradeResult.TradeID;
							_currentListings.Add(trade);
							SendMessage(string.Format(Resources.StringResource.MsgPostTradeSuccess, trade.TradeAsset.Item.Name), MessageType.Success);
						}
						else
						{
							switch (tradeResult.Code)
							{
								// Code 1002 is skipped without a message or log entry.
								case 1002:
									break;
								case 1003: // Trade List Limit Reached
									SendMessage(Resources.StringResource.ErrorTradeListLimitReached, MessageType.Error);
									break;
								default:
									SendMessage(Resources.StringResource.MsgUnknownError, MessageType.Error);
									Util.LogMsg("Unknown code detected: " + tradeResult.Code);
									break;
							}
						}
					}
				}
				else
				{
					switch (postTradeResult.Code)
					{
						case 1001: // User have not updated their game UID to their user account page
							SendMessage(Resources.StringResource.ErrorGameUIDNotSet, MessageType.Error);
							break;
						case 1003: // Trade List Limit Reached
							SendMessage(Resources.StringResource.ErrorTradeListLimitReached, MessageType.Error);
							break;
						default:
							SendMessage(Resources.StringResource.MsgUnknownError, MessageType.Error);
							Util.LogMsg("Unknown code detected: " + postTradeResult.Code);
							break;
					}
				}
			}
			catch (Exception ex)
			{
				SendMessage(Resources.StringResource.MsgPostTradeFail, MessageType.Error);
				Util.LogError(ex);
			}
			UpdateStatus(Resources.StringResource.Ready);
		}

		private void DeleteTrades(IEnumerable<JsonModels.ESOTradeEntry> tradeEntries)
		{
			if (tradeEntries.Count() == 0)
				return;

			UpdateStatus(Resources.StringResource.MsgDeletingTrade);
			UriBuilder u = new UriBuilder(Constants.SiteUri);
			u.Path = "/api/PC/Trade/DeleteTrade";
			try
			{
				// Only the IDs are sent and the response body is not read, so any call that does
				// not throw counts as success. Entries are removed by reference; they come from a
				// copy of _currentListings, so the references match.
				Web.HTTPService.PostJson(u.Uri, tradeEntries.Select(x => x.ID).ToList());
				foreach (var entry in tradeEntries)
					_currentListings.Remove(entry);

				SendMessage(string.Format(Resources.StringResource.MsgXTradeDeleted, tradeEntries.Count()), MessageType.Success);
			}
			catch (Exception ex)
			{
				SendMessage(Resources.StringResource.MsgDeleteTradeFail, MessageType.Error);
				Util.LogError(ex);
			}
			UpdateStatus(Resources.StringResource.Ready);
		}

		private void UploadAutoRecordedEntries(IEnumerable<JsonModels.APIAutoRecordEntryModel> entryModels)
		{
			if (entryModels.Count() == 0)
				return;

			UpdateStatus(Resources.StringResource.MsgPostingTrade);
			UriBuilder u = new UriBuilder(Constants.SiteUri);
			u.Path = "/api/PC/Trade/PostAutoRecordedEntry";
			try
			{
				Web.HTTPService.PostJson(u.Uri, entryModels.ToList());
				foreach (var entry in entryModels)
				{
					SendMessage(string.Format(Resources.StringResource.MsgPostTradeSuccess, entry.TradeAsset.Item.Name), MessageType.Success);
				}
			}
			catch (WebException ex)
			{
				// An HTTP error status is reported as an out-of-date client and is not logged.
				// Other web failures are logged.
				if (ex.Status == WebExceptionStatus.ProtocolError)
					SendMessage(Resources.StringResource.ErrorClientOutOfDate, MessageType.Error);
				else
				{
					SendMessage(Resources.StringResource.MsgPostTradeFail, MessageType.Error);
					Util.LogError(ex);
				}
			}
			catch (Exception ex)
			{
				SendMessage(Resources.StringResource.MsgPostTradeFail, MessageType.Error);
				Util.LogError(ex);
			}
			// This runs whether or not the upload succeeded. For example, stored 1000 and batch
			// max 1200 gives 1200, while batch max 900 keeps 1000. Max cannot see an empty
			// sequence because empty input returned earlier. ParseAndUpload's final Save persists
			// the value.
			Properties.Settings.Default.LatestAutoRecordDiscoverUnixTime = Math.Max(entryModels.Max(x => x.DiscoverUnixTime), Properties.Settings.Default.LatestAutoRecordDiscoverUnixTime);

			UpdateStatus(Resources.StringResource.Ready);
		}

		private void UploadUnregisteredItemLinks(IEnumerable<JsonModels.ESOTradeEntry> tradeEntries)
		{
			if (tradeEntries.Count() == 0)
				return;

			UpdateStatus(Resources.StringResource.MsgPostingTrade);
			UriBuilder u = new UriBuilder(Constants.SiteUri);
			u.Path = "/api/PC/Trade/RecordItemLinks";

			try
			{
				// Duplicate item links within the batch are sent once. Failures are only logged
				// and produce no console message.
				var itemLinks = tradeEntries.Select(x => x.TradeAsset.Item.ItemLink).Distinct();
				Web.HTTPService.PostJson(u.Uri, itemLinks.ToList());
			}
			catch (Exception ex)
			{
				Util.LogError(ex);
			}
			UpdateStatus(Resources.StringResource.Ready);
		}

		private void UpdateGuildTraderInfo(SelfGuildKioskInfo newGuildKioskInfo)
		{
			UpdateStatus(Resources.StringResource.MsgUpdatingGuildInfo);
			UriBuilder u = new UriBuilder(Constants.SiteUri);
			u.Path = "/api/PC/Trade/UpdateGuildKioskID";

			// The guild name and kiosk ID travel as query parameters on a GET.
			NameValueCollection queries = new NameValueCollection();
			queries.Add("guildName", newGuildKioskInfo.GuildName);
			queries.Add("guildKioskLocationID", newGuildKioskInfo.KioskLocationID.ToString());

			try
			{
				string result = Web.HTTPService.Get(u.Uri, queries);

				JavaScriptSerializer serializer = new JavaScriptSerializer();
				JsonModels.PostTradeResult updateResult = serializer.Deserialize<JsonModels.PostTradeResult>(result);
				if (updateResult.IsSuccess)
				{
					// On success, the cached listings for that guild take the new kiosk ID, so the
					// next parse sees no difference. A result that is not successful produces no
					// message.
					foreach (var trade in _currentListings.Where(x => x.GuildName == newGuildKioskInfo.GuildName))
					{
						trade.GuildKioskLocationID = newGuildKioskInfo.KioskLocationID;
					}
					SendMessage(Resources.StringResource.MsgUpdateGuildInfoSuccessful, MessageType.Success);
				}
			}
			catch (Exception ex)
			{
				SendMessage(Resources.StringResource.MsgUpdateGuildInfoFail, MessageType.Error);
				Util.LogError(ex);
			}

			UpdateStatus(Resources.StringResource.Ready);
		}

		private void ParseAndUpload()
		{
			string path = Path.Combine(Constants.SavedVariableDirectory, Constants.SavedVariableFileName);
			if (!File.Exists(path))
				return;

			// Check if the server region is different
			if (Util.GetServerRegion() != Constants.ServerRegion)
			{
				System.Windows.MessageBox.Show(Resources.StringResource.ErrorServerRegionChanged);
				Environment.Exit(0);
			}

			lock (_updateTradeListLock)
			{
				UpdateIsBusy(true);
				try
				{
					LuaSerializer serializer = new LuaSerializer();
					string tradeLUAString = Util.ReadFile(path);
					// Returning here still clears IsBusy through the finally block, but it skips
					// the Settings.Save at the end of the method.
					if (string.IsNullOrEmpty(tradeLUAString) || tradeLUAString.IndexOf("{") == -1)
						return;
					// Text before the first '{' is dropped so the Lua serializer receives only the
					// table literal.
					tradeLUAString = tradeLUAString.Substring(tradeLUAString.IndexOf("{"));

					LuaModels.SavedVarModel svModel = serializer.Deserialize<LuaModels.SavedVarModel>(tradeLUAString);

					List<JsonModels.ESOTradeEntry> tradeEntriesToPost = new List<JsonModels.ESOTradeEntry>();
					List<JsonModels.ESOTradeEntry> tradeEntriesToDelete = new List<JsonModels.ESOTradeEntry>();
					List<JsonModels.ESOTradeEntry> parsedTradeEntry = new List<JsonModels.ESOTradeEntry>();
					Dictionary<string, SelfGuildKioskInfo> selfGuildsKioskInfo = new Dictionary<string, SelfGuildKioskInfo>();

					bool parseGuilds = false;

					foreach (string key in svModel.Default.Keys)
					{
						var accVar = svModel.Default[key].AccountWide;
						var settings = accVar.Settings;

						if (accVar.ActualVersion < Constants.MinSupportedSavedVarVersion)
							continue;

						LuaModels.DataLuaModel data;
						switch (Constants.ServerRegion)
						{
							case ServerRegion.NA:
								data = accVar.NAData;
								break;
							case ServerRegion.EU:
								data = accVar.EUData;
								break;
							default:
								throw new Exception("Unknown Server Region");
						}

						HashSet<JsonModels.ESOTradeEntry> entriesWithoutItemID = new HashSet<JsonModels.ESOTradeEntry>();
						int count = 0;
						if (settings.EnableAutoRecordStoreEntries && data.AutoRecordEntries != null)
						{
							// Sorting by discovery time makes earlier batches carry older entries.
							// OrderBy is deferred, so each Count and Skip/Take re-sorts. Count is
							// a ceiling: 250 entries with a batch size of 100 gives 3 batches of
							// 100, 100 and 50.
							var apiModels = JsonModels.APIAutoRecordEntryModel.ParseListFromLua(data.AutoRecordEntries, entriesWithoutItemID).OrderBy(x => x.DiscoverUnixTime);
							count = (int)Math.Ceiling(apiModels.Count() / (float)Constants.PostBatchSize);

							for (int i = 0; i < count; i++)
							{
								if (_isStopping)
									break;
								UploadAutoRecordedEntries(apiModels.Skip(i * Constants.PostBatchSize).Take(Constants.PostBatchSize));
							}

							// Item links are uploaded only when fewer than a fifth of entries lack
							// an item ID, using integer division, and the account culture is "en".
							// With 100 entries, 19 missing uploads and 20 does not.
							if (entriesWithoutItemID.Count < apiModels.Count() / 5 && accVar.ClientCulture.ToLower() == "en")
							{
								count = (int)Math.Ceiling(entriesWithoutItemID.Count / (float)Constants.PostBatchSize);
								for (int i = 0; i < count; i++)
								{
									if (_isStopping)
										break;
									UploadUnregisteredItemLinks(entriesWithoutItemID.Skip(i * Constants.PostBatchSize).Take(Constants.PostBatchSize));
								}
							}
						}

						if (settings.EnableSelfEntriesUpload)
						{
							parseGuilds = true;
							// Guilds from every account merge by name into one kiosk record. The
							// values with the latest LastUpdate win, and with >= a tie goes to the
							// account visited later.
							foreach (var guild in data.Guilds.Keys)
							{
								var luaGuild = data.Guilds[guild];
								parsedTradeEntry.AddRange(JsonModels.ESOTradeEntry.ParseFromLua(luaGuild, guild));
								if (!selfGuildsKioskInfo.ContainsKey(guild))
								{
									selfGuildsKioskInfo.Add(guild, new SelfGuildKioskInfo(guild));
								}
								SelfGuildKioskInfo cachedGuildInfo = selfGuildsKioskInfo[guild];
								if (luaGuild.LastUpdate >= cachedGuildInfo.LastUpdateTimeStamp)
								{
									cachedGuildInfo.LastUpdateTimeStamp = luaGuild.LastUpdate;
									cachedGuildInfo.KioskLocationID = luaGuild.KioskLocationID;
								}
							}
						}
					}

					if (parseGuilds)
					{
						if (CanPostSelfTrade)
						{
							// Old kiosk IDs come from the first cached listing of each guild.
							Dictionary<string, SelfGuildKioskInfo> oldGuildKioskInfo = new Dictionary<string, SelfGuildKioskInfo>();
							foreach (var trade in _currentListings)
							{
								if (!oldGuildKioskInfo.ContainsKey(trade.GuildName))
								{
									SelfGuildKioskInfo info = new SelfGuildKioskInfo(trade.GuildName);
									info.KioskLocationID = trade.GuildKioskLocationID;

									oldGuildKioskInfo.Add(trade.GuildName, info);
								}
							}

							List<JsonModels.ESOTradeEntry> uploadedList = new List<JsonModels.ESOTradeEntry>(_currentListings);

							// The loop runs backwards so RemoveAt never shifts indexes not yet
							// visited. Each uploaded entry cancels at most one parsed entry, so
							// two identical parsed entries against one uploaded entry post one
							// trade. Whatever remains uploaded is deleted, and whatever remains
							// parsed is posted, with deletes running before posts.
							for (int i = parsedTradeEntry.Count - 1; i >= 0; i--)
							{
								var parsedEntry = parsedTradeEntry[i];
								var uploadedEntry = uploadedList.FirstOrDefault(x => x.IsEntryEqual(parsedEntry));
								if (uploadedEntry != null)
								{
									uploadedList.Remove(uploadedEntry);
									parsedTradeEntry.RemoveAt(i);
								}
							}
							tradeEntriesToPost.AddRange(parsedTradeEntry);
							tradeEntriesToDelete.AddRange(uploadedList);

							int count = (int)Math.Ceiling(tradeEntriesToDelete.Count / (float)Constants.PostBatchSize);
							for (int i = 0; i < count; i++)
							{
								if (_isStopping)
									break;
								DeleteTrades(tradeEntriesToDelete.Skip(i * Constants.PostBatchSize).Take(Constants.PostBatchSize));
							}

							count = (int)Math.Ceiling(tradeEntriesToPost.Count / (float)Constants.PostBatchSize);
							for (int i = 0; i < count; i++)
							{
								if (_isStopping)
									break;
								PostTrades(tradeEntriesToPost.Skip(i * Constants.PostBatchSize).Take(Constants.PostBatchSize));
							}

							// Kiosk updates go only to guilds that already had cached listings
							// before this run and whose parsed kiosk ID differs.
							foreach (var guildKioskInfo in oldGuildKioskInfo.Values)
							{
								SelfGuildKioskInfo cachedGuild;
								if (selfGuildsKioskInfo.TryGetValue(guildKioskInfo.GuildName, out cachedGuild) && guildKioskInfo.KioskLocationID != cachedGuild.KioskLocationID)
								{
									UpdateGuildTraderInfo(cachedGuild);
								}
							}
						}
						else
							SendMessage(Resources.StringResource.WarningSelfListSyncConditionNotMet, MessageType.Warning);
					}

					// Raised whenever the parse reaches this point, even if individual uploads
					// failed, because each upload method catches its own errors.
					EventHandler<DateTime> eventHandler = DataSynced;
					if (eventHandler != null)
						eventHandler(this, DateTime.Now);
				}
				finally
				{
					UpdateIsBusy(false);
				}
			}
			// Runs after the lock is released. An early return or an exception skips it.
			Properties.Settings.Default.Save();
		}

		private void SavedVarFile_Changed(object sender, FileSystemEventArgs e)
		{
			// Runs on a watcher thread, and the lock inside serializes overlapping events.
			ParseAndUpload();
		}

		private void PriceTableTimerElapsed(object sender, ElapsedEventArgs e)
		{
			// The setting is re-read on every tick, so toggling it takes effect without a restart.
			if (Properties.Settings.Default.EnableItemPriceUpdate)
				UpdatePriceTable();
		}

		private void UpdateIsBusy(bool isBusy)
		{
			IsBusy = isBusy;
			// Handlers run synchronously on the calling thread, which may be a watcher or timer
			// thread.
			this.IsBusyChanged?.Invoke(this, isBusy);
		}

		private void UpdateStatus(string status)
		{
			Status = status;
			this.StatusChanged?.Invoke(this, status);
		}
	}
}
