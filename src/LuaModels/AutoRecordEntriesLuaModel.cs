/*
 * Auto-recorded listings keyed by guild name, read by APIAutoRecordEntryModel.ParseListFromLua.
 */
using System.Collections.Generic;

namespace ESOTradeDesktop.LuaModels {

    public class AutoRecordEntriesLuaModel {
        public Dictionary<string, AutoGuildLuaModel> Guilds { get; set; }
    }
}
