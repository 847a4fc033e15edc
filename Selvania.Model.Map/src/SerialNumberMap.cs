/*
 * Maps the SerialNumber entity to the SerialNumber table through NLite's fluent mapping, binding
 * each listed property to a column of the same name.
 */
using NLite.Data.Mapping.Fluent;
using Selvania.Model;

namespace Selvania.Model.Map.Map
{
    /// <summary>
    /// SerialNumberMap: Fluent 配置
    /// </summary> 
    sealed class SerialNumberMap : ClassMap<SerialNumber>
    {
        public SerialNumberMap()
        {
            TableName("SerialNumber");
            
            // OfflineId is the key with a database-generated value; OnlineId, though also an
            // identifier, is mapped as a plain column.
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
            Column(q=>q.Number).ColumnName("Number");
        }
    }
}
