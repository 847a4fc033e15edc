/*
 * Tells NLite's fluent mapping how SyncRecord is stored: OfflineId is the database-generated key,
 * and every other listed property goes to a column of the same name. There are no ignored members.
 */
using System;

using NLite.Data;
using NLite.Data.Mapping;
using NLite.Data.Mapping.Fluent;

using Selvania.Model;

namespace Selvania.Model.Map.Map
{
    /// <summary>
    /// Map for SyncRecord
    /// </summary>
    sealed class SyncRecordMap : ClassMap <SyncRecord>
    {
        public SyncRecordMap()
        {
            TableName("SyncRecord");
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
            // q.TableName is a property of the SyncRecord entity stored in its own column. It is
            // separate from the TableName("SyncRecord") call above, which names this map's table.
            Column(q => q.TableName).ColumnName("TableName");
            Column(q => q.Millisecond).ColumnName("Millisecond");
            Column(q => q.Status).ColumnName("Status");
            Column(q => q.Mode).ColumnName("Mode");
            Column(q => q.Sort).ColumnName("Sort");
        }
    }
}
