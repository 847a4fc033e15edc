/*
 * Tells NLite's fluent mapping how UserModuleConfigOnline is stored: OfflineId is the
 * database-generated key, and each other listed property maps to a same-named column. The nine
 * columns after the key match the other maps here.
 */
using NLite.Data;
using NLite.Data.Mapping;
using NLite.Data.Mapping.Fluent;

using Selvania.Model;

namespace Selvania.Model.Map.Map
{
    /// <summary>
    /// Map for UserModuleConfigOnline
    /// </summary>
    sealed class UserModuleConfigOnlineMap : ClassMap <UserModuleConfigOnline>
    {
        public UserModuleConfigOnlineMap()
        {
            TableName("UserModuleConfigOnline");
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
            // GroupCode/GroupId and ConfigCode/ConfigId each get their own column, as do
            // ValueString and Value. This map ties none of these pairs together, so each column is
            // written separately.
            Column(q => q.GroupCode).ColumnName("GroupCode");
            Column(q => q.ConfigCode).ColumnName("ConfigCode");
            Column(q => q.ValueString).ColumnName("ValueString");
            Column(q => q.GroupId).ColumnName("GroupId");
            Column(q => q.ConfigId).ColumnName("ConfigId");
            Column(q => q.Value).ColumnName("Value");
        }
    }
}
