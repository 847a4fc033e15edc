/*
 * Builds a printable table-change slip as a PageInfo. The template JSON comes from the current
 * user's saved "ChangeChannels" PrintTemplate row, or from the embedded resource if isDefault is
 * set or no usable row exists. Blocks with no data are flagged with IsHide, and the values that
 * are present are collected into a placeholder dictionary. The JSON is then serialized, passed to
 * RegexHelper.Replace with that dictionary, and deserialized into the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Selvania.Model;
using Selvania.Model.Map;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Windows;
using System.Windows.Resources;
using Global;

namespace Selvania.Common
{
    /// <summary>
    /// 换台单
    /// </summary>
    public static class ChangeTableTemplateDataEx
    {
        /// <summary>
        /// isDefault true skips the database entirely. Otherwise the query reads
        /// Setting.UserInfo.user_id, so user info must already be loaded.
        /// </summary>
        public static PageInfo ToChangeChannelsTemplete(this ChangeTableTemplateData data, bool isDefault = false)
        {
            string train = null; //获得模板
            if (!isDefault)
            {
                using (DataBase baseObj = new DataBase())
                {
                    // Only the first matching row is used when a user has several ChangeChannels
                    // templates, in whatever order the query returns them.
                    List<PrintTemplate> trans = baseObj.Set<PrintTemplate>().Where(q => "ChangeChannels".Equals(q.Code, StringComparison.Ordinal) && q.UserId.Equals(Setting.UserInfo.user_id)).ToList();
                    if (trans.Count > 0)
                        train = trans[0].Template;
                }
            }

            //第一次打印功能对模板未作修改默认为默认模板样式
            if (String.IsNullOrEmpty(train))
            {
                // Reached when isDefault is true, when no row matched, or when the saved Template
                // is null or empty.
                StreamResourceInfo sri = Application.GetResourceStream(new Uri("/MelveLor;component/Res/PrintTemplate/换台单.json", UriKind.Relative));
                using (StreamReader sr = new StreamReader(sri.Stream, Encoding.UTF8))
                {
                    train = sr.ReadToEnd();
                }

            }

            //替换模板
            Dictionary<string, string> defdic = new Dictionary<string, string>();
            //转化JSON
            JObject root = JObject.Parse(train);

            // Positions in the top-level Blocks array: 0 title, 1 time, 2 table names, 3 note. A
            // template with a different block order would hide the wrong sections.
            const int i_ChangeChannelsInfo = 2;
            const int i_Note = 3;

            //文本框1内容
            if (string.IsNullOrEmpty(data.Title))
                root["Blocks"][0]["IsHide"] = true;
            else
                defdic.Add("{Title}", data.Title);

            //时间
            if (!data.ChangedTime.HasValue || data.ChangedTime.Value == DateTime.MinValue)
                root["Blocks"][1]["IsHide"] = true;
            else
                defdic.Add("{ChangedTime}", data.ChangedTime.Value.ToString("yyyy-MM-dd HH:mm:ss"));

            // The whole table-name block is hidden only when both names are empty. Otherwise its
            // children 1 (original) and 2 (target) are hidden one at a time, and child 0 is never
            // touched.
            if (string.IsNullOrEmpty(data.OriginalTableName) && string.IsNullOrEmpty(data.TargetTableName))
                root["Blocks"][i_ChangeChannelsInfo]["IsHide"] = true;
            else
            {
                //原桌台名称
                if (string.IsNullOrEmpty(data.OriginalTableName))
                    root["Blocks"][i_ChangeChannelsInfo]["Blocks"][1]["IsHide"] = true;
                else
                    defdic.Add("{OriginalTableName}", data.OriginalTableName);

                //现桌台名称
                if (string.IsNullOrEmpty(data.TargetTableName))
                    root["Blocks"][i_ChangeChannelsInfo]["Blocks"][2]["IsHide"] = true;
                else
                    defdic.Add("{TargetTableName}", data.TargetTableName);

            }

            //文本框2内容
            if (string.IsNullOrEmpty(data.Note))
                root["Blocks"][i_Note]["IsHide"] = true;
            else
                defdic.Add("{Note}", data.Note);

            // Hidden blocks are flagged, not removed, so the index constants above stay valid for
            // every block.
            string text = JsonConvert.SerializeObject(root, new JsonSerializerSettings
            {
                DefaultValueHandling = DefaultValueHandling.Ignore
            });
            // The pattern matches braced tokens such as {Title} or {ChangedTime} made of CJK
            // characters, ASCII letters, digits or underscores.
            text = RegexHelper.Replace(text, defdic, @"\{[\u4e00-\u9fa5_a-zA-Z0-9]+\}");
            PageInfo task = JsonConvert.DeserializeObject<PageInfo>(text);
            return task;
        }


    }
} 
