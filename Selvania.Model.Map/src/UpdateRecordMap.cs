/*
 * Maps the UpdateRecord entity onto the UpdateRecord table, one same-named column per stored
 * property, with OfflineId as the database-generated key.
 */
using System.Linq.Expressions;
using NLite.Data;
using NLite.Data.Mapping.Fluent;
using Selvania.Model;


namespace Selvania.Model.Map.Map
{
    /// <summary>
    /// 更新记录类映射关系
    /// </summary>
    sealed class UpdateRecordMap : ClassMap<UpdateRecord>
	{
		public UpdateRecordMap()
		{
			TableName("UpdateRecord");
			
			Id(q => q.OfflineId).DbGenerated().ColumnName("OfflineId");
			Column(q=>q.OnlineId).ColumnName("OnlineId");
            Column(q => q.UserId).ColumnName("UserId");
            Column(q => q.Creator).ColumnName("Creator");
			Column(q=>q.CreatedDate).ColumnName("CreatedDate");
			Column(q=>q.Modifier).ColumnName("Modifier");
			Column(q=>q.ModifyDate).ColumnName("ModifyDate");
			Column(q=>q.IsDeleted).ColumnName("IsDeleted");
			Column(q=>q.IsEnabled).ColumnName("IsEnabled");
			Column(q=>q.Remarks).ColumnName("Remarks");
			Column(q=>q.Version).ColumnName("Version");
			Column(q=>q.UpdateTime).ColumnName("UpdateTime");
			// LogsJson is the only log data that reaches the table; Logs below is left out.
			Column(q=>q.LogsJson).ColumnName("LogsJson");
			Column(q=>q.IsIgnore).ColumnName("IsIgnore");

			// Logs has no column, so this mapping neither loads nor saves it.
			Ignore(q=>q.Logs);
		}
	}
}
