/*
 * Declares how the HotKey entity is stored: the HotKey table, a database-generated OfflineId key,
 * and one column per property with the same name. It is the only map class here declared public,
 * so it is visible outside its assembly.
 */
using System;
using Selvania.Model;
using NLite.Data.Mapping.Fluent;
namespace Selvania.Model.Map.Map
{
    using Model = Selvania.Model;

    /// <summary>
    /// HotKey映射类
    /// </summary>
    public sealed class HotKeyMap : ClassMap<HotKey>
    {
        public HotKeyMap()
        {
            TableName("HotKey");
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
            // Name, Key, ModifierKeys and Sort are the HotKey-specific columns. Because column
            // names are given explicitly, renaming a property does not rename its column.
            Column(q => q.Name).ColumnName("Name");
            Column(q => q.Key).ColumnName("Key");
            Column(q => q.ModifierKeys).ColumnName("ModifierKeys");
            Column(q => q.Sort).ColumnName("Sort");
        }
    }
}
