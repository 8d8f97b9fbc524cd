/*
 * Serializable master writ requirements copied from the Lua model, with the emptiness and equality
 * tests that ESOItem.IsItemEqual relies on. Every member is nullable and left out of the output
 * when null. The potion effect array is sorted at construction so equality can use SequenceEqual.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

using ESOTradeDesktop.LuaModels;

namespace ESOTradeDesktop.JsonModels {
    [DataContract]
    public class MasterWritInfo {
        [DataMember(EmitDefaultValue = false)]
        public int? RequiredItemID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int? RequiredQualityID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int? RequiredTraitID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int? RequiredSetID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int? RequiredStyleID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int?[] RequiredPotioneEffectIDs { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int? NumVoucher { get; set; }

        public MasterWritInfo() { }

        public MasterWritInfo(MasterWritInfoLuaModel luaModel) {
            RequiredItemID = luaModel.RequiredItemID;
            RequiredQualityID = luaModel.RequiredQualityID;
            RequiredTraitID = luaModel.RequiredTraitID;
            RequiredSetID = luaModel.RequiredSetID;
            RequiredStyleID = luaModel.RequiredStyleID;
            RequiredPotioneEffectIDs = luaModel.RequiredPotionEffectIDs;
            NumVoucher = luaModel.NumVoucher;
            // Sorted in place, which also reorders the Lua model's array; writs listing the same
            // effects in another order then compare equal, and null elements sort first.
            if (RequiredPotioneEffectIDs != null) {
                Array.Sort(RequiredPotioneEffectIDs);
            }
        }

        /// <summary>
        /// True only when every requirement is null and the potion array is null or empty; ESOItem
        /// treats such a writ like a missing one.
        /// </summary>
        public bool IsEmpty {
            get {
                return RequiredItemID == null && (RequiredPotioneEffectIDs == null || RequiredPotioneEffectIDs.Length == 0) &&
                    RequiredQualityID == null && RequiredSetID == null &&
                    RequiredStyleID == null && RequiredTraitID == null && NumVoucher == null;
            }
        }

        /// <summary>
        /// Scalar requirements must match exactly; with nullable ints, null equals only null.
        /// </summary>
        public bool IsWritInfoEqual(MasterWritInfo other) {
            var result = other.RequiredItemID == RequiredItemID          && other.RequiredQualityID == RequiredQualityID 
                         && other.RequiredTraitID == RequiredTraitID     && other.RequiredSetID == RequiredSetID           
                         && other.RequiredStyleID == RequiredStyleID     && other.NumVoucher == NumVoucher;

            // A null potion array equals an empty one, e.g. null vs [] stays equal while null vs
            // [5] fails; two non-null arrays must match element by element.
            if (other.RequiredPotioneEffectIDs != null && RequiredPotioneEffectIDs != null) {
                result = result && other.RequiredPotioneEffectIDs.SequenceEqual(RequiredPotioneEffectIDs);
            } else if ((other.RequiredPotioneEffectIDs != null && other.RequiredPotioneEffectIDs.Length > 0) 
                       || (RequiredPotioneEffectIDs != null && RequiredPotioneEffectIDs.Length > 0)) {
                result = false;
            }
            return result;
        }
    }
}
