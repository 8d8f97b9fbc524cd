/*
 * Base shape shared by the request result types: a success flag and a numeric code.
 */
namespace ESOTradeDesktop.JsonModels {
    public class RequestResult {
        public bool IsSuccess { get; set; }
        public int Code { get; set; }
    }
}
