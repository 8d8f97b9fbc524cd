/*
 * Result of posting one trade, adding its trade ID to the inherited success flag and code.
 */
namespace ESOTradeDesktop.JsonModels {
    public class PostTradeResult : RequestResult {
        public int TradeID { get; set; }
    }
}
