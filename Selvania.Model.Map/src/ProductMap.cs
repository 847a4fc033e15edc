/*
 * Tells NLite's fluent mapping how the Product entity is stored: the constructor names the table,
 * makes OfflineId a database-generated key, binds each listed property to a column of the same
 * name, and leaves CanChooseSpec unmapped. The nine columns right after the key match those in the
 * other two maps here.
 */
using NLite.Data;
using NLite.Data.Mapping;
using NLite.Data.Mapping.Fluent;

using Selvania.Model;

namespace Selvania.Model.Map.Map
{
    /// <summary>
    /// Map for Product
    /// </summary>
    sealed class ProductMap : ClassMap <Product>
    {
        public ProductMap()
        {
            // The table name is a plain string. The lambdas below pick properties by expression,
            // so renaming a property is caught at compile time, but its ColumnName text stays as
            // it was.
            TableName("Product");
			// DbGenerated declares that the database, not the caller, supplies OfflineId. OnlineId
			// is mapped below as an ordinary column with no key role.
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
            Column(q => q.NameOfUnit).ColumnName("NameOfUnit");
            Column(q => q.ProductNo).ColumnName("ProductNo");
            Column(q => q.BarCode).ColumnName("BarCode");
            Column(q => q.MnemonicCode).ColumnName("MnemonicCode");
            Column(q => q.Images).ColumnName("Images");
            Column(q => q.UnitPriceOfOriginal).ColumnName("UnitPriceOfOriginal");
            Column(q => q.PurchasePrice).ColumnName("PurchasePrice");
            Column(q => q.DeliveryPrice).ColumnName("DeliveryPrice");
            Column(q => q.UnitPriceOfPack).ColumnName("UnitPriceOfPack");
            Column(q => q.ProductType).ColumnName("ProductType");
            Column(q => q.UnitPriceOfMinimum).ColumnName("UnitPriceOfMinimum");
            Column(q => q.DiscountOfMinimum).ColumnName("DiscountOfMinimum");
            Column(q => q.UnitPriceOfMember).ColumnName("UnitPriceOfMember");
            Column(q => q.CategoryType).ColumnName("CategoryType");
            Column(q => q.ProductIntegral).ColumnName("ProductIntegral");
            Column(q => q.PricingMethod).ColumnName("PricingMethod");
            Column(q => q.CategoryIdOfFirst).ColumnName("CategoryIdOfFirst");
            Column(q => q.CategoryNameOfFirst).ColumnName("CategoryNameOfFirst");
            Column(q => q.CategoryIdOfSecond).ColumnName("CategoryIdOfSecond");
            Column(q => q.CategoryNameOfSecond).ColumnName("CategoryNameOfSecond");
            Column(q => q.TotalWeightOfStock).ColumnName("TotalWeightOfStock");
            Column(q => q.QuantityOfStock).ColumnName("QuantityOfStock");
            Column(q => q.IsMinqing).ColumnName("IsMinqing");
            Column(q => q.QuantityOfMinqing).ColumnName("QuantityOfMinqing");
            Column(q => q.TotalQuantityOfMinqing).ColumnName("TotalQuantityOfMinqing");
            Column(q => q.Specs).ColumnName("Specs");
            // Each of these two properties maps to one column, so its whole value sits in a single
            // field of the Product row.
            Column(q => q.PackageGroupJson).ColumnName("PackageGroupJson");
            Column(q => q.PackageProductsJson).ColumnName("PackageProductsJson");
            Column(q => q.PrinterId).ColumnName("PrinterId");
            Column(q => q.PrinterIp).ColumnName("PrinterIp");
            Column(q => q.PrinterPort).ColumnName("PrinterPort");
            // CanChooseSpec gets no column, so the mapping neither reads nor writes it.
            Ignore(q => q.CanChooseSpec);
        }
    }
}
