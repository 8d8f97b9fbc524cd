/*
 * xUnit tests of reading the saved-variables fixture through TestEnvironment into the client's
 * models, and of how trade entries compare. The first test checks the account's version, culture
 * and settings, the own listings parsed per guild, and which auto-recorded entries
 * ParseListFromLua keeps. The second checks that IsEntryEqual ignores effect order and an empty
 * writ, but not guild, writ contents or price.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using ESOTradeDesktop.JsonModels;
using ESOTradeDesktop.LuaModels;
using ESOTradeDesktop.Properties;
using Xunit;

namespace ESOTradeDesktop.Tests
{
	public class SyncTests
	{
		public SyncTests()
		{
			TestEnvironment.Setup();
		}

		[Fact]
		public void SavedVariablesGiveOwnListingsAndRecentAutoRecordedEntries()
		{
			// Sets the last auto-record time to 600 seconds before now, the cut-off that the entry
			// found a minute ago passes and the earlier ones fall behind.
			Settings.Default.LatestAutoRecordDiscoverUnixTime = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 600;
			var account = TestEnvironment.ParseSavedVariables().Default["@Tester"].AccountWide;
			Assert.Equal(7, account.ActualVersion);
			Assert.Equal("en", account.ClientCulture);
			Assert.True(account.Settings.EnableAutoRecordStoreEntries && account.Settings.EnableSelfEntriesUpload);

			var own = account.NAData.Guilds.SelectMany(g => ESOTradeEntry.ParseFromLua(g.Value, g.Key)).ToList();
			Assert.Equal(3, own.Count);
			var essence = own.Single(x => x.TradeAsset.Item.ID == 27036);
			Assert.Equal("Iron Traders", essence.GuildName);
			Assert.Equal(42, essence.GuildKioskLocationID);
			Assert.Equal("Essence of \"Health\"", essence.TradeAsset.Item.Name);
			Assert.Equal(new int?[] { 2, 17, 30 }, essence.TradeAsset.Item.PotionEffectIDs);
			// The unit price is derived from the total: 1000 for 3 units is 333.333…, rounded to
			// 333.33.
			Assert.Equal(333.33f, essence.TradeAsset.UnitPrice);
			var writ = own.Single(x => x.TradeAsset.Item.ID == 119563).TradeAsset.Item.MasterWritInfo;
			Assert.Equal(43535, writ.RequiredItemID);
			Assert.Equal(99, writ.NumVoucher);
			// RequiredTraitID is null while the other writ fields are set.
			Assert.Null(writ.RequiredTraitID);
			var ore = own.Single(x => x.GuildName == "Stone Guild");
			Assert.Equal(7, ore.GuildKioskLocationID);
			Assert.Equal(-1, ore.TradeAsset.Item.TraitID);
			Assert.Equal(12f, ore.TradeAsset.UnitPrice);

			// Kept: found a minute ago. Left out: expired, found 7 hours ago, found before the last
			// upload, and the guild without a kiosk. The one without an item ID goes into the set.
			var withoutItemID = new HashSet<ESOTradeEntry>();
			var recorded = APIAutoRecordEntryModel.ParseListFromLua(account.NAData.AutoRecordEntries, withoutItemID);
			var kept = Assert.Single(recorded);
			Assert.Equal(64489, kept.TradeAsset.Item.ID);
			Assert.Equal("@Seller", kept.PlayerID);
			Assert.Equal(12, kept.GuildKioskLocationID);
			// A remainder of 0 checks that the kept entry's expiry is a multiple of ten seconds.
			Assert.Equal(0, kept.ExpireUnixTime % 10);
			Assert.Equal("New Item", Assert.Single(withoutItemID).TradeAsset.Item.Name);
		}

		[Fact]
		public void EntriesCompareByGuildItemAndRoundedUnitPrice()
		{
			// The base entry: item 9, 3 units for 1000, effects 3 and 1, no writ.
			var entry = Entry("Guild", 1000, new int?[] { 3, 1 }, null);

			// The same effects in another order and an empty writ count as equal to no writ.
			Assert.True(entry.IsEntryEqual(Entry("Guild", 1000, new int?[] { 1, 3 }, new MasterWritInfoLuaModel())));
			Assert.False(entry.IsEntryEqual(Entry("Other Guild", 1000, new int?[] { 1, 3 }, null)));
			Assert.False(entry.IsEntryEqual(Entry("Guild", 1000, new int?[] { 1, 3 }, new MasterWritInfoLuaModel { NumVoucher = 5 })));
			// 1001 for 3 rounds to 333.67, not 333.33, so the prices differ.
			Assert.False(entry.IsEntryEqual(Entry("Guild", 1001, new int?[] { 1, 3 }, null)));

			// The unit price as the site sends it back: 1000 for 3 is rounded to 333.33.
			var posted = new JavaScriptSerializer().Deserialize<ESOTradeEntry>(
				"{\"GuildName\":\"Guild\",\"TradeAsset\":{\"Amount\":3,\"UnitPrice\":333.33,\"Item\":{\"ID\":9,\"PotionEffectIDs\":[1,3]}}}");
			// The JSON has no total price and no writ, only the rounded unit price, yet it matches
			// the built entry.
			Assert.True(entry.IsEntryEqual(posted));
		}

		private static ESOTradeEntry Entry(string guild, int totalPrice, int?[] effects, MasterWritInfoLuaModel writ)
		{
			// Item 9 with 3 units each time; only the guild, price, effects and writ vary per
			// call.
			var asset = new TradeAssetLuaModel { ID = 9, Amount = 3, TotalPrice = totalPrice, PotionEffects = effects, MasterWritInfo = writ };
			// One asset goes in, so Single takes the one entry parsed from it.
			return ESOTradeEntry.ParseFromLua(new SelfGuildsLuaModel { Entries = new List<TradeAssetLuaModel> { asset } }, guild).Single();
		}
	}
}
