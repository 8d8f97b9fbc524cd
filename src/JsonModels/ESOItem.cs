/*
 * Serializable item description built from a Lua trade asset, with an equality test used to match
 * items. The constructor copies the Lua fields, sorts the potion effect IDs and wraps any master
 * writ data in MasterWritInfo. IsItemEqual relies on that sorting, because it compares arrays
 * element by element with SequenceEqual.
 */
using System;
using System.Runtime.Serialization;
using System.Linq;
using ESOTradeDesktop.LuaModels;

namespace ESOTradeDesktop.JsonModels {
    [DataContract]
    public class ESOItem {
        /// <summary>
        /// Neither ItemLink nor Name carries DataMember, so neither is serialized.
        /// </summary>
        public string ItemLink { get; set; } // for debug purpose 
        public string Name { get; set; } // for debug purpose
        [DataMember]
        public int? ID { get; set; }
        [DataMember]
        public int QualityID { get; set; }
        /// <summary>
        /// EmitDefaultValue false leaves these members out of the output when they are null.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int? Category2IDOverWrite { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int? TraitID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int?[] PotionEffectIDs { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public MasterWritInfo MasterWritInfo { get; set; }
        [DataMember]
        public int LevelTotal { get; set; }

        public ESOItem() { }

        public ESOItem(TradeAssetLuaModel luaModel) {
            ItemLink = luaModel.ItemLink;
            Name = luaModel.Name;
            ID = luaModel.ID;
            QualityID = luaModel.QualityID;
            Category2IDOverWrite = luaModel.Category2IDOverWrite;
            TraitID = luaModel.TraitID;
            LevelTotal = luaModel.Level;
            PotionEffectIDs = luaModel.PotionEffects;
            // Array.Sort works in place on the array taken from the Lua model, so that model's
            // PotionEffects is reordered too.
            if (PotionEffectIDs != null) {
                Array.Sort(PotionEffectIDs); // ensure EVE & Clarity comparison. Necessary since we are using SequenceEqual.
            }
            if (luaModel.MasterWritInfo != null) {
                MasterWritInfo = new MasterWritInfo(luaModel.MasterWritInfo);
            }
        }

        /// <summary>
        /// Compares ID, quality, trait, total level and category override exactly; ItemLink and
        /// Name are ignored, and other must be non-null.
        /// </summary>
        public bool IsItemEqual(ESOItem other) {
            var result = other.ID == ID && other.QualityID == QualityID && other.TraitID == TraitID
                && other.LevelTotal == LevelTotal && other.Category2IDOverWrite == Category2IDOverWrite;
            // A null MasterWritInfo matches an empty one, so a missing writ node and an all-null
            // one compare equal, while a non-empty writ against null fails.
            if (MasterWritInfo != null && other.MasterWritInfo != null) {
                result = result && MasterWritInfo.IsWritInfoEqual(other.MasterWritInfo);
            } else if ((MasterWritInfo != null && !MasterWritInfo.IsEmpty) || (other.MasterWritInfo != null && !other.MasterWritInfo.IsEmpty)) {
                result = false;
            }
            // Same rule for potion effects: null vs an empty array stays equal, null vs [3] is
            // false, and two arrays must match in sorted order.
            if (other.PotionEffectIDs != null && PotionEffectIDs != null) {
                result = result && other.PotionEffectIDs.SequenceEqual(PotionEffectIDs);
            } else if ((other.PotionEffectIDs != null && other.PotionEffectIDs.Length > 0) || (PotionEffectIDs != null && PotionEffectIDs.Length > 0)) {
                result = false;
            }
            return result;
        }
    }    
}
