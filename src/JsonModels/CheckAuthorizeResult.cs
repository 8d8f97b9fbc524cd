/*
 * Authorization check result adding login and game UID flags to the inherited success flag and
 * code.
 */
namespace ESOTradeDesktop.JsonModels {
    public class CheckAuthorizeResult : RequestResult {
        public bool IsLoggedIn { get; set; }
        public bool IsGameUIDSet { get; set; }
    }
}
