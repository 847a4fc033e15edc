/*
 * Maps PrinterConfig to the PrinterConfig table. The shared key and columns come first, followed
 * by the printer settings Type, Mode, Name, PrinterIp and Port, and then TemplatesJson. Each
 * column name is given explicitly and equals its property name, so renaming a property leaves its
 * column unchanged.
 */
using System;
using Selvania.Model;
using NLite.Data.Mapping.Fluent;
namespace Selvania.Model.Map.Map
{
    using Model = Selvania.Model;

    /// <summary>
    /// PrinterConfig映射类
    /// </summary>
    sealed class PrinterConfigMap : ClassMap<PrinterConfig>
    {
        public PrinterConfigMap()
        {
            TableName("PrinterConfig");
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
            Column(q => q.Type).ColumnName("Type");
            Column(q => q.Mode).ColumnName("Mode");
            Column(q => q.Name).ColumnName("Name");
            Column(q => q.PrinterIp).ColumnName("PrinterIp");
            Column(q => q.Port).ColumnName("Port");
            Column(q => q.TemplatesJson).ColumnName("TemplatesJson");
            // Templates is ignored, which leaves TemplatesJson as the only template data this
            // mapping reads or writes.
            Ignore(q => q.Templates);
        }
    }
}
