/*
 * Serializable trade asset pairing an ESOItem with amount and prices derived from a Lua trade
 * asset.
 */
using System;
using System.Runtime.Serialization;
using ESOTradeDesktop.LuaModels;

namespace ESOTradeDesktop.JsonModels {
    [DataContract]
    public class ESOTradeAsset {
        [DataMember]
        public ESOItem Item { get; set; }
        [DataMember]
        public int Amount { get; set; }
        [DataMember]
        public float UnitPrice { get; set; }
        [DataMember]
        public int TotalPrice { get; set; }

        public ESOTradeAsset() { }

        public ESOTradeAsset(TradeAssetLuaModel luaModel) {
            Item = new ESOItem(luaModel);
            Amount = luaModel.Amount;
            TotalPrice = luaModel.TotalPrice;
            // Float division rounded to two decimals, e.g. 1000 / 3 gives 333.33; an Amount of
            // zero yields Infinity, or NaN when TotalPrice is also zero, instead of throwing.
            UnitPrice = (float)Math.Round((float)TotalPrice / Amount, 2);
        }

        /// <summary>
        /// Matches on amount and unit price rather than total price; other and its Item must be
        /// non-null.
        /// </summary>
        public bool IsAssetEqual(ESOTradeAsset other) {
            return Item.IsItemEqual(other.Item) && other.Amount == Amount && other.UnitPrice == UnitPrice;
        }
    }
}
