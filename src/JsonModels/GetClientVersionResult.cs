/*
 * Version check result adding client, addon and price table versions to the inherited success flag
 * and code.
 */
namespace ESOTradeDesktop.JsonModels {
    public class GetClientVersionResult : RequestResult {
        public string ClientVersion { get; set; }
        public string AddonVersion { get; set; }
        public int PriceTableVersion { get; set; }
    }
}
