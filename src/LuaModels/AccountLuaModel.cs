/*
 * Account node of the saved variables, exposing only its account-wide section.
 */
using Lua;

namespace ESOTradeDesktop.LuaModels {

    public class AccountLuaModel {
        /// <summary>
        /// Binds the Lua key "$AccountWide", which is not a valid C# identifier.
        /// </summary>
        [LuaMember(Name = "$AccountWide")]
        public AccountWideLuaModel AccountWide { get; set; }
    }    
}
