/*
 * Maps the LoginHistory entity to the LoginHistory table through NLite's fluent ClassMap API,
 * binding each property to a column of the same name. The whole map is built in its constructor
 * and holds no other state.
 */
using NLite.Data.Mapping.Fluent;
using Selvania.Model.BaseModel;

namespace Selvania.Model.Map.Map
{
    /// <summary>
    /// 登录历史记录映射关系
    /// </summary>
    internal sealed class LoginHistoryMap : ClassMap<LoginHistory>
    {
        public LoginHistoryMap()
        {
            TableName("LoginHistory");
            // OfflineId is the key and is marked as generated by the database; column names are
            // literal strings, so renaming a property does not rename its column.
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
            Column(q => q.Account).ColumnName("Account");
            Column(q => q.Password).ColumnName("Password");
            Column(q => q.IsSave).ColumnName("IsSave");
            Column(q => q.IsAuto).ColumnName("IsAuto");
            Column(q => q.PasswordOfLockScreen).ColumnName("PasswordOfLockScreen");
            Column(q => q.LastLoginTime).ColumnName("LastLoginTime");
            Column(q => q.Md5Password).ColumnName("Md5Password");
        }
    }
}
