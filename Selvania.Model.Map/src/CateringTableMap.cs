/*
 * Maps the CateringTable entity onto the CateringTable table for NLite, each property to a column
 * of the same name. Database's static constructor registers this map at start-up: it scans its
 * assembly for ClassMap subclasses and creates each one through a parameterless constructor like
 * this one.
 */
namespace Selvania.Model.Map.Map
{
    using Selvania.Model;
    using NLite.Data.Mapping;
    using NLite.Data.Mapping.Fluent;
    using System;
    using System.Linq;
    using System.Linq.Expressions;

    sealed class CateringTableMap : ClassMap<CateringTable>
    {
        public CateringTableMap()
        {
            TableName("CateringTable"); 
            // OfflineId is the key and the database generates its value, so an entity being
            // inserted needs no OfflineId set beforehand.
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
            Column(q => q.Amount).ColumnName("Amount");
            Column(q => q.MaximumNumberOfPeople).ColumnName("MaximumNumberOfPeople");
            Column(q => q.NumberOfPeople).ColumnName("NumberOfPeople");
            Column(q => q.CountOfWaitingOrder).ColumnName("CountOfWaitingOrder");
            Column(q => q.Sort).ColumnName("Sort");
            Column(q => q.RegionId).ColumnName("RegionId");
            Column(q => q.Status).ColumnName("Status");
            Column(q => q.BeginTime).ColumnName("BeginTime");
            Column(q => q.OpenTime).ColumnName("OpenTime");
            Column(q => q.WithoutListId).ColumnName("WithoutListId");
            Column(q => q.ServiceFeeJson).ColumnName("ServiceFeeJson");
            // Fees and Order have no column, so values held in them are neither written to nor
            // read back from the table by this mapping.
            Ignore(q=>q.Fees);
            Ignore(q=>q.Order);
        }
    }
}
