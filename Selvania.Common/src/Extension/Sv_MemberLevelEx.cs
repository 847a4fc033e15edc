/*
 * Reads a member level's discount config, JSON array text, into CategoryDiscount objects, each
 * tagged with that level's id.
 */
using Selvania.Model;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Selvania.Common.Extension{
    public static class Sv_MemberLevelEx {
        public static List<CategoryDiscount> ToCategoryDiscounts(this sv_memberlevel level) {
            var categoryDiscounts = new List<CategoryDiscount>();
            // An empty config or non-array JSON yields an empty list. Invalid JSON throws from
            // JToken.Parse.
            if (string.IsNullOrEmpty(level.sv_discount_config)) return categoryDiscounts;
            var jToken = JToken.Parse(level.sv_discount_config);
            if (jToken.Type != JTokenType.Array) return categoryDiscounts;
            var jArray = jToken as JArray;
            // Each element must be a JSON object, since the loop casts it to JObject.
            foreach (JObject item in jArray) {
                var categoryDiscount = ModelConvertHelper.ParseJson<CategoryDiscount>(item);
                categoryDiscount.MemberLevelId = level.memberlevel_id;
                categoryDiscounts.Add(categoryDiscount);
            }
            return categoryDiscounts;
        }
    }
}
