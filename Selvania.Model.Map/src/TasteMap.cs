/*
 * Maps the Taste entity onto the Taste table, binding each stored property to a column of the same
 * name, with OfflineId as the database-generated key.
 */
using System.Linq.Expressions;
using NLite.Data;
using NLite.Data.Mapping.Fluent;
using Selvania.Model;
using System;

namespace Selvania.Model.Map.Map
{
    /// <summary>
    /// 口味数据映射关系
    /// </summary>
    sealed class TasteMap : ClassMap<Taste>
	{
		public TasteMap()
		{
            TableName("Taste");

            Id(q => q.OfflineId).DbGenerated().ColumnName("OfflineId");
            Column(q => q.OnlineId).ColumnName("OnlineId");
            Column(q=>q.UserId).ColumnName("UserId");
			Column(q => q.Creator).ColumnName("Creator");
			Column(q => q.CreatedDate).ColumnName("CreatedDate");
			Column(q => q.Modifier).ColumnName("Modifier");
			Column(q => q.ModifyDate).ColumnName("ModifyDate");
			Column(q => q.IsDeleted).ColumnName("IsDeleted");
			Column(q => q.IsEnabled).ColumnName("IsEnabled");
			Column(q => q.Remarks).ColumnName("Remarks");
            Column(q => q.Name).ColumnName("Name");
            Column(q => q.Price).ColumnName("Price");
            Column(q => q.Type).ColumnName("Type");
            Column(q => q.PricingMethod).ColumnName("PricingMethod");
            // ProductId is only a plain column; this map declares no relation to another table.
            Column(q => q.ProductId).ColumnName("ProductId");

            // IsSelected has no column, so it is neither read from nor written to the table.
            Ignore(q => q.IsSelected);
		}
	}
}
