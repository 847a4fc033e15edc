/*
 * Maps the UserModuleConfig entity to the UserModuleConfig table with the fluent ClassMap API,
 * binding each property to a same-named column.
 */
using NLite.Data.Mapping.Fluent;
using Selvania.Model.BaseModel;

namespace Selvania.Model.Map.Map
{
    /// <summary>
    /// 用户模块配置映射关系
    /// </summary>
    internal sealed class UserModuleConfigMap : ClassMap<UserModuleConfig>
    {
        public UserModuleConfigMap()
        {
            TableName("UserModuleConfig");
            // OfflineId is the key, marked as generated by the database.
            Id(q => q.OfflineId).DbGenerated().ColumnName("OfflineId");
            Column(q => q.OnlineId).ColumnName("OnlineId");
            Column(q => q.UserId).ColumnName("UserId");
            Column(q => q.Creator).ColumnName("Creator");
            Column(q => q.CreatedDate).ColumnName("CreatedDate");
            Column(q => q.Modifier).ColumnName("Modifier");
            Column(q => q.ModifyDate).ColumnName("ModifyDate");
            Column(q => q.IsDeleted).ColumnName("IsDeleted");
            Column(q => q.IsEnabled).ColumnName("IsEnabled");
            Column(q => q.Remarks).ColumnName("Remarks");
            // GroupCode, ConfigCode and ValueString are stored as separate columns; the map sets
            // no key or uniqueness on the code pair.
            Column(q => q.GroupCode).ColumnName("GroupCode");
            Column(q => q.ConfigCode).ColumnName("ConfigCode");
            Column(q => q.ValueString).ColumnName("ValueString");
        }
    }
}
