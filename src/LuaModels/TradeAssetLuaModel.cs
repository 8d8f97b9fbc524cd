/*
 * Item fields and trade quantities as read from Lua; ESOItem copies the item part, and
 * ESOTradeAsset uses Amount and TotalPrice.
 */
namespace ESOTradeDesktop.LuaModels {

    public class ItemLuaModel {
        public int? ID { get; set; }
        public int? TraitID { get; set; }
        public int? Category2IDOverWrite { get; set; }
        /// <summary>
        /// Sorted in place by the ESOItem constructor.
        /// </summary>
        public int?[] PotionEffects { get; set; }
        /// <summary>
        /// Copied into ESOItem.LevelTotal.
        /// </summary>
        public int Level { get; set; }
        public string ItemLink { get; set; }
        public int QualityID { get; set; }
        public int ItemType { get; set; }
        public string Name { get; set; }
        public MasterWritInfoLuaModel MasterWritInfo { get; set; }
    }

    public class TradeAssetLuaModel : ItemLuaModel {
        public int Amount { get; set; }
        public int TotalPrice { get; set; }
    }
}
