/*
 * Auto-recorded listings of one guild, grouped by player name, and the listing entry type carrying
 * Unix expire and discover times.
 */
using System.Collections.Generic;

namespace ESOTradeDesktop.LuaModels {

    public class AutoGuildLuaModel {
        public Dictionary<string, List<AutoListEntryLuaModel>> PlayerListings { get; set; }
        /// <summary>
        /// When null, ParseListFromLua skips the whole guild.
        /// </summary>
        public int? KioskLocationID { get; set; }
    }

    public class AutoListEntryLuaModel : TradeAssetLuaModel {
        public int ExpireTime { get; set; }
        public int DiscoverTime { get; set; }
    }
}
