/*
 * Serializable trade listing tied to a guild, built from the player's own guild entries by
 * ParseFromLua or, through the protected constructor, by APIAutoRecordEntryModel. IsEntryEqual
 * matches entries on guild name and asset.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ESOTradeDesktop.LuaModels;

namespace ESOTradeDesktop.JsonModels {

    [DataContract]
    public class ESOTradeEntry {
        /// <summary>
        /// Lacks DataMember, so ID is never serialized.
        /// </summary>
        public int? ID { get; set; }
        [DataMember]
        public ESOTradeAsset TradeAsset { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string GuildName { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int? GuildKioskLocationID { get; set; }

        public ESOTradeEntry() { }

        /// <summary>
        /// Protected, so outside code goes through ParseFromLua or the derived auto-record model.
        /// </summary>
        protected ESOTradeEntry(TradeAssetLuaModel tradeAssetLuaModel, string guildName, int? guildKioskLocationID) {
            TradeAsset = new ESOTradeAsset(tradeAssetLuaModel);
            GuildName = guildName;
            GuildKioskLocationID = guildKioskLocationID;
        }

        /// <summary>
        /// Ignores ID and GuildKioskLocationID; both entries need a non-null TradeAsset.
        /// </summary>
        public bool IsEntryEqual(ESOTradeEntry other) {
            return (GuildName == other.GuildName && TradeAsset.IsAssetEqual(other.TradeAsset));
        }

        /// <summary>
        /// Every entry gets the same guild name and the guild's kiosk location ID.
        /// </summary>
        public static IEnumerable<ESOTradeEntry> ParseFromLua(SelfGuildsLuaModel luaModel, string guildName) {
            var tradeEntries = new List<ESOTradeEntry>();
            foreach (var listEntry in luaModel.Entries) {
                var tradeEntry = new ESOTradeEntry(listEntry, guildName, luaModel.KioskLocationID);
                // entries whose item id could not be resolved are ignored
                if (tradeEntry.TradeAsset.Item.ID != null) {
                    tradeEntries.Add(tradeEntry);
                }
            }
            return tradeEntries;
        }

    }    
}
