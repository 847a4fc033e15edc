/*
 * Maps the FileCache entity to the FileCache table for the NLite fluent mapping layer. OfflineId
 * is the key, and every property is given an explicitly named column equal to its property name.
 */
using Selvania.Model;
using NLite.Data.Mapping.Fluent;
namespace Selvania.Model.Map.Map
{
    using Model = Selvania.Model;

    /// <summary>
    /// FileCache映射类
    /// </summary>
    sealed class FileCacheMap : ClassMap<FileCache>
    {
        public FileCacheMap()
        {
            TableName("FileCache");
            // OfflineId is marked DbGenerated, so the mapping treats the database, not the entity,
            // as the source of its value on insert.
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
            // Code, Text, Bytes, ExpireDate and DataType are the columns specific to this entity,
            // after the ten shared columns listed above.
            Column(q => q.Code).ColumnName("Code");
            Column(q => q.Text).ColumnName("Text");
            Column(q => q.Bytes).ColumnName("Bytes");
            Column(q => q.ExpireDate).ColumnName("ExpireDate");
            Column(q => q.DataType).ColumnName("DataType");
        }
    }
}
