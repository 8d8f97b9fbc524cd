/*
 * Raw master writ requirements from Lua, copied field by field into MasterWritInfo, whose
 * constructor sorts the RequiredPotionEffectIDs array in place.
 */
namespace ESOTradeDesktop.LuaModels {

    public class MasterWritInfoLuaModel {
        public int? RequiredItemID     { get; set; }
        public int? RequiredQualityID  { get; set; }
        public int? RequiredTraitID    { get; set; }
        public int? RequiredSetID      { get; set; }
        public int? RequiredStyleID    { get; set; }
        public int?[] RequiredPotionEffectIDs { get; set; }
        public int? NumVoucher         { get; set; }
    }
}
