/*
 * A guild's own listings and kiosk location, turned into ESOTradeEntry objects by
 * ESOTradeEntry.ParseFromLua.
 */
using System.Collections.Generic;

namespace ESOTradeDesktop.LuaModels {

    public class SelfGuildsLuaModel {
        public int? KioskLocationID { get; set; }
        public List<TradeAssetLuaModel> Entries { get; set; }
        public int LastUpdate { get; set; }
    }        
}
