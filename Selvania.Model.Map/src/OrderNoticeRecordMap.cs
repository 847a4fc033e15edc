/*
 * Maps OrderNoticeRecord to the OrderNoticeRecord table. It uses the same database-generated
 * OfflineId key and shared columns as the other maps, plus an OrdersJson column.
 */
using Selvania.Model;
using NLite.Data.Mapping.Fluent;
namespace Selvania.Model.Map.Map
{
    using Model = Selvania.Model;

    /// <summary>
    /// OrderNoticeRecord映射类
    /// </summary>
    sealed class OrderNoticeRecordMap : ClassMap<OrderNoticeRecord>
    {
        public OrderNoticeRecordMap()
        {
            TableName("OrderNoticeRecord");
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
            Column(q => q.OrdersJson).ColumnName("OrdersJson");
            // Orders gets no column, so it is neither read from nor written to the table. Of the
            // two order properties, only OrdersJson is persisted.
            Ignore(q => q.Orders);
        }
    }
}
