/*
 * Maps the PrintRecord entity to the PrintRecord table with the fluent ClassMap API, pairing each
 * stored property with a same-named column. It repeats the base columns from OfflineId through
 * Remarks that the other maps also declare, then adds the print job fields.
 */
using NLite.Data.Mapping.Fluent;
using Selvania.Model.BaseModel;

namespace Selvania.Model.Map.Map
{
    /// <summary>
    /// 打印记录映射关系
    /// </summary>
    internal sealed class PrintRecordMap : ClassMap<PrintRecord>
    {
        public PrintRecordMap()
        {
            TableName("PrintRecord");
            // Key column, marked as generated by the database.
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
            Column(q => q.Code).ColumnName("Code");
            Column(q => q.Name).ColumnName("Name");
            Column(q => q.PrintData).ColumnName("PrintData");
            Column(q => q.DataType).ColumnName("DataType");
            Column(q => q.PrintMode).ColumnName("PrintMode");
            Column(q => q.PrinterType).ColumnName("PrinterType");
            Column(q => q.Copies).ColumnName("Copies");
            Column(q => q.Success).ColumnName("Success");
            Column(q => q.Error).ColumnName("Error");
            Column(q => q.PrintId).ColumnName("PrintId");
            Column(q => q.PrinterIp).ColumnName("PrinterIp");
            Column(q => q.PrinterPort).ColumnName("PrinterPort");
            // PrintName is excluded from the mapping and has no column, so its value is neither
            // written to nor read from the PrintRecord table.
            Ignore(q => q.PrintName);
        }
    }
}
