/*
 * Builds the printable page for a table-change slip by picking a JSON layout, hiding blocks whose
 * data is empty, filling placeholders and deserializing the result into a PageInfo. The layout is
 * the current user's saved print template unless isDefault is set or none is found, in which case
 * the embedded resource template is used. Values are escaped because they are spliced into raw
 * JSON text.
 */
using Selvania.Model;
using Selvania.Model.Map;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;

namespace Selvania.Common.Extension
{
    /// <summary>
    /// 换台单模板数据扩展
    /// </summary>
    public static class ChangeTableTemplateDataEx
    {
        public static PageInfo ToChangeChannelsTemplete(this ChangeTableTemplateData data, bool isDefault = false)
        {
            string template = null;

            if (!isDefault)
            {
                using (var db_r = new Database())
                {
                    // The code match is ordinal, so case-sensitive; if several rows match, the
                    // first one returned is used.
                    var q = db_r.Set<PrintTemplate>().Where(x => "ChangeChannels".Equals(x.Code, StringComparison.Ordinal) && x.UserId == Global.Setting.User.UserId);
                    var ts = q.ToList();
                    if (ts.Count > 0) template = ts[0].Template;
                }
            }

            if (string.IsNullOrEmpty(template))
            {
                var stream = Application.GetResourceStream(new Uri("/MelveLor;component/Res/PrintTemplate/换台单.json", UriKind.Relative));

                using (var reader = new System.IO.StreamReader(stream.Stream, Encoding.UTF8))
                {
                    template = reader.ReadToEnd();
                }
            }

            Dictionary<string, string> replaceKVP = new Dictionary<string, string>();

            var jobj = JObject.Parse(template);

            // Fixed positions in the top-level Blocks array: the template needs these four blocks
            // in this order, and block 2 needs its own Blocks array with entries at 1 and 2.
            const int _Main = 0, _Main_Date = 1, _Main_OriginToTarget = 2, _Main_Note = 3;

            if (string.IsNullOrEmpty(data.Title))
                ((JArray)jobj["Blocks"])[_Main]["IsHide"] = true;
            else
                replaceKVP.Add("{Title}", JsonEx.EscapeJson(data.Title));

            // A missing time and DateTime.MinValue both count as no time and hide the date block.
            if (!data.ChangedTime.HasValue || data.ChangedTime.Value == DateTime.MinValue)
                ((JArray)jobj["Blocks"])[_Main_Date]["IsHide"] = true;
            else
                replaceKVP.Add("{ChangedTime}", data.ChangedTime.Value.ToString("yyyy-MM-dd HH:mm:ss"));

            // The whole origin-to-target block hides only when both names are empty; with one name
            // present, just the other name's sub-block is hidden.
            if (string.IsNullOrEmpty(data.OriginalTableName) && string.IsNullOrEmpty(data.TargetTableName))
                ((JArray)jobj["Blocks"])[_Main_OriginToTarget]["IsHide"] = true;
            else
            {
                if (string.IsNullOrEmpty(data.OriginalTableName))
                    ((JArray)((JArray)jobj["Blocks"])[_Main_OriginToTarget]["Blocks"])[1]["IsHide"] = true;
                else
                    replaceKVP.Add("{OriginalTableName}", JsonEx.EscapeJson(data.OriginalTableName));

                if (string.IsNullOrEmpty(data.TargetTableName))
                    ((JArray)((JArray)jobj["Blocks"])[_Main_OriginToTarget]["Blocks"])[2]["IsHide"] = true;
                else
                    replaceKVP.Add("{TargetTableName}", JsonEx.EscapeJson(data.TargetTableName));
            }

            if (string.IsNullOrEmpty(data.Note))
                ((JArray)jobj["Blocks"])[_Main_Note]["IsHide"] = true;
            else
                replaceKVP.Add("{Note}", JsonEx.EscapeJson(data.Note));

            // Placeholders such as {Title} are replaced in the serialized text after the IsHide
            // flags are set; the pattern covers braces around CJK letters, ASCII letters, digits
            // and underscores.
            string sjson = RegexHelper.Replace(JsonConvert.SerializeObject(jobj, new JsonSerializerSettings
            {
                DefaultValueHandling = DefaultValueHandling.Ignore,
            }), replaceKVP, @"\{[\u4e00-\u9fa5_a-zA-Z0-9]+\}");

            PageInfo info = JsonConvert.DeserializeObject<PageInfo>(sjson);

            return info;
        }
    }
}
