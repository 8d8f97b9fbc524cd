/*
 * Result of a bulk trade post: an array of PostTradeResult plus the inherited IsSuccess and Code.
 */
using System.Web;

namespace ESOTradeDesktop.JsonModels {
    public class BulkPostTradeResult : RequestResult {
        public PostTradeResult[] PostTradeResults { get; set; }
    }
}
