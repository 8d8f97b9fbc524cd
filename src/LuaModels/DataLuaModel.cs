/*
 * One region's data: the player's own guild entries keyed by guild name, plus the auto-recorded
 * listings.
 */
using System.Collections.Generic;

namespace ESOTradeDesktop.LuaModels {

    public class DataLuaModel {
        public Dictionary<string, SelfGuildsLuaModel> Guilds { get; set; }
        public AutoRecordEntriesLuaModel AutoRecordEntries { get; set; }
    }
}
