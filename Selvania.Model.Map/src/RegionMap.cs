/*
 * Maps the Region entity to the Region table through NLite's fluent mapping, binding each listed
 * property to a column of the same name.
 */
using NLite.Data.Mapping.Fluent;
using Selvania.Model;

namespace Selvania.Model.Map.Map
{
    /// <summary>
    /// RegionMap: Fluent 配置
    /// </summary> 
    sealed class RegionMap : ClassMap<Region>
    {
        public RegionMap()
        {
            TableName("Region");
            
            // OfflineId is the key and DbGenerated leaves its value to the database, so inserts
            // should not supply it; OnlineId is an ordinary column.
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
            Column(q=>q.Name).ColumnName("Name");
        }
    }
}
