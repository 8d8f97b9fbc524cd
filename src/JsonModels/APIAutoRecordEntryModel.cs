/*
 * Turns auto-recorded store listings from the Lua saved data into upload models, one per player
 * listing, skipping guilds with no kiosk location. ParseListFromLua builds each entry through the
 * private constructor and applies a time filter based on the current UTC week and the stored
 * Settings.Default.LatestAutoRecordDiscoverUnixTime. Kept entries with a resolved item ID are
 * returned, while those without one are added to the caller's set.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ESOTradeDesktop.LuaModels;
using ESOTradeDesktop.Properties;

namespace ESOTradeDesktop.JsonModels {
    [DataContract]
    public class APIAutoRecordEntryModel : ESOTradeEntry {
        [DataMember]
        public string PlayerID { get; private set; }
        [DataMember]
        public int ExpireUnixTime { get; private set; }
        [DataMember]
        public int DiscoverUnixTime { get; private set; }

        /// <summary>
        /// Private, so entries are only created by ParseListFromLua; the player name from the
        /// listing dictionary key becomes PlayerID.
        /// </summary>
        private APIAutoRecordEntryModel(AutoListEntryLuaModel autoRecordedEntry, string playerID, string guildName, int? guildKioskLocationID) : 
            base(autoRecordedEntry, guildName, guildKioskLocationID) {
            ExpireUnixTime = autoRecordedEntry.ExpireTime;
            // Rounds down to a multiple of ten seconds, e.g. 1700000007 becomes 1700000000.
            ExpireUnixTime -= ExpireUnixTime % 10; // 10 bucket
            DiscoverUnixTime = autoRecordedEntry.DiscoverTime;
            PlayerID = playerID;
        }


        public static List<APIAutoRecordEntryModel> ParseListFromLua(AutoRecordEntriesLuaModel autoRecordEntriesLuaNode, HashSet<ESOTradeEntry> entriesWithoutItemID) {
            var now = (long)(DateTime.Now.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            // Unix time 0 fell on a Thursday, so shifting back four days makes day counts start on
            // a Monday; the float remainder mod 7 is fractional days since Monday 00:00 UTC, e.g.
            // Wednesday 18:00 gives 2.75.
            var daysSinceMonday = ((now - 4f * 24 * 3600) / (24 * 3600) % 7);
            // Monday 00:00 UTC plus twelve hours; on Monday 06:00 the remainder is 0.25, so Monday
            // noon is still ahead and the start is moved back one week.
            var rangeStart = (int)(now - daysSinceMonday * 3600 * 24) + 12 * 3600;
            if (rangeStart > now) {
                rangeStart -= 7 * 24 * 3600; // before monday noon (UTC) the range starts on the previous week
            }
            var apiModelsList = new List<APIAutoRecordEntryModel>();
            var guilds = autoRecordEntriesLuaNode.Guilds;
            foreach (var guildName in guilds.Keys) {
                var guild = guilds[guildName];
                if (guild.KioskLocationID != null) {
                    var playersWithListings = guild.PlayerListings;
                    foreach (var tradingPartnerName in playersWithListings.Keys) {
                        foreach (var listEntry in playersWithListings[tradingPartnerName]) {
                            var tradeModel = new APIAutoRecordEntryModel(listEntry, tradingPartnerName, guildName, guild.KioskLocationID);
                            // All four must hold: discovered after the last recorded discover
                            // time, discovered on or after the week start, not yet expired, and
                            // discovered at most 21600 seconds (six hours) ago.
                            if (tradeModel.DiscoverUnixTime > Settings.Default.LatestAutoRecordDiscoverUnixTime  &&
                                tradeModel.DiscoverUnixTime >= rangeStart  &&
                                now <= tradeModel.ExpireUnixTime &&
                                now - tradeModel.DiscoverUnixTime <= 6 * 3600) {
                                // Entries passing the filter but lacking an item ID go only to the
                                // caller's set, not the returned list.
                                if (tradeModel.TradeAsset.Item.ID == null) {
                                    entriesWithoutItemID.Add(tradeModel);
                                } else {
                                    apiModelsList.Add(tradeModel);
                                }
                            }
                        }
                    }
                }
            }
            return apiModelsList;
        }
    }
}
