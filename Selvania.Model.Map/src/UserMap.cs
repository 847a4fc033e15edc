/*
 * Maps the User entity onto the User table, storing Account, CodeName, Phone, LastLoginTime and
 * Md5Password under same-named columns, with OfflineId as the database-generated key.
 */
using System.Linq.Expressions;
using NLite.Data;
using NLite.Data.Mapping.Fluent;
using Selvania.Model;

namespace Selvania.Model.Map.Map
{
    sealed class UserMap : ClassMap<User>
	{
		public UserMap()
		{
            TableName("User");

            Id(q => q.OfflineId).DbGenerated().ColumnName("OfflineId");
            Column(q => q.OnlineId).ColumnName("OnlineId");
            Column(q => q.UserId).ColumnName("UserId");
            Column(q => q.Creator).ColumnName("Creator");
			Column(q=>q.CreatedDate).ColumnName("CreatedDate");
			Column(q=>q.Modifier).ColumnName("Modifier");
			Column(q=>q.ModifyDate).ColumnName("ModifyDate");
			Column(q=>q.IsDeleted).ColumnName("IsDeleted");
            Column(q => q.IsEnabled).ColumnName("IsEnabled");
            Column(q => q.Remarks).ColumnName("Remarks");
            Column(q => q.Account).ColumnName("Account");
            Column(q => q.CodeName).ColumnName("CodeName");
            Column(q => q.Phone).ColumnName("Phone");
            Column(q => q.LastLoginTime).ColumnName("LastLoginTime");
            Column(q=>q.Md5Password).ColumnName("Md5Password");

            // Shop, UserConfig and UserModuleConfigs are excluded from the table, so a User read
            // through this map does not get them from this table.
            Ignore(q=>q.Shop);
            Ignore(q=>q.UserConfig);
            Ignore(q=>q.UserModuleConfigs);
		}
	}
}
