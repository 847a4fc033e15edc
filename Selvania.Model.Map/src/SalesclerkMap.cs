/*
 * Maps the Salesclerk entity to the Salesclerk table through NLite's fluent mapping, pairing each
 * listed property with a same-named column and leaving one property out.
 */
using NLite.Data.Mapping.Fluent;
using Selvania.Model;

namespace Selvania.Model.Map.Map
{
    /// <summary>
    /// SalesclerkMap: Fluent 配置
    /// </summary> 
    sealed class SalesclerkMap : ClassMap<Salesclerk>
    {
        public SalesclerkMap()
        {
            TableName("Salesclerk");
            
            // The database generates the OfflineId key on insert; OnlineId is stored as an
            // ordinary column.
            Id(q=>q.OfflineId).DbGenerated().ColumnName("OfflineId");
            Column(q=>q.OnlineId).ColumnName("OnlineId");
            
            Column(q=>q.UserId).ColumnName("UserId");
            Column(q=>q.Creator).ColumnName("Creator");
            Column(q=>q.CreatedDate).ColumnName("CreatedDate");
            Column(q=>q.Modifier).ColumnName("Modifier");
            Column(q=>q.ModifyDate).ColumnName("ModifyDate");
            Column(q=>q.IsDeleted).ColumnName("IsDeleted");
            Column(q=>q.IsEnabled).ColumnName("IsEnabled");
            Column(q=>q.Remarks).ColumnName("Remarks");
            Column(q=>q.Account).ColumnName("Account");
            Column(q=>q.Name).ColumnName("Name");
            Column(q=>q.PermissionJson).ColumnName("PermissionJson");
            // Permission is excluded from the mapping, so only PermissionJson reaches the table.
            Ignore(q=>q.Permission);
        }
    }
}
