/*
 * xUnit tests of the login check and the trade API against the site that TestEnvironment starts
 * for each test and stops in Dispose. They sign a user in with or without a game UID, then check
 * TTCCmd's login flags and messages, the error when the site is down, that a login check on
 * HTTPService's shared client finishes behind a slow request, and that posted listings come back
 * equal and can be deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using ESOTradeDesktop.JsonModels;
using ESOTradeDesktop.Resources;
using ESOTradeDesktop.Web;
using Xunit;

namespace ESOTradeDesktop.Tests
{
	public class LoginTests : IDisposable
	{
		public LoginTests()
		{
			TestEnvironment.Setup();
			TestEnvironment.StartSite();
		}

		public void Dispose()
		{
			TestEnvironment.StopSite();
		}

		[Fact]
		public void LoginCheckWithGameUIDAllowsPostingOwnListings()
		{
			TestEnvironment.SignIn("alice", setGameUID: true);
			var messages = new List<ConsoleMessage>();
			// The handler is removed in finally because TTCCmd.Instance is static and outlives
			// this test; a leftover handler would keep collecting messages.
			EventHandler<ConsoleMessage> handler = (sender, message) => messages.Add(message);
			TTCCmd.Instance.MessageReceived += handler;
			try
			{
				TTCCmd.Instance.AttemptLogin();
			}
			finally
			{
				TTCCmd.Instance.MessageReceived -= handler;
			}

			Assert.True(TTCCmd.Instance.IsLoggedIn);
			Assert.True(TTCCmd.Instance.IsGameUIDSet);
			Assert.True(TTCCmd.Instance.CanPostSelfTrade);
			Assert.Contains(messages, m => m.Text == StringResource.MsgLoginSuccessful && m.MessageType == MessageType.Success);
		}

		[Fact]
		public void LoginCheckWithoutGameUIDDoesNotPostOwnListings()
		{
			TestEnvironment.SignIn("bob", setGameUID: false);
			// Signed in without a game UID: the login check succeeds, yet posting own listings
			// stays off.
			TTCCmd.Instance.AttemptLogin();

			Assert.True(TTCCmd.Instance.IsLoggedIn);
			Assert.False(TTCCmd.Instance.CanPostSelfTrade);
		}

		[Fact]
		public void LoginCheckWithoutTheSiteFailsWithTheConnectionMessage()
		{
			// With the site stopped, the check throws a plain Exception carrying the connection
			// error text, and IsBusy is false again afterwards.
			TestEnvironment.StopSite();

			var error = Assert.Throws<Exception>(() => TTCCmd.Instance.AttemptLogin());
			Assert.Equal(StringResource.ErrorCantConnectToServer, error.Message);
			Assert.False(TTCCmd.Instance.IsBusy);
		}

		[Fact]
		public async Task LoginCheckWaitsForARequestInFlightOnTheSharedClient()
		{
			TestEnvironment.SignIn("carol", setGameUID: true);
			// Port 0 lets the system pick a free port; this listener accepts the request but
			// answers only when the test writes the reply.
			var slowSite = new TcpListener(IPAddress.Loopback, 0);
			slowSite.Start();
			try
			{
				// The site's address with only the port changed to the slow listener's.
				var slowUri = new UriBuilder(Constants.SiteUri) { Port = ((IPEndPoint)slowSite.LocalEndpoint).Port }.Uri;
				var slowRequest = Task.Run(() => HTTPService.Get(slowUri));
				using (var connection = slowSite.AcceptTcpClient())
				{
					// The request is in flight on the shared client when the login check starts.
					var stream = connection.GetStream();
					// One read takes the request bytes, up to 4096, before the reply is held back.
					stream.Read(new byte[4096], 0, 4096);
					var check = Task.Run(() => HTTPService.GetCheckAuthResult());
					// The half-second pause lets the login check start while the slow request
					// still waits; the reply then ends with Connection close and a two-byte body,
					// ok.
					await Task.Delay(500);
					byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 2\r\nConnection: close\r\n\r\nok");
					stream.Write(reply, 0, reply.Length);

					Assert.Equal("ok", await slowRequest);
					// Both calls finish: the slow one returns the body and the check reports
					// signed in.
					Assert.True((await check).IsLoggedIn);
				}
			}
			finally
			{
				slowSite.Stop();
			}
		}

		[Fact]
		public void PostedListingsComeBackEqualSoTheSyncMakesNoChurn()
		{
			TestEnvironment.SignIn("dave", setGameUID: true);
			HTTPService.GetCheckAuthResult();
			// Own listings come from the saved-variables fixture of the @Tester account, parsed
			// guild by guild.
			var account = TestEnvironment.ParseSavedVariables().Default["@Tester"].AccountWide;
			var own = account.NAData.Guilds.SelectMany(g => ESOTradeEntry.ParseFromLua(g.Value, g.Key)).ToList();
			var serializer = new JavaScriptSerializer();

			var posted = serializer.Deserialize<BulkPostTradeResult>(HTTPService.PostJson(Trade("PostTrade"), own));
			var listed = serializer.Deserialize<List<ESOTradeEntry>>(HTTPService.Get(Trade("GetAllPostedTrades")));

			Assert.True(posted.IsSuccess);
			Assert.Equal(own.Count, listed.Count);
			// 1000 is the total price of item 27036 in the fixture, and it comes back unchanged.
			Assert.Equal(1000, listed.Single(x => x.TradeAsset.Item.ID == 27036).TradeAsset.TotalPrice);
			// Listings come back in the order posted, each equal to its local entry and carrying
			// the ID from the matching post result.
			for (int i = 0; i < own.Count; i++)
			{
				Assert.True(listed[i].IsEntryEqual(own[i]));
				Assert.Equal(posted.PostTradeResults[i].TradeID, listed[i].ID);
			}

			// Deleting every returned ID leaves the account with no listings.
			HTTPService.PostJson(Trade("DeleteTrade"), listed.Select(x => x.ID).ToList());
			Assert.Empty(serializer.Deserialize<List<ESOTradeEntry>>(HTTPService.Get(Trade("GetAllPostedTrades"))));
		}

		private static Uri Trade(string action)
		{
			// Builds the site address for the named PC trade API action.
			return new UriBuilder(Constants.SiteUri) { Path = "/api/PC/Trade/" + action }.Uri;
		}
	}
}
