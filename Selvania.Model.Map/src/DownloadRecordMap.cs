/*
 * Maps the DownloadRecord entity onto the DownloadRecord table for the NLite data layer, with one
 * column per property under the same name and OfflineId as the key.
 */
using System.Linq.Expressions;
using NLite.Data;
using NLite.Data.Mapping.Fluent;
using Selvania.Model;

namespace Selvania.Model.Map.Map
{
    /// <summary>
    /// 下载记录数据映射关系
    /// </summary>
    sealed class DownloadRecordMap : ClassMap<DownloadRecord>
	{
		public DownloadRecordMap()
		{
			TableName("DownloadRecord");
			
			// OfflineId is the key and is marked as generated by the database, so a new record
			// gets its value from the insert; OnlineId is only an ordinary column.
			Id(q => q.OfflineId).DbGenerated().ColumnName("OfflineId");
			Column(q=>q.OnlineId).ColumnName("OnlineId");
			Column(q=>q.UserId).ColumnName("UserId");
			Column(q=>q.Creator).ColumnName("Creator");
			Column(q=>q.CreatedDate).ColumnName("CreatedDate");
			Column(q=>q.Modifier).ColumnName("Modifier");
			Column(q=>q.ModifyDate).ColumnName("ModifyDate");
			Column(q=>q.IsDeleted).ColumnName("IsDeleted");
			Column(q=>q.IsEnabled).ColumnName("IsEnabled");
			Column(q=>q.Remarks).ColumnName("Remarks");
			Column(q=>q.Url).ColumnName("Url");
			Column(q=>q.Name).ColumnName("Name");
			Column(q=>q.FilePath).ColumnName("FilePath");
			Column(q=>q.Schedule).ColumnName("Schedule");
			Column(q=>q.Size).ColumnName("Size");
			Column(q=>q.Status).ColumnName("Status");
			Column(q=>q.Hash).ColumnName("Hash");
		}
	}
}
