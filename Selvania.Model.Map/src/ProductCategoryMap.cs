/*
 * Maps the ProductCategory entity to the ProductCategory table through the fluent ClassMap API,
 * with each property bound to a column of the same name.
 */
using Selvania.Model.BaseModel;
using NLite.Data.Mapping.Fluent;
using System;

namespace Selvania.Model.Map.Map
{
    /// <summary>
    /// 商品类别映射关系
    /// </summary>
    internal sealed class ProductCategoryMap : ClassMap<ProductCategory>
    {
        public ProductCategoryMap()
        {
            TableName("ProductCategory");
            // The database-generated OfflineId is the key; the shared columns up to Remarks
            // follow, then the category's own fields.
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
            Column(q => q.Name).ColumnName("Name");
            Column(q => q.TypeId).ColumnName("TypeId");
            Column(q => q.TypeName).ColumnName("TypeName");
            // ParentId and Sort are plain columns here; the map declares no relation between
            // categories.
            Column(q => q.ParentId).ColumnName("ParentId");
            Column(q => q.Sort).ColumnName("Sort");
        }
    }
}
