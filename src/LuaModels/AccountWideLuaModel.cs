/*
 * Account-wide saved data: settings, server region, version, client culture, and separate data
 * sets for the NA and EU regions.
 */
namespace ESOTradeDesktop.LuaModels {
    public class AccountWideLuaModel {
        public SettingsLuaModel Settings { get; set; }
        public ServerRegion ServerRegion { get; set; }
        public int ActualVersion { get; set; }
        public string ClientCulture { get; set; }
        public DataLuaModel NAData { get; set; }
        public DataLuaModel EUData { get; set; }

        /// <summary>
        /// ServerRegion starts as Unknown and keeps that value unless something overwrites it.
        /// </summary>
        public AccountWideLuaModel() {
            ServerRegion = ServerRegion.Unknown;
        }
    }    
}
