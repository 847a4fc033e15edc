/*
 * Maps PrinterAssociation to its table. It stores PrinterId and CategoryIdStr alongside the shared
 * columns, with OfflineId as the database-generated key.
 */
using Selvania.Model;
using NLite.Data.Mapping.Fluent;
namespace Selvania.Model.Map.Map
{
    using Model = Selvania.Model;

    /// <summary>
    /// PrinterAssociation映射类
    /// </summary>
    sealed class PrinterAssociationMap : ClassMap<PrinterAssociation>
    {
        public PrinterAssociationMap()
        {
            TableName("PrinterAssociation");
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
            Column(q => q.PrinterId).ColumnName("PrinterId");
            Column(q => q.CategoryIdStr).ColumnName("CategoryIdStr");
            // CategoryIds is excluded from the mapping and never reaches the table. Of the two
            // category properties, only CategoryIdStr is read and written.
            Ignore(q => q.CategoryIds);
        }
    }
}
