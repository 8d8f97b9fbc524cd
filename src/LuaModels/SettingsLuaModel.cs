/*
 * Root of the saved variables, whose Default table maps keys to account nodes, and the two upload
 * toggles held in account-wide settings.
 */
namespace ESOTradeDesktop.LuaModels {

    public class SavedVarModel {
        // use default for LuaCharacter 
        // http://uesp.net/wiki/ESOAPI_lua_lsv.html#AddOnSavedVariables
        public System.Collections.Generic.Dictionary<string, AccountLuaModel> Default { get; set; }
    }

    public class SettingsLuaModel {
        public bool EnableAutoRecordStoreEntries;
        public bool EnableSelfEntriesUpload;
    }
}
