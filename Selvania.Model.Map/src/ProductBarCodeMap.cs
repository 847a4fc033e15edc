/*
 * Maps ProductBarCode to the ProductBarCode table. It pairs a ProductId with a BarCode on top of
 * the shared columns and a database-generated OfflineId key.
 */
using Selvania.Model;
using NLite.Data.Mapping.Fluent;
namespace Selvania.Model.Map.Map
{
    using Model = Selvania.Model;

    /// <summary>
    /// ProductBarCode映射类
    /// </summary>
    sealed class ProductBarCodeMap : ClassMap<ProductBarCode>
    {
        public ProductBarCodeMap()
        {
            TableName("ProductBarCode");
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
            // ProductId and BarCode are plain columns. The mapping declares no relation to a
            // product table and no uniqueness for BarCode.
            Column(q => q.ProductId).ColumnName("ProductId");
            Column(q => q.BarCode).ColumnName("BarCode");
        }
    }
}
